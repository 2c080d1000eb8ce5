/*
 * Renders the plant communication settings page and applies what the user posts back.
 * ReplaceFields fills the template tags from static properties, each of which reads the current
 * value from cWebExchange and builds HTML. Which rows appear depends on the stored interface
 * (SMACOM or ETHERNET) and on the user's access level. ProcessPostData runs only when the Save
 * button was posted: it writes the fields back to cWebExchange, persists the configuration, and
 * always clears the session post data. GetAjax answers with the four SMACOM frame error counters
 * as JSON, one for each period that FrameErrorTable shows as a placeholder cell.
 */
using System;
using System.Text;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;
using nWebBox.DeviceProfiles;
using nWebBox.Webserver.Configuration;
using nWebBox.Webserver.Json;
using nWebBox.Webserver.Html.Menue;
using nWebExchange;
using ePermissionLevel = nSecurity.AccessLevels;


namespace nWebBox.Webserver.Html.Pages
{
	public class PL_Settings : WebPage
	{
		#region Web tag definitions
		/// <summary>
		/// The form posts back to plant_settings.htm, so the submitted fields reach ProcessPostData
		/// of this page.
		/// </summary>
		private static string Form
		{
			get
			{
				cHtmlFormOpener htmlForm = new cHtmlFormOpener();
				htmlForm.Method = "post";
				htmlForm.Action = "plant_settings.htm";

				return htmlForm.ToHtmlString();
			}
		}

		// displays a save button, which is construced as submit button
		private static string ButtonSave
		{
			get
			{
				// The input name matters, because ProcessPostData acts only when a field named
				// BSave is present. A post from BCancel therefore changes nothing and only clears
				// the session post data.
				cHtmlInput button = new cHtmlInput("BSave", "submit");
				button.Value = cLanguage.t("Buttons.Save");
				return button.ToHtmlString();
			}
		}

		// displays a cancel button, which is construced as submit button
		private static string ButtonCancel
		{
			get
			{
				cHtmlInput button = new cHtmlInput("BCancel", "submit");
				button.Value = cLanguage.t("Buttons.Cancel");
				return button.ToHtmlString();
			}
		}

		// displays and offers possibility to edit COM port settings
		private static string ComTable
		{
			get
			{
				cHtmlTable table = new cHtmlTable("ComTable", "standard-table");
				table.AddHeadRow( 2, "0-", cLanguage.t("plant_settings.CaptionComTable") );

				table.AddBodyRow( 2, string.Empty, cLanguage.t("plant_settings.Interface"), Interface );

				// These checks use the stored interface, not the one being edited. After the
				// interface is switched, the baud rate and framing rows appear or disappear only
				// when the page is rendered again.
				if ( cWebExchange.PvComInterface == "SMACOM" )
				{
					table.AddBodyRow( 2, string.Empty, cLanguage.t("plant_settings.ProtocolFrame"), ProtocolFrame );
					table.AddBodyRow( 2, string.Empty, cLanguage.t("plant_settings.Baudrate"), Baudrate );
				}

				// Only SERVICE level or higher sees the collision idle time. ProcessPostData
				// repeats the same level check before it accepts a posted value.
				if ( cWebExchange.AccessLevel >= ePermissionLevel.SERVICE )
					table.AddBodyRow( 2, string.Empty, cLanguage.t("plant_settings.PvCommMasterCollisionIdleTime"), PvCommMasterCollisionIdleTime );

				// The subnet mask field is rendered only for Installer level or higher when the
				// stored interface is ETHERNET.
				if ( cWebExchange.AccessLevel >= ePermissionLevel.Installer && cWebExchange.PvComInterface == "ETHERNET" )
				{
					table.AddBodyRow( 2, string.Empty, cLanguage.t("plant_settings.PvSubnetMask"), PvSubnetMask );
				}
					
				return table.ToHtmlString();
			}
		}

