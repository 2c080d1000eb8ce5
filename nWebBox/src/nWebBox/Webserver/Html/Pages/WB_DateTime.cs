/*
 * Builds the WebBox settings form for date, time, daylight saving and time zone, and handles its
 * posted data. ReplaceFields fills template tags from the private properties. Each property
 * creates a fresh HTML control from DateTime.Now or cWebExchange settings. The year, month, day,
 * hour and minute selects also store the value they preselected in static fields, which
 * DisplayedDateTime combines, so that property reflects the last rendered form. ProcessPostData
 * only applies and stores the posted time zone.
 */
using System;
using System.Text;
using RENMENO.Update.Packager;
using nWebExchange;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;
using nWebBox.Configuration.TimeZone;

namespace nWebBox.Webserver.Html.Pages
{
  public class WB_DateTime : WebPage
  {
    #region private members
    /// <summary>
    /// These fields start from the time the type is initialized and are overwritten each time the
    /// matching select is rendered. Being static, they are shared by all sessions.
    /// </summary>
    private static int _displayedYear = DateTime.Now.Year;

    private static int _displayedMonth = DateTime.Now.Month;

    private static int _displayedDay = DateTime.Now.Day;

    private static int _displayedHour = DateTime.Now.Hour;

    private static int _displayedMinute = DateTime.Now.Minute;
    #endregion 

    #region private readonly properties
    private static string Form
    {
      get
      {
        // The form posts back to wb_settings_fs.htm and targets the mainFrame frame.
        cHtmlFormOpener f = new cHtmlFormOpener("Form1", "post", "wb_settings_fs.htm", "mainFrame");
        return f.ToHtmlString();
      }
    }

    private static string ButtonSave
    {
      get
      {
        cHtmlInput bSave = new cHtmlInput("BSaveDateTime", "submit");
        bSave.Value = cLanguage.t("Buttons.Save");
        return bSave.ToHtmlString();
      }
    }

    private static string ButtonCancel
    {
      get
      {
        cHtmlInput bCancel = new cHtmlInput("BCancel", "submit");
        bCancel.Value = cLanguage.t("Buttons.Cancel");
        return bCancel.ToHtmlString();
      }
    }

    private static string CurrentDateTime
    {
      get
      {
        return String.Format("{0}, {1}",
          nWebExchange.Format.DateTimeToLongDateString(DateTime.Now),
          nWebExchange.Format.DateTimeToLongTimeString(DateTime.Now));
      }
    }

    private static string RadioButtonObserveDaylightSavingOn
    {
      get
      {
        bool observe = cWebExchange.ObserveDaylightSaving;

        // Both radio buttons share one name, so the browser submits only the checked one. Exactly
        // one of On and Off is checked, since both read the same ObserveDaylightSaving flag.
        cHtmlRadioButton r = new cHtmlRadioButton("RadioButtonObserveDaylightSaving");
        r.Checked = observe;
        r.Value = "on";
        return r.ToHtmlString();
      }
    }

    private static string RadioButtonObserveDaylightSavingOff
    {
      get
      {
        bool observe = cWebExchange.ObserveDaylightSaving;

        cHtmlRadioButton r = new cHtmlRadioButton("RadioButtonObserveDaylightSaving");
        r.Checked = !observe;
        r.Value = "off";
        return r.ToHtmlString();
      }
    }

    private static string DateDay
    {
      get
      {
        DateTime now = DateTime.Now;

        cHtmlSelect sel = new cHtmlSelect("DateDay", "1");
        sel.Title = cLanguage.t("wb_system_datetime.Day");
        // One option object is reused: each pass renders it into the select before its text and
        // value are changed for the next number.
        cHtmlOption opt = new cHtmlOption();
        // Always offers 01 to 31 whatever the month. Options and the preselect compare two-digit
        // strings, so day 5 matches the value 05.
        for (int i = 1; i < 32; i++)
        {
          opt.Text = i.ToString("00");
          opt.Value = i.ToString("00");
          opt.selected = opt.IsSelected(now.Day.ToString("00"), opt.Value);
          sel.AddOption(opt.ToHtmlString());
        }
        // save current day of month, needed later for validation and storage
        _displayedDay = now.Day;
        return sel.ToHtmlString();
      }
    }

