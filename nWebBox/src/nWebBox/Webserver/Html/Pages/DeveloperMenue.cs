using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
    /// <summary>
    /// Menu of the developer page with only the top row: Home, WebBox and Plant.
    /// </summary>
    public class DeveloperMenue : WebMenue
    {
        protected override string menueTable
        {
            get
            {
                // The developer entry of the menus is not translated either.
                DynMenue menue = new DynMenue("Developer");
                menue[0, menue.HomeCol] = new DynMenue.MenueItem(new cHtmlLink("", "home_frameset.htm", "mainFrame", cLanguage.t("Menue.Home")).ToHtmlString());
                menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(new cHtmlLink("", "wb_settings_fs.htm", "mainFrame", cLanguage.t("Menue.WebBox")).ToHtmlString());
                menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(new cHtmlLink("", "plant_devices_frameset.htm?DevKey=" + nWebExchange.PlantControl.WebBoxDevKey, "mainFrame", cLanguage.t("Menue.Plant")).ToHtmlString());
                return menue.MenueTable;
            }
        }
    }
}
