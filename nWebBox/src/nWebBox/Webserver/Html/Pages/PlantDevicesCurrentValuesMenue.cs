/*
 * Builds the navigation menu for the current values page of a plant device. Rows 0 and 1 give the
 * same Home, WebBox and Plant links and the same plant sub-entries as the other plant menus. Row 2
 * offers the per-device pages, current values and parameters, and adds a test channels entry only
 * for users at SERVICE level or above. Every link opens in mainFrame, and the finished grid is
 * returned as the menu table HTML.
 */
namespace nWebBox.Webserver.Html.Pages
{
	using System;
	using nWebBox.Webserver.Html.Pages;
	using nWebBox.Webserver.Culture;
	using nWebBox.Webserver.Configuration;
	using nWebBox.Webserver.Html;
	using nWebBox.Webserver.Html.Menue;
	using nWebBox.Webserver.Session;
	using ePermissionLevel = nSecurity.AccessLevels;
	using nWebBox.DeviceProfiles;
    using nWebExchange;

	public class PlantDevicesCurrentValuesMenue : WebMenue
	{
		protected override string menueTable
		{
			get
			{
				DynMenue menue = new DynMenue( cLanguage.t("plant_current_values.Location") );

                // Column positions are counted from menue.HomeCol. Both the Plant and Devices
                // links target PlantControl.WebBoxDevKey.
                menue[0, menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());
                menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString(),"gray");
                menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, String.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey), "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString(), true);

                menue[1, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, String.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey), "mainFrame", cLanguage.t("Menue.Plant.Devices")).ToHtmlString(), true);
                menue[1, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "plant_detection_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Detection")).ToHtmlString(),"gray");
                menue[1, menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "plant_settings_fs.htm", "mainFrame", cLanguage.t("Menue.Plant.Settings")).ToHtmlString(), "gray");

                // The current values entry at HomeCol+2 is created with the true flag, as the
                // Plant and Devices entries are. The parameter entry after it uses the constructor
                // without extra arguments.
                menue[2, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "plant_current_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.CurrentValues")).ToHtmlString(), true);
                menue[2, menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "plant_parameter_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.Parameter")).ToHtmlString());

				// Test channels take column HomeCol+1, to the left of current values. Below
				// SERVICE level that cell stays empty and row 2 starts at HomeCol+2.
				if ( cWebExchange.AccessLevel >= ePermissionLevel.SERVICE )
				{
					menue[2, menue.HomeCol+1] = new DynMenue.MenueItem( new cHtmlLink( String.Empty, "plant_testchannels_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.TestChannels") ).ToHtmlString() );
				}

				return menue.MenueTable;
			}
		}
	}
}
