/*
 * Builds the navigation table for the test-channels page as a grid of links in three rows, with
 * column positions offset from the menu's HomeCol.
 */
using nWebBox.Webserver.Session;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.CompactListener;
using nSecurity;
using nWebExchange;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Summary description for PlantDevicesTestChannelsMenue.
	/// </summary>
	public class PlantDevicesTestChannelsMenue: WebMenue {
		#region Properties
		protected override string menueTable {
			get {
				DynMenue Menue = new DynMenue(cLanguage.t("plant_testchannels.Location"));
				

				// Row 0 holds the top-level entries. The WebBox entry gets the "gray" argument,
				// while the Plant entry gets the true argument that row 1's Devices entry and the
				// test-channels entry also receive.
				Menue[0, Menue.HomeCol+0]	= new DynMenue.MenueItem(new cHtmlLink(string.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());
				Menue[0, Menue.HomeCol+1]	= new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString(), "gray");
				// Both the Plant link and the Devices link carry the WebBox device key as the
				// DevKey query parameter to plant_devices_frameset.htm.
				Menue[0, Menue.HomeCol+2]	= new DynMenue.MenueItem(new cHtmlLink(
					string.Empty,
					string.Format("plant_devices_frameset.htm?DevKey={0}", nWebExchange.PlantControl.WebBoxDevKey), 
					"mainFrame", 
					cLanguage.t("Menue.Plant")).ToHtmlString(),
					true
					);
				Menue[1, Menue.HomeCol+1]	= new DynMenue.MenueItem(new cHtmlLink(
					string.Empty,
					string.Format("plant_devices_frameset.htm?DevKey={0}", nWebExchange.PlantControl.WebBoxDevKey), 
					"mainFrame", 
					cLanguage.t("Menue.Plant.Devices")).ToHtmlString(),
					true
					);
				Menue[1, Menue.HomeCol+2]	= new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_detection_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Detection")).ToHtmlString(), "gray");
				Menue[1, Menue.HomeCol+3]	= new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_settings_fs.htm", "mainFrame", cLanguage.t("Menue.Plant.Settings")).ToHtmlString(), "gray");
				// Row 2 lists the device subpages. Its column HomeCol+1 stays empty unless the
				// access-level check below passes.
				Menue[2, Menue.HomeCol+2]	= new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_current_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.CurrentValues")).ToHtmlString());
				Menue[2, Menue.HomeCol+3]	= new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_parameter_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.Parameter")).ToHtmlString());
				//Menu item that is visible only for level power
				if(cWebExchange.AccessLevel >= AccessLevels.POWER) {
					// Added only when cWebExchange.AccessLevel compares at or above POWER, so
					// lower levels see row 2 without the test-channels link.
					Menue[2, Menue.HomeCol+1]	= new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_testchannels_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.TestChannels")).ToHtmlString(),
						true
						);
				}

				return Menue.MenueTable;
			}
		}
		#endregion
	}
}
