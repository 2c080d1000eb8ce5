/*
 * Builds the two-row navigation menu for the event log page. Row 0 links Home, WebBox and Plant,
 * and row 1 links the WebBox subpages Settings, Recording, Events and Info. Each entry is a
 * localized link that targets the mainFrame frame, placed at a column offset from menue.HomeCol.
 */
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Menue of the event log page: WebBox and Events are marked.
	/// </summary>
	public class WebBoxEventLogMenue : WebMenue
	{
		protected override string menueTable
		{
			get
			{
				DynMenue menue = new DynMenue(cLanguage.t("wb_eventlog.Location"));
				menue[0, menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());
				menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString(), true);
				// The Plant link passes the WebBox device key in the DevKey query value and is
				// given the "gray" option.
				menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, string.Format("plant_devices_frameset.htm?DevKey={0}", nWebExchange.PlantControl.WebBoxDevKey), "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString(), "gray");

				menue[1, menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings")).ToHtmlString());
				menue[1, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_recording_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Recording")).ToHtmlString());
				menue[1, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_eventlog_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Events")).ToHtmlString(), true);
				menue[1, menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_info_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Info")).ToHtmlString());
				return menue.MenueTable;
			}
		}
	}
}
