/*
 * Serves the test-channel page and a polling endpoint that returns the same channel data as JSON.
 * Both paths call PlantControl.GetTestValues, which fills the static _channelList and returns a
 * timestamp string. The page path reads and clears the list in TestChannelTable. GetAjax compares
 * the timestamp with the one last sent to the same peer and device and answers NOT_MODIFIED when
 * they match. Cell IDs on the page and Name values in the JSON both go through cHtml.EscapeID, so
 * the two line up.
 */
using System;
using System.Collections;
using System.Text;

using nWebExchange;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Pages;
using nWebBox.Webserver.Json;

namespace nWebBox.Webserver.Html.Pages {

	/// <summary>
	/// Renders the live test-channel page and its JSON update feed. The channel list and the last
	/// timestamps are static, so every request shares them; both entry points take _thisLock before
	/// touching them.
	/// </summary>
	public class PlantTestChannels : WebPage {
		/// <summary>
		/// Filled by GetTestValues, and only read while _thisLock is held.
		/// </summary>
		private static ArrayList _channelList = new ArrayList();
		// the timestamp last served, per peer IP and device key
		private static Hashtable _lastTimeStamps = new Hashtable();
		private static object _thisLock = new object();

		private static string HtmlText(string s) {
			if (s == null) {
				return s;
			}
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		public static string MetaRefresh {
			get {
				cHtmlMetaRefresh mr = new cHtmlMetaRefresh("5");
				return mr.ToHtmlString();
			}
		}

		private static string InfoLine {
			get {
				// Reading this fills _channelList, so InfoTable must be rendered before
				// TestChannelTable.
				return string.Format("{0}&nbsp;&nbsp;&nbsp;{1}", cSession.CurrentDeviceKey, PlantControl.GetTestValues(cSession.CurrentDeviceKey, ref _channelList));
			}
		}

		public static string InfoTable {
			get {
				cHtmlTable infoTable = new cHtmlTable(string.Empty, "info-table");

				cHtmlTableRow infoRow = new cHtmlTableRow();
				// The cell gets the id TC_InfoLine, and its text uses the same format as the
				// TimeStamp value that GetAjax sends.
				infoRow.Add(new cHtmlTableData("tdcol0", string.Empty, "TC_InfoLine").Add(new cHtmlText(InfoLine)));

				infoTable.Tbody.Add(infoRow);

				return infoTable.ToHtmlString();
			}
		}

		public static string TestChannelTable {
			get {
				int k, i;
				PlantControl.DataItem channel;

				cHtmlTable table = new cHtmlTable(string.Empty, "standard-table");
				cHtmlTableRow row = new cHtmlTableRow();
				table.AddHeadRow(4, string.Empty, cLanguage.t("plant_testchannels.Table.Caption.Index"), cLanguage.t("plant_testchannels.Table.Caption.ChannelName"), cLanguage.t("plant_testchannels.Table.Caption.Value"), cLanguage.t("plant_testchannels.Table.Caption.Unit"));
				for(k=0; k < _channelList.Count; k++) {
					i = 0;
					channel = (PlantControl.DataItem)_channelList[k];
					// The same row object is reset at the top of each pass, before its class and
					// four cells are set for this channel.
					row.Clear();
					row.Class = table.NextRowCssClass;
					// The post-increment on i gives the cells the classes tdcol0 to tdcol3 in
					// order.
					row.Add(new cHtmlTableData("tdcol" + i++.ToString()).Add(new cHtmlText((k+1).ToString())));
					// IDs come from the escaped channel name; a channel named Temp 1/a gives
					// Temp_blank_1_per_a, Temp_blank_1_per_a_Val and Temp_blank_1_per_a_Unit.
					row.Add(new cHtmlTableData("tdcol" + i++.ToString(), string.Empty, cHtml.EscapeID(channel.Name)).Add(new cHtmlText(HtmlText(channel.Name))));
					row.Add(new cHtmlTableData("tdcol" + i++.ToString(), string.Empty, string.Format("{0}_Val", cHtml.EscapeID(channel.Name))).Add(new cHtmlText(HtmlText(channel.Value))));
					row.Add(new cHtmlTableData("tdcol" + i++.ToString(), string.Empty, string.Format("{0}_Unit", cHtml.EscapeID(channel.Name))).Add(new cHtmlText(HtmlText(channel.Unit))));
					table.Tbody.Add(row);
				}
				_channelList.Clear();

				return table.ToHtmlString();
			}
		}

		public static string ButtonRefresh {
			get {
				cHtmlInput refreshButton = new cHtmlInput("BRefresh", "submit");
				refreshButton.Value = cLanguage.t("Buttons.Refresh");
				return refreshButton.ToHtmlString();
			}
		}

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
			lock(_thisLock) {
				cSession.CurrentDevicePage = DevicePages.TESTCHANNELS;
				_metaTags["plant_testchannels.NaviBox"] = PlantDevicesDevFrmSingle.GetNavigationTabs(TabItems.TEST_CHANNELS);
				_metaTags["plant_testchannels.InfoTable"] = InfoTable;
				_metaTags["plant_testchannels.TestChannelTable"] = TestChannelTable;
				_metaTags["plant_testchannels.ButtonRefresh"] = ButtonRefresh;
				_metaTags["NoScriptInfo"] = Common.NoScriptInfo;
			}
		}

		/// <summary>
		/// Writes the channel values as JSON, or the bare text NOT_MODIFIED when the timestamp
		/// equals the last one served to this peer for this device.
		/// </summary>
		public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
			lock (_thisLock) {
				JsonObject returnJson = new JsonObject();
				JsonArray channels = new JsonArray("TestChannels");
				string ts = PlantControl.GetTestValues(cSession.CurrentDeviceKey, ref _channelList);
				// The key combines the peer IP with the device key, so two browsers, or one
				// browser switching devices, each keep their own last timestamp.
				string client = cSession.PeerManager.RequestingPeerIP + " " + cSession.CurrentDeviceKey;
				// A key not yet stored yields null from the Hashtable, so the comparison fails and
				// the first request for that key gets the full JSON.
				if (ts.Equals(_lastTimeStamps[client])) {
					template.Append("NOT_MODIFIED");
					return;
				}

				// Stored before the body is built, so the next poll that sees an unchanged
				// timestamp gets NOT_MODIFIED.
				_lastTimeStamps[client] = ts;

				returnJson.Add(new JsonNumber("totalResultsReturned", _channelList.Count.ToString()));
				returnJson.Add(new JsonString("TimeStamp", string.Format("{0}&nbsp;&nbsp;&nbsp;{1}", cSession.CurrentDeviceKey, ts)));
				for(int k=0; k < _channelList.Count; k++) {
					PlantControl.DataItem channel = (PlantControl.DataItem)_channelList[k];
					JsonObject row = new JsonObject();
					row.Add(new JsonString("Name", cHtml.EscapeID(channel.Name)));
					row.Add(new JsonString("Value", HtmlText(channel.Value)));
					// Unit goes through cHtml.Escape while Value uses HtmlText, so the two fields
					// are encoded differently.
					row.Add(new JsonString("Unit", cHtml.Escape(channel.Unit)));
					channels.Add(row);
				}
				returnJson.Add(channels);
				template.Append(returnJson.JsonStr);
			}
		}
	}
}
