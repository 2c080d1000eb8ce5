/*
 * Holds the running configuration as string values keyed by CfgKey enum names in a static
 * cConfigDB, shared by every instance. Construction runs defaults, then stored values, then
 * persistence: SetDefaults gives each key a value, ReadFile overwrites them from an imported or
 * stored XML file and from the registry, and WriteFile saves the result. Later edits go through
 * the Set overloads, which turn typed values into strings; the Get helpers parse them back and
 * fall back to a neutral value when parsing fails. StoreConfig and StoreConfigNoEvent write only
 * when the database reports changes. File access and resets are serialized on the cConfig type
 * lock.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Collections;

using OpenNETCF.Win32;

using static nWebBox.Info;
using nWbLogging;
using nHardware;
using nWebBox.Export;
using nFileManager;
using nWebBox.Configuration.TimeZone;
using nConfigDB;
using SettingsXml = nFileManager.SettingsXml;

namespace nWebBox.Config
{
	public class cConfig
	{
		public const string PortalServer = "http://com.monitoring.example";
		public const string TestPortalServer = "http://tst-com.monitoring.example";
		public const string PortalUploadService = "RENMENODataManagerWebService/DataManagerWebService.asmx";
		public const string PortalUpdateService = "MelroBexWebBoxBaseService/MelroBexWebBoxBaseService.asmx";
		public const string PortalAvailableService = "RENMENOPortalAvailable/Availability.asmx";
		public const string PortalSunnyDnsService = "SunnyDNS/DeviceLocatorWebService.asmx";
		public const string AlarmManagerWebService = "RENMENOAlarmManagerWebService/AlarmManagerWebService.asmx";

		private static Drive ImportCfgDrive = Drive.Flash;
		private static string ImportCfgPath = "config";
		private static Drive CfgDrive = Drive.SystemDisk;
		private static string CfgPath = "";

		private static string CfgFile = "Config";
        private static Hashtable htAppSwitches = new Hashtable();

		/// <summary>
		/// Static, so building another cConfig replaces the database seen by every instance.
		/// </summary>
		private static cConfigDB	db;
		public delegate void ConfigChanged();
		public event ConfigChanged EvConfigChanged;



		/// <summary>
		/// StateRun, StateBusy and StatePause are plain flags with no locking. Only Abort, Pause
		/// and Continue change them in this class.
		/// </summary>
		internal bool StateRun = true;
		internal bool StateBusy = false;
		internal bool StatePause = false;


		public cConfig()
		{
			// The order matters: defaults first, so any key absent from the stored file still has
			// a value when the file is read over them.
			db = new cConfigDB();
			// set all default values into "running-config"
			SetDefaults();
			//read all values from "running-config" or
			//	from SDCard "Config.xml"or
			//	from systemdisk "config\Config.xml"
			ReadFile();
			// write "running-config" to systemdisk "config\Config.xml" and
			//	to backup "private\config"
			WriteFile();
		}
		//#################################################################
		public void Abort()
		{
			StateRun = false;
		}
		//#################################################################
		public void Pause()
		{
			StatePause = true;
			// Pause returns only once StateBusy is false, checking every 100 ms. If that flag is
			// never cleared, the caller blocks forever.
			while(StateBusy) {
				Thread.Sleep(100);
			}
		}
		//#################################################################
		public void Continue()
		{
			StatePause = false;
		}
		//#################################################################
		public void ResetAll()
		{
			// The lock is the same one ReadFile and WriteFile take, so a clear cannot interleave
			// with a load or save.
			lock(typeof(cConfig)) {
				db.Clear();
			}
		}
		//#################################################################
		// Initialize the configuration database with default values
		public void SetDefaults()
		{
			// RENMENO Data Master

			//RENMENO-NET: 0/0/254, RS485: 51-130
			Set(CfgKey.RenmenoDataMaster_NetAddress, "0/0/254");

			// The string literals here store "true"/"false", while the bool overload stores
			// "True"/"False"; GetBool reads both forms.
			Set(CfgKey.RenmenoDataMaster_Devices, "1");
			Set(CfgKey.RenmenoDataMaster_Port, "COM2");
			Set(CfgKey.RenmenoDataMaster_BaudRate, "1200");
			Set(CfgKey.RenmenoDataMaster_ProtocolFrame, "RENMENO-NET");
			Set(CfgKey.RenmenoDataMaster_Interface, "SMACOM");
			Set(CfgKey.RenmenoDataMaster_MasterCollisionIdleTime, "5");
			Set(CfgKey.RenmenoDataMaster_IP_SubnetMask, "255.255.0.0");

			// Network Settings
			Set(CfgKey.NetworkSettings_DhcpUsage, "false");
			Set(CfgKey.NetworkSettings_DhcpName, "SunnyWebBox");
			Set(CfgKey.NetworkSettings_IpAddr, "192.168.0.168");
			Set(CfgKey.NetworkSettings_SubnetMask, "255.255.255.0");
			Set(CfgKey.NetworkSettings_Gateway, "0.0.0.0");
			Set(CfgKey.NetworkSettings_DnsIpAddr, "0.0.0.0");
			Set(CfgKey.NetworkSettings_NatPort, "80");

			Set(CfgKey.NetworkSettings_DhcpIpAddr, "0.0.0.0");
			Set(CfgKey.NetworkSettings_DhcpSubnetMask, "0.0.0.0");
			Set(CfgKey.NetworkSettings_DhcpGateway, "0.0.0.0");
			Set(CfgKey.NetworkSettings_DhcpDnsIpAddr, "0.0.0.0");

			Set(CfgKey.NetworkSettings_WebserverPort, "80");
			Set(CfgKey.NetworkSettings_WebservicePort, "80");
            Set(CfgKey.NetworkSettings_SunnyDnsUsage, "false");
			Set(CfgKey.NetworkSettings_SunnyDnsPassword, "");

			Set(CfgKey.NetworkSettings_ModbusUsage, "false");
			Set(CfgKey.NetworkSettings_ModbusPort, "502");

			// Portal Settings
			Set(CfgKey.PortalSettings_PortalUse, "true");
			Set(CfgKey.PortalSettings_OperatorEmail, "");
			// A fresh plant ID is generated on every construction, but ReadFile replaces it with
			// the stored one whenever the file has that key.
			Set(CfgKey.PortalSettings_PlantID, NewPlantID());
			Set(CfgKey.PortalSettings_Interface1, "ETH");
			Set(CfgKey.PortalSettings_Interface2, "MOD");
			Set(CfgKey.PortalSettings_ProxyServerUse, "false");
            Set(CfgKey.PortalSettings_ProxyServerUrl, string.Empty);
			Set(CfgKey.PortalSettings_ProxyServerPort, string.Empty);
			Set(CfgKey.PortalSettings_ProxyServerAuthenticationUse, "false");
			Set(CfgKey.PortalSettings_ProxyServerAuthenticationUser, string.Empty);
			Set(CfgKey.PortalSettings_ProxyServerAuthenticationPassword, string.Empty);
			Set(CfgKey.PortalSettings_UploadCycle, "4");
			Set(CfgKey.PortalSettings_UploadTimeSpan, "hour");
			Set(CfgKey.PortalSettings_UploadAttempts, "5");
			Set(CfgKey.PortalSettings_RefreshIpCycle, "0");
			Set(CfgKey.PortalSettings_TimeSync, "true");
			Set(CfgKey.PortalSettings_AutoUpdate, "true");

			Set(CfgKey.PortalSettings_UploadStartTime, "06:00");
			Set(CfgKey.PortalSettings_UploadEndTime, "22:00");
			Set(CfgKey.PortalSettings_UpdateStartTime, "01:00");
			Set(CfgKey.PortalSettings_UpdateEndTime, "04:00");

			Set(CfgKey.PortalSettings_PortalServer, PortalServer);
            Set(CfgKey.PortalSettings_PortalServerUserDefined, "Enter URL or IP-address");

            // Upload Settings
            Set(CfgKey.UploadSettings_FTPPushUse, false);
            Set(CfgKey.UploadSettings_FTPPushServerUrl, string.Empty);
            Set(CfgKey.UploadSettings_FTPPushServerPort, "21");
            Set(CfgKey.UploadSettings_FTPPushServerAuthenticationUse, false);
            Set(CfgKey.UploadSettings_FTPPushServerAuthenticationUser, string.Empty);
            Set(CfgKey.UploadSettings_FTPPushServerAuthenticationPassword, string.Empty);
            Set(CfgKey.UploadSettings_FTPPushServerPath, string.Empty);
            // DateTime.MinValue is stored in round-trip form, and GetDateTime parses it back to
            // DateTime.MinValue.
            Set(CfgKey.UploadSettings_FTPPushLastTime, DateTime.MinValue);


            //Device Monitoring
            Set(CfgKey.DeviceMonitoring_Use, false);
            Set(CfgKey.DeviceMonitoring_EscalationUse, false);
            Set(CfgKey.DeviceMonitoring_EMailUse, false);
            Set(CfgKey.DeviceMonitoring_EMailAddress, string.Empty);
            Set(CfgKey.DeviceMonitoring_SMSUse, false);
            Set(CfgKey.DeviceMonitoring_SMSNumber, string.Empty);


            // Modem
            Set(CfgKey.Modem_IspPhone, string.Empty);
            Set(CfgKey.Modem_IspId, string.Empty);
            Set(CfgKey.Modem_IspPw, string.Empty);
            Set(CfgKey.Modem_GprsApn, string.Empty);
            Set(CfgKey.Modem_GsmPin, "----");
            Set(CfgKey.Modem_StaticIPAddressStart, "192.168.0.168");
            Set(CfgKey.Modem_NumberOfRings, "0");

			// Native Settings
			Set(CfgKey.NativeSettings_FirstContact, "true");
			Set(CfgKey.NativeSettings_Language, "EN");
			Set(CfgKey.NativeSettings_Plantname, string.Empty);
            Set(CfgKey.NativeSettings_Operator, string.Empty);

			// The zone of the machine's clock, the one the device runs in (cTimeZones lists it).
			Set(CfgKey.NativeSettings_TimezoneKey, new cTimeZoneInformationEx(TimeZoneInfo.Local).Key);
			Set(CfgKey.NativeSettings_TimezoneName, TimeZoneInfo.Local.DisplayName);
			Set(CfgKey.NativeSettings_DaylightSaving, "true");
			Set(CfgKey.NativeSettings_IsDaylightSavingTime, "false");

			Set(CfgKey.DataStorage_DataPath, @"E:\temp\data");
			Set(CfgKey.DataStorage_MeanInterval, "15");
			Set(CfgKey.DataStorage_SendAllTestChan, "false");
			Set(CfgKey.DataStorage_SendRENMENOMeanChan, "true");
			Set(CfgKey.DataStorage_SendDeveloperLog, "false");

			Set(CfgKey.Bin2Log_Usage, "false");

			Set(CfgKey.Export_Data1Recorder, "false");

			Set(CfgKey.ExportXml_Usage, "false");

			Set(CfgKey.ExportCsv_Usage, "true");
			Set(CfgKey.ExportCsv_FileNameFormat, ExportCSV.FileNameFormatDefault);
			Set(CfgKey.ExportCsv_WriteColumnHeader, "true");
			Set(CfgKey.ExportCsv_ColumnSorting, "Device:Channel");
			Set(CfgKey.ExportCsv_EndOfLineTag, CsvWriter.EndOfLineStyle.Windows.ToString());
			Set(CfgKey.ExportCsv_TimestampFormat, "hh:mm");
			Set(CfgKey.ExportCsv_NumberFormat, "#.##");
			Set(CfgKey.ExportCsv_ColumnSeparator, "Semicolon");
			Set(CfgKey.ExportCsv_WriteStatChanNumeric, false);

			// Debug
			Set(CfgKey.Debug_Port, "COM1");
			Set(CfgKey.Debug_Baudrate, "115200");
			Set(CfgKey.Debug_Switches, "");

			// Security
			Set(CfgKey.Security_UserPassword, "renmeno");
			Set(CfgKey.Security_InstallerPassword, "renmeno");
			Set(CfgKey.Security_AccessFTP, "true");
			Set(CfgKey.Security_AccessWriteFTP, "false");
			Set(CfgKey.Security_AccessExternalMemory, "true");
			Set(CfgKey.Security_AccessRAS, "false");
			Set(CfgKey.Security_GprsAlwaysOn, "false");

            // System-Information
            Set(CfgKey.SysInfo_InstalledPacket, cWebBox.APP_Version);
            Set(CfgKey.SysInfo_InstalledProfile, cWebBox.Profile_Version);
            Set(CfgKey.SysInfo_InstalledLanguage, cWebBox.Language_Version);
            Set(CfgKey.SysInfo_InstalledOS, cWebBox.OS_Version);

            // Plant-Information
            Set(CfgKey.Plant_InstallationCounter, 0);
            // The literal 0 binds to the decimal overload, since there is no int overload, and is
            // stored as "0".
            Set(CfgKey.Plant_InstallationTimestamp, DateTime.Now);
            Set(CfgKey.Plant_SearchPeripheryUpdatesOnline, "true");
            Set(CfgKey.Plant_LastSpreadedSolTrkVersion, "0.00");

			// MelroBex
			Set(CfgKey.MelroBex_ChannelListUpload, DateTime.Now);

			// Developer
			Set(CfgKey.Developer_UseTestsystem, "false");

		}
		//#################################################################
		private void ReadFile()
		{
			lock(typeof(cConfig)) {

				MemoryStream TempStream = new MemoryStream();

				// An imported file on flash takes precedence: it overwrites the system-disk config
				// before that config is read, and the drive is then backed up.
				if (cFileManager.cFile.Exists(ImportCfgDrive, ImportCfgPath, CfgFile + ".xml")) {
					cFileManager.cFile.Copy(ImportCfgDrive, ImportCfgPath, CfgFile + ".xml",
												CfgDrive, CfgPath, CfgFile + ".xml");
					cFileManager.DriveBackup(CfgDrive);
				}

				cFileManager.ReadXml(CfgDrive, CfgPath, CfgFile, ref TempStream);
				// Values present in the XML overwrite the defaults; keys it lacks keep their
				// default.
				db.ReadXml(TempStream);

				// Registry DHCP values are applied after the file, so they win over any DHCP
				// entries stored there.
				ReadRegistrySettings();

                //load local application switches
                ReadAppSwitches();

				// The import folder is deleted after each load, so an imported file is applied
				// only once.
				cFileManager.cDirectory.Delete(ImportCfgDrive, ImportCfgPath);
			}
		}
		//#################################################################
		private void WriteFile()
		{
			lock(typeof(cConfig)) {
				MemoryStream TempStream;

				// The registry is read again before the change check, so fresh DHCP values can
				// themselves trigger a write.
				ReadRegistrySettings();
				if (db.Changed()) {
					TempStream = new MemoryStream();

					// Changes are confirmed before serializing. Nothing is written when db.Changed
					// reports no change.
					db.ConfirmChanges();
					db.WriteXml(TempStream);
					cFileManager.WriteXml(CfgDrive, CfgPath, CfgFile, TempStream);
					// write "private\config"
					cFileManager.WriteXmlToZip(Drive.FlashDisk, @"\private", "Config",
							TempStream);
					// backup flash, if possible
					cFileManager.DriveBackup(CfgDrive);
				}
			}
		}
		//#################################################################
		public void StoreConfig()
		{
			if (db.Changed()) {
				// Subscribers run before the file is written and see the new values in memory
				// only.
				if (EvConfigChanged != null) EvConfigChanged();
				WriteFile();
			}
		}
		//#################################################################
		public void StoreConfigNoEvent()
		{
			if (db.Changed()) {
				WriteFile();
			}
		}
		//#################################################################
		public bool Set(CfgKey CfgKey, string Value)
		{
			return (db.Set(CfgKey.ToString(), Value));
		}
		//#################################################################
		internal bool Set(CfgKey CfgKey, string Value, int MaxLen)
		{
			// Strings longer than MaxLen are cut to their first MaxLen characters; for example,
			// "abcdef" with MaxLen 4 stores "abcd".
			return Set(CfgKey, Value.Length > MaxLen ? Value.Substring(0, MaxLen) : Value);
		}
		//#################################################################
		internal bool Set(CfgKey CfgKey, bool Value)
		{
			return (Set(CfgKey, Value.ToString()));
		}
		//#################################################################
		internal bool SetIP(CfgKey CfgKey, string Value)
		{
			// Text that is not an IP address throws from IPAddress.Parse before Set runs, so the
			// stored value is left unchanged.
			IPAddress test = IPAddress.Parse(Value);
			return (Set(CfgKey, test.ToString()));
		}
		//#################################################################
		internal bool Set(CfgKey CfgKey, decimal Value)
		{
			// ToString and the decimal.Parse in GetNum both use the current culture, so a value
			// round-trips only under the same culture.
			return (Set(CfgKey, Value.ToString()));
		}
		//#################################################################
		internal bool Set(CfgKey CfgKey, DateTime Value)
		{
			// Round trip to the tick: the FTP push compares file times with its stored last time.
			return (Set(CfgKey, Value.ToString("o")));
		}
		//#################################################################
		public bool SEC_Changed
		{
			// Only the six listed keys count. The NW and Modem properties below work the same way
			// over their own key lists; for example, a change to NatPort does not set NW_Changed.
			get { return (db.HasChanged(CfgKey.Security_InstallerPassword.ToString(),
				CfgKey.Security_UserPassword.ToString(),
				CfgKey.Security_AccessFTP.ToString(),
				CfgKey.Security_AccessWriteFTP.ToString(),
				CfgKey.Security_AccessExternalMemory.ToString(),
				CfgKey.Security_AccessRAS.ToString())); }
		}
		//#################################################################
		public bool NW_Changed
		{
			get { return (db.HasChanged(CfgKey.NetworkSettings_IpAddr.ToString(),
				CfgKey.NetworkSettings_SubnetMask.ToString(),
				CfgKey.NetworkSettings_DhcpUsage.ToString(),
				CfgKey.NetworkSettings_DnsIpAddr.ToString(),
				CfgKey.NetworkSettings_Gateway.ToString())); }
		}
		//#################################################################
		public bool Modem_Changed
		{
			get { return (db.HasChanged(CfgKey.Modem_GprsApn.ToString(),
				CfgKey.Modem_GsmPin.ToString(),
				CfgKey.Modem_IspId.ToString(),
				CfgKey.Modem_IspPhone.ToString(),
				CfgKey.Modem_IspPw.ToString())); }
		}
		//#################################################################
		//#################################################################
		public string Get(CfgKey CfgKey)
		{
			return (db.Get(CfgKey.ToString()));
		}
		//#################################################################
		internal bool GetBool(CfgKey CfgKey)
		{
			try {
				// A missing, null or non-boolean value makes Convert.ToBoolean fail or return
				// false; every failure ends in false.
				return (Convert.ToBoolean(db.Get(CfgKey.ToString())));
			}
			catch {}
			return (false);
		}
		//#################################################################
		internal decimal GetNum(CfgKey CfgKey)
		{
			try {
				// Any value that does not parse, such as the empty string, yields 0.
				return (decimal.Parse(db.Get(CfgKey.ToString())));
			}
			catch {}
			return (0);
		}
		//#################################################################
		internal DateTime GetDateTime(CfgKey CfgKey)
		{
			try {
				// A value that does not parse yields DateTime.MinValue. Values written by
				// Set(DateTime) in "o" form parse back to the same instant.
				return (DateTime.Parse(db.Get(CfgKey.ToString())));
			}
			catch {}
			return (DateTime.MinValue);
		}
		//#################################################################
        public bool GetAppSwitchValue(string SwKey, ref string SwValue)
        {
            // The ref argument is written only when the key exists; otherwise it keeps the
            // caller's value.
            if (htAppSwitches.Contains(SwKey))
            {
                SwValue = (string)htAppSwitches[SwKey];
                return true;
            }
            return false;
        }
        //#################################################################
        public bool CmpAppSwitchValue(string SwKey, string SwValue)
        {
            // The comparison is case-insensitive through ToUpper, so "on" matches a stored "ON".
            // An absent key gives false.
            if (htAppSwitches.Contains(SwKey) && 
                SwValue.ToUpper() == ((string)(htAppSwitches[SwKey])).ToUpper())
                return true;
            else
                return false;
        }
        //#################################################################
        public bool HasAppSwitch(string SwKey)
        {
            if (htAppSwitches.Contains(SwKey))
            {
                return true;
            }
            return false;
        }
        //#################################################################
        //#################################################################
        private void ReadAppSwitches()
        {
            SettingsXml.SettingObj[] settings;


            // Switches come only from Debug\WebBox.Xml on the SD card, and only rows whose table
            // is "AppSwitches" are kept.
            if (SettingsXml.ImportSettings(nFileManager.Drive.SDCard, "Debug", "WebBox.Xml", out settings))
            {
                foreach (SettingsXml.SettingObj o in settings)
                {
                    if (o.Table == "AppSwitches")
                    {
                        // Hashtable.Add throws if the key is already present, so keys must be
                        // unique across loads into this static table.
                        htAppSwitches.Add(o.Key, o.Value);
                    }
                }
            }
        }
        //#################################################################

        //#################################################################
		public void ReadRegistrySettings()
		{
			// The registry is read only on WebBox hardware; elsewhere the DHCP keys keep their
			// defaults or stored values.
			if (cHardware.IsWebBox) {
				try {
					RegistryKey TcpIp = Registry.LocalMachine.CreateSubKey("\\Comm\\LAN90001\\Parms\\TcpIp");
					Set(CfgKey.NetworkSettings_DhcpIpAddr, (string)TcpIp.GetValue("DhcpIPAddress", "0.0.0.0"));
					Set(CfgKey.NetworkSettings_DhcpSubnetMask, (string)TcpIp.GetValue("DhcpSubnetMask", "0.0.0.0"));
					// DhcpDNS is cast to a string array and its first entry is taken. A plain
					// string or an empty array throws, the catch swallows it, and the values set
					// before the throw remain.
					Set(CfgKey.NetworkSettings_DhcpDnsIpAddr, ((string[])TcpIp.GetValue("DhcpDNS", "0.0.0.0"))[0]);
					Set(CfgKey.NetworkSettings_DhcpGateway, (string)TcpIp.GetValue("DhcpDefaultGateway", "0.0.0.0"));
					TcpIp.Close();
				}
				catch {	}
			}
		}
		//#################################################################
		/// <summary>
		/// Generates a new GUID as String.
		/// </summary>
		/// <returns>Returns a String containing the new Globally Unique Identifier</returns>
		internal static string NewPlantID()
		{
				// Get the time in 100 nanoseconds ticks.
				DateTime now = DateTime.Now;
				// ToFileTime gives 100-nanosecond ticks. The low 32 bits become the first GUID
				// field and the Random seed.
				long utcTicks = now.ToUniversalTime().ToFileTime();

				// time high, using the upper 32 bits with offset.
				uint timeHigh = (uint)(utcTicks >> 32) + 0x146BF4;

				// Generate the clock sequence. 
				int ticks = Environment.TickCount;
				// Random is seeded from the low 32 bits of utcTicks, so two calls within the same
				// tick produce the same random bytes.
				Random random = new Random((int)utcTicks);
				byte[] clockSeq = new byte[8];
				random.NextBytes(clockSeq);
				// Bytes 2 to 5 of the eight are replaced by Environment.TickCount, most
				// significant byte first. Bytes 0, 1, 6 and 7 stay random.
				clockSeq[2] = (byte)((ticks >> 24) & 0xFF);
				clockSeq[3] = (byte)((ticks >> 16) & 0xFF);
				clockSeq[4] = (byte)((ticks >> 8) & 0xFF);
				clockSeq[5] = (byte)(ticks & 0xFF);
				// The second field takes the low 16 bits of timeHigh. ORing 0x10000000 before the
				// shift by 16 always sets bit 12 of the third field.
				Guid guid = new Guid((int)utcTicks, (short)timeHigh, (short)((timeHigh | 0x10000000) >> 16), clockSeq);
				// Format "D" gives 32 hex digits in hyphenated 8-4-4-4-12 groups.
				return guid.ToString("D");
		}
	}
}
