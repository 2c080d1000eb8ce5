/*
 * Formats dates and decimal numbers with settings read from nWebBox.MainClass.International, and
 * rescales values between unit multiples. The date and time methods return a placeholder for
 * DateTime.MinValue. The number methods share one static CultureInfo, whose separators are
 * overwritten from the settings on every call. UnifyUnit parses an optional k, M, G or T prefix,
 * picks or computes a target multiple, and scales the value by 1000 per step.
 */
using System;
using System.Globalization;
using nWebBox.Webserver;

namespace nWebExchange
{
  public class Format
  {
    public enum cult
    {
      Format_DateTime,
      Format_Date,
      Format_Time,
      Numeric_DecimalSeparator
    }

    /// <summary>
    /// This shared instance is changed by every DecValue call. en-US supplies only the settings
    /// those calls do not overwrite.
    /// </summary>
    static CultureInfo culture = new CultureInfo("en-US");

    /// <summary>
    /// The enum member's name is used as the setting key; for example, cult.Format_Date is looked
    /// up as "Format_Date".
    /// </summary>
    internal static string Culture(cult Key)
    {
      return nWebBox.MainClass.International.CultureSetting(Key.ToString());
    }

    internal static string DateTimeToString(DateTime time)
    {
      // DateTime.MinValue counts as an unset time and is shown as "---".
      if (time == DateTime.MinValue) return "---";
      return time.ToString(Culture(Format.cult.Format_DateTime));
    }

    internal static string DateTimeToLongDateString(DateTime time)
    {
      if (time == DateTime.MinValue) return "";
      return time.ToString(Culture(Format.cult.Format_Date));
    }

    /// <summary>
    /// Works like the one-argument overload, but the caller chooses the text for DateTime.MinValue.
    /// </summary>
    internal static string DateTimeToLongDateString(DateTime time, string noDate)
    {
      if (time == DateTime.MinValue) return noDate;
      return time.ToString(Culture(Format.cult.Format_Date));
    }

    internal static string DateTimeToLongTimeString(DateTime time)
    {
      if (time == DateTime.MinValue) return "";
      return time.ToString(Culture(Format.cult.Format_Time));
    }

    internal static string DateTimeToLongTimeString(DateTime time, string noTime)
    {
      if (time == DateTime.MinValue) return noTime;
      return time.ToString(Culture(Format.cult.Format_Time));
    }

    #region unify units
    // -------------------------------------------------------------
    // CONVERSION OF UNITS
    // -------------------------------------------------------------
    public enum multiples
    {
      BASE = 0,
      KILO,
      MEGA,
      GIGA,
      TERA,
      AUTO,
    }

    /// <summary>
    /// Calls the full overload and discards the resulting unit string.
    /// </summary>
    public static bool UnifyUnit(multiples mtSelection, decimal Value, string Unit, out decimal resValue)
    {
      String tmp = string.Empty;
      return UnifyUnit(mtSelection, Value, Unit, out resValue, out tmp);
    }

