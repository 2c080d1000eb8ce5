/*
 * Renders and processes the network settings form in two steps. It covers DHCP or static
 * addressing, mask, gateway, DNS and public NAT port, plus the webserver, webservice and Modbus
 * settings for access level 3 and above. ProcessPostData reads a Save submit through the property
 * setters, which validate each value into static _temp fields, and switches _setNwConfState to
 * ToConfirmWithFollowingInfo when something changed. ReplaceFields renders live editable values
 * when Idle, and pending read-only values with a Confirm button otherwise. A request without
 * content resets everything to Idle.
 */
using System;
using System.Text;
using nWebBox.Webserver.Culture;


namespace nWebBox.Webserver.Html.Pages
{
    public class Network : WebPage
    {
        /// <summary>
        /// The action decides where the next submit goes: a pending change posts to
        /// wb_network_changed.htm, and any other state posts back to this page.
        /// </summary>
        private static string Form
        {
            get
            {
                cHtmlFormOpener form = new cHtmlFormOpener();

                form.Method = "post";

                if (_setNwConfState == SetNwConfStates.ToConfirmWithFollowingInfo)
                    form.Action = "wb_network_changed.htm";
                else
                    form.Action = "wb_network.htm";

                return form.ToHtmlString();
            }
        }

        /// <summary>
        /// Rows are added in display order, and each editable row's getter picks live or pending
        /// values from _setNwConfState. The port and Modbus rows are added only for access level 3
        /// and above.
        /// </summary>
        private static string SettingsTable
        {
            get
            {
                string tableRowMessage;

                cHtmlTable settingsTable = new cHtmlTable("SettingsTable", "standard-table");

                /* table headline */

                settingsTable.AddHeadRow(6, "0-", cLanguage.t("wb_network.SettingsTable.Caption"));

                /* row to switch between static and dhcp */

                settingsTable.AddBodyRow(
                    6, string.Empty,
                    cLanguage.t("wb_network.SettingsTable.ObtainIp"),
                    string.Format("{0}&nbsp;{1}", RadioButtonDhcpOff, cLanguage.t("wb_network.SettingsTable.Static")),
                    string.Format("{0}&nbsp;{1}", RadioButtonDhcpOn, cLanguage.t("wb_network.SettingsTable.Dynamic"))
                );

                /* ip address entry */

                if (_ipToSet.Length > 0)
                {
                    tableRowMessage = cLanguage.t("wb_network.SettingsTable.IpAddressInvalid").Replace("{0}", HtmlEncode(_ipToSet));

                    _ipToSet = string.Empty;
                }
                else
                    tableRowMessage = string.Empty;

                // The DHCP-reported address is shown next to the entry field together with the
                // error text; the mask, gateway and DNS rows below follow the same pattern without
                // a message.
                settingsTable.AddBodyRow(
                    6, string.Empty,
                    cLanguage.t("wb_network.SettingsTable.IpAddress"), IpAddr, nWebExchange.cWebExchange.NW_DhcpIpAddr, tableRowMessage
                );

                /* subnet mask entry */

                settingsTable.AddBodyRow(
                    6, string.Empty,
                    cLanguage.t("wb_network.SettingsTable.SubnetMask"), SubnetMask, nWebExchange.cWebExchange.NW_DhcpSubnetMask
                );

                /* gateway entry */

                settingsTable.AddBodyRow(
                    6, string.Empty,
                    cLanguage.t("wb_network.SettingsTable.GatewayAddress"), Gateway, nWebExchange.cWebExchange.NW_DhcpGateway
                );

                /* dns ip addr entry */

                settingsTable.AddBodyRow(
                    6, string.Empty,
                    cLanguage.t("wb_network.SettingsTable.DnsServerAddress"), DnsIpAddr, nWebExchange.cWebExchange.NW_DhcpDnsIpAddr
                );

                /* wan network interface status */

                settingsTable.AddBodyRow(
                    6, string.Empty,
                    cLanguage.t("wb_network.SettingsTable.PublicIpAddress"), PublicIpAddr
                );

                /* publick virtual http port*/

                settingsTable.AddBodyRow(
                    6, string.Empty,
                    cLanguage.t("wb_network.SettingsTable.PublicVirtualHttpPort"), StaticNatPortHttp
                );

                /* webserver ports and modbus settings for access level three and above */

                if ((byte)nWebExchange.cWebExchange.AccessLevel >= 3)
                {
                    /* webserver port to use */

                    settingsTable.AddBodyRow(
                        6, string.Empty,
                        cLanguage.t("wb_network.SettingsTable.WebserverPort"), WebserverPort
                    );

                    /* webservice port to use */

                    settingsTable.AddBodyRow(
                        6, string.Empty,
                        cLanguage.t("wb_network.SettingsTable.WebservicePort"), WebservicePort
                    );

                    /* enable or disable modbus functionality */

                    settingsTable.AddBodyRow(
                        6, string.Empty,
                        cLanguage.t("wb_network.SettingsTable.ModbusUsage"),
                        string.Format("{0}&nbsp;{1}", RadioButtonModbusOn, cLanguage.t("wb_network.SettingsTable.ModbusOn")),
                        string.Format("{0}&nbsp;{1}", RadioButtonModbusOff, cLanguage.t("wb_network.SettingsTable.ModbusOff"))
                    );

                    /* modbus port to use */

                    settingsTable.AddBodyRow(
                        6, string.Empty,
                        cLanguage.t("wb_network.SettingsTable.ModbusPort"), ModbusPort
                    );
                }

                return settingsTable.ToHtmlString();
            }
        }

