/*
 * Renders the current-values page for the session's current device and answers its Ajax polls with
 * the same values as JSON. Both paths fill the shared static _channelList through
 * PlantControl.GetSpotValues, so each runs under _thisLock. On a page render, InfoLine fills the
 * list while the info table is built, and CurrentValueTable then reads the list and clears it, so
 * the info table must be produced first. The Ajax path answers NOT_MODIFIED when the spot-value
 * timestamp for the same peer IP and device key has not changed since its last answer.
 */
using System;
using System.Text;
using System.Collections;

using nWebExchange;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Json;

namespace nWebBox.Webserver.Html.Pages
{
  public class PlantCurrentValues : WebPage
  {
    #region private members
    // the timestamp last served, per peer IP and device key
    private static Hashtable _lastTimeStamps = new Hashtable();

    /// <summary>
    /// Guards _channelList and _lastTimeStamps, which every request shares because both are static.
    /// </summary>
    private static object _thisLock = new object();
    #endregion private members

    #region private static readonly properties
    /// <summary>
    /// Filled by GetSpotValues through its ref parameter and read back item by item; shared across
    /// requests, so only touched while _thisLock is held.
    /// </summary>
    private static ArrayList _channelList = new ArrayList();

    private static string InfoLine
    {
      get
      {
        // Reading this property fills _channelList as a side effect; the returned timestamp text
        // follows the device key after three non-breaking spaces.
        return String.Format("{0}&nbsp;&nbsp;&nbsp;{1}", cSession.CurrentDeviceKey, nWebExchange.PlantControl.GetSpotValues(cSession.CurrentDeviceKey, ref _channelList));
      }
    }

    /// <summary>
    /// Info table
    /// </summary>
    private static string InfoTable
    {
      get
      {
        cHtmlTable table = new cHtmlTable(String.Empty, "info-table");
        cHtmlTableRow tr = new cHtmlTableRow();
        tr.Add(new cHtmlTableData("tdcol0", String.Empty, "CV_InfoLine").Add(new cHtmlText(InfoLine)));
        table.Tbody.Add(tr);
        return table.ToHtmlString();
      }
    }

    /// <summary>
    /// Current value table
    /// </summary>
    private static string CurrentValueTable
    {
      get
      {
        int columnPos = 0;
        nWebExchange.PlantControl.DataItem dataItem;
        cHtmlTable table = new cHtmlTable(String.Empty, "standard-table");
        cHtmlTableRow tr = new cHtmlTableRow();

        // table header
        table.AddHeadRow(4, string.Empty, new string[] {
          cLanguage.t("plant_current_values.Table.Caption.Index"),
          cLanguage.t("plant_current_values.Table.Caption.ChannelName"),
          cLanguage.t("plant_current_values.Table.Caption.Value"),
          cLanguage.t("plant_current_values.Table.Caption.Unit") });
        
        // table body
        for (int i = 0; i < _channelList.Count; i++)
        {
          // Each row restarts at column 0, so its four cells get classes tdcol0 to tdcol3; the
          // first item (i = 0) shows index 1.
          columnPos = 0;
          dataItem = (nWebExchange.PlantControl.DataItem)_channelList[i];
          tr.Clear();
          tr.Class = table.NextRowCssClass;
          tr.Add(new cHtmlTableData("tdcol" + columnPos++).Add(new cHtmlText((i + 1).ToString())));
          // Cell ids come from the escaped channel name, with _Val and _Unit suffixes on the value
          // and unit cells, the same escaped name that GetAjax sends as Name.
          tr.Add(new cHtmlTableData("tdcol" + columnPos++, String.Empty, cHtml.EscapeID(dataItem.Name)).Add(new cHtmlText(dataItem.Name)));
          tr.Add(new cHtmlTableData("tdcol" + columnPos++, String.Empty, String.Format("{0}_Val", cHtml.EscapeID(dataItem.Name))).Add(new cHtmlText(dataItem.Value)));
          tr.Add(new cHtmlTableData("tdcol" + columnPos++, String.Empty, String.Format("{0}_Unit", cHtml.EscapeID(dataItem.Name))).Add(new cHtmlText(dataItem.Unit)));
          table.Tbody.Add(tr);
        }
        // Clearing after rendering leaves the list empty for the next request.
        _channelList.Clear();
        return table.ToHtmlString();
      }
    }

    /// <summary>
    /// Refresh button
    /// </summary>
    private static string ButtonRefresh
    {
      get
      {
        cHtmlInput refresh = new cHtmlInput("BRefresh", "submit");
        refresh.Value = cLanguage.t("Buttons.Refresh");
        return refresh.ToHtmlString();
      }
    }
    #endregion private static readonly properties

    protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
    {
      lock (_thisLock)
      {
        cSession.CurrentDevicePage = DevicePages.CURRENT_VALUES;
        // The order of these assignments matters: reading InfoTable is what loads the channel list
        // that CurrentValueTable iterates.
        _metaTags["plant_current.NaviBox"] = PlantDevicesDevFrmSingle.GetNavigationTabs(TabItems.CURRENT_VALUES);
        _metaTags["plant_current.InfoTable"] = InfoTable;
        _metaTags["plant_current.CurrentValueTable"] = CurrentValueTable;
        _metaTags["plant_current.ButtonRefresh"] = ButtonRefresh;
        _metaTags["NoScriptInfo"] = Common.NoScriptInfo;
      }
    }

    /// <summary>
    /// Method for Ajax-Call
    /// Gets the JSON Code for the current values of the current container
    /// </summary>
    /// <param name="httpReq"></param>
    /// <param name="template"></param>
    public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
    {
      lock (_thisLock)
      {
        string timestamp = "";
        nWebExchange.PlantControl.DataItem dataItem = default(nWebExchange.PlantControl.DataItem);
        JsonObject json = new JsonObject();
        JsonArray jsonResultsArray = new JsonArray("CurrentValues");
        JsonObject jsonResult;

        // do Ajax call
        timestamp = nWebExchange.PlantControl.GetSpotValues(cSession.CurrentDeviceKey, ref _channelList);
        // Keying by peer IP plus device key keeps a separate last timestamp for each client and
        // each device it views.
        string client = cSession.PeerManager.RequestingPeerIP + " " + cSession.CurrentDeviceKey;
        // A client with no entry yields null here, which never equals the timestamp, so its first
        // poll always gets full data.
        if(timestamp.Equals(_lastTimeStamps[client])) {
          template.Append("NOT_MODIFIED");
          return;
        } else {
          _lastTimeStamps[client] = timestamp;
        }
        json.Add(new JsonNumber("totalResultsReturned", _channelList.Count.ToString()));
        // Uses the same device key and spacing format as InfoLine.
        json.Add(new JsonString("TimeStamp", String.Format("{0}&nbsp;&nbsp;&nbsp;{1}", cSession.CurrentDeviceKey, timestamp)));

        for (int i = 0; i < _channelList.Count; i++)
        {
          dataItem = (nWebExchange.PlantControl.DataItem)_channelList[i];
          jsonResult = new JsonObject();
          jsonResult.Add(new JsonString("Name", cHtml.EscapeID(dataItem.Name))); //cHtml.escape on client-side (for special chars)
          jsonResult.Add(new JsonString("Value", dataItem.Value));
          jsonResult.Add(new JsonString("Unit", cHtml.Escape(dataItem.Unit)));
          jsonResultsArray.Add(jsonResult);
        }
        json.Add(jsonResultsArray);
        template.Append(json.JsonStr);
      }
    }
  }
}