    private static string DateMonth
    {
      get
      {
        DateTime now = DateTime.Now;

        cHtmlSelect cbox = new cHtmlSelect("DateMonth", "1");
        cbox.Title = cLanguage.t("wb_datetime.Month");
        cHtmlOption opt = new cHtmlOption();
        for (int i = 1; i < 13; i++)
        {
          opt.Text = i.ToString("00");
          opt.Value = i.ToString("00");
          opt.selected = opt.IsSelected(now.Month.ToString("00"), opt.Value);
          cbox.AddOption(opt.ToHtmlString());
        }
        // save current month, needed later for validation and storage
        _displayedMonth = now.Month;
        return cbox.ToHtmlString();
      }
    }

    private static string DateYear
    {
      get
      {
        DateTime now = DateTime.Now;

        cHtmlSelect cbox = new cHtmlSelect("DateYear", "1");
        cbox.Title = cLanguage.t("wb_datetime.Year");
        cHtmlOption opt = new cHtmlOption();
        // The range runs from 2005 to the later of 2020 and next year. In 2030, for example, it
        // ends at 2031, so the current year is always listed.
        for (int i = 2005; i <= Math.Max(2020, now.Year + 1); i++)
        {
          opt.Text = i.ToString();
          opt.Value = i.ToString();
          opt.selected = opt.IsSelected(now.Year.ToString(), opt.Value);
          cbox.AddOption(opt.ToHtmlString());
        }
        // save current year, needed later for validation and storage
        _displayedYear = now.Year;
        return cbox.ToHtmlString();
      }
    }

    private static string TimeHour
    {
      get
      {
        DateTime now = DateTime.Now;
        cHtmlSelect cbox = new cHtmlSelect("TimeHour", "1");
        cbox.Title = cLanguage.t("wb_datetime.Hour");
        cHtmlOption opt = new cHtmlOption();
        for (int i = 0; i < 24; i++)
        {
          // Hours are unpadded (0 to 23), unlike day, month and minute. The preselect also
          // compares the unpadded current hour, so the two formats agree.
          opt.Text = i.ToString();
          opt.Value = i.ToString();
          opt.selected = opt.IsSelected(now.Hour.ToString(), opt.Value);
          cbox.AddOption(opt.ToHtmlString());
        }

        // save current hour, needed later for validation and storage
        _displayedHour = now.Hour;
        return cbox.ToHtmlString();
      }
    }

    private static string TimeMinute
    {
      get
      {
        DateTime now = DateTime.Now;

        cHtmlSelect cbox = new cHtmlSelect("TimeMinute", "1");
        cbox.Title = cLanguage.t("wb_datetime.Minute");
        cHtmlOption opt = new cHtmlOption();
        for (int i = 0; i < 60; i++)
        {
          opt.Text = i.ToString("00");
          opt.Value = i.ToString("00");
          opt.selected = opt.IsSelected(now.Minute.ToString("00"), opt.Value);
          cbox.AddOption(opt.ToHtmlString());
        }
        // save current minute, needed later for validation and storage
        _displayedMinute = now.Minute;
        return cbox.ToHtmlString();
      }
    }

    private static string DateFormat
    {
      get
      {
        return cLanguage.t("wb_system_datetime.DateFormat");
      }
    }

    public static string TimeFormat
    {
      get
      {
        return cLanguage.t("wb_system_datetime.TimeFormat");
      }
    }
    #endregion

    #region public statics
    public static DateTime DisplayedDateTime
    {
      get
      {
        // Seconds are always 0. The other parts come from the values last rendered, or from type
        // initialization if no form has been built yet.
        return new DateTime(_displayedYear, _displayedMonth, _displayedDay, _displayedHour, _displayedMinute, 0);
      }
    }

