/*
 * Gathers device facts at startup and holds them in static properties that other parts of the
 * program read and write, along with the results of later network, portal, FTP and e-mail actions.
 * Init stamps the boot time and copies hardware identity, versions, serial ports and installed
 * languages into the nested cWebBox and cHwCom stores. It then builds the host name from device
 * type and serial number. RefreshUsb can be called again later to track a USB serial device being
 * plugged in or removed; it logs each change and raises EvInfoUsbChanged. The nested classes hold
 * no logic beyond a few guarded or derived accessors.
 */
using System;
using System.Net;
using System.Reflection;

using nFileManager;
using nWbRas;
using nWbHardware;
using nWbHardware.Configuration;
using nHardware;
using nWbLogging;
using nWebBox.Webserver.Session;
using LOGINLEVEL = nSecurity.AccessLevels;

namespace nWebBox
{
    /// <summary>
    /// All members are static; there is no instance state, so every caller sees the same values.
    /// </summary>
    public class Info
    {
        #region Events
        public delegate void EvInfo();
        /// <summary>
        /// Raised at the end of every RefreshUsb call, whether or not the USB state changed;
        /// handlers run synchronously on the caller's thread.
        /// </summary>
        public static event EvInfo EvInfoUsbChanged;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: ReadHardware must run before the host name is built, because it fills
        /// HW_DeviceType and HW_SerialNo.
        /// </summary>
        public static void Init()
        {
            // read boot timestamp 
            cWebBox.HW_Boot = DateTime.Now;
            // ReadHardware and ReadInstalledVersion have no try block, so an exception in either
            // ends Init before the ports, languages and host name are read.
            ReadHardware();
            ReadInstalledVersion();
            // Exceptions are swallowed inside ReadComDevices, so a port failure does not stop the
            // language scan or the host name step.
            ReadComDevices();
            ReadInstalledLanguages();
            // Plain concatenation with no separator: device type "X" and serial "42" give host
            // name "X42".
            cHardware.HostName = cWebBox.HW_DeviceType + cWebBox.HW_SerialNo;
        }
        #endregion

        #region private functions

        /// <summary>
        /// Copies identity values from cHardware into cWebBox; SUSyId is cast to int for storage.
        /// </summary>
        private static void ReadHardware()
        {
            cWebBox.MAC = cHardware.Ethernet.MacAddress;
            cWebBox.HW_DeviceType = cHardware.DeviceName;
            cWebBox.HW_Version = cHardware.Revision;
            cWebBox.HW_SerialNo = cHardware.SerialNumber;
            cWebBox.SUSyId = (int)cHardware.SUSyId;
        }

        /// <summary>
        /// APP_Version is taken from the executing assembly's version, formatted by RENMENOVersion, not
        /// from any file on the data drive.
        /// </summary>
        private static void ReadInstalledVersion()
        {
            cWebBox.OS_Version = cHardware.OSVersion;
            Assembly exe = Assembly.GetExecutingAssembly() ; // Get the current executing assembly 
            AssemblyName asmNm = exe.GetName(); // Get the AssemblyName of the assembly 
            cWebBox.APP_Version = new RENMENOVersion(asmNm.Version).ToString();
        }

