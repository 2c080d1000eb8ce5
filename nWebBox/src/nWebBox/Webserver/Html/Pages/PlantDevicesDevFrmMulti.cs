/*
 * Builds a device overview page for a frame: a table with one row per device chosen from the tree
 * selection held in the session, plus an Ajax handler that returns the changing values of the same
 * rows as JSON. Both the table builder and GetAjax call RefreshFilter first. RefreshFilter
 * rebuilds the shared static filter array from the session's group criterion, device key and
 * device class. Each filtered node is then looked up by key in the live device list from
 * PlantControl. Table cells and images carry ids built from the device key, and GetAjax emits
 * matching ids, so a client can pair each JSON value with its element.
 */
namespace nWebBox.Webserver.Html.Pages
{
    using System;
    using System.Collections;
    using System.Text;

    using nWebBox.Webserver.Culture;
    using nWebBox.Webserver.Json;
    using nWebBox.Webserver.Session;
    using nWebBox.DeviceProfiles;

    using static nWebExchange.PlantControl;

    
    public class PlantDevicesDevFrmMulti : WebPage
    {
        /// <summary>
        /// Tree nodes chosen for display. The field is static, so one array is shared by every
        /// request and is only meaningful right after RefreshFilter has rebuilt it.
        /// </summary>
        private static cTreeDevice[] filter;

        #region Constructor

        public PlantDevicesDevFrmMulti()
        {
        }
        #endregion

        #region Custom Properties

        #region Buttons

        /// <summary>
        /// Renders a submit input named BRefresh whose label text comes from the language table.
        /// </summary>
        private static string ButtonRefresh
        {
            get
            {
                cHtmlInput BRefresh = new cHtmlInput("BRefresh", "submit");
                BRefresh.Value = cLanguage.t("Buttons.Refresh");
                return BRefresh.ToHtmlString();
            }
        }

        #endregion

        /// <summary>
        /// Only delegates to childrenTable, so the whole table is rebuilt on every read.
        /// </summary>
        private static string OverviewBox
        {
            get
            {
                return childrenTable;
            }
        }

