using System;
using System.Text;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Settings of the modem: the dial-up to the provider (phone number, user, password), the SIM
	/// (PIN, GPRS access point), dial-in (allowed, rings, first address given to the caller) and
	/// GPRS always on; buttons lead to the modem test and the signal test.
	/// </summary>
	public class Modem : WebPage
	{
		/// <summary>
		/// Message of the last save: names a value that was refused
		/// </summary>
		private static string _message = string.Empty;

		/// <summary>
		/// Link back to this page, under the results of the modem tests
		/// </summary>
		public static string ButtonBack
		{
			get
			{
				cHtmlInput button = new cHtmlInput("BBack", "button");
				button.Value = cLanguage.t("Buttons.Back");
				button.OnClick = "window.location.href='wb_modem.htm'";
				return button.ToHtmlString();
			}
		}

		private static string Input(string name, string type, string value)
		{
			return new cHtmlInput(name, type, "20", value, "64").ToHtmlString();
		}

		private static string Checkbox(string name, bool value)
		{
			cHtmlCheckbox box = new cHtmlCheckbox(name);
			box.Checked = value;
			return box.ToHtmlString();
		}

		private static string SettingsTable
		{
			get
			{
				cHtmlTable table = new cHtmlTable(string.Empty, "standard-table");
				table.AddHeadRow(2, "0-", cLanguage.t("wb_modem.SettingsTable.Caption"));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblModem"), cWebExchange.ModemEquipment + "&nbsp;" + cWebExchange.ModemState);
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblIspPhoneNumber"), Input("IspPhoneNumber", "text", cWebExchange.PortalIspPhoneNumber));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblIspUserName"), Input("IspUserName", "text", cWebExchange.PortalIspUserName));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblIspPassword"), Input("IspPassword", "password", cWebExchange.PortalIspPassword));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblGsmPin"), Input("GsmPin", "password", cWebExchange.PortalGsmPin));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblGprsApn"), Input("GprsApn", "text", cWebExchange.PortalGprsApn));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblGprsAlwaysOn"), Checkbox("GprsAlwaysOn", cWebExchange.GprsAlwayOn));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblDialIn"), Checkbox("DialIn", cWebExchange.RasDialInEnabled));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblNumberOfRings"), Input("NumberOfRings", "text", cWebExchange.PortalNumberOfRings));
				table.AddBodyRow(2, string.Empty, cLanguage.t("wb_modem.lblStaticIPAddrStart"), Input("StaticIPAddrStart", "text", cWebExchange.PortalRasStaticIPAddrStart));
				return table.ToHtmlString();
			}
		}

		private static string Button(string name, string key)
		{
			cHtmlInput button = new cHtmlInput(name, "submit");
			button.Value = cLanguage.t(key);
			return button.ToHtmlString();
		}

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			// Back on this page the tests end: the signal test gives the modem free, and the next
			// visit of a test page starts its test anew.
			ModemTest.IsTesting = false;
			ModemSignalTest.IsTesting = false;
			_metaTags["wb_modem.Form"] = new cHtmlFormOpener(string.Empty, "post", "wb_modem.htm", string.Empty).ToHtmlString();
			_metaTags["wb_modem.SettingsTable"] = SettingsTable;
			_metaTags["wb_modem.Message"] = _message;
			_metaTags["wb_modem.ButtonSave"] = Button("BSave", "Buttons.Save");
			_metaTags["wb_modem.ButtonTest"] = new cHtmlLink("wb_modem_test.htm", cLanguage.t("wb_modem.ButtonTest")).ToHtmlString();
			_metaTags["wb_modem.ButtonSignalTest"] = new cHtmlLink("wb_modem_signaltest.htm", cLanguage.t("wb_modem.ButtonSignalTest")).ToHtmlString();
		}

		protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
		{
			_message = string.Empty;
			try
			{
				if (cAsp.GetPostValue(null, "BSave") != null)
				{
					cWebExchange.PortalIspPhoneNumber = cAsp.GetPostValue(cWebExchange.PortalIspPhoneNumber, "IspPhoneNumber");
					cWebExchange.PortalIspUserName = cAsp.GetPostValue(cWebExchange.PortalIspUserName, "IspUserName");
					cWebExchange.PortalIspPassword = cAsp.GetPostValue(cWebExchange.PortalIspPassword, "IspPassword");
					cWebExchange.PortalGsmPin = cAsp.GetPostValue(cWebExchange.PortalGsmPin, "GsmPin");
					cWebExchange.PortalGprsApn = cAsp.GetPostValue(cWebExchange.PortalGprsApn, "GprsApn");
					cWebExchange.GprsAlwayOn = cAsp.GetPostValue("off", "GprsAlwaysOn") == "on";
					cWebExchange.RasDialInEnabled = cAsp.GetPostValue("off", "DialIn") == "on";
					cWebExchange.PortalNumberOfRings = cAsp.GetPostValue(cWebExchange.PortalNumberOfRings, "NumberOfRings");
					string ipAddrStart = cAsp.GetPostValue(cWebExchange.PortalRasStaticIPAddrStart, "StaticIPAddrStart");
					// The setter keeps the old address when the new one is not valid.
					if (!Tools.IsValidIpAddr(ipAddrStart))
						_message = cLanguage.t("wb_modem.StaticIPAddrStartInvalid");
					cWebExchange.PortalRasStaticIPAddrStart = ipAddrStart;
					cWebExchange.StoreConfig();
				}
			}
			catch (Exception ex)
			{
				cWebExchange.Exception("cModem.ProcessPostData", ex.Message);
			}
			finally
			{
				cSession.PostData.Clear();
			}
		}
	}
}
