/*
 * Renders the overview tab for the device stored in the session (cSession.CurrentDeviceKey and
 * CurrentDeviceClass): its profile image, a table of overview values and a refresh button.
 * ReplaceFields first records this page as the current device page and then fills the template
 * tags. GetNavigationTabStyle and GetNavigationTabs are public and take the tab to highlight, so
 * the other device pages can reuse them. Which tabs appear depends on the device key and the
 * access level. GetAjax returns the same overview values as JSON, so the table can be refreshed
 * without reloading the page. All of these read the device from the session, so the key and class
 * must already be set there.
 */
using System;
using System.Text;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html.Menue;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;
using nWebBox.DeviceProfiles;
using nWebBox.Webserver.Configuration;
using nWebBox.Webserver.Json;
using nWebExchange;
using ePermissionLevel = nSecurity.AccessLevels;

namespace nWebBox.Webserver.Html.Pages
{
  public class PlantDevicesDevFrmSingle : WebPage
  {
    #region Web tag definitions

    private static string ButtonRefresh
    {
      get
      {
        cHtmlInput button = new cHtmlInput("BRefresh", "submit");
        button.Value = cLanguage.t("Buttons.Refresh");
        return button.ToHtmlString();
      }
    }


    private static string OverviewImage
    {
      get
      {
        // The image comes from the overview entry of the device profile found by the session's
        // device class name. The class name is also passed to the image tag.
        DeviceProfile prof = ProfileManager.GetProfileByName(cSession.CurrentDeviceClass);
        cHtmlImage im1 = new cHtmlImage(prof.Image.Overview, "0", cSession.CurrentDeviceClass, string.Empty);
        return im1.ToHtmlString();
      }
    }

    private static string OverviewTable
    {
      get
      {
        
        // One head row shows item.Key across three columns, followed by one row per overview entry
        // with its name, value and unit. An empty list leaves only the head row.
        nWebExchange.PlantControl.OverviewItem item = nWebExchange.PlantControl.GetOverview(cSession.CurrentDeviceKey);

        cHtmlTable tbl = new cHtmlTable("ovtbl", "standard-table");
        tbl.AddHeadRow(3, "", item.Key);

        for (int i = 0; i < item.OverViewList.Length; i++)
          tbl.AddBodyRow(3, "", item.OverViewList[i].Name, item.OverViewList[i].Value, item.OverViewList[i].Unit);

        return tbl.ToHtmlString();
      }
    }



    private static string OverviewChart
    {
      get
      {
        return string.Empty;
      }
    }

    #endregion

    protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
    {
      // Set before any tag is built, so the session records that the single-device overview is the
      // page being shown.
      cSession.CurrentDevicePage = DevicePages.SINGLE;

      _metaTags["plant_devices_devfrm_single.NavigationTabStyle"] = GetNavigationTabStyle(TabItems.OVERVIEW);
      _metaTags["plant_devices_devfrm_single.NaviBox"] = GetNavigationTabs(TabItems.OVERVIEW);
      _metaTags["plant_devices_devfrm_single.OverviewImage"] = OverviewImage;
      _metaTags["plant_devices_devfrm_single.OverviewTable"] = OverviewTable;
      _metaTags["plant_devices_devfrm_single.OverviewChart"] = OverviewChart;

      _metaTags["plant_devices_devfrm_single.ButtonRefresh"] = ButtonRefresh;

      _metaTags["NoScriptInfo"] = Common.NoScriptInfo;
    }

    public static string GetNavigationTabStyle(TabItems selectedTab)
    {
      // Passing NONE yields an empty string, so the page gets no tab stylesheet.
      if (selectedTab == TabItems.NONE)
        return string.Empty;

      // The stylesheet path is built by prefixing css/navigation_tabs.txt with
      // WebServerConfiguration.RootDir.
      cHtmlStyle cCssNavi = new cHtmlStyle(null, String.Format("{0}css/navigation_tabs.txt", WebServerConfiguration.RootDir));
      return cCssNavi.ToHtmlString();
    }

