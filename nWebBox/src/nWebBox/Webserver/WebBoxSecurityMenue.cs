/*
 * Builds the three-row menu for the WebBox security settings. The top row holds Home, WebBox and
 * Plant, the second row the WebBox sections, and the third row the settings tabs, whose count and
 * start column depend on whether a modem is installed. Besides the link HTML, most items pass an
 * extra argument to MenueItem, either true or "gray".
 */
using System.Resources;

using RENMENO.Data.Odb.Types;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Menue;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.TreeView;
using nWebBox.Webserver.TreeView.Net;
using nWebExchange;
using nWebExchange.DataLogging;
using nWebBox.DeviceProfiles;
using nWbLogging;

namespace nWebBox.Webserver
{   
    namespace Html.Pages
    {
        /// <summary>
        /// Die Klasse 'WebBoxSecurityMenue' stellt das Menue für die WebBox-Seiten bereit,
        /// wenn die WebBox per Password geschützt ist.
        /// </summary>
        public class WebBoxSecurityMenue : WebMenue
        {
            protected override string menueTable
            {
                get
                {
                    // The menu title is the localized wb_security.Location text.
                    DynMenue menue = new DynMenue(cLanguage.t("wb_security.Location"));

                    /* ---------------------------- First Row-------------------------- */
                    menue[0, menue.HomeCol] = new DynMenue.MenueItem(
                               new cHtmlLink("", "home_frameset.htm",
                                "mainFrame", cLanguage.t("Menue.Home")).
                                ToHtmlString()
                             );

                    // WebBox here, Settings in the second row and Security in the third row pass
                    // true.
                    menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(
                               new cHtmlLink("", "wb_settings_fs.htm",
                                "mainFrame", cLanguage.t("Menue.WebBox")).
                                ToHtmlString(), true

                             );

                    // Plant, Recording, Events and Info pass "gray" instead.
                    menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(
                               new cHtmlLink("", "plant_devices_frameset.htm" + "?DevKey=" + nWebExchange.PlantControl.WebBoxDevKey,
                                "mainFrame", cLanguage.t("Menue.Plant")).
                                ToHtmlString(), "gray"
                             );

                    /* ----------------------- Second Row---------------------------- */
                    menue[1, menue.HomeCol] = new DynMenue.MenueItem(
                               new cHtmlLink("", "wb_settings_fs.htm",
                                "mainFrame", cLanguage.t("Menue.WebBox.Settings")).
                                ToHtmlString(), true
                             );


                    menue[1, menue.HomeCol + 1] = new DynMenue.MenueItem(
                               new cHtmlLink("", "wb_recording_fs.htm",
                                "mainFrame", cLanguage.t("Menue.WebBox.Recording")).
                                ToHtmlString(), "gray"
                             );

                    menue[1, menue.HomeCol + 2] = new DynMenue.MenueItem(
                               new cHtmlLink("", "wb_eventlog_fs.htm", "mainFrame",
                                              cLanguage.t("Menue.WebBox.Events")).
                                              ToHtmlString(), "gray"
                             );

                    menue[1, menue.HomeCol + 3] = new DynMenue.MenueItem(
                               new cHtmlLink("", "wb_info_fs.htm",
                                "mainFrame", cLanguage.t("Menue.WebBox.Info")).
                                ToHtmlString(), "gray"
                             );
                    
                    /* ------------------------- Third Row-------------------------- */                                
              
                    int tabCol = (cWebExchange.ModemInstalled) ? menue.HomeCol - 1 : menue.HomeCol;
                    
                    // tabCol starts one column left of HomeCol when a modem is installed, so the
                    // five tabs reach one column further left. For example, with HomeCol 2 the
                    // tabs take columns 1 to 5 with a modem and columns 2 to 5 without one.
                    menue[2, tabCol] = new DynMenue.MenueItem(
                        new cHtmlLink("", "wb_system_fs.htm",
                        "mainFrame", cLanguage.t("Menue.WebBox.Settings.System")).
                        ToHtmlString()
                        );

                    // The pre-increment puts each following tab one column to the right of the
                    // previous one.
                    menue[2, ++tabCol] = new DynMenue.MenueItem(
                                new cHtmlLink("", "wb_network_fs.htm",
                                "mainFrame", cLanguage.t("Menue.WebBox.Settings.Network")).
                                ToHtmlString()
                             );

                    // The modem tab is added only when a modem is installed; without it, Upload
                    // and Security each take the column before.
                    if ( cWebExchange.ModemInstalled)
                    {
                    menue[2, ++tabCol] = new DynMenue.MenueItem(
                                           new cHtmlLink("", "wb_modem_fs.htm",
                                            "mainFrame", cLanguage.t("Menue.WebBox.Settings.Modem")).
                                            ToHtmlString()
                                         );
                    }
                    menue[2, ++tabCol] = new DynMenue.MenueItem(
                                new cHtmlLink("", "wb_portal_fs.htm",
                                "mainFrame", cLanguage.t("Menue.WebBox.Settings.Upload")).
                                ToHtmlString()
                             );
                    
                    // Security, the last tab, is the only third-row item that passes true.
                    menue[2, ++tabCol] = new DynMenue.MenueItem(
                                new cHtmlLink("", "wb_security_fs.htm",
                                "mainFrame", cLanguage.t("Menue.WebBox.Settings.Security")).
                                ToHtmlString(), true
                             );

                  
                    // Returns the filled grid as the menu table string.
                    return menue.MenueTable;
                }
            }
        }
    }
}
