/*
 * Builds the same two-row plant navigation as the detection menu. It differs only in the devices
 * page's location text and in passing true to Devices instead of Detection in row 1.
 */
using System;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Menue of the plant page devices: Plant and Devices are marked.
	/// </summary>
	public class PlantDevicesMenue : WebMenue
	{
		protected override string menueTable
		{
			get
			{
				DynMenue menue = new DynMenue(cLanguage.t("plant_devices_devfrm.Location"));

				// Row 0 entries sit at HomeCol, HomeCol + 1 and HomeCol + 2, while row 1 starts
				// one column to the right of Home.
				menue[0, menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());
				menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString(), "gray");
				menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, String.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey), "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString(), true);

				// Passing true here marks Devices as the current sub-page; the link uses
				// PlantControl.WebBoxDevKey, just as the Plant entry above does.
				menue[1, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, String.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey), "mainFrame", cLanguage.t("Menue.Plant.Devices")).ToHtmlString(), true);
				// Detection and Settings get "gray", the same argument given to the other unmarked
				// entries.
				menue[1, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "plant_detection_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Detection")).ToHtmlString(), "gray");
				menue[1, menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(String.Empty, "plant_settings_fs.htm", "mainFrame", cLanguage.t("Menue.Plant.Settings")).ToHtmlString(), "gray");

				return menue.MenueTable;
			}
		}
	}
}
