/*
 * Holds the table of request paths and the helpers that decode form and query strings. The
 * constructor fills PageList with one PageProperties per path, giving the access level a requester
 * needs and, for dynamic pages, the delegate that builds the response. PageAccessLevels is a
 * smaller second table mapping eight paths to their level as a byte. ReplaceEscapeCharacters
 * splits an urlencoded string into a key/value Hashtable and calls ReplaceAsciiCharacters to undo
 * percent-escapes. GetPostValue reads one field from the session's post data and falls back to a
 * caller-supplied value when the field is absent or holds a quote or angle bracket.
 */
using System;
using System.Text;
using System.Collections;
using System.Globalization;

using nSecurity;
using nWebBox.Webserver.Html.Pages;
using nWebBox.Webserver.RPC;
using nWebBox.Webserver.Session;

namespace nWebBox.Webserver.Html
{
    /// <summary>
    /// Both tables are public and settable, so other code can read or replace them after
    /// construction; the constructor only fills them once.
    /// </summary>
    public class cAsp
    {

        #region Properties

        /// <summary>
        /// Keys are request paths; values are the AccessLevels value cast to byte rather than the
        /// enum itself.
        /// </summary>
        private Hashtable _PageAccessLevels;
        public Hashtable PageAccessLevels
        {
            get { return _PageAccessLevels; }
            set { _PageAccessLevels = value; }
        }