        /// <summary>
        /// Replaces the five characters that carry meaning in HTML text and attribute values with
        /// entities, so user input is shown literally; for example a&lt;b"c becomes
        /// a&amp;lt;b&amp;quot;c. The text must not be null, and its only caller passes a non-empty
        /// string.
        /// </summary>
        private static string HtmlEncode(string text)
        {
            StringBuilder sb = new StringBuilder(text.Length);

            foreach (char c in text)
            {
                switch (c)
                {
                    case '&': sb.Append("&amp;"); break;
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '"': sb.Append("&quot;"); break;
                    case '\'': sb.Append("&#39;"); break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// When Idle this yields the BSave button that ProcessPostData looks for. Any other state
        /// yields BConfirm, which ProcessPostData in this class does not act on.
        /// </summary>
        private static string ButtonSave
        {
            get
            {
                cHtmlInput button;
                
                switch (_setNwConfState)
                {
                    /* for saving process */

                    case SetNwConfStates.Idle:
                        button = new cHtmlInput("BSave");
                        button.Value = cLanguage.t("Buttons.Save");
                        break;
                        
                    /* for confirming save process (needs to restart network interface) */
                    
                    default:
                        button = new cHtmlInput("BConfirm");
                        button.Value = cLanguage.t("Buttons.Confirm");
                        break;
                    }
                    
                    button.Type = "submit";
                    
                    return button.ToHtmlString();
            }
        }

        private static string ButtonCancel
        {
            get
            {
                // A plain submit named BCancel. ProcessPostData here only clears the post data for
                // it, and in confirmation state it posts to wb_network_changed.htm with the rest
                // of the form.
                cHtmlInput button = new cHtmlInput("BCancel", "submit");

                button.Value = cLanguage.t("Buttons.Cancel");

                return button.ToHtmlString();
            }
        }

        /// <summary>
        /// Both DHCP radio buttons share the name RadioButtonDhcp, so only the checked one's value,
        /// on or off, is posted. The setter bypasses the temp copy and writes Convert.ToBoolean of
        /// the text straight to the live setting, so it needs True or False text. ProcessPostData
        /// sets _tempDhcpUsage directly instead.
        /// </summary>
        public static string RadioButtonDhcpOn
        {
            get
            {
                cHtmlRadioButton button = new cHtmlRadioButton("RadioButtonDhcp");

                button.Value = "on";

                switch (_setNwConfState)
                {
                    /* saving process => use local temo var */
                    
                    case SetNwConfStates.Idle:
                        button.Checked = nWebExchange.cWebExchange.NW_DhcpUsage;
                        break;
						
                    /* do not really change anything when confirmation of save process is pending */
				
                    default:
                        // While a confirmation is pending, the pending choice is shown and the
                        // button is made read-only, so the displayed values match what will be
                        // confirmed.
                        button.Checked = _tempDhcpUsage;
                        button.ReadOnly = true;
                        break;
                }
				
                return button.ToHtmlString();
            }

            set
            {
                nWebExchange.cWebExchange.NW_DhcpUsage = Convert.ToBoolean(value);
            }
        }

        /// <summary>
        /// Mirrors RadioButtonDhcpOn with inverted checks, so in every state exactly one of the two
        /// buttons is checked.
        /// </summary>
        public static string RadioButtonDhcpOff
        {
            get
            {
                cHtmlRadioButton button = new cHtmlRadioButton("RadioButtonDhcp");

                button.Value = "off";

                switch (_setNwConfState)
                {
                    /* saving process => use local temo var */
                    
                    case SetNwConfStates.Idle:
                        button.Checked = !nWebExchange.cWebExchange.NW_DhcpUsage;
                        break;
						
                    /* do not really change anything when confirmation of save process is pending */
				
                    default:
                        button.Checked = !_tempDhcpUsage;
                        button.ReadOnly = true;
                        break;
                }
				
                return button.ToHtmlString();
            }

            set
            {
                nWebExchange.cWebExchange.NW_DhcpUsage = Convert.ToBoolean(value);
            }
        }

        /// <summary>
        /// Size and MaxLength of 15 fit the longest dotted IPv4 address, such as 192.168.100.200.
        /// </summary>
        public static string IpAddr
        {
            get
            {
                cHtmlInput entryField = new cHtmlInput("IpAddr");

                entryField.Type = "text";
                entryField.Size = "15";
                entryField.MaxLength = "15";

                /* displaying previewed ip address */

                switch (_setNwConfState)
                {
                    /* saving process => use static temp ip address to display */

                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_IpAddr;
                        break;
						
                    /* do not really change anything when save process confirmation is pending */

                    default:
                        entryField.Value = _tempIpAddr;
                        entryField.ReadOnly = true;
                        break;
                }

                return entryField.ToHtmlString();
            }

            // A valid address replaces the pending one and clears any old error. An invalid one
            // leaves _tempIpAddr unchanged and is kept in _ipToSet so SettingsTable can show it in
            // an error row.
            set
            {
                /* save process */

                if (Tools.IsValidIpAddr(value))
                {
                    _tempIpAddr = value;

                    _ipToSet = string.Empty;
                }

                /* keep the invalid ip address to display an error message */

                else
                    _ipToSet = value;
            }
        }

        private static string SubnetMask
        {
            get
            {
                cHtmlInput entryField = new cHtmlInput("SubnetMask");

                entryField.Type = "text";
                entryField.Size = "15";
                entryField.MaxLength = "15";

                /* displaying previewed subnet mask */

                switch (_setNwConfState)
                {
                    /* saving process => use static temp subnet mask to display */

                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_SubnetMask;
                        break;

                    /* do not really change anything when save process confirmation is pending */

                    default:
                        entryField.Value = _tempSubnetMask;
                        entryField.ReadOnly = true;
                        break;
                }

                return entryField.ToHtmlString();
            }

            // Unlike IpAddr, a mask that fails Tools.IsValidPvSubnetMask is dropped silently, and
            // the earlier pending mask stays.
            set
            {
                /* save process */

                if (Tools.IsValidPvSubnetMask(value))
                    _tempSubnetMask = value;
            }
        }

        private static string Gateway
        {
            get
            {
                cHtmlInput entryField = new cHtmlInput("Gateway");

                entryField.Type = "text";
                entryField.Size = "15";
                entryField.MaxLength = "15";

                /* displaying previewed gateway */

                switch (_setNwConfState)
                {
                    /* saving process => use static temp gateway to display */

                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_Gateway;
                        break;

                    /* do not really change anything when save process confirmation is pending */

                    default:
                        entryField.Value = _tempGateway;
                        entryField.ReadOnly = true;
                        break;
                }

                return entryField.ToHtmlString();
            }

            // Gateway and DNS only need to pass Tools.IsIpAddr; a failing value keeps the previous
            // pending one without an error message.
            set
            {
                /* save process */

                if (Tools.IsIpAddr(value))
                    _tempGateway = value;
            }
        }

        private static string DnsIpAddr
        {
            get
            {
                cHtmlInput entryField = new cHtmlInput("DnsIpAddr");

                entryField.Type = "text";
                entryField.Size = "15";
                entryField.MaxLength = "15";

                /* displaying previewed dns ip addr */

                switch (_setNwConfState)
                {
                    /* saving process => use static temp dns ip addr to display */

                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_DnsIpAddr;
                        break;

                    /* do not really change anything when save process confirmation is pending */

                    default:
                        entryField.Value = _tempDnsIpAddr;
                        entryField.ReadOnly = true;
                        break;
                }

                return entryField.ToHtmlString();
            }

            set
            {
                /* save process */

                if (Tools.IsIpAddr(value))
                    _tempDnsIpAddr = value;
            }
        }

        /// <summary>
        /// Size and MaxLength of 5 allow up to five digits, enough for ports up to 65535.
        /// </summary>
        private static string WebserverPort
        {
            get
            {
                cHtmlInput entryField = new cHtmlInput("WebserverPort");

                entryField.Type = "text";
                entryField.MaxLength = "5";
                entryField.Size = "5";

                /* displaying previewed webserver port */

                switch (_setNwConfState)
                {
                    /* saving process => use static temp webserver port to display */

                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_WebserverPort;
                        break;

                    /* do not really change anything when save process confirmation is pending */

                    default:
                        entryField.Value = _tempWebserverPort;
                        entryField.ReadOnly = true;
                        break;
                }

                return entryField.ToHtmlString();
            }

            // The pending port is first reset to the live one, so a rejected value reverts to the
            // saved port rather than to an earlier pending entry. A valid port is then accepted
            // unless it is one of the six listed numbers: 8080 is taken, 8081 is ignored.
            set
            {
                /* save saving process temp */

                _tempWebserverPort = nWebExchange.cWebExchange.NW_WebserverPort;

                /* save process */

                if (Tools.IsValidPort(value))
                    switch (int.Parse(value))
                    {
                        case 21:
                        case 23:
                        case 502:
                        case 1248:
                        case 8081:
                        case 30100:
                            break;

                        default:
                            _tempWebserverPort = value;
                            break;
                    }
            }
        }

        private static string WebservicePort
        {
            get
            {
                cHtmlInput entryField = new cHtmlInput("WebservicePort");

                entryField.Type = "text";
                entryField.MaxLength = "5";
                entryField.Size = "5";

                /* displaying previewed webservice port */

                switch (_setNwConfState)
                {
                    /* saving process => use static temp webservice port to display */

                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_WebservicePort;
                        break;

                    /* do not really change anything when save process confirmation is pending */

                    default:
                        entryField.Value = _tempWebservicePort;
                        entryField.ReadOnly = true;
                        break;
                }

                return entryField.ToHtmlString();
            }

            // Only Tools.IsValidPort is checked here, with no excluded numbers, and a rejected
            // value leaves the earlier pending port in place.
            set
            {
                /* save process */

                if (Tools.IsValidPort(value))
                    _tempWebservicePort = value;
            }
        }

        /// <summary>
        /// Display only: the WAN address from Info.cNetwork goes into the row as plain text, with
        /// no input field and nothing posted.
        /// </summary>
        private static string PublicIpAddr
        {
            get
            {
                return Info.cNetwork.WAN_IP;
            }
        }

        /// <summary>
        /// Shows the live NAT port when Idle and the pending one otherwise; its setter accepts any
        /// value that passes Tools.IsValidPort.
        /// </summary>
        private static string StaticNatPortHttp
        {
            get
            {
                cHtmlInput entryField = new cHtmlInput("StaticNatPortHttp");

                entryField.Type = "text";
                entryField.Size = "5";
                entryField.MaxLength = "5";

                /* displaying previewed webserver port */

                switch (_setNwConfState)
                {
                    /* saving process => use static temp webserver port to display */

                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_NatPort;
                        break;

                    /* do not really change anything when save process confirmation is pending */

                    default:
                        entryField.Value = _tempStaticNatPortHttp;
                        entryField.ReadOnly = true;
                        break;
                }

                return entryField.ToHtmlString();
            }

            set
            {
                /* save process */

                if (Tools.IsValidPort(value))
                    _tempStaticNatPortHttp = value;
            }
        }

		/// <summary>
		/// Shares the RadioButtonModbus name with RadioButtonModbusOff. Unlike the DHCP pair, a
		/// pending state only changes which button is checked and does not set ReadOnly.
		/// </summary>
		public static string RadioButtonModbusOn
        {
            get
            {
				cHtmlRadioButton button = new cHtmlRadioButton("RadioButtonModbus");

                button.Value = "on";
                
                switch (_setNwConfState)
                {
                    /* saving process => use local tmp var */
                    
                    case SetNwConfStates.Idle:
                        button.Checked = nWebExchange.cWebExchange.NW_ModbusUsage;
                        break;
						
                    /* do not really change anything when confirmation of save process is pending */
				
                    default:
                        button.Checked = _tempModbusUsage;
                        break;
                }
                
                return button.ToHtmlString();
			}

			// Writes the live Modbus setting directly, like the DHCP setters; ProcessPostData sets
			// _tempModbusUsage itself.
			set
            {
                nWebExchange.cWebExchange.NW_ModbusUsage = Convert.ToBoolean(value);
			}
		}
		
        public static string RadioButtonModbusOff
        {
			get
            {
				cHtmlRadioButton button = new cHtmlRadioButton("RadioButtonModbus");
				
                button.Value = "off";
				
                switch (_setNwConfState)
                {
                    /* saving process => use local tmp var */
                    
                    case SetNwConfStates.Idle:
                        button.Checked = !nWebExchange.cWebExchange.NW_ModbusUsage;
                        break;
						
                    /* do not really change anything when confirmation of save process is pending */
				
                    default:
                        button.Checked = !_tempModbusUsage;
                        break;
                }
                
                return button.ToHtmlString();
			}

			set
            {
                nWebExchange.cWebExchange.NW_ModbusUsage = Convert.ToBoolean(value);
			}
		}
		
        private static string ModbusPort
        {
			get
            {
				cHtmlInput entryField = new cHtmlInput("ModbusPort");
				
                entryField.Type = "text";
                entryField.MaxLength = "5";
                entryField.Size = "5";
				
                /* displaying previewed modbus port */
                
                switch (_setNwConfState)
                {
                    /* saving process => use static temp modbus port to display */
                    
                    case SetNwConfStates.Idle:
                        entryField.Value = nWebExchange.cWebExchange.NW_ModbusPort;
                        break;
						
                    /* do not really change anything when save process confirmation is pending */
				
                    default:
                        entryField.Value = _tempModbusPort;
                        entryField.ReadOnly = true;
                        break;
                }
                
                return entryField.ToHtmlString();
			}

			// Rejects five listed numbers; 502, which the webserver port setter rejects, is
			// allowed here. There is no reset to the live port first, so a rejected value keeps
			// the earlier pending port. ProcessPostData checks clashes with the webserver and
			// webservice ports afterwards.
			set
            {
                /* save process */

                if (Tools.IsValidPort(value))
                    switch (int.Parse(value))
                    {
                        case 21:
                        case 23:
                        case 1248:
                        case 8081:
                        case 30100:
                            break;

                        default:
                            _tempModbusPort = value;
                            break;
                    }
			}
		}

        /// <summary>
        /// Idle shows live editable values, and every other state shows pending values read-only
        /// with a Confirm button. Only ToConfirmWithFollowingInfo is set in this class, and it is
        /// also the only state that changes the form action.
        /// </summary>
        private enum SetNwConfStates
        {
            Idle = 0,
            ToConfirm,
            ToConfirmWithFollowingInfo
        }

        /// <summary>
        /// Static, so one pending save is shared by every request to this page until a request
        /// without content resets it to Idle.
        /// </summary>
        private static SetNwConfStates _setNwConfState = SetNwConfStates.Idle;

        /// <summary>
        /// Pending values start as copies of the live settings when the type is initialized and are
        /// overwritten by the setters during a Save post. They are what the confirmation view
        /// displays and what ProcessPostData compares against the live settings.
        /// </summary>
        private static bool _tempDhcpUsage = nWebExchange.cWebExchange.NW_DhcpUsage;
        private static string _tempIpAddr = nWebExchange.cWebExchange.NW_IpAddr;
        private static string _tempSubnetMask = nWebExchange.cWebExchange.NW_SubnetMask;
        private static string _tempGateway = nWebExchange.cWebExchange.NW_Gateway;
        private static string _tempDnsIpAddr = nWebExchange.cWebExchange.NW_DnsIpAddr;
        private static string _tempStaticNatPortHttp = nWebExchange.cWebExchange.NW_NatPort;
        private static string _tempWebserverPort = nWebExchange.cWebExchange.NW_WebserverPort;
        private static string _tempWebservicePort = nWebExchange.cWebExchange.NW_WebservicePort;
        private static bool _tempModbusUsage = nWebExchange.cWebExchange.NW_ModbusUsage;
        private static string _tempModbusPort = nWebExchange.cWebExchange.NW_ModbusPort;

        /// <summary>
        /// Holds a rejected IP address from the last post until SettingsTable has shown its error
        /// once; empty means there is no error to show.
        /// </summary>
        private static string _ipToSet = string.Empty;

        private static string em = string.Empty;

        /// <summary>
        /// Text for the wb_network.MessageBar tag: set when a change needs confirming, and cleared
        /// on a request without content.
        /// </summary>
        public static string MessageBar
        {
            get
            {
                return em;
            }

            set
            {
                em = value;
            }
        }

        public Network()
        {
        }

        /* replacing metatag fields */

        protected override void ReplaceFields(ref nWebBox.Webserver.CompactListener.HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            // A request without content counts as opening the page fresh, which drops any pending
            // confirmation and its message.
            if (string.IsNullOrEmpty(httpReq.RequestUri.RequestContent)) // start only
            {
                MessageBar = string.Empty;

                _setNwConfState = SetNwConfStates.Idle;
            }

            /* set html replacement string metatags */

            _metaTags["wb_network.Form"] = Form;
            // Form, ButtonSave and SettingsTable all read _setNwConfState, so the state
            // ProcessPostData last left decides between live editable output and pending read-only
            // output.
            _metaTags["wb_network.ButtonSave"] = ButtonSave;
            _metaTags["wb_network.ButtonCancel"] = ButtonCancel;
            _metaTags["wb_network.SettingsTable"] = SettingsTable;
            _metaTags["wb_network.MessageBar"] = MessageBar;
        }

        /// <summary>
        /// Handles the Save step: each posted field is read through its matching property, whose
        /// setter validates it into the temp fields, and confirmation is requested if anything
        /// differs from the live settings. Exceptions are logged through cWebExchange.Exception and
        /// not rethrown, and the finally block clears the session's post data in every case,
        /// including when nothing was saved.
        /// </summary>
        protected override void ProcessPostData(ref nWebBox.Webserver.CompactListener.HttpProcessorWebRequest httpReq)
        {
            try // to release resources
            {
                // BSave is the name of the Save button, so only a Save submit enters this block;
                // Confirm and Cancel submits only reach the clearing in finally.
                if (!string.IsNullOrEmpty(httpReq.RequestUri.RequestContent) && cAsp.GetPostValue(null, "BSave") != null) // save details only
                {
                    /* dhcp usage */

                    if (cAsp.GetPostValue("off", "RadioButtonDhcp") == "on")
                        _tempDhcpUsage = true;
                    else
                        _tempDhcpUsage = false;
					
                    // Assigning through the properties runs their validating setters, so only
                    // accepted text reaches the temp fields. The DHCP and Modbus radios fall back
                    // to off when not posted. The three port fields are read only when present in
                    // the post data, as they are rendered only for access level 3 and above.
                    IpAddr = cAsp.GetPostValue(_tempIpAddr, "IpAddr");
                    SubnetMask = cAsp.GetPostValue(_tempSubnetMask, "SubnetMask");
                    Gateway = cAsp.GetPostValue(_tempGateway, "Gateway");
                    DnsIpAddr = cAsp.GetPostValue(DnsIpAddr, "DnsIpAddr");
                    StaticNatPortHttp = cAsp.GetPostValue(StaticNatPortHttp, "StaticNatPortHttp");

                    /* webserver port */

                    if (nWebBox.Webserver.Session.cSession.PostData.ContainsKey("WebserverPort"))
                        WebserverPort = cAsp.GetPostValue(WebserverPort, "WebserverPort");

                    /* webservice port */

                    if (nWebBox.Webserver.Session.cSession.PostData.ContainsKey("WebservicePort"))
                        WebservicePort = cAsp.GetPostValue(WebservicePort, "WebservicePort");

                    /* modbus usage */

                    if (cAsp.GetPostValue("off", "RadioButtonModbus") == "on")
                        _tempModbusUsage = true;
                    else
                        _tempModbusUsage = false;

                    /* modbus port */

                    if (nWebBox.Webserver.Session.cSession.PostData.ContainsKey("ModbusPort"))
                        ModbusPort = cAsp.GetPostValue(ModbusPort, "ModbusPort");

					/* ask for confirmation only if the modbus port differs from the webservice and webserver ports and something changed */
					
                    if (_tempModbusPort != _tempWebservicePort && _tempModbusPort != _tempWebserverPort)
						if (_tempDhcpUsage != nWebExchange.cWebExchange.NW_DhcpUsage || 
							_tempIpAddr != nWebExchange.cWebExchange.NW_IpAddr || 
							_tempSubnetMask  != nWebExchange.cWebExchange.NW_SubnetMask|| 
							_tempGateway  != nWebExchange.cWebExchange.NW_Gateway|| 
							_tempDnsIpAddr  != nWebExchange.cWebExchange.NW_DnsIpAddr|| 
							_tempStaticNatPortHttp  != nWebExchange.cWebExchange.NW_NatPort|| 
							_tempWebserverPort  != nWebExchange.cWebExchange.NW_WebserverPort|| 
							_tempWebservicePort  != nWebExchange.cWebExchange.NW_WebservicePort || 
							_tempModbusUsage  != nWebExchange.cWebExchange.NW_ModbusUsage|| 
							_tempModbusPort  != nWebExchange.cWebExchange.NW_ModbusPort)
                    {
                        _setNwConfState = SetNwConfStates.ToConfirmWithFollowingInfo;
                        MessageBar = cLanguage.t("wb_network.MessageBar");
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under the name cNetwork.ProcessPostData with only the exception message;
                // the exception is not rethrown.
                nWebExchange.cWebExchange.Exception("cNetwork.ProcessPostData", ex.Message);
            }
            finally
            {
                /* free resources */

                nWebBox.Webserver.Session.cSession.PostData.Clear();
            }
        }
    }
}
