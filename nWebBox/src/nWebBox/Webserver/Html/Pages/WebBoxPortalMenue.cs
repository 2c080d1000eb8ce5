/*
 * Builds the three-row tab menu for the WebBox upload settings page and returns it through
 * menueTable. Rows 0 and 1 follow the other WebBox menus, except that Recording, Events and Info
 * are passed "gray". Row 2 lists the settings sub-pages: the Modem tab appears only when
 * cWebExchange.ModemInstalled is true, and the Upload tab gets the extra true argument.
 */
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Menue for WebBox
	/// </summary>
	public class WebBoxPortalMenue : WebMenue
	{
		/// <summary>
		/// TabbedMenue for Settings
		/// </summary>
		protected override string menueTable
		{
			get
			{
				int column;
				//Create Menue
				DynMenue menue = new DynMenue(cLanguage.t("wb_portal.Location"));
				//1st Row
				menue[0,menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty,
					"home_frameset.htm", 
					"mainFrame", 
					cLanguage.t("Menue.Home")).ToHtmlString());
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
					cLanguage.t("Menue.WebBox.Settings")).ToHtmlString(),true);
				menue[1,menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_recording_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Recording")).ToHtmlString(),"gray");
				menue[1,menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_eventlog_fs.htm", 
					"mainFrame", 
					cLanguage.t("Menue.WebBox.Events")).ToHtmlString(),"gray");
				menue[1,menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_info_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Info")).ToHtmlString(),"gray");

				//3rd Row

				//If no modem is installed shift tabs 1 to right
				column = nWebExchange.cWebExchange.ModemInstalled ? menue.HomeCol -1 : menue.HomeCol;


				// With a modem, row 2 runs from HomeCol - 1 to HomeCol + 3 (System, Network,
				// Modem, Upload, Security); without one, it runs from HomeCol to HomeCol + 3 with
				// four tabs. Either way, the last tab lines up with Info in row 1.
				menue[2,column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_system_fs.htm", 
					"mainFrame", 
					cLanguage.t("Menue.WebBox.Settings.System")).ToHtmlString());
				// The pre-increment moves column before each assignment, so the tabs fill
				// consecutive cells and none overwrites another.
				menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_network_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Settings.Network")).ToHtmlString());
				if (nWebExchange.cWebExchange.ModemInstalled)
				{
					menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
						"wb_modem_fs.htm", 
						"mainFrame", 
						cLanguage.t("Menue.WebBox.Settings.Modem")).ToHtmlString());
				}
				menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_portal_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Settings.Upload")).ToHtmlString(),true);
				menue[2,++column] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, 
					"wb_security_fs.htm", 
					"mainFrame",
					cLanguage.t("Menue.WebBox.Settings.Security")).ToHtmlString());

				return menue.MenueTable;
			}
		}
	}
}