    public static string TimeZone
    {
      get
      {
        // Lists every entry of cTimeZones.AvailableTimeZones with its display name as text and its
        // key as value. The option whose key equals the stored time-zone string is marked
        // selected.
        string timezone = cWebExchange.GetTimezone();
        cHtmlSelect cbox = new cHtmlSelect("TimeZone", "1");
        cHtmlOption opt = new cHtmlOption();
        foreach (cTimeZoneInformationEx item in cTimeZones.AvailableTimeZones)
        {
          opt.Text = item.DisplayName;
          opt.Value = item.Key;
          opt.selected = opt.IsSelected(timezone, opt.Value);
          cbox.AddOption(opt.ToHtmlString());
        }
        return cbox.ToHtmlString();
      }

      set
      {
        // The value is a time-zone key. It is passed on together with the name that GetNameFromKey
        // derives from it.
        cWebExchange.SetTimezone(cTimeZones.GetNameFromKey(value), value);
      }
    }
    #endregion

    protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
    {
      _metaTags["wb_system_datetime.Form"] = Form;
      _metaTags["wb_system_datetime.lblCaption"] = cLanguage.t("wb_system_datetime.lblCaption");
      _metaTags["wb_system_datetime.ButtonSave"] = ButtonSave;
      _metaTags["wb_system_datetime.ButtonCancel"] = ButtonCancel;
      _metaTags["wb_system_datetime.lblLocalDateTime"] = cLanguage.t("wb_system_datetime.lblLocalDateTime");
      _metaTags["wb_system_datetime.CurrentDateTime"] = CurrentDateTime;
      _metaTags["Yes"] = cLanguage.t("Yes");
      _metaTags["No"] = cLanguage.t("No");
      _metaTags["wb_system_datetime.lblObserveDaylightSaving"] = cLanguage.t("wb_system_datetime.lblObserveDaylightSaving");
      _metaTags["wb_system_datetime.RadioButtonObserveDaylightSavingOn"] = RadioButtonObserveDaylightSavingOn;
      _metaTags["wb_system_datetime.RadioButtonObserveDaylightSavingOff"] = RadioButtonObserveDaylightSavingOff;
      _metaTags["wb_system_datetime.lblDateToSet"] = cLanguage.t("wb_system_datetime.lblDateToSet");
      // Each select property reads DateTime.Now on its own, so the date and time parts can come
      // from slightly different instants.
      _metaTags["wb_system_datetime.DateYear"] = DateYear;
      _metaTags["wb_system_datetime.DateMonth"] = DateMonth;
      _metaTags["wb_system_datetime.DateDay"] = DateDay;
      _metaTags["wb_system_datetime.DateFormat"] = DateFormat;
      _metaTags["wb_system_datetime.lblTimeToSet"] = cLanguage.t("wb_system_datetime.lblTimeToSet");
      _metaTags["wb_system_datetime.TimeHour"] = TimeHour;
      _metaTags["wb_system_datetime.TimeMinute"] = TimeMinute;
      _metaTags["wb_system_datetime.TimeFormat"] = TimeFormat;
      _metaTags["wb_system_datetime.lblTimezone"] = cLanguage.t("wb_system_datetime.lblTimezone");
      _metaTags["wb_system_datetime.Timezone"] = TimeZone;
    }

    protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
    {
      try
      {
        // user presses the save button
        if (cAsp.GetPostValue(null, "BSave") != null)
        {
          TimeZone = cAsp.GetPostValue(TimeZone, "TimeZone");
          cWebExchange.StoreConfig();
        }
      }
      catch (Exception e)
      {
        // Failures are reported with the context name and the exception message and do not
        // propagate to the caller.
        cWebExchange.Exception("cSystemDateTime.ProcessPostData", e.Message);
      }
      finally
      {
        // Runs on success and failure alike, so this request's posted values never carry over into
        // the next request of the session.
        cSession.PostData.Clear();
      }
    }
  }
}
