/*
 * Builds the navigation menu shown with the WebBox files page. It is a two-row DynMenue titled
 * with the translated location text, with top-level links in row 0 and WebBox sub-page links in
 * row 1. Every link targets the frame "mainFrame", and each caption is taken from cLanguage at the
 * moment the menu is built.
 */
using System.Resources;
using System.Runtime.CompilerServices;
using nWebBox;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.HtmlModule;
using nWebBox.Webserver.Json;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Menue;
using nWebExchange;

namespace nWebBox.Webserver
{
    namespace Html
    {
        namespace Pages
        {
            public class WB_FilesMenue : WebMenue
            {
                /// <summary>
                /// Builds a new DynMenue on every read, so the captions follow the current language
                /// and the Plant link follows the current WebBox device key; nothing is kept
                /// between reads.
                /// </summary>
                protected override string menueTable
                {
                    get
                    {
                        DynMenue menue = new DynMenue(cLanguage.t("wb_files.Location"));
                        // Columns are placed relative to menue.HomeCol, so both rows start at the
                        // same column and fill the following columns in order.
                        menue[0, menue.HomeCol] = new DynMenue.MenueItem(
                                new cHtmlLink(string.Empty,
                                              "home_frameset.htm",
                                              "mainFrame",
                                              cLanguage.t("Menue.Home")).ToHtmlString());
                        // This WebBox entry is built with selected: true, unlike the Home link
                        // beside it.
                        menue[0, menue.HomeCol + 1] = new DynMenue.MenueItem(
                                new cHtmlLink(string.Empty,
                                              "wb_settings_fs.htm",
                                              "mainFrame",
                                              cLanguage.t("Menue.WebBox")).ToHtmlString(),
                                              selected: true);
                        // The link carries the WebBox device key in its query string, so the plant
                        // devices frameset opens for that device. The entry is drawn with the
                        // CSS class "gray".
                        menue[0, menue.HomeCol + 2] = new DynMenue.MenueItem(
                                new cHtmlLink(string.Empty,
                                              string.Format("plant_devices_frameset.htm?DevKey={0}", PlantControl.WebBoxDevKey),
                                              "mainFrame",
                                              cLanguage.t("Menue.Plant")).ToHtmlString(), cssClass: "gray");
                        // Row 1 holds the four WebBox sub-pages, Settings, Recording, Events and
                        // Info, each opening its own frameset in mainFrame.
                        menue[1, menue.HomeCol] = new DynMenue.MenueItem(
                                new cHtmlLink(string.Empty,
                                              "wb_settings_fs.htm",
                                              "mainFrame",
                                              cLanguage.t("Menue.WebBox.Settings")).ToHtmlString());
                        // Of the row 1 entries, only Recording is built with selected: true.
                        menue[1, menue.HomeCol + 1] = new DynMenue.MenueItem(
                                new cHtmlLink(string.Empty,
                                              "wb_recording_fs.htm",
                                              "mainFrame",
                                              cLanguage.t("Menue.WebBox.Recording")).ToHtmlString(),
                                              selected: true);
                        // The Events and Info entries use the plain constructor, so they are
                        // neither selected nor given a CSS class.
                        menue[1, menue.HomeCol + 2] = new DynMenue.MenueItem(
                                new cHtmlLink(string.Empty,
                                              "wb_eventlog_fs.htm",
                                              "mainFrame",
                                              cLanguage.t("Menue.WebBox.Events")).ToHtmlString());
                        menue[1, menue.HomeCol + 3] = new DynMenue.MenueItem(
                                new cHtmlLink(string.Empty,
                                              "wb_info_fs.htm",
                                              "mainFrame",
                                              cLanguage.t("Menue.WebBox.Info")).ToHtmlString());
                        // Returns the menu's MenueTable text for the WebMenue base class to use.
                        return menue.MenueTable;
                    }
                }
            }
        }
    }
}
