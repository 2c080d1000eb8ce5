/*
 * Builds the home page menu table, titled with the localized location text. Users above the
 * WebBisPeerUser level get links in row 0 that open pages in mainFrame. Other users get the menu
 * without items.
 */
using nWebBox.Webserver;
using nWebBox.Webserver.Html.Menue;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.CompactListener;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
    public class HomeMenue : WebMenue
    {
        protected override string menueTable
        {
            get
            {
                DynMenue dynMenue = new DynMenue(cLanguage.t("home.Location")); 

                // Only login levels above WebBisPeerUser see links; the comparison is strict, so
                // WebBisPeerUser itself does not.
                if (cSession.PeerManager.LoginLevel > nSecurity.AccessLevels.WebBisPeerUser)
                {
                    // Home, WebBox settings and plant devices fill three adjacent columns starting
                    // at HomeCol; only Home is marked true.
                    dynMenue[0, dynMenue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString(), true);

                    dynMenue[0, dynMenue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString());

                    // The plant link passes the WebBox device key as the DevKey query value.
                    dynMenue[0, dynMenue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink(string.Empty, string.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey), "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString());
                }

                return dynMenue.MenueTable;
            }
        }
    }
}
