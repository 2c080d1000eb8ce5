/*
 * Renders the WebBox system settings page and handles its form posts. ReplaceFields fills the
 * template's meta tags with translated labels, submit and reset buttons, a language dropdown, an
 * operator name text box, the current date and time, and the local time zone name. ProcessPostData
 * stores the operator name when "BSave" is posted. When "BSaveDateTime" is posted, it sets
 * daylight-saving observance and the time zone, stores the configuration, and sets the local clock
 * if the posted time differs from the displayed time by more than a second. Session post data is
 * cleared after either path.
 */
using System;
using System.Text;

using nDataBase;
using nWebBox.Configuration;
using nWebBox.Webserver;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Pages;
using nWebBox.Webserver.Html.Menue;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;
using nWebExchange;
using nWebBox.Configuration.TimeZone;


namespace nWebBox.Webserver.Html.Pages
{	
	/// <summary>
	///		Show settings page for webbox.
	/// </summary>
	public class WB_System : WebPage
	{
		/// <summary>
		/// Form beginning;
		/// </summary>
		private static string Form
		{
			get
			{
				// The form posts to the date/time frameset page and loads the response into
				// mainFrame.
				cHtmlFormOpener formOpener = new cHtmlFormOpener(string.Empty, "post", "wb_datetime_fs.htm", "mainFrame");
				return formOpener.ToHtmlString();
			}
		}

		/// <summary>
		///		Command button for setting date and time
		/// </summary>
		private static string ButtonSetDateTime
		{
			get
			{
				cHtmlInput button = new cHtmlInput("BSetDateTime", "submit");
				button.Value = nWebBox.Webserver.Culture.cLanguage.t("wb_system.ButtonSetDateTime");
				return button.ToHtmlString();
			}
		}

		private static string ButtonSave
		{
			get
			{
				cHtmlInput button = new cHtmlInput("BSave", "submit");
				button.Value = nWebBox.Webserver.Culture.cLanguage.t("Buttons.Save");
				return button.ToHtmlString();
			}
		}
		private static string ButtonCancel
		{
			get
			{
				// As a reset button, Cancel restores the form's initial values in the browser and
				// sends no post.
				cHtmlInput button = new cHtmlInput("BCancel");
				button.Type = "reset";
				button.Value = nWebBox.Webserver.Culture.cLanguage.t("Buttons.Cancel");
				return button.ToHtmlString();
			}
		}

		/// <summary>
		/// Language menue
		/// </summary>
		public static string Language
		{
			get
			{
				string activeLanguage = nWebExchange.cWebExchange.Language;
				cHtmlSelect langMenue = new cHtmlSelect("Language", "1");
				// One option object is reused for every language; each pass overwrites Text, Value
				// and selected before its HTML string is added to the menu.
				cHtmlOption langOption = new cHtmlOption();
				if (nWebBox.Webserver.Culture.cLanguage.AvailableLanguages != null)
				{
					foreach (nWebBox.Webserver.Culture.cLanguage.LanguageInfo li
						in  nWebBox.Webserver.Culture.cLanguage.AvailableLanguages)
					{
						langOption.Text = li.Name;
						langOption.Value = li.IsoLetterCode;
						langOption.selected = langOption.IsSelected(activeLanguage, langOption.Value);
						langMenue.AddOption(langOption.ToHtmlString());
					}
				}
				else
				{
					// With no language list, a single placeholder option uses its text as its
					// value, so submitting it posts that same text.
					langOption.Text = "No Language File";
					langOption.Value = langOption.Text;
					langMenue.AddOption(langOption.ToHtmlString());
				}
				return langMenue.ToHtmlString();
			}
		}

		private static string OperatorName
		{
			get
			{
				// The text box is prefilled with the stored operator name; the setter only writes
				// back to cWebExchange, and storing the configuration is done separately in
				// ProcessPostData.
				string operatorName = nWebExchange.cWebExchange.NS_Operator;
				cHtmlInput txtOperator = new cHtmlInput("OperatorName");
				txtOperator.Type = "text";
				txtOperator.Value = operatorName;
				return txtOperator.ToHtmlString();
			}
			set
			{
				nWebExchange.cWebExchange.NS_Operator = value;
			}
		}

		private static string Date
		{
			get
			{
				return nWebExchange.Format.DateTimeToLongDateString(DateTime.Now);
			}
		}

		private static string Time
		{
			get
			{
				return nWebExchange.Format.DateTimeToLongTimeString(DateTime.Now);
			}
		}

