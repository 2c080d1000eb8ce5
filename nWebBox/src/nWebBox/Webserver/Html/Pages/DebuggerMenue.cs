/*
 * Builds the debugger page menu as one row of three links, Home, WebBox and Plant, each opened in
 * mainFrame, and returns the rendered table.
 */
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Culture;

namespace nWebBox.Webserver.Html.Pages
{
    /// <summary>
    /// Debugger Menu
    /// </summary>
    public class DebuggerMenue : WebMenue
    {
        protected override string menueTable
        {
            get
            {
                // The menu title comes from the language key Menue.Debugger.
                Html.Menue.DynMenue menue = new Html.Menue.DynMenue(cLanguage.t("Menue.Debugger"));

                // first line
                menue[0, menue.HomeCol] = new Html.Menue.DynMenue.MenueItem(
                    new cHtmlLink("", "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString()
                    );

                menue[0, menue.HomeCol + 1] = new Html.Menue.DynMenue.MenueItem(
                    new cHtmlLink("", "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString()
                    );

                // The plant link passes the WebBox device key as DevKey to the devices frameset.
                menue[0, menue.HomeCol + 2] = new Html.Menue.DynMenue.MenueItem(
                    new cHtmlLink("", "plant_devices_frameset.htm" + "?DevKey=" + nWebExchange.PlantControl.WebBoxDevKey, "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString()
                    );

                return menue.MenueTable;
            }
        }
    }
}
