/*
 * Builds the navigation menu shown with the WebBox information page. A DynMenue grid is filled
 * from its HomeCol onward: row 0 holds the top-level Home, WebBox and Plant links, and row 1 holds
 * the WebBox sub-pages. The rendered table is returned for WebMenue to insert into the template.
 */
using nWebBox;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
    public class WebBoxSystemInfoMenue : WebMenue
    {
        protected override string menueTable
        {
            get
            {
                // The menu caption is the translated text for wb_info.Location.
                DynMenue itemMenue = new DynMenue(Culture.cLanguage.t("wb_info.Location"));
                itemMenue[0, itemMenue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "home_frameset.htm", "mainFrame", Culture.cLanguage.t("Menue.Home")).ToHtmlString());
                itemMenue[0, itemMenue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", Culture.cLanguage.t("Menue.WebBox")).ToHtmlString(), true);
                // The Plant link passes the WebBox device key as the DevKey query parameter; key
                // 5, for example, gives plant_devices_frameset.htm?DevKey=5.
                itemMenue[0, itemMenue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, string.Format("plant_devices_frameset.htm?DevKey={0}", nWebExchange.PlantControl.WebBoxDevKey), "mainFrame", Culture.cLanguage.t("Menue.Plant")).ToHtmlString(), "gray");

                // Row 1 uses the same column offsets as row 0, starting at HomeCol, and every link
                // targets the mainFrame frame.
                itemMenue[1, itemMenue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", Culture.cLanguage.t("Menue.WebBox.Settings")).ToHtmlString());
                itemMenue[1, itemMenue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_recording_fs.htm", "mainFrame", Culture.cLanguage.t("Menue.WebBox.Recording")).ToHtmlString());
                itemMenue[1, itemMenue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_eventlog_fs.htm", "mainFrame", Culture.cLanguage.t("Menue.WebBox.Events")).ToHtmlString());
                itemMenue[1, itemMenue.HomeCol + 3] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_info_fs.htm", "mainFrame", Culture.cLanguage.t("Menue.WebBox.Info")).ToHtmlString(), true);
                return itemMenue.MenueTable;
            }
        }
    }
}
