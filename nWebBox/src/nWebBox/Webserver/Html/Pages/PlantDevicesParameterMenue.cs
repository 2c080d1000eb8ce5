
/*
 * Builds the navigation menu shown on the plant device parameter page. A DynMenue grid is filled
 * by row and by column offset from HomeCol, and every cell holds an HTML link aimed at the frame
 * named mainFrame. Both the Devices and the Plant links pass the WebBox device key as a DevKey
 * query parameter. The property builds a fresh menu on every read, so the access-level check runs
 * again each time.
 */
using nTools;

using nHardware;

using nFileManager;

using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
    public class PlantDevicesParameterMenue : WebMenue
    {
        protected override string menueTable
        {
            get
            {
                // The menu's title is the localized text for the parameter page location.
                DynMenue menue = new DynMenue(cLanguage.t("plant_parameter.Location"));

                menue[0, menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());

                menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString(), "gray");
                menue[1, menue.HomeCol + 1] =
                new DynMenue.MenueItem(new cHtmlLink(string.Empty, string.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey),
                                                     "mainFrame", cLanguage.t("Menue.Plant.Devices")).ToHtmlString(), true);
                menue[2, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_current_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.CurrentValues")).ToHtmlString());
                menue[2, menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_parameter_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.Parameter")).ToHtmlString(), true);
                // The test channels entry appears only for SERVICE access or higher. It takes row
                // 2 at HomeCol+1, before current values at HomeCol+2 and parameters at HomeCol+3.
                if (cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE)
                {
                    menue[2, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_testchannels_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Devices.TestChannels")).ToHtmlString());
                }

                menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, string.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey),
                                                                                   "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString(), true);
                menue[1, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_detection_frameset.htm", "mainFrame", cLanguage.t("Menue.Plant.Detection")).ToHtmlString(), "gray");
                menue[1, menue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "plant_settings_fs.htm", "mainFrame", cLanguage.t("Menue.Plant.Settings")).ToHtmlString(), "gray");

                // The table text is produced from the grid after all cells are set, so any cell
                // added later in this getter would also appear.
                return menue.MenueTable;
            }
        }
    }
}
