/*
 * Builds the service menu as a DynMenue table whose first row holds three links, all opening in
 * mainFrame: home, WebBox settings and the plant devices frameset.
 */
using System;
using nWebExchange;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;
using nWebBox.Configuration;
using nWebBox.Webserver.Html.Menue;

namespace nWebBox.Webserver.Html.Pages
{
  public class ServiceMenue : WebMenue
  {
    #region private ReadOnlyProperties
    protected override string menueTable
    {
      get
      {
        DynMenue menue = new DynMenue(cLanguage.t("service.Location"));
        // Items fill row 0 from HomeCol rightward, so the three links sit in consecutive columns.
        menue[0, menue.HomeCol] =
          new DynMenue.MenueItem(new cHtmlLink(String.Empty, 
            "home_frameset.htm", 
            "mainFrame", 
            cLanguage.t("Menue.Home")).ToHtmlString());
        menue[0, menue.HomeCol + 1] =
          new DynMenue.MenueItem(new cHtmlLink(String.Empty, 
            "wb_settings_fs.htm", 
            "mainFrame", 
            cLanguage.t("Menue.WebBox")).ToHtmlString());
        // The plant link passes the WebBox device key as the DevKey query parameter.
        menue[0, menue.HomeCol + 2] =
          new DynMenue.MenueItem(new cHtmlLink(String.Empty, 
            String.Format("plant_devices_frameset.htm?DevKey={0}", nWebExchange.PlantControl.WebBoxDevKey), 
            "mainFrame",
            cLanguage.t("Menue.Plant")).ToHtmlString());   
        return menue.MenueTable;
      }
    }
    #endregion
  }
}
