using RENMENO.Globalization;
using System;
using System.Linq;

/// <summary>
/// The Types namespace.
/// </summary>
namespace RENMENO.Data.Odb.Types
{
   /// <summary>
   /// Conversions between tag names and temperature units or number separators.
   /// </summary>
   public static class TagNameHandling
    {
        #region Constants

        private const string Comma = ",";

        private const string Dot = ".";

        #endregion

        #region Utilities

        /// <summary>
        /// Gets the temperature tag from temperature unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns>System.String.</returns>
      public static string GetTemperatureTagFromTemperatureUnit(TemperatureUnit unit)
      {
         // Maps each supported unit to the bracketed tag text that is shown for it.
         switch (unit)
         {
            case TemperatureUnit.Celsius:
               return "[°C]";
            case TemperatureUnit.Fahrenheit:
               return "[°F]";
            case TemperatureUnit.Kelvin:
               return "[K]";
            default:
               // "D" formats the enum as its numeric value. Any unit not listed above throws
               // instead of falling back to a default.
               throw new NotSupportedException(unit.ToString("D"));
         }
      }

      /// <summary>
      /// Gets the number decimal separator from tag name.
      /// </summary>
      /// <param name="tagName">Name of the tag.</param>
      /// <returns>System.String.</returns>
      public static string GetNumberDecimalSeparatorFromTagName(string tagName)
      {
         // A null or unknown tag matches none of the cases and falls through to the Comma default.
         switch (tagName)
         {
            case "NumFmtPtDcCm":
            case "NumFmtDcCm":
               return Comma;

            case "NumFmtCmDcPt":
            case "NumFmtDcPt":
               return Dot;
         }

         // The default decimal separator is a comma, matching the Dc-Cm tag names.
         return Comma;
      }


      /// <summary>
      /// Gets the number group separator from tag name.
      /// </summary>
      /// <param name="tagName">Name of the tag.</param>
      /// <returns>System.String.</returns>
      public static string GetNumberGroupSeparatorFromTagName(string tagName)
      {
         // For example, "NumFmtPtDcCm" gives a "." group separator and a "," decimal separator, so
         // numbers read like 1.234,5.
         switch (tagName)
         {
            case "NumFmtPtDcCm":
               return Dot;
            case "NumFmtCmDcPt":
               return Comma;
            case "NumFmtDcPt":
            case "NumFmtDcCm":
               // The DcPt and DcCm tags use no grouping, so numbers read like 1234.5.
               return String.Empty;
         }

         // A null or unknown tag also gets no group separator.
         return String.Empty;
      }


      /// <summary>
      /// Gets the temperature unit from tag name.
      /// </summary>
      /// <param name="tagName">Name of the tag.</param>
      /// <returns>TemperatureUnit.</returns>
      public static TemperatureUnit GetTemperatureUnitFromTagName(string tagName)
      {
         // Unlike the unit-to-tag direction, an unknown or null tag does not throw here. It falls
         // back to Celsius.
         switch (tagName)
         {
            case "TmpUntCelsius":
               return TemperatureUnit.Celsius;
            case "TmpUntKelvin":
               return TemperatureUnit.Kelvin;
            case "TmpUntFahrenheit":
               return TemperatureUnit.Fahrenheit;
         }

         return TemperatureUnit.Celsius;
      }

        #endregion
    }
}