    // show/hide devicespecific tabs
    public static string GetNavigationTabs(TabItems selectedTab)
    {
      if (selectedTab == TabItems.NONE)
        return string.Empty;

      cHtmlUnorderedList l_navtabs = new cHtmlUnorderedList();

      cHtmlSpan l_span = new cHtmlSpan(cLanguage.t("Menue.Plant.Devices.Overview"));

      string l_overviewPage;
      // The WebBox has its own overview page, so the Overview tab links there when the session key
      // equals PlantControl.WebBoxDevKey.
      if (cSession.CurrentDeviceKey == PlantControl.WebBoxDevKey)
        l_overviewPage = "plant_devices_devfrm_webbox.htm";
      else
        l_overviewPage = "plant_devices_devfrm_single.htm";

      // The separator is written as &amp; because the URL is placed inside HTML. The link opens in
      // the devfrm frame.
      cHtmlLink l_link = new cHtmlLink(string.Empty, String.Format("{0}?DevKey={1}&amp;DevClass={2}", l_overviewPage, cSession.CurrentDeviceKey, cSession.CurrentDeviceClass), "devfrm", l_span.ToHtmlString());
      // The tab matching selectedTab is given the class "current". Every other tab gets a list
      // item without a class.
      if (selectedTab == TabItems.OVERVIEW)
        l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString(), "current"));
      else
        l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString()));

      // Further tabs are added only for a device that is neither the WebBox nor has a key equal to
      // its class name. For example, if the key and class are both the same string, only the
      // Overview tab is shown.
      if (cSession.CurrentDeviceKey != PlantControl.WebBoxDevKey && cSession.CurrentDeviceKey != cSession.CurrentDeviceClass)
      {
        l_span = new cHtmlSpan(cLanguage.t("Menue.Plant.Devices.CurrentValues"));
        l_link = new cHtmlLink(string.Empty, String.Format("plant_current.htm?DevKey={0}&amp;DevClass={1}", cSession.CurrentDeviceKey, cSession.CurrentDeviceClass), "devfrm", l_span.ToHtmlString());
        if (selectedTab == TabItems.CURRENT_VALUES)
          l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString(), "current"));
        else
          l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString()));

        l_span = new cHtmlSpan(cLanguage.t("Menue.Plant.Devices.Parameter"));
        l_link = new cHtmlLink(string.Empty, String.Format("plant_parameter.htm?DevKey={0}&amp;DevClass={1}", cSession.CurrentDeviceKey, cSession.CurrentDeviceClass), "devfrm", l_span.ToHtmlString());
        if (selectedTab == TabItems.PARAMETER)
          l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString(), "current"));
        else
          l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString()));

        // The test channels tab appears only at SERVICE level or higher, matching the check in the
        // menus.
        if (cWebExchange.AccessLevel >= ePermissionLevel.SERVICE)
        {
          l_span = new cHtmlSpan(cLanguage.t("Menue.Plant.Devices.TestChannels"));
          l_link = new cHtmlLink(string.Empty, String.Format("plant_testchannels.htm?DevKey={0}&amp;DevClass={1}", cSession.CurrentDeviceKey, cSession.CurrentDeviceClass), "devfrm", l_span.ToHtmlString());
          if (selectedTab == TabItems.TEST_CHANNELS)
            l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString(), "current"));
          else
            l_navtabs.Add(new cHtmlListItem(l_link.ToHtmlString()));
        }
      }

      return l_navtabs.ToHtmlString();
    }

    /// <summary>
    /// The structure is {"Items":[{Name,Value,Unit},...]}, taken from the overview of the session's
    /// device. Name and Unit pass through cHtml.Escape, while Value is added as it is.
    /// </summary>
    public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
    {
      JsonObject jobj = new JsonObject();

      JsonArray items = new JsonArray("Items");

      nWebExchange.PlantControl.OverviewItem item = nWebExchange.PlantControl.GetOverview(cSession.CurrentDeviceKey);
      for (int i = 0; i < item.OverViewList.Length; i++)
      {
        nWebExchange.PlantControl.DataItem dataItem = item.OverViewList[i];

        JsonObject di = new JsonObject();
        di.Add(new JsonString("Name", cHtml.Escape( dataItem.Name)));
        di.Add(new JsonString("Value", dataItem.Value));
        di.Add(new JsonString("Unit", cHtml.Escape(dataItem.Unit)));

        items.Add(di);
      }

      jobj.Add(items);

      template.Append(jobj.JsonStr);
    }

  }
}