        private static void ReadInstalledLanguages()
        {
            try
            {
                // Each file in the data drive's web folder matching www_ plus two characters plus
                // .zip counts as one installed language.
                string[] languages = cFileManager.cDirectory.GetFiles(Drive.Data, "web", "www_??.zip");
                // A null result leaves InstalledLanguages untouched, and it stays null until a
                // scan returns files.
                if (languages != null)
                {
                    cWebBox.InstalledLanguages = new string[languages.Length];
                    for (int i = 0; i < languages.Length; i++)
                    {
                        // Takes characters 4 and 5 of each returned entry and lowercases them, so
                        // "www_DE.zip" gives "de"; this relies on the entries being bare file
                        // names.
                        cWebBox.InstalledLanguages[i] = languages[i].Substring(4, 2).ToLower();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged with their message and never rethrown, so Init goes on to
                // build the host name.
                cEventLog.Exception("WebBox", "Error in ReadInstalledLanguages: {0}", ex.Message);
            }
        }

        /// <summary>
        /// removed says whether this call reports a removal. When the USB device is missing and
        /// removed is false, the previous state is kept, so the startup call from ReadComDevices
        /// can only mark USB present, never absent.
        /// </summary>
        public static void RefreshUsb(bool removed)
        {
            IComDevices com = cHardware.GetComDevices();
            ComDevice com_dv = com[ComDeviceId.USB];
            if (com_dv != null)
            {
                // The "on" event is logged only on a change from unavailable to available, so
                // repeated calls with the device present do not log again.
                if (!cHwCom.USBCOM_Available)
                {
                    cEventLog.User.Information("WebBox", "USBCOM", "Info.RefreshUsb", cLog.evtWBUsbOn, com_dv.Type);
                }
                // Port and type are refreshed on every call that finds the device, even if it was
                // already marked available.
                cHwCom.USBCOM_Available = true;
                cHwCom.USBCOM_Port = com_dv.HardwarePort;
                cHwCom.USBCOM_Type = com_dv.Type;
            }
            // Clearing needs both a missing device and removed true. The "off" event is logged
            // only if USB was marked available, and it uses the stored type before that type is
            // cleared.
            if (com_dv == null && removed)
            {
                if (cHwCom.USBCOM_Available)
                {
                    cEventLog.User.Information("WebBox", "USBCOM", "Info.RefreshUsb", cLog.evtWBUsbOff, cHwCom.USBCOM_Type);
                }
                cHwCom.USBCOM_Available = false;
                cHwCom.USBCOM_Port = string.Empty;
                cHwCom.USBCOM_Type = string.Empty;
            }

            // Handlers see the updated cHwCom values, because every assignment above is done
            // before the event fires.
            if (EvInfoUsbChanged != null) EvInfoUsbChanged();
        }

        /// <summary>
        /// Fills the MODEM, AUX and RENMENO port entries once at startup. A port that is absent keeps
        /// the defaults from cHwCom. Any exception is swallowed, so a failure leaves the defaults
        /// in place and also skips the USB refresh.
        /// </summary>
        private static void ReadComDevices()
        {
            try
            {
                IComDevices com = cHardware.GetComDevices();

                // The indexer returns null for a port that is not fitted; each port is checked on
                // its own, so one absent port does not hide the others.
                ComDevice com_devMODEM = com[ComDeviceId.MODEM];
                if (com_devMODEM != null)
                {
                    cHwCom.MODEM_Available = true;
                    cHwCom.MODEM_Type = com_devMODEM.Type;
                    cHwCom.MODEM_Baud = com_devMODEM.BaudRate;
                }

                ComDevice com_devAUX = com[ComDeviceId.AUX];
                if (com_devAUX != null)
                {
                    cHwCom.AUXCOM_Available = true;
                    cHwCom.AUXCOM_Type = com_devAUX.Type;
                    cHwCom.AUXCOM_Baud = com_devAUX.BaudRate;
                }

                ComDevice com_devRENMENO = com[ComDeviceId.RENMENO];
                if (com_devRENMENO != null)
                {
                    cHwCom.SMACOM_Available = true;
                    cHwCom.SMACOM_Type = com_devRENMENO.Type;
                    cHwCom.SMACOM_Baud = com_devRENMENO.BaudRate;
                }

                RefreshUsb(false);
            }
            catch
            {
            }
        }
        #endregion

        #region cInfo

        #region cinfoNetwork
        /// <summary>
        /// Holds the LAN and WAN addresses as text. Both setters accept only strings that
        /// IPAddress.Parse can read, and they store the parser's own text form rather than the raw
        /// input.
        /// </summary>
        public class cNetwork
        {
            #region internal fields
            /// <summary>
            /// The WAN default "---" is not an address, so WAN_IP returns it until a valid address
            /// is assigned.
            /// </summary>
            private static string _wanIp = "---";
            private static string _lanIp = "0.0.0.0";
            #endregion
            
            #region accessors

            public static string LAN_IP
            {
                get { return _lanIp; }
                set
                {
                    // Null, empty or malformed input throws inside Parse and is swallowed, leaving
                    // the previous address in place.
                    try
                    {
                        IPAddress ipa = IPAddress.Parse(value);
                        _lanIp = ipa.ToString();
                    }
                    catch
                    {
                    }
                }
            }
            public static string WAN_IP
            {
                get { return _wanIp; }
                set
                {
                    try
                    {
                        IPAddress ipa = IPAddress.Parse(value);
                        _wanIp = ipa.ToString();
                    }
                    catch
                    {
                    }
                }
            }
            #endregion
        }
        #endregion

        #region cPortalAccess
        /// <summary>
        /// Register, refresh, upload, time sync and channel list upload each have a timestamp plus
        /// a result message and its argument array; Update has only a message and arguments.
        /// Timestamps start at DateTime.MinValue, and messages and arguments start at null until a
        /// caller sets them.
        /// </summary>
        public class cPortalAccess
        {
            #region internal fields
            //CDS
            private static DateTime _register = DateTime.MinValue;
            private static DateTime _refresh = DateTime.MinValue;
            private static DateTime _upload = DateTime.MinValue;
            private static DateTime _timeSync = DateTime.MinValue;
            private static DateTime _uplChList = DateTime.MinValue;
            private static string _registerResMsg;
            private static string _refreshResMsg;
            private static string _uploadResMsg;
            private static string _updateResMsg;
            private static string _timeSyncResMsg;
            private static string _uplChListResMsg;
            /// <summary>
            /// Each argument array pairs with the message field of the same name; they are stored
            /// separately and nothing here checks that they match.
            /// </summary>
            private static object[] _registerResArgs;
            private static object[] _refreshResArgs;
            private static object[] _uploadResArgs;
            private static object[] _updateResArgs;
            private static object[] _timeSyncResArgs;
            private static object[] _uplChListResArgs;
            #endregion

            #region accessors
            //CDS
            public static DateTime Register
            {
                get { return _register; }
                set { _register = value; }
            }

            public static DateTime Refresh
            {
                get { return _refresh; }
                set { _refresh = value; }
            }

            public static DateTime Upload
            {
                get { return _upload; }
                set { _upload = value; }
            }

            public static DateTime TimeSync
            {
                get { return _timeSync; }
                set { _timeSync = value; }
            }


            public static DateTime UplChList
            {
                get { return _uplChList; }
                set { _uplChList = value; }
            }
            public static string RegisterResMsg
            {
                get { return _registerResMsg; }
                set { _registerResMsg = value; }
            }

            public static string RefreshResMsg
            {
                get { return _refreshResMsg; }
                set { _refreshResMsg = value; }
            }

            public static string UploadResMsg
            {
                get { return _uploadResMsg; }
                set { _uploadResMsg = value; }
            }

            public static string UpdateResMsg
            {
                get { return _updateResMsg; }
                set { _updateResMsg = value; }
            }

            public static string TimeSyncResMsg
            {
                get { return _timeSyncResMsg; }
                set { _timeSyncResMsg = value; }
            }

            public static string UplChListResMsg
            {
                get { return _uplChListResMsg; }
                set { _uplChListResMsg = value; }
            }

            public static object[] RegisterResArgs
            {
                get { return _registerResArgs; }
                set { _registerResArgs = value; }
            }

            public static object[] RefreshResArgs
            {
                get { return _refreshResArgs; }
                set { _refreshResArgs = value; }
            }

            public static object[] UploadResArgs
            {
                get { return _uploadResArgs; }
                set { _uploadResArgs = value; }
            }

            public static object[] UpdateResArgs
            {
                get { return _updateResArgs; }
                set { _updateResArgs = value; }
            }

            public static object[] TimeSyncResArgs
            {
                get { return _timeSyncResArgs; }
                set { _timeSyncResArgs = value; }
            }

            public static object[] UplChListResArgs
            {
                get { return _uplChListResArgs; }
                set { _uplChListResArgs = value; }
            }
            #endregion
        }
        #endregion

        #region cFtpUpload
        /// <summary>
        /// Holds a result message, its arguments and the last upload time; the time starts as
        /// default(DateTime), which equals DateTime.MinValue.
        /// </summary>
        public class cFtpUpload
        {
            private static string _ftpUploadResMsg;
            private static object[] _ftpUploadResArgs;
            private static DateTime _ftpUploadLastTime;
            //
            public static string FtpUploadResMsg
            {
                get { return _ftpUploadResMsg; }
                set { _ftpUploadResMsg = value; }
            }

            public static object[] FtpUploadResArgs
            {
                get { return _ftpUploadResArgs; }
                set { _ftpUploadResArgs = value; }
            }

            public static DateTime FtpUploadLastTime
            {
                get { return _ftpUploadLastTime; }
                set { _ftpUploadLastTime = value; }
            }
            //
        }
        #endregion

        #region cSendEMail
        /// <summary>
        /// Holds only the outcome of the last e-mail send, as a message and arguments that are both
        /// null until set.
        /// </summary>
        public class cSendEMail
        {
            #region internal fields
            private static string _sendEMailResMsg;
            private static object[] _sendEMailResArgs;
            #endregion

            #region accessors
            public static string SendEMailResMsg
            {
                get { return _sendEMailResMsg; }
                set { _sendEMailResMsg = value; }
            }

            public static object[] SendEMailResArgs
            {
                get { return _sendEMailResArgs; }
                set { _sendEMailResArgs = value; }
            }
            #endregion
        }
        #endregion

        #region cWebBox
        /// <summary>
        /// Holds device identity and version text set by Init and by other code. Hardware, OS and
        /// application strings start empty. Profile and language versions, MAC and
        /// InstalledLanguages start null, and SUSyId starts at 0.
        /// </summary>
        public class cWebBox
        {
            #region internal fields
            private static string _HW_DeviceType = string.Empty;
            private static string _HW_Version = string.Empty;
            private static string _OS_Version = string.Empty;
            private static string _OS_VersionUpdate = string.Empty;
            private static string _APP_Version = string.Empty;
            private static string _APP_VersionUpdate = string.Empty;
            private static string _HW_SerialNo = string.Empty;
            /// <summary>
            /// Ticks 0 marks the boot time as not yet recorded; the HW_Boot setter relies on it.
            /// </summary>
            private static DateTime _BootTimestamp = new DateTime(0);
            private static string _Profile_Version;
            private static string _Profile_VersionUpdate;
            private static string _Language_Version;
            private static string _Language_VersionUpdate;
            private static string _mac;
            private static int _suSyId;
            private static string[] _installedLanguages;
            #endregion

            #region accessors
            public static string HW_DeviceType
            {
                get { return _HW_DeviceType; }
                set { _HW_DeviceType = value; }
            }
            public static string HW_Version
            {
                get { return _HW_Version; }
                set { _HW_Version = value; }
            }
            public static string HW_SerialNo
            {
                get { return _HW_SerialNo; }
                set { _HW_SerialNo = value; }
            }

            public static string OS_Version
            {
                get { return _OS_Version; }
                set { _OS_Version = value; }
            }
            public static string OS_VersionUpdate
            {
                get { return _OS_VersionUpdate; }
                set { _OS_VersionUpdate = value; }
            }
            public static string APP_Version
            {
                get { return _APP_Version; }
                set { _APP_Version = value; }
            }
            /// <summary>
            /// gets _APP_VersionUpdate
            /// _APP_VersionUpdate.len() = 10
            /// 012345678
            ///     ____F01
            /// removes "F01" if LoginLevel < 4
            /// </summary>
            public static string APP_VersionUpdate
            {
                get
                {
                    string s = _APP_VersionUpdate;
                    // The cut happens only when an 'F' sits past index 0 and the session is below
                    // ADMIN: "01234F01" gives "01234" to such users and the full text to ADMIN.
                    // The value goes through IndexOf, so it must not be null.
                    if (_APP_VersionUpdate.IndexOf('F') > 0 && cSession.PeerManager.LoginLevel < LOGINLEVEL.ADMIN)
                        s = _APP_VersionUpdate.Substring(0, _APP_VersionUpdate.IndexOf('F'));
                    return s;
                }
                set { _APP_VersionUpdate = value; }
            }
            public static string Profile_Version
            {
                get { return _Profile_Version; }
                set { _Profile_Version = value; }
            }

            public static string Profile_VersionUpdate
            {
                get { return _Profile_VersionUpdate; }
                set { _Profile_VersionUpdate = value; }
            }

            public static string Language_Version
            {
                get { return _Language_Version; }
                set { _Language_Version = value; }
            }

            public static string Language_VersionUpdate
            {
                get { return _Language_VersionUpdate; }
                set { _Language_VersionUpdate = value; }
            }

            public static string MAC
            {
                get { return _mac; }
                set { _mac = value; }
            }

            public static int SUSyId
            {
                get { return _suSyId; }
                set { _suSyId = value; }
            }

            public static DateTime HW_Boot
            {
                get { return _BootTimestamp; }
                // Write-once: the first value is kept and every later assignment is ignored, so
                // calling Init again cannot move the boot time.
                set
                {
                    if (_BootTimestamp.Ticks == 0)
                        _BootTimestamp = value;
                }
            }

            /// <summary>
            /// Lowercase two-letter codes filled by ReadInstalledLanguages, in the order the
            /// directory scan returned them.
            /// </summary>
            public static string[] InstalledLanguages
            {
                get { return _installedLanguages; }
                set { _installedLanguages = value; }
            }
            #endregion
        }
        #endregion

        #region cHwCom
        /// <summary>
        /// Holds the availability, display name, type and baud text for each serial or network
        /// port, with the defaults used when a port is absent. ReadComDevices and RefreshUsb
        /// overwrite them from the hardware.
        /// </summary>
        public class cHwCom
        {
            private static bool _MODEM_Available = false;
            private static string _MODEM_Name = "MODEM";
            private static string _MODEM_Type = "none";
            private static string _MODEM_Baud = "1200";

            /// <summary>
            /// The RENMENO port maps onto these SMACOM properties, which ReadComDevices fills when
            /// that port exists.
            /// </summary>
            private static bool _SMACOM_Available = false;
            private static string _SMACOM_Name = "RENMENO-COM";
            private static string _SMACOM_Type = "";
            private static string _SMACOM_Baud = "1200";

            private static bool _AUXCOM_Available = false;
            private static string _AUXCOM_Name = "AUX-COM";
            private static string _AUXCOM_Type = "none";
            private static string _AUXCOM_Baud = "1200";

            /// <summary>
            /// Init does not touch the Ethernet entries, so they keep these defaults unless set
            /// elsewhere.
            /// </summary>
            private static bool _ETH0_Available = false;
            private static string _ETH0_Name = "ETHERNET";
            private static string _ETH0_Type = "UDP/IP";
            private static string _ETH0_Port = "24272";

            private static bool _USBCOM_Available = false;
            private static string _USBCOM_Name = "USB-COM";
            private static string _USBCOM_Type = "";
            /// <summary>
            /// RefreshUsb sets USB availability, port and type but never the baud, so it stays
            /// "1200" unless changed elsewhere.
            /// </summary>
            private static string _USBCOM_Baud = "1200";
            private static string _USBCOM_Port = "";

            /// <summary>
            /// The debug and event USB ports have only a port field; their availability is derived
            /// from it below.
            /// </summary>
            private static string _USBDEB_Port = "";
            private static string _USBEVT_Port = "";

            #region accessors
            public static bool MODEM_Available
            {
                get { return _MODEM_Available; }
                set { _MODEM_Available = value; }
            }
            public static string MODEM_Name
            {
                get { return _MODEM_Name; }
                set { _MODEM_Name = value; }
            }
            public static string MODEM_Type
            {
                get { return _MODEM_Type; }
                set { _MODEM_Type = value; }
            }
            public static string MODEM_Baud
            {
                get { return _MODEM_Baud; }
                set { _MODEM_Baud = value; }
            }

            public static bool SMACOM_Available
            {
                get { return _SMACOM_Available; }
                set { _SMACOM_Available = value; }
            }
            public static string SMACOM_Name
            {
                get { return _SMACOM_Name; }
                set { _SMACOM_Name = value; }
            }
            public static string SMACOM_Type
            {
                get { return _SMACOM_Type; }
                set { _SMACOM_Type = value; }
            }
            public static string SMACOM_Baud
            {
                get { return _SMACOM_Baud; }
                set { _SMACOM_Baud = value; }
            }

            public static bool AUXCOM_Available
            {
                get { return _AUXCOM_Available; }
                set { _AUXCOM_Available = value; }
            }
            public static string AUXCOM_Name
            {
                get { return _AUXCOM_Name; }
                set { _AUXCOM_Name = value; }
            }
            public static string AUXCOM_Type
            {
                get { return _AUXCOM_Type; }
                set { _AUXCOM_Type = value; }
            }
            public static string AUXCOM_Baud
            {
                get { return _AUXCOM_Baud; }
                set { _AUXCOM_Baud = value; }
            }

            public static bool ETH0_Available
            {
                get { return _ETH0_Available; }
                set { _ETH0_Available = value; }
            }
            public static string ETH0_Name
            {
                get { return _ETH0_Name; }
                set { _ETH0_Name = value; }
            }
            public static string ETH0_Type
            {
                get { return _ETH0_Type; }
                set { _ETH0_Type = value; }
            }
            public static string ETH0_Port
            {
                get { return _ETH0_Port; }
                set { _ETH0_Port = value; }
            }

            public static bool USBCOM_Available
            {
                get { return _USBCOM_Available; }
                set { _USBCOM_Available = value; }
            }
            public static string USBCOM_Name
            {
                get { return _USBCOM_Name; }
                set { _USBCOM_Name = value; }
            }
            public static string USBCOM_Type
            {
                get { return _USBCOM_Type; }
                set { _USBCOM_Type = value; }
            }
            public static string USBCOM_Port
            {
                get { return _USBCOM_Port; }
                set { _USBCOM_Port = value; }
            }
            public static string USBCOM_Baud
            {
                get { return _USBCOM_Baud; }
                set { _USBCOM_Baud = value; }
            }

            /// <summary>
            /// Derived from the port text, with no flag of its own: any port value other than the
            /// empty string, null included, counts as available.
            /// </summary>
            public static bool USBDEB_Available
            {
                get { return _USBDEB_Port != string.Empty; }
            }
            public static string USBDEB_Port
            {
                get { return _USBDEB_Port; }
                set { _USBDEB_Port = value; }
            }

            /// <summary>
            /// Follows the same rule as USBDEB_Available, for the event port.
            /// </summary>
            public static bool USBEVT_Available
            {
                get { return _USBEVT_Port != string.Empty; }
            }
            public static string USBEVT_Port
            {
                get { return _USBEVT_Port; }
                set { _USBEVT_Port = value; }
            }
            #endregion
        }
        #endregion
        
        #region cModem
        /// <summary>
        /// Both members read RasManager on every call and cache nothing.
        /// </summary>
        public class cModem
        {
            public static bool IsInstalled
            {
                get { return RasManager.ModemInstalled; }
            }

            public static bool PinRequired()
            {
                return RasManager.PinRequired;
            }
        }
        #endregion

        #endregion
    }
}
