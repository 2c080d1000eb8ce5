/*
 * Handles the network settings confirmation page. On a POST that contains BConfirm, it copies the
 * addresses, ports, DHCP choice and Modbus choice into cWebExchange and sets a message. It then
 * logs out and schedules StoreConfig half a second later through a one-shot timer. Any other
 * non-empty post sets a cancel message instead. The message is held in a static property, and
 * WebPage.CreateHtml calls ReplaceFields right after ProcessPostData, so the page shows the text
 * produced by this same request.
 */
using System;
using System.Text;
using System.Threading;

using nWebBox.Webserver.Html;
using nWebExchange;
using nWebBox.Webserver.HtmlModule;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;

namespace nWebBox.Webserver.Html.Pages
{
    public class NetworkChanged : WebPage
    {
        /// <summary>
        /// Static reference to the pending store timer, which keeps the timer reachable until it
        /// fires; each confirmation overwrites it with a new timer.
        /// </summary>
        private static Timer t_StoreConfig = null;

        private static string m_message;
        /// <summary>
        /// Starts the message as empty, so a page shown before any post gets an empty field rather
        /// than null.
        /// </summary>
        static NetworkChanged()
        {
            NetworkChanged.Message = String.Empty;
        }
        public static string Message
        {
            get { return m_message; }
            set { m_message = value; }
        }

        protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            _metaTags["wb_network_changed.Message"] = NetworkChanged.Message;
        }

        protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
        {
            try
            {
                // Empty request content means the page was only fetched, so the settings and the
                // message are left unchanged.
                if (!String.IsNullOrEmpty(httpReq.RequestUri.RequestContent))
                {
                    if (cAsp.GetPostValue(null, "BConfirm") != null)
                    {
                        cWebExchange.NW_IpAddr = cAsp.GetPostValue(cWebExchange.NW_IpAddr, "IpAddr");
                        cWebExchange.NW_SubnetMask = cAsp.GetPostValue(cWebExchange.NW_SubnetMask, "SubnetMask");
                        cWebExchange.NW_Gateway = cAsp.GetPostValue(cWebExchange.NW_Gateway, "Gateway");
                        cWebExchange.NW_DnsIpAddr = cAsp.GetPostValue(cWebExchange.NW_DnsIpAddr, "DnsIpAddr");

                        cWebExchange.NW_NatPort = cAsp.GetPostValue(cWebExchange.NW_NatPort, "StaticNatPortHttp");
                        cWebExchange.NW_WebserverPort = cAsp.GetPostValue(cWebExchange.NW_WebserverPort, "WebserverPort");
                        cWebExchange.NW_WebservicePort = cAsp.GetPostValue(cWebExchange.NW_WebservicePort, "WebservicePort");

                        // A radio button missing from the post counts as "off", and only the exact
                        // value "on" enables DHCP.
                        if (cAsp.GetPostValue("off", "RadioButtonDhcp") == "on")
                        {
                            cWebExchange.NW_DhcpUsage = true;
                            NetworkChanged.Message = Culture.cLanguage.t("wb_network_changed.MessageBar.DynamicConf");
                        }
                        else
                        {
                            cWebExchange.NW_DhcpUsage = false;
                            NetworkChanged.Message = Culture.cLanguage.t("wb_network_changed.MessageBar.StaticConf");
                            NetworkChanged.Message = NetworkChanged.Message.Replace("{0}", new cHtmlLink("LinkNewIP", string.Format("http://{0}:{1}", cWebExchange.NW_IpAddr, cWebExchange.NW_WebserverPort), "_top", string.Format(" {0}:{1}", cWebExchange.NW_IpAddr, cWebExchange.NW_WebserverPort)).ToHtmlString());
                        }

                        // Modbus use is chosen the same way as DHCP: only "on" enables it.
                        if (cAsp.GetPostValue("off", "RadioButtonModbus") == "on")
                        {
                            cWebExchange.NW_ModbusUsage = true;
                        }
                        else
                        {
                            cWebExchange.NW_ModbusUsage = false;
                        }

                        cWebExchange.NW_ModbusPort = cAsp.GetPostValue(cWebExchange.NW_ModbusPort, "ModbusPort");


                        //do logout
                        HttpFileProcessor.Logout();

                        //do StoreConfig after 500ms to give the Logout some time
                        System.Threading.TimerCallback delStoreConfig = new System.Threading.TimerCallback(StoreConfigCallback);
                        // Due time is 500 ms and the period is Timeout.Infinite, so the callback
                        // runs exactly once, on a thread-pool thread.
                        t_StoreConfig = new Timer(delStoreConfig, null, 500, Timeout.Infinite);
                    }
                    else
                    {
                        NetworkChanged.Message = Culture.cLanguage.t("wb_network_changed.MessageBar.Canceled");
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are reported under this method's name and not rethrown, so the page still
                // renders with whatever message was set before the failure.
                cWebExchange.Exception("cNetworkChanged.ProcessPostData", e.Message);
            }
            finally
            {
                // Posted data is cleared in every case, including after an exception.
                cSession.PostData.Clear();
            }
        }

        /// <summary>
        /// Runs on the timer thread, not the request thread, and ignores the state argument, which
        /// is null.
        /// </summary>
        private static void StoreConfigCallback(Object state)
        {
            cWebExchange.StoreConfig();
        }
    }
}