		/// <summary>
		/// Perform local replacements on the page
		/// </summary>
		/// <param name="template"></param>
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			_metaTags["wb_system.Form"]					= Form;
 			_metaTags["wb_system.lblCaption"]			= cLanguage.t("wb_system.lblCaption");
			_metaTags["wb_system.lblDateTimeTimezone"]	= cLanguage.t("wb_system.lblDateTimeTimezone");
			_metaTags["wb_system.ButtonSave"]			= ButtonSave;
			_metaTags["wb_system.ButtonCancel"]			= ButtonCancel;
			_metaTags["wb_system.lblLanguage"]			= cLanguage.t("wb_system.lblLanguage");
			_metaTags["wb_system.Language"]				= Language;
			_metaTags["wb_system.lblOperatorname"]		= cLanguage.t("wb_system.lblOperatorname");
			_metaTags["wb_system.Operator"]				= OperatorName;
			_metaTags["wb_system.Date"]					= Date;
			_metaTags["wb_system.Time"]					= Time;
			_metaTags["wb_system.ButtonSetDateTime"]	= ButtonSetDateTime;
			_metaTags["wb_system.Timezone"]				= cTime.LocalTimezoneName;
		}

		/// <summary>
		/// Process data transferred by post
		/// </summary>
		/// <param name="httpReq"></param>
		protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
		{
			try
			{
				// The first argument serves as the fallback value, so a null fallback lets a
				// button's presence be tested by comparing the result with null.
				if (cAsp.GetPostValue(null,"BSave") != null)
				{
					//Get Operatorname from page
					OperatorName = cAsp.GetPostValue(cWebExchange.NS_Operator,"OperatorName");
					cWebExchange.StoreConfig();
				}
				if (cAsp.GetPostValue(null,"BSaveDateTime") != null)
				{
					//Time is oberserved if on
					if (cAsp.GetPostValue("off","RadioButtonObserveDaylightSaving") == "on")
					{
						// The radio value falls back to "off", so observance is turned on only
						// when the posted value is exactly "on".
						cWebExchange.ObserveDaylightSaving = true;
					}
					else
					{
						cWebExchange.ObserveDaylightSaving = false;
					}
					//Get date from page
					int day		= 1;
					int month	= 1;
					int year	= 2005;
					int hour	= 0;
					int minute	= 0;

					// Each missing field falls back to the matching part of the current date or
					// time; a non-numeric value makes Int32.Parse throw into the catch, so the
					// time zone and clock stay unchanged, although the daylight-saving flag above
					// is already set.
					day		= Int32.Parse(cAsp.GetPostValue(DateTime.Now.Day.ToString(),"DateDay"));
					month	= Int32.Parse(cAsp.GetPostValue(DateTime.Now.Month.ToString(),"DateMonth"));
					year	= Int32.Parse(cAsp.GetPostValue(DateTime.Now.Year.ToString(),"DateYear"));
					hour	=Int32.Parse(cAsp.GetPostValue(DateTime.Now.Hour.ToString(),"TimeHour"));
					minute	=Int32.Parse(cAsp.GetPostValue(DateTime.Now.Minute.ToString(),"TimeMinute"));
					// A missing time zone falls back to the one cWebExchange.GetTimezone returns.
					string timezone	=cAsp.GetPostValue(cWebExchange.GetTimezone(),"TimeZone");
					//Set local time
					nWebBox.Configuration.TimeZone.cTimeZones.SetLocalTimezone(timezone);
					//The Webpage displays the new local time when the page is refreshed
					//the timezone does hold the time zone for this process
					WB_DateTime.TimeZone = timezone;
					// The configuration is stored before the DateTime is built, so the time zone
					// and daylight-saving choice persist even if the posted date is rejected
					// below.
					cWebExchange.StoreConfig();
					// Seconds are always 0 here; an impossible date such as day 31 of month 2
					// makes this constructor throw, which ends in the catch.
					DateTime d = new DateTime(year,month,day,hour,minute,0);
					TimeSpan diff = WB_DateTime.DisplayedDateTime - d;
					// Example: if the displayed time is 10:15:30 and 10:15 is posted, diff is 30
					// seconds, which is over 1, so the clock is set to 10:15:00; only a difference
					// within one second either way leaves the clock alone.
					if ((diff.TotalSeconds > 1) || (diff.TotalSeconds < -1))
					{
						//update local time
						cTime.LocalTime = d;
					}
				}
			}
			catch(Exception e)
			{
				// Errors are reported through cWebExchange.Exception under the
				// "cSystem.ProcessPostData" tag and are not passed on to the caller.
				cWebExchange.Exception("cSystem.ProcessPostData", e.Message);
			}
			finally
			{
				// Running in finally clears the session's post data after success and failure
				// alike, so these values do not carry over into a later post.
				cSession.PostData.Clear();
			}
		}
	}
}
