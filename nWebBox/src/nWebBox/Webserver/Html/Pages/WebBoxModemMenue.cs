/*
 * Builds the three-row navigation menu for the WebBox modem settings page. The first row holds the
 * main sections, the second the WebBox sub-pages and the third the WebBox settings pages. Each
 * entry is a localized link targeting mainFrame. Columns are offsets from the menu's HomeCol, and
 * the finished table comes from DynMenue.MenueTable.
 */
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;
using nWebExchange;
using static nWebExchange.PlantControl;

namespace nWebBox.Webserver.Html.Pages
{
	public class WebBoxModemMenue : WebMenue
	{
	    protected override string menueTable
	    {
			get
			{
				// build the menu
				DynMenue menu = new DynMenue(cLanguage.t("wb_modem.Location"));

				// first row, only main menus
				menu[0, menu.HomeCol]		= new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());
			
				// The true flag is set on exactly three entries, WebBox, Settings and Modem, which
				// form the chain leading to this page; the other entries take "gray" or no extra
				// argument.
				menu[0, menu.HomeCol + 1]	= new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString(),
					true);
				
				// The plant link passes the WebBox device key as DevKey in its query string.
				menu[0, menu.HomeCol + 2]	= new DynMenue.MenueItem(
					new cHtmlLink(string.Empty,string.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey), "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString(),
					"gray");
				
				// second row, containing submenus for this device
				menu[1, menu.HomeCol]		= new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings")).ToHtmlString(),
					true);
				menu[1, menu.HomeCol + 1]	= new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_recording_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Recording")).ToHtmlString(),
					"gray");
				menu[1, menu.HomeCol + 2]	= new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_eventlog_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Events")).ToHtmlString(),
					"gray");	
				menu[1, menu.HomeCol + 3]	= new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_info_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Info")).ToHtmlString(),
					"gray");

				// third row, for sub sub menu items
				menu[2, menu.HomeCol - 1] = new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_system_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.System")).ToHtmlString());

				menu[2, menu.HomeCol]	  = new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_network_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Network")).ToHtmlString());
				menu[2, menu.HomeCol + 1] = new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_modem_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Modem")).ToHtmlString(),
					true);
				menu[2, menu.HomeCol + 2] = new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_portal_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Upload")).ToHtmlString());
				menu[2, menu.HomeCol + 3] = new DynMenue.MenueItem(
					new cHtmlLink(string.Empty, "wb_security_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox.Settings.Security")).ToHtmlString());
			
				return menu.MenueTable;
			}
	    }
	}
}