		// displays the SMACOM message error statistic table
		private static string FrameErrorTable
		{
			get
			{
                // Returns an empty string for any interface other than SMACOM, or when the session
                // login level is below Installer. The template tag then resolves to nothing.
                if (cWebExchange.PvComInterface != "SMACOM")
				{
					return string.Empty;
				}

				if ( cSession.PeerManager.LoginLevel >= ePermissionLevel.Installer )
				{
					cHtmlTable table = new cHtmlTable("FrameErrors", "standard-table");
					
					cHtmlTableRow tr;
					cHtmlTableData td;
				
					// table head
					table.AddHeadRow( 5, "0-", "SMACOM frame errors" );

					// data rows
					tr = new cHtmlTableRow("oddrow");

					// first body row
					td = new cHtmlTableData("colhead");
					td.Add( new cHtmlText( "current" ) );
					tr.Add( td ); td.Clear();
				
					td.Class = "colhead";
					td.Add(new cHtmlText("last 60 seconds"));
					tr.Add(td); td.Clear();

					td.Class = "colhead";
					td.Add(new cHtmlText("last 15 minutes"));
					tr.Add(td); td.Clear();

					td.Class = "colhead";
					td.Add(new cHtmlText("last 24 hours"));
					tr.Add(td); td.Clear();

					td.Class = "colhead";
					td.Add(new cHtmlText("&nbsp;"));
					tr.Add(td); td.Clear();

					// add body row to table
					table.Tbody.Add( tr ); tr.Clear();

					// second body row
					tr.Class = "evenrow";

					// Second row: each cell gets an ID (current, last1m, last15m, last24h) and
					// shows "-" until values arrive. GetAjax supplies the four counters for these
					// periods.
					td.Class = "colframe";
					td.ID = "current";
					td.Add(new cHtmlText("-"));
					tr.Add(td); td.Clear();

					td.Class = "colframe";
					td.ID = "last1m";
					td.Add(new cHtmlText("-"));
					tr.Add(td); td.Clear();

					td.Class = "colframe";
					td.ID = "last15m";
					td.Add(new cHtmlText("-"));
					tr.Add(td); td.Clear();

					td.Class = "colframe";
					td.ID = "last24h";
					td.Add(new cHtmlText("-"));
					tr.Add(td); td.Clear();

					td.Class = "colframe";
					td.Add(new cHtmlText("&nbsp;"));
					tr.Add(td); td.Clear();
				
					// add body row to table
					table.Tbody.Add( tr ); tr.Clear();

					return table.ToHtmlString();
				}

				return string.Empty;
			}
		}

		// html selects to change the frame protocol used to communication with photovoltaic devices
		private static string ProtocolFrame
		{
			get
			{
                // A single option object is reused for every entry. IsSelected compares the saved
                // framing with each option value to decide which option is marked.
                string savedProtocol = cWebExchange.PvComFraming;
				cHtmlSelect select = new cHtmlSelect("ProtocolFrame", "1");

				// Protocol RENMENO-NET
				cHtmlOption option = new cHtmlOption();
                option.Text = "RENMENO-NET";
				option.Value = option.Text;
				option.selected = option.IsSelected(savedProtocol, option.Value);
				select.AddOption(option.ToHtmlString());

				// Protocol SUNNY-NET
				if ( cWebExchange.PvComInterface.Equals("SMACOM") )
				{
                    option.Text = "SUNNY-NET";
					option.Value = option.Text;
					option.selected = option.IsSelected(savedProtocol, option.Value);
					select.AddOption(option.ToHtmlString());
				}

				return select.ToHtmlString();
			}
		}
		

		
		// html selects containing the SMACOM communication interface 
		private static string Interface
		{
			get
			{
                string savedInterface = cWebExchange.PvComInterface;
				cHtmlSelect select = new cHtmlSelect("Interface", "1");

				// add SMACOM interface
				cHtmlOption option = new cHtmlOption();
				// The displayed text and the submitted value differ. The value SMACOM is what gets
				// posted and stored, and it is what every interface comparison in this class tests
				// against.
				option.Text = "RENMENO-COM";
				option.Value = "SMACOM";
				option.selected = option.IsSelected( savedInterface, option.Value );
				select.AddOption( option.ToHtmlString() );

				// add ethernet interface
				option.Text = "ETHERNET";
				option.Value = "ETHERNET";
				option.selected = option.IsSelected( savedInterface, option.Value );
				select.AddOption( option.ToHtmlString() );

				return select.ToHtmlString();
			}
		}



		// html selects to change the baudrate used to communication with photovoltaic devices
		private static string Baudrate
		{
			get
			{
				// The baud rate is handled as a string throughout. It is compared against the
				// option values 1200, 9600 and 19200.
				string savedBaudrate = cWebExchange.PvComBaudrate;
				cHtmlSelect select = new cHtmlSelect("Baudrate", "1");
				cHtmlOption option = new cHtmlOption();

				// baudrate 1200
				option.Text = "1200";
				option.Value = option.Text;
				option.selected = option.IsSelected(savedBaudrate, option.Value);
				select.AddOption( option.ToHtmlString() );

				// baudrate 9600
				option.Text = "9600";
				option.Value = option.Text;
				option.selected = option.IsSelected(savedBaudrate, option.Value);
				select.AddOption( option.ToHtmlString() );

				// baudrate 19200
				option.Text = "19200";
				option.Value = option.Text;
				option.selected = option.IsSelected(savedBaudrate, option.Value);
				select.AddOption( option.ToHtmlString() );

				return select.ToHtmlString();
			}
		}





        private static string PvCommMasterCollisionIdleTime
        {
            get
            {
                string savedPvCommMasterCollisionIdleTime = cWebExchange.PvComMasterCollisionIdleTime;
                cHtmlSelect select = new cHtmlSelect("PvComMasterCollisionIdleTime", "1");
                cHtmlOption option = new cHtmlOption();

                // The choices come from cWebExchange.PvComMasterCollisionIdleTimes in that order.
                // An empty list produces a select with no options.
                foreach (string pvCommMasterCollisionIdleTime in cWebExchange.PvComMasterCollisionIdleTimes)
                {
                    option.Text = pvCommMasterCollisionIdleTime;
                    option.Value = option.Text;
                    option.selected = option.IsSelected(savedPvCommMasterCollisionIdleTime, option.Value);
                    select.AddOption(option.ToHtmlString());
                }

                return select.ToHtmlString();
            }
        }




