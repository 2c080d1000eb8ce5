/*
 * Builds the two-row tab menu for the WebBox recording pages and returns it as a table string
 * through the overridden menueTable property. Each tab is an HTML link that loads its page into
 * "mainFrame" with a translated caption. The WebBox tab in row 0 and the Recording tab in row 1
 * get an extra true argument, and the Plant tab gets "gray".
 */
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Menue for WebBox
	/// </summary>
	public class WB_RecordingMenue : WebMenue
	{
		/// <summary>
		/// TabbedMenue
		/// </summary>
		protected override string menueTable
		{
			get
			{
				//Create Menue
				DynMenue menue = new DynMenue(cLanguage.t("wb_recording.Location"));
				//1st Row
				menue[0,menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty,
					"home_frameset.htm", 
					"mainFrame", 
					cLanguage.t("Menue.Home")).ToHtmlString());
				// Every column is an offset from menue.HomeCol, so the tabs keep their relative
				// order wherever HomeCol lies.
				menue[0,menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty,
					"wb_settings_fs.htm", 
					"mainFrame", 
					cLanguage.t("Menue.WebBox")).ToHtmlString(),true);

				//Plant device menue is shown grayed
				menue[0,menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"plant_devices_frameset.htm?DevKey=" + nWebExchange.PlantControl.WebBoxDevKey,
                    "mainFrame",
					cLanguage.t("Menue.Plant")).ToHtmlString(),"gray");

				//2nd Row
				menue[1,menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_settings_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Settings")).ToHtmlString());
				// This is the only tab in row 1 given the extra true argument, matching the WebBox
				// tab above it in row 0.
				menue[1,menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty,
					"wb_recording_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Recording")).ToHtmlString(),true);

				menue[1,menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_eventlog_fs.htm", 
					"mainFrame", 
					cLanguage.t("Menue.WebBox.Events")).ToHtmlString());
				// Row 1 fills four cells, HomeCol to HomeCol + 3, while row 0 stops at HomeCol +
				// 2.
				menue[1,menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_info_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Info")).ToHtmlString());

				return menue.MenueTable;
			}
		}
	}
}
