/*
 * Builds the navigation menu for the plant settings page and returns it as a table string. The
 * menueTable override creates a DynMenue with a translated title and fills two rows of cells, with
 * columns counted from HomeCol. Each cell holds an HTML link that opens its page in the
 * "mainFrame" frame and has a label from cLanguage.t. The menu is rebuilt on every read of the
 * property, and no state is kept between reads.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.HtmlModule;
using nWebBox.Webserver.Json;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Menue;
using nWebExchange;

namespace nWebBox
{
    namespace Webserver
    {
        namespace Html
        {
            namespace Pages
            {
                /// <summary>
                /// Navigation menu for the plant settings page. Row 0 is the top bar and row 1 the
                /// plant sub-entries.
                /// </summary>
                public class PL_SettingsMenue : WebMenue
                {
                    /// <summary>
                    /// Overrides the WebMenue member. Each get builds a new DynMenue, so
                    /// cLanguage.t is called again for every label on each read.
                    /// </summary>
                    protected override string menueTable
                    {
                        get
                        {
                            // The title shown with the menu is the translation of the key
                            // "plant_settings.Location".
                            DynMenue menue = new DynMenue(cLanguage.t("plant_settings.Location"));
                            // Home sits at HomeCol, and every other entry uses an offset from it.
                            // If HomeCol changes, the whole layout moves with it and the entries
                            // keep their order.
                            menue[0, menue.HomeCol] = new DynMenue.MenueItem(
                                        new cHtmlLink(string.Empty,
                                                      "home_frameset.htm",
                                                      "mainFrame",
                                                      cLanguage.t("Menue.Home")).ToHtmlString());
                            // On this page WebBox is the entry drawn gray, and Plant is marked
                            // selected.
                            menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(
                                        new cHtmlLink(string.Empty,
                                                      "wb_settings_fs.htm",
                                                      "mainFrame",
                                                      cLanguage.t("Menue.WebBox")).ToHtmlString(),
                                                      cssClass: "gray");
                            // The Plant link passes PlantControl.WebBoxDevKey as the DevKey query
                            // value. Row 1's Devices entry uses the same target, so both open the
                            // device list for that key.
                            menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(
                                        new cHtmlLink(string.Empty,
                                                      string.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey),
                                                      "mainFrame",
                                                      cLanguage.t("Menue.Plant")).ToHtmlString(),
                                                      selected: true);
                            // Row 1 starts at HomeCol + 1, so the cell at HomeCol stays empty on
                            // this page.
                            menue[1, menue.HomeCol + 1] = new DynMenue.MenueItem(
                                        new cHtmlLink(string.Empty,
                                                      string.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey),
                                                      "mainFrame",
                                                      cLanguage.t("Menue.Plant.Devices")).ToHtmlString());
                            // Unlike the Devices link beside it, the Detection link carries no
                            // device key.
                            menue[1, menue.HomeCol + 2] = new DynMenue.MenueItem(
                                   new cHtmlLink(string.Empty,
                                                 "plant_detection_frameset.htm",
                                                 "mainFrame",
                                                 cLanguage.t("Menue.Plant.Detection")).ToHtmlString());
                            // Settings is the row 1 entry built with selected: true.
                            menue[1, menue.HomeCol + 3] = new DynMenue.MenueItem(
                                        new cHtmlLink(string.Empty,
                                                      "plant_settings_fs.htm",
                                                      "mainFrame",
                                                      cLanguage.t("Menue.Plant.Settings")).ToHtmlString(),
                                                      selected: true);
                            // Returns the text of the filled menu after all six cells above have
                            // been assigned.
                            return menue.MenueTable;
                        }
                    }
                }
            }
        }
    }
}