        /// <summary>
        /// Builds the HTML device table. The head has an index column, an unlabelled column above
        /// the image links, a device-type column, and then one column per header that PlantControl
        /// reports. Each body row holds the position, an image linking to the current-values page,
        /// a link showing the device key that opens the parameter page, and one cell per overview
        /// value of that device.
        /// </summary>
        private static string childrenTable
        {
            get
            {
                int col = 0;
                int row = 0;

                cTreeDevice device = null;
                Hashtable devs = new Hashtable();

                cHtmlImage img = null;
                string link;
                string unit;

                string[] columnHeaders = null;

                DataItem item;

                cHtmlTable table = new cHtmlTable(String.Empty, "standard-table");

                cHtmlTableRow row_titles = new cHtmlTableRow();

                row_titles.Add(new cHtmlTableHeadData("thcol0").Add(new cHtmlText(cLanguage.t("plant_devices_devfrm_multi.Table.Caption.Index"))));
                row_titles.Add(new cHtmlTableHeadData("thcol1"));
                row_titles.Add(new cHtmlTableHeadData("thcol2").Add(new cHtmlText(cLanguage.t("plant_devices_devfrm_multi.Table.Caption.DevType"))));

                // The profile is looked up by the session's current device class, so the headers
                // follow that class rather than each row's own device.
                columnHeaders = nWebExchange.PlantControl.GetColumnHeaders(ProfileManager.GetProfileByName(cSession.CurrentDeviceClass));
                for (int i = 0; i < columnHeaders.Length; i++)
                {
                    row_titles.Add(new cHtmlTableHeadData(String.Format("thcol{0}", (i+2).ToString())).Add(new cHtmlText(columnHeaders[i])));
                }

                table.Thead.Add(row_titles);

                // Fills devs with the live devices keyed by device key; every filtered node is
                // resolved against this table below.
                nWebExchange.PlantControl.GetDeviceList(ref devs);

                // Must run before the loop reads filter, since filter holds whatever the last
                // request left in it.
                RefreshFilter(); 

                // The filter holds only tree nodes; each row is looked up again by key in the
                // current device list so image, profile and overview reflect the live device. A
                // null entry or a key missing from the list is skipped.
                for (row = 0; row < filter.Length; row++)
                {
                    // reset col to index of first col containing data (0 defaults to none)
                    col = 0;

                    device = (filter[row] == null) ? null : (cTreeDevice)devs[filter[row].Key];
                    if (device == null)
                    {
                        continue;
                    }


                    // The row object is cleared and refilled for each device, and its CSS class is
                    // taken from the table's NextRowCssClass.
                    row_titles.Clear();
                    row_titles.Class = table.NextRowCssClass;

                    // The number shown is the filter position plus one, so a skipped entry leaves
                    // a gap: if the second entry is skipped, the rows read 1 and 3.
                    row_titles.Add(new cHtmlTableData(String.Format("tdcol{0}", (col++).ToString())).Add(new cHtmlText((row+1).ToString())));

                    // The separators are written as &amp; because the link ends up inside an HTML
                    // attribute. The query carries the device key, the profile name and the
                    // session's group criterion, and the link targets the devfrm frame.
                    link = String.Format("{0}{1}&amp;DevClass={2}&amp;group={3}", "plant_current.htm?DevKey=", device.Key, device.Profile.Name, cSession.CurrentGroupCriterion);

                    // Any exception while reading the device image or building the element falls
                    // back to the default profile's neutral image, with the same id and texts.
                    try
                    {
                        img = new cHtmlImage(device.Image,
                                             "0",
                                             cLanguage.t("Menue.Plant.Devices.CurrentValues"),
                                             cLanguage.t("Menue.Plant.Devices.CurrentValues"),
                                             cHtml.EscapeID(String.Format("img_{0}",cHtml.EscapeID(device.Key))));
                    }
                    catch 
                    {
                        img = new cHtmlImage(ProfileManager.Default.Image.Neutral,
                                             "0",
                                             cLanguage.t("Menue.Plant.Devices.CurrentValues"),
                                             cLanguage.t("Menue.Plant.Devices.CurrentValues"),
                                             cHtml.EscapeID(String.Format("img_{0}",cHtml.EscapeID(device.Key))));
                    }

                    row_titles.Add(new cHtmlTableData(String.Format("tdcol{0}", (col++).ToString())).Add(new cHtmlLink(String.Empty, link, "devfrm", img.ToHtmlString())));

                    link = String.Format("{0}{1}&amp;DevClass={2}&amp;group={3}", "plant_parameter.htm?DevKey=", device.Key, device.Profile.Name, cSession.CurrentGroupCriterion);
                    row_titles.Add(new cHtmlTableData(String.Format("tdcol{0}", (col++).ToString()))
                                              .Add(new cHtmlLink(String.Empty,
                                                                 link,
                                                                 "devfrm",
                                                                 device.Key,
                                                                 cLanguage.t("Menue.Plant.Devices.Parameter"))));

                    // Each value cell gets an id made of the escaped key, _Dyn and the value's
                    // index. For example, key P1 and index 2 give P1_Dyn2 when escaping leaves the
                    // key unchanged. GetAjax builds the same ids.
                    OverviewItem overviewItem = nWebExchange.PlantControl.GetOverview(device.Key);
                    for (int index = 0; index < overviewItem.TableList.Length; index++)
                    {
                        item = overviewItem.TableList[index];
                        // A non-empty unit is separated from the value by a non-breaking space, so
                        // value 230 with unit V gives 230&nbsp;V, while an empty unit gives just
                        // 230.
                        if (item.Unit.Length > 0)
                        {
                            unit = "&nbsp;";
                        }
                        else
                        {
                            unit = String.Empty;
                        }

                        row_titles.Add(new cHtmlTableData(String.Format("tdcol{0}", (col++).ToString()),
                                                                    String.Empty,
                                                                    cHtml.EscapeID(String.Format("{0}_Dyn{1}", cHtml.EscapeID(device.Key), index.ToString())))
                                                    .Add(new cHtmlText(String.Format("{0}{1}{2}", item.Value, unit, item.Unit))));
                    }



                    table.Tbody.Add(row_titles);
                }

                return table.ToHtmlString();
            }
        }