    /// <summary>
    /// Returns false, leaving the value and unit unchanged, when the unit is empty or is not W, Wh,
    /// V or A after its prefix is removed. Otherwise it returns true with the value rescaled to the
    /// target multiple.
    /// </summary>
    public static bool UnifyUnit(multiples mtSelection, decimal Value, string Unit, out decimal resValue, out string resUnit)
    {
      bool ok = false;

      if (Unit.Length == 0)
      {
        resValue = Value;
        resUnit = Unit;
        return false;
      }

      string multi = "kMGT";
      // IndexOf returns -1 for a character that is not a prefix, so "Wh" gives 0 (BASE) and "kW"
      // gives 1 (KILO).
      int unitMultiple = 1 + multi.IndexOf(Unit.Substring(0, 1));

      string theUnit =
        (unitMultiple == (int)multiples.BASE) ?
          Unit :
          Unit.Substring(1, Unit.Length - 1);

      // *** kick out unknown units
      // there are no units for binary values...
      string[] units = { "W", "Wh", "V", "A"};
      foreach (string unit in units)
        if (unit == theUnit)
        {
          ok = true;
          break;
        }
      if (!ok)
      {
        resValue = Value;
        resUnit = Unit;
        return false;
      }

      // *** optimize unit size:
      int theTarget = unitMultiple;
      // In AUTO mode the value is kept between 1 and 10000 where the BASE to TERA range allows it.
      // For example, 15000 W becomes 15 kW, and 0.5 kW becomes 500 W.
      if (mtSelection == multiples.AUTO)
      {
        decimal tValue = Math.Abs(Value);
        if (tValue < 1)
          while (theTarget > (int)multiples.BASE && tValue < 1)
          {
            --theTarget;
            tValue *= 1000;
          }
        else
          while (theTarget < (int)multiples.TERA && tValue > 10000)
          {
            ++theTarget;
            tValue /= 1000;
          }
      }
      else
      {
        // An explicit selection is used as given. AUTO, which is 5, never reaches this branch.
        theTarget = (int)mtSelection;
      }

      // *** modify unit string
      resUnit = (theTarget == 0) ? theUnit : (multi[theTarget - 1] + theUnit);
      // *** modify value
      resValue = Value;
      // Each step up divides by 1000 and each step down multiplies by 1000. For example, 2500 Wh
      // sent to MEGA takes two steps and becomes 0.0025 MWh.
      while (unitMultiple != theTarget)
      {
        if (unitMultiple < theTarget)
        {
          ++unitMultiple;
          resValue = resValue / 1000;
        }
        else
        {
          --unitMultiple;
          resValue = resValue * 1000;
        }
      }

      return true;
    }
    #endregion

    #region human readable
    public static string DecValueToHumanReadable(decimal decValue)
    {
      // Sets the configured decimal separator and no group separator. "0.###" keeps at most three
      // decimals and drops trailing zeros, so 1.2500 gives "1.25".
      culture.NumberFormat.NumberDecimalSeparator = Format.Culture(Format.cult.Numeric_DecimalSeparator);
      culture.NumberFormat.NumberGroupSeparator = "";
      return string.Format(culture.NumberFormat, "{0:0.###}", decValue);
    }

    public static string DecValueToHumanReadableLong(decimal decValue)
    {
      // Works like DecValueToHumanReadable but keeps up to ten decimals.
      culture.NumberFormat.NumberDecimalSeparator = Format.Culture(Format.cult.Numeric_DecimalSeparator);
      culture.NumberFormat.NumberGroupSeparator = "";
      return string.Format(culture.NumberFormat, "{0:0.##########}", decValue);
    }

    public static decimal DecValueFromHumanReadable(string strValue)
    {
      // Parses with the configured decimal separator and no group separator. decimal.Parse throws
      // on text that does not match that format.
      culture.NumberFormat.NumberDecimalSeparator = Format.Culture(Format.cult.Numeric_DecimalSeparator);
      culture.NumberFormat.NumberGroupSeparator = "";
      return decimal.Parse(strValue, culture.NumberFormat);
    }

    /// <summary>
    /// When Stati holds '|'-separated labels, the value's integer part picks a label; "Off|On" with
    /// 1.7 gives "On". An index out of range, or a failure such as a null Stati, gives "???".
    /// </summary>
    public static string DecValueToHumanReadable(decimal decValue, string Stati)
    {
      try
      {
        if (Stati.Length > 0)
        {
          string[] stati = Stati.Split('|');
          return stati[(int)decValue];
        }
        else
        {
          return DecValueToHumanReadable(decValue);
        }
      }
      catch
      {
      }
      return "???";
    }

    /// <summary>
    /// Returns the index of the first label that matches exactly, or 0 when nothing matches, when
    /// Stati is empty, or when an error is caught. A value not found therefore cannot be told apart
    /// from the first label.
    /// </summary>
    public static decimal DecValueFromHumanReadable(string strValue, string Stati)
    {
      try
      {
        if (Stati.Length > 0)
        {
          string[] stati = Stati.Split('|');
          for (int i = 0; i < stati.Length; i++)
          {
            if (stati[i] == strValue)
            {
              return i;
            }
          }
        }
      }
      catch
      {
      }
      return 0;
    }
    #endregion
  }
}