		private static string PvSubnetMask
		{
			get
			{
				string mask = cWebExchange.PV_SubnetMask;
				cHtmlInput ip = new cHtmlInput("PvSubnetMask");
				ip.Type = "text";
				ip.Value = mask;
		
				return ip.ToHtmlString();
			}
			// The mask is written only when Tools.IsValidPvSubnetMask accepts it. Rejected input
			// is ignored, and the previous mask stays in effect.
			set
			{
				if ( Tools.IsValidPvSubnetMask( value ) )
				{
					cWebExchange.PV_SubnetMask = value;
				}
			}
		}
		#endregion




		#region Method members


		
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			// Each key names a placeholder in the page template that is replaced by the generated
			// HTML.
			_metaTags["plant_settings.Form"] = Form;
			_metaTags["plant_settings.ComTable"] = ComTable;
			_metaTags["plant_settings.ButtonSave"] = ButtonSave;
			_metaTags["plant_settings.ButtonCancel"] = ButtonCancel;
			_metaTags["plant_settings.FrameError"] = FrameErrorTable;
		}



		protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
		{
			try
			{
				// Each field is first read with a null first argument, and tested against null, so
				// only fields present in the post are applied.
				if ( cAsp.GetPostValue( null, "BSave" ) != null )
				{
					string errStr = string.Empty;
					string interfaceStr = cAsp.GetPostValue( null, "Interface" );
					string baudrateStr = cAsp.GetPostValue( null, "Baudrate" );
                    string pvCommMasterCollisionIdleTimeStr = cAsp.GetPostValue(null, "PvComMasterCollisionIdleTime");

					if (interfaceStr != null)
					{
						cWebExchange.PvComInterface = cAsp.GetPostValue( "SMACOM", "Interface" );
					}

					if (baudrateStr != null)
					{
                        cWebExchange.PvComBaudrate = cAsp.GetPostValue(cWebExchange.PvComBaudrate, "Baudrate");
					}

					// set communication framer strategy depending on selected communication interface
					if ( cAsp.GetPostValue( null, "ProtocolFrame" ) != null )
					{
						// A non-SMACOM interface forces RENMENO-NET, which matches the select that
						// offers SUNNY-NET only for SMACOM. The decision uses the newly posted
						// interface, so framing and interface are saved consistently.
						if (interfaceStr.Equals("SMACOM"))
						{
							cWebExchange.PvComFraming = cAsp.GetPostValue(cWebExchange.PvComFraming, "ProtocolFrame");
						}
						else
						{
							cWebExchange.PvComFraming = "RENMENO-NET";
						}
					}

                    if (pvCommMasterCollisionIdleTimeStr != null && cWebExchange.AccessLevel >= ePermissionLevel.SERVICE)
                    {
                        cWebExchange.PvComMasterCollisionIdleTime = cAsp.GetPostValue(cWebExchange.PvComMasterCollisionIdleTime, "PvComMasterCollisionIdleTime");
                    }

					if ( errStr != null )
					{
						// The current mask is passed as the first argument. The value goes through
						// the PvSubnetMask setter, so only a mask that passes validation replaces
						// it.
						PvSubnetMask = cAsp.GetPostValue( cWebExchange.PV_SubnetMask, "PvSubnetMask" );
					}

					// The configuration is persisted once, after all fields are set. An exception
					// anywhere above skips this step and is reported through
					// cWebExchange.Exception.
					MainClass.Config.StoreConfig();
				}
			}
			catch (Exception ex)
			{
				cWebExchange.Exception("cPortal.ProcessPostData", ex.Message);
			}
			finally
			{
				// Runs after a save, a cancel or a failure alike, so no posted values carry over
				// to the next request in the session.
				cSession.PostData.Clear();
			}
		}
		
		/// <summary>
		/// Each counter is turned into a string for JsonNumber. The resulting object, with the keys
		/// Current, Last1m, Last15m and Last24h, is appended to the response template.
		/// </summary>
		public static void GetAjax( ref HttpProcessorWebRequest httpreq, ref StringBuilder template)
		{
			JsonObject jobj = new JsonObject();
			jobj.Add( new JsonNumber( "Current", MainClass.ComManager.FrameErrCurrent.ToString() ) );
			jobj.Add( new JsonNumber( "Last1m", MainClass.ComManager.FrameErrLast1M.ToString() ) );
			jobj.Add( new JsonNumber( "Last15m", MainClass.ComManager.FrameErrLast15M.ToString() ) );
			jobj.Add( new JsonNumber( "Last24h", MainClass.ComManager.FrameErrLast24H.ToString() ) );
		
			template.Append( jobj.JsonStr );
		}


		#endregion
	}
}