        /// <summary>
        /// Rebuilds filter from the session. Under CLASS grouping, a current device key that
        /// resolves to a single device narrows the list to that one device; otherwise all members
        /// of the current class are used.
        /// </summary>
        private static void RefreshFilter()
        {
            switch (cSession.CurrentGroupCriterion)
            {
                case cTreeDevice.GroupCriteria.CLASS:

                    cTreeDevice keyDevice = null;
                    
                    keyDevice = PlantDevicesTreeFrm.GetSingleDevice(cSession.CurrentDeviceKey);

                    if (keyDevice != null)
                    {
                        filter = new cTreeDevice[1];
                        filter[0] = keyDevice;
                    }
                    else
                    {
                        filter = PlantDevicesTreeFrm.GetMembers(cSession.CurrentDeviceClass);
                    }
                    break;
                case cTreeDevice.GroupCriteria.PARENT:
                case cTreeDevice.GroupCriteria.NAME:
                default:
                    // PARENT, NAME and any other criterion list the children of the current key.
                    filter = PlantDevicesTreeFrm.GetChildren(cSession.CurrentDeviceKey);
                    // A leaf node has no children, so the selected device is shown as a single row
                    // instead of an empty table.
                    cTreeDevice single = filter.Length == 0 ? PlantDevicesTreeFrm.GetSingleDevice(cSession.CurrentDeviceKey) : null;
                    // If the key has no children and no single device is found either, filter
                    // stays empty and no rows are produced.
                    if (single != null)
                    {
                        filter = new cTreeDevice[1];
                        filter[0] = single;
                    }

                    break;
            }
        }

        #endregion

        /// <summary>
        /// Fills the page's placeholder values: it marks the session's device page as SINGLE, adds
        /// navigation tabs with no tab selected, and rebuilds the overview table and refresh button
        /// on each request.
        /// </summary>
        protected override void ReplaceFields(ref CompactListener.HttpProcessorWebRequest httpReq,
                                              ref StringBuilder template)
        {
            cSession.CurrentDevicePage = DevicePages.SINGLE;

            _metaTags["plant_devices_devfrm_multi.NavigationTabStyle"] = PlantDevicesDevFrmSingle.GetNavigationTabStyle(TabItems.NONE);
            _metaTags["plant_devices_devfrm_multi.NaviBox"] = PlantDevicesDevFrmSingle.GetNavigationTabs(TabItems.NONE);
            _metaTags["plant_devices_devfrm_multi.OverviewBox"] = OverviewBox;
            _metaTags["plant_devices_devfrm_multi.ButtonRefresh"] = ButtonRefresh;

            _metaTags["NoScriptInfo"] = Common.NoScriptInfo;
        }

        /// <summary>
        /// Writes the Ajax refresh reply: a root object with a Devices array, where each device has
        /// imgID, imgFile and a DynItems array of ID/Value pairs. Rows are chosen and skipped the
        /// same way as in the table, so the ids line up with cells already on the page.
        /// </summary>
        public static void GetAjax(ref CompactListener.HttpProcessorWebRequest httpReq,
                                              ref StringBuilder template)
        {
            Hashtable devs = new Hashtable();
            cTreeDevice device;
            DataItem item;
            string unit;

            JsonObject root = new JsonObject();
            JsonArray devices = new JsonArray("Devices");

            nWebExchange.PlantControl.GetDeviceList(ref devs);

            RefreshFilter(); 

            for (int row = 0; row < filter.Length; row++)
            {
                JsonArray dynValues = new JsonArray("DynItems");
                JsonObject data = new JsonObject();
                device = (filter[row] == null) ? null : (cTreeDevice)devs[filter[row].Key];
                if (device == null)
                {
                    continue;
                }

                OverviewItem overviewItem = nWebExchange.PlantControl.GetOverview(device.Key);
                
                data.Add(new JsonString("imgID", String.Format("img_{0}", cHtml.EscapeID(device.Key))));
                data.Add(new JsonString("imgFile", device.Image));

                for (int index = 0; index < overviewItem.TableList.Length; index++)
                {
                    item = overviewItem.TableList[index];
                    if (item.Unit.Length > 0)
                    {
                        unit = "&nbsp;";
                    }
                    else
                    {
                        unit = String.Empty;
                    }
                    // The unit is HTML-escaped here before being joined to the value, with the
                    // same non-breaking-space rule as the table.
                    dynValues.Add(new JsonObject(new JsonString("ID", String.Format("{0}_Dyn{1}", cHtml.EscapeID(device.Key), index.ToString())),
                                                 new JsonString("Value", String.Format("{0}{1}{2}", item.Value, unit, cHtml.Escape(item.Unit)))));
                }

                data.Add(dynValues);

                devices.Add(data);
            }
            root.Add(devices);
            // The JSON text is appended to the template buffer rather than replacing its contents.
            template.Append(root.JsonStr);
        }

    }
}