        /// <summary>
        /// Keys are request paths including the leading slash, and each value is a PageProperties.
        /// A path not registered here has no entry, so the Hashtable indexer yields null for it.
        /// </summary>
        private Hashtable _PageList;
        public Hashtable PageList
        {
            get { return _PageList; }
            set { _PageList = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Registration order does not matter for lookup, but every path must be distinct:
        /// Hashtable.Add throws ArgumentException on a repeated key, which would make this
        /// constructor fail.
        /// </summary>
        public cAsp()
        {
            // Capacity 11 is only an initial size hint; the table grows if more paths are added.
            PageAccessLevels = new Hashtable( 11 );
            // These eight paths repeat entries in PageList with the same User level; changing a
            // level in one table does not change it in the other.
            PageAccessLevels.Add( "/", (byte)AccessLevels.User );
            PageAccessLevels.Add( "/index.html", (byte)AccessLevels.User );
            PageAccessLevels.Add( "/top.htm", (byte)AccessLevels.User );
            PageAccessLevels.Add( "/bottom.htm", (byte)AccessLevels.User );
            PageAccessLevels.Add( "/home_frameset.htm", (byte)AccessLevels.User );
            PageAccessLevels.Add( "/home_menue.htm", (byte)AccessLevels.User );
            PageAccessLevels.Add( "/home.htm", (byte)AccessLevels.User );
            PageAccessLevels.Add( "/home.ajax", (byte)AccessLevels.User );


            // Capacity 100 is a starting size for the number of pages registered below.
            PageList = new Hashtable( 100 );
         
            // A null build method makes the entry static (IsDynamic is false), so only the
            // required access level is stored for it.
            PageList.Add( "/", new PageProperties( AccessLevels.User, null ) );
            PageList.Add( "/index.html", new PageProperties( AccessLevels.User, null ) );
            // Each instance-method delegate binds to a page object created here once, so that
            // object lives as long as this cAsp and is shared by every call through this entry.
            PageList.Add( "/top.htm", new PageProperties( AccessLevels.User, new BuildMethodDelegate( new Top().CreateHtml ) ) );
            PageList.Add( "/bottom.htm", new PageProperties( AccessLevels.User, new BuildMethodDelegate( new Bottom().CreateHtml ) ) );

            // Home
            PageList.Add( "/home_frameset.htm", new PageProperties( AccessLevels.User, null ) );
            // Menu pages register ReplaceFields while content pages register CreateHtml; both
            // compile only because they match the BuildMethodDelegate signature.
            PageList.Add( "/home_menue.htm", new PageProperties( AccessLevels.User, new BuildMethodDelegate( new HomeMenue().ReplaceFields ) ) );
            PageList.Add( "/home.htm", new PageProperties( AccessLevels.User, new BuildMethodDelegate( new Home().CreateHtml ) ) );

            // Webbox System
            PageList.Add( "/wb_system_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            // Like the other Webbox sections, this one has a static frameset page, a menu built by
            // ReplaceFields and a content page built by CreateHtml.
            PageList.Add( "/wb_system_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WB_System_Menue().ReplaceFields ) ) );
            PageList.Add( "/wb_system.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WB_System().CreateHtml ) ) );

            // Webbox EventLog
            PageList.Add( "/wb_eventlog_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_eventlog_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WebBoxEventLogMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_eventlog.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new EventLog().CreateHtml ) ) );

            // Webbox System Information
            PageList.Add( "/wb_info_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_info_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WebBoxSystemInfoMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_info.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new SystemInfo().CreateHtml ) ) );

            // Webbox System Shutdown
            PageList.Add( "/wb_systemshutdown.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new SystemShutdown().CreateHtml ) ) );
            PageList.Add( "/setting_factory_defaults.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new FactoryDefaults().CreateHtml ) ) );
            
            // Webbox Date & Time
            PageList.Add( "/wb_datetime_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_datetime_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WebBoxSystemDateTimeMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_datetime.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WB_DateTime().CreateHtml ) ) );

            // Webbox Network
            PageList.Add( "/wb_network_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_network_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WebBoxNetworkMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_network.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new Network().CreateHtml ) ) );
            PageList.Add( "/wb_network_changed.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new NetworkChanged().CreateHtml ) ) );

            // Webbox Modem
            PageList.Add( "/wb_modem_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_modem_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WebBoxModemMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_modem.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new Modem().CreateHtml ) ) );

            // Webbox Modem Test
            PageList.Add( "/wb_modem_test.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new ModemTest().CreateHtml ) ) );
            PageList.Add( "/wb_modem_signaltest.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new ModemSignalTest().CreateHtml ) ) );

            //Webbox Portal
            PageList.Add( "/wb_portal_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_portal_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WebBoxPortalMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_portal.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new Portal().CreateHtml ) ) );

            // Webbox Security
            PageList.Add( "/wb_security_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_security_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WebBoxSecurityMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_security.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new Security().CreateHtml ) ) );

            // Webbox Recording
            PageList.Add( "/wb_recording_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_recording_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WB_RecordingMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_recording.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WB_Recording().CreateHtml ) ) );

            // Webbox Files
            PageList.Add( "/wb_files_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/wb_files_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WB_FilesMenue().ReplaceFields ) ) );
            PageList.Add( "/wb_files.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new WB_Files().CreateHtml ) ) );

            // Plant*Devices
            PageList.Add( "/plant_devices_frameset.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/plant_devices_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantDevicesMenue().ReplaceFields ) ) );
            PageList.Add( "/plant_devices_treefrm.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantDevicesTreeFrm().CreateHtml ) ) );

            // The device-frame entry itself is static, while its three variants below each have
            // their own builder.
            PageList.Add( "/plant_devices_devfrm.htm", new PageProperties( AccessLevels.Installer, null ) );
            PageList.Add( "/plant_devices_devfrm_single.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantDevicesDevFrmSingle().CreateHtml ) ) );
            PageList.Add( "/plant_devices_devfrm_multi.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantDevicesDevFrmMulti().CreateHtml ) ) );
            PageList.Add( "/plant_devices_devfrm_webbox.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantDevicesDevFrmWebBox().CreateHtml ) ) );

            // PlantXXX - Broadcast Update
            PageList.Add( "/plant_devices_bu_fs.htm", new PageProperties( AccessLevels.Service, null ) );

            // The broadcast-update pages require Service rather than the Installer level used by
            // the device pages around them.
            PageList.Add( "/plant_devices_bu_menue.htm", new PageProperties( AccessLevels.Service, new BuildMethodDelegate( new BroadcastUpdateMenue().ReplaceFields ) ) );
            PageList.Add( "/plant_devices_bu.htm", new PageProperties( AccessLevels.Service, new BuildMethodDelegate( new BroadcastUpdate().CreateHtml ) ) );

            // Plant
            PageList.Add( "/plant_current.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantCurrentValues().CreateHtml ) ) );
            PageList.Add( "/plant_parameter.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantParameter().CreateHtml ) ) );
            PageList.Add( "/plant_on_param_set_topframe.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new OnParamSetTopFrame().CreateHtml ) ) );
            PageList.Add( "/plant_on_param_set_bottomframe.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new OnParamSetBottomFrame().CreateHtml ) ) );
            PageList.Add( "/plant_testchannels.htm", new PageProperties( AccessLevels.Admin, new BuildMethodDelegate( new PlantTestChannels().CreateHtml ) ) );

            // Plant*Settings
            PageList.Add( "/plant_settings_fs.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/plant_settings_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PL_SettingsMenue().ReplaceFields ) ) );
            PageList.Add( "/plant_settings.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PL_Settings().CreateHtml ) ) );

            // Plant*Detection
            PageList.Add( "/plant_detection_frameset.htm", new PageProperties( AccessLevels.Installer, null ) );

            PageList.Add( "/plant_detection_menue.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantDevicesDetectionMenue().ReplaceFields ) ) );
            PageList.Add( "/plant_detection.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new PlantDetection().CreateHtml ) ) );
            PageList.Add( "/plant_on_detection_frameset.htm", new PageProperties( AccessLevels.Installer, null ) );
            PageList.Add( "/plant_on_detection_topframe.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new OnDetectionTopFrame().CreateHtml ) ) );
            PageList.Add( "/plant_on_detection_bottomframe.htm", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( new OnDetectionBottomFrame().CreateHtml ) ) );

            // Test
            PageList.Add( "/test_frameset.htm", new PageProperties( AccessLevels.System, null ) );

            // Error
            PageList.Add( "/error.htm", new PageProperties( AccessLevels.System, null ) );

            // Debugger
            PageList.Add( "/debugger_fs.htm", new PageProperties( AccessLevels.Admin, null ) );

            PageList.Add( "/debugger_menue.htm", new PageProperties( AccessLevels.Admin, new BuildMethodDelegate( new DebuggerMenue().ReplaceFields ) ) );
            PageList.Add( "/debugger.htm", new PageProperties( AccessLevels.Admin, new BuildMethodDelegate( new Debugger().CreateHtml ) ) );

            // Developer
            PageList.Add( "/developer_fs.htm", new PageProperties( AccessLevels.System, null ) );

            PageList.Add( "/developer_menue.htm", new PageProperties( AccessLevels.System, new BuildMethodDelegate( new DeveloperMenue().ReplaceFields ) ) );
            PageList.Add( "/developer.htm", new PageProperties( AccessLevels.System, new BuildMethodDelegate( new Developer().CreateHtml ) ) );

            // Service
            PageList.Add( "/service_fs.htm", new PageProperties( AccessLevels.Admin, null ) );

            PageList.Add( "/service_menue.htm", new PageProperties( AccessLevels.Admin, new BuildMethodDelegate( new ServiceMenue().ReplaceFields ) ) );
            PageList.Add( "/service.htm", new PageProperties( AccessLevels.Admin, new BuildMethodDelegate( new Service().CreateHtml ) ) );


            //
            // AJAX
            // 
            PageList.Add( "/abort.ajax", new PageProperties( AccessLevels.User, new BuildMethodDelegate( Ajax.Abort ) ) );

            // AJAX endpoints bind static methods, so no page object is held for them; Home.GetAjax
            // runs without the Home instance created for /home.htm.
            PageList.Add( "/home.ajax", new PageProperties( AccessLevels.User, new BuildMethodDelegate( Home.GetAjax ) ) );

            // These plant endpoints bind the static GetAjax of the same page classes whose
            // instances build the matching .htm pages.
            PageList.Add( "/current_values.ajax", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( PlantCurrentValues.GetAjax ) ) );
            PageList.Add( "/test_channels.ajax", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( PlantTestChannels.GetAjax ) ) );
            PageList.Add( "/dev_frm_multi.ajax", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( PlantDevicesDevFrmMulti.GetAjax ) ) );
            PageList.Add( "/dev_treefrm.ajax", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( PlantDevicesTreeFrm.GetAjax ) ) );
            PageList.Add( "/dev_frm_webbox.ajax", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( PlantDevicesDevFrmWebBox.GetAjax ) ) );
            PageList.Add( "/dev_frm_single.ajax", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( PlantDevicesDevFrmSingle.GetAjax ) ) );

            PageList.Add( "/debugger.ajax", new PageProperties( AccessLevels.Service, new BuildMethodDelegate( Debugger.GetAjax ) ) );

            PageList.Add( "/bu.ajax", new PageProperties( AccessLevels.Service, new BuildMethodDelegate( BroadcastUpdate.GetAjax ) ) );

            PageList.Add( "/wb_info.ajax", new PageProperties( AccessLevels.Admin, new BuildMethodDelegate( SystemInfo.GetAjax ) ) );
            // This endpoint reuses the SystemInfo class but calls GetWebService rather than
            // GetAjax.
            PageList.Add( "/popup.ajax", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( SystemInfo.GetWebService ) ) );

            PageList.Add( "/wb_binstatus.ajax", new PageProperties( AccessLevels.User, new BuildMethodDelegate( WB_Recording.GetBinStatus ) ) );
            PageList.Add( "/wb_recording.ajax", new PageProperties( AccessLevels.User, new BuildMethodDelegate( WB_Recording.GetAjax ) ) );

            PageList.Add( "/plant_settings.ajax", new PageProperties( AccessLevels.Service, new BuildMethodDelegate( PL_Settings.GetAjax ) ) );

            //
            // Pages for the RPC server
            // 
            PageList.Add( "/rpc", new PageProperties( AccessLevels.Installer, new BuildMethodDelegate( Rpc.ProcessRequest ) ) );
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Very simple XSS check.
        /// 
        /// We check for " < > because of xss.
        /// </summary>
        private static readonly char[] _blacklist = new[] { '"', '<', '>' };
    
        
        /// <summary>
        /// Splits an urlencoded string such as a query string into a Hashtable of decoded
        /// name/value pairs. Inputs shorter than three characters return null rather than an empty
        /// table, so "a=" gives null while "a=b" gives {a: b}. Every '+' becomes a space before
        /// percent-decoding, so an encoded %2B survives as a literal plus. A null input throws on
        /// the Length check.
        /// </summary>
        public static Hashtable ReplaceEscapeCharacters( string s )
        {
            string[] xargs;
            // Twenty is an initial capacity, not a limit on the number of parameters.
            Hashtable ht = new Hashtable( 20 );

            // do we have any params?
            if ( s.Length < 3 )
                return null;

            // Replace all + with space
            s = s.Replace( "+", " " );

            // Split into single params
            foreach ( string param in s.Split( '&' ) )
            {
                // Splitting happens before decoding, so an encoded %26 or %3D stays inside its
                // name or value instead of acting as a separator. Only the first two pieces are
                // used: "a=b=c" stores a with value b and drops c.
                xargs = param.Split( '=' );

                // Replace ASCII characters
                for ( int i = 0; i < xargs.Length; i++ )
                    ReplaceAsciiCharacters( ref xargs[ i ] );

                // A parameter with no '=' is skipped. A repeated key keeps the value that comes
                // last.
                if ( xargs.Length > 1 )
                    // Add param to hashtable
                    ht[ xargs[ 0 ] ] = xargs[ 1 ];
            }

            // return the client querystring values
            return ht;
        }

        /// <summary>
        /// Decodes %XX escapes in place through the ref parameter, collecting bytes and reading
        /// them back as UTF-8 so that multibyte sequences such as %C3%B6 join into one character.
        /// Example: "%41b" reads 0x41 at i=0, moves on to i=3, copies 'b', and ends as "Ab" with
        /// j=2.
        /// </summary>
        public static void ReplaceAsciiCharacters( ref string s )
        {
            int i = 0;
            int j = 0;
            string hex;
            // One byte per input character is enough, since each plain character and each
            // three-character escape yields exactly one byte.
            byte[] chars = new byte[ s.Length ];

            for ( ; i < s.Length; i++ )
            {
                if ( '%' != s[ i ] )
                {
                    chars[ j ] = (byte)s[ i ];
                }
                else
                {
                    try
                    {
                        // Substring throws when fewer than two characters follow the '%', and
                        // byte.Parse throws on non-hex text; both land in the catch below.
                        hex = s.Substring( i + 1, 2 );
                        chars[ j ] = byte.Parse( hex, NumberStyles.HexNumber );
                        // Skips the two hex digits; the loop's own increment then moves past the
                        // escape.
                        i += 2;
                    }
                    catch
                    {
                        // On a malformed escape the '%' is kept literally and the following
                        // characters are processed normally, so "%zz" stays "%zz".
                        chars[ j ] = (byte)s[ i ];
                    }
                }

                // j counts bytes written and falls behind i once any escape has been decoded.
                j++;
            }

            // Only the first j bytes are decoded, leaving out the unused tail of the array.
            s = Encoding.UTF8.GetString( chars, 0, j );
        }

        /// <summary>
        /// Get POST value, return current value if empty
        /// </summary>
        /// <param name="currentValue">current value</param>
        /// <param name="item">item</param>
        public static string GetPostValue( string currentValue, string item )
        {
            // XSS:
            if (cSession.PostData.ContainsKey(item) == false)
                return currentValue;

            // A stored value containing a double quote or angle bracket is rejected and the
            // caller's current value is returned instead, so "<b>" is never handed back. The cast
            // assumes post data values are strings.
            if (((string) cSession.PostData[item]).IndexOfAny(_blacklist) >= 0)
                return currentValue;

            // Reaching here means the field exists and holds none of the characters in _blacklist;
            // the value is returned unchanged, with no trimming or decoding.
            return (string)cSession.PostData[ item ];
        }

        #endregion

    }

}
