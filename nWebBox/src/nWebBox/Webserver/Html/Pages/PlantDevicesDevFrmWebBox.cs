/*
 * Serves the overview page for the WebBox device, filling the template's placeholders with
 * navigation tabs, the device-class image, a table of overview values and a refresh button.
 * ReplaceFields also records WebBox as the session's current device page. GetAjax reads the same
 * overview data and writes it as a JSON object holding an Items array, so the values can be
 * fetched without rebuilding the page.
 */
using System.Text;
using nWebBox.DeviceProfiles;
using nWebBox.Webserver;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Json;
using nWebBox.Webserver.Session;
using nWebExchange;
using CompactListener = nWebBox.Webserver.CompactListener;

namespace nWebBox.Webserver.Html.Pages
{
	public class PlantDevicesDevFrmWebBox : WebPage
	{
		private static string ButtonRefresh
		{
			get
			{
				var button = new cHtmlInput("BRefresh", "submit"); 
				button.Value = cLanguage.t("Buttons.Refresh");
                return button.ToHtmlString();
			}
		}
		private static string OverviewImage
		{
            // Looks up the device profile by the session's current device class and renders its
            // overview image.
            get{ return new cHtmlImage(ProfileManager.GetProfileByName(cSession.CurrentDeviceClass).Image.Overview, 
                                        "0",
                                        cSession.CurrentDeviceClass,
                                        string.Empty).ToHtmlString();}
		}

        private static string OverviewTable
        {
            get
            {
                // Each overview entry becomes one body row of name, value and unit; an empty list
                // leaves only the head row.
                var ov = PlantControl.GetOverview(PlantControl.WebBoxDevKey);
                var table = new cHtmlTable("ovtbl", "standard-table");
                table.AddHeadRow(3, "0-", cWebExchange.NS_Plantname);
                for (int j = 0; j < ov.OverViewList.Length; j++)
                {
                    table.AddBodyRow(3, "", ov.OverViewList[j].Name, ov.OverViewList[j].Value,ov.OverViewList[j].Unit);
                }
                return table.ToHtmlString(); 
 
            }
        }

		private static string OverviewChart
		{
			// Fills the chart placeholder with empty text.
			get { return string.Empty; }
		}
		
		protected override void ReplaceFields(ref CompactListener.HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			cSession.CurrentDevicePage = DevicePages.WEBBOX;

			_metaTags["plant_devices_devfrm_webbox.NavigationTabStyle"] = PlantDevicesDevFrmSingle.GetNavigationTabStyle(TabItems.OVERVIEW);
			_metaTags["plant_devices_devfrm_webbox.NaviBox"] = PlantDevicesDevFrmSingle.GetNavigationTabs(TabItems.OVERVIEW);
			_metaTags["plant_devices_devfrm_webbox.OverviewImage"] = OverviewImage;	
			_metaTags["plant_devices_devfrm_webbox.OverviewTable"] = OverviewTable;
			_metaTags["plant_devices_devfrm_webbox.OverviewChart"] = OverviewChart;
			_metaTags["NoScriptInfo"] = Common.NoScriptInfo;
			_metaTags["plant_devices_devfrm_webbox.ButtonRefresh"] = ButtonRefresh;
		}

        public static void GetAjax(ref CompactListener.HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {


            JsonObject root = new JsonObject();



            // Starts empty, so an empty overview list yields an Items array with no elements.
            var items = new JsonArray("Items",new JsonElement[0]);

            JsonObject field;


            var ov = PlantControl.GetOverview(PlantControl.WebBoxDevKey);
            for (int j = 0; j < ov.OverViewList.Length; j++)
            {
                var temp = ov.OverViewList[j];
                field = new JsonObject();
                // Name and Unit pass through cHtml.Escape here; Value is added as it stands.
                field.Add(new JsonString("Name",cHtml.Escape(temp.Name)));
                field.Add(new JsonString("Value",temp.Value));
                field.Add(new JsonString("Unit", cHtml.Escape(temp.Unit)));
                items.Add(field);
            }

            root.Add( items);

            // Appends the JSON text to the template buffer instead of filling placeholders.
            template.Append(root.JsonStr);
        }
	}
}
