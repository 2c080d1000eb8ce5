using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;

using nFileManager;
using nDataBase;
using nHardware;
using nPortalExchange;
using nScheduler;
using WebBox.PlantControl.BroadcastUpdate;
using nWbLogging;
using nWbRas;
using nWebBox.Communication;
using nWebBox.Config;
using nWebBox.Configuration;
using nWebBox.Configuration.TimeZone;
using nWebBox.DeviceProfiles;
using nWebBox.Diagnostic;
using nWebBox.Export;
using nWebBox.International;
using nWebBox.Update;
using nWebBox.Webserver.Culture;
using nWebExchange;

namespace nWebBox
{
	/// <summary>
	/// Start of the WebBox program. Main creates and starts the parts in the order their callers
	/// need them, then waits until WebBoxShutDown releases it.
	/// </summary>
	public class MainClass
	{
		public static cConfig Config;
		public static ILeds LEDS;
		public static cInternational International;
		public static cComManager ComManager;
		public static cPortalExchange PortalExchange;
		public static BuManager BU_Manager;

		private static int _meanInterval;
		private static bool _reset;
		private static Monitoring _monitoring;
		internal static cScheduler Scheduler;
		private static readonly ManualResetEvent _shutDown = new ManualResetEvent(false);

		public static void Main(string[] args)
		{
			LEDS = cHardware.Led;
			LEDS[LedId.SYSTEM].Blink(LedState.GREEN);

			cEventLog.User.Information(evt.SYSTEM_Startup);
			// GetEvents waits until the cache is loaded.
			ThreadPool.QueueUserWorkItem(cEventLog.StartCaching);

			// SetDefaults of the configuration reads the versions that Init finds.
			Info.Init();
			cFileManager.DeviceID = cHardware.HostName;

			ProfileManager.LoadProfiles(Drive.Flash, @"\wwwroot\profiles", "*.xml");
			Info.cWebBox.Profile_Version = ProfileManager.GetVersion().Substring(0, 4);

			Config = new cConfig();
			Updates.Check();

			cTimeZones.LoadTimezones(Config.Get(CfgKey.NativeSettings_Language));
			cTimeZones.SetLocalTimezone(Config.Get(CfgKey.NativeSettings_TimezoneKey));

			International = new cInternational(Config.Get(CfgKey.NativeSettings_Language));
			Info.cWebBox.Language_Version = cLanguage.Version;

			ApplyNetworkSettings();
			ApplyModemSettings();
			cWebExchange.FtpServerUsage = cWebExchange.FtpServerUsage;
			ApplyStorageSettings();
			nDebug.Debug.Start();

			// Before the web server (in ComManager): the web pages call it at once.
			PortalExchange = new cPortalExchange();

			// Assigned before Start: the plant database interface that Start creates calls back into
			// MainClass.ComManager.
			ComManager = new cComManager(Config);
			ComManager.Start();
			cWebExchange.InitWebExchange();

			// It sends through ComManager.MngMaster.BU/BU2.
			BU_Manager = BuManager.Instance(new cPathInfo(Drive.SDMMC_CARD, "BU"));
			BU_Manager.CheckForUpdates();
			BU_Manager.Start();

			_monitoring = new Monitoring();

			Scheduler = new cScheduler();
			Scheduler.EvTimerMinute += ComManager.OnMinuteTimer;
			Scheduler.EvTimerMinute += OnMeanInterval;
			// The daily portal upload and update.
			Scheduler.EvTimerMinute += PortalExchange.OnTimerMinute;
			Scheduler.EvTimer60Minutes += cTime.CheckDaylightSavingChanged;
			Scheduler.EvTimer60Minutes += Monitoring.ReportThreadCount;
			// The memory report gives the time of day of the peak: its period is the day.
			Scheduler.EvTimerEndOfDay += _monitoring.TimerEndOfPeriod;
			Scheduler.Start();

			Config.EvConfigChanged += OnConfigChanged;
			// Ctrl+C in the terminal the program runs in.
			Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) {
				e.Cancel = true;
				WebBoxShutDown("Console", "Ctrl+C");
			};

			LEDS[LedId.SYSTEM].State = LedState.GREEN;
			_shutDown.WaitOne();
			// The receive threads of the bus and the UDP services end with the program (after a
			// reset, through cHardware.Reset).
			if (!_reset)
				Environment.Exit(0);
		}

		/// <summary>
		/// The device's own address: the static one of the settings, or the one DHCP gave.
		/// </summary>
		private static void ApplyNetworkSettings()
		{
			bool dhcp = Config.GetBool(CfgKey.NetworkSettings_DhcpUsage);
			cHardware.Ethernet.SetIPAddress(dhcp,
				new string[] { Config.Get(CfgKey.NetworkSettings_IpAddr) },
				new string[] { Config.Get(CfgKey.NetworkSettings_SubnetMask) },
				new string[] { Config.Get(CfgKey.NetworkSettings_Gateway) },
				new string[] { Config.Get(CfgKey.NetworkSettings_DnsIpAddr) });
			Info.cNetwork.LAN_IP = Config.Get(dhcp ? CfgKey.NetworkSettings_DhcpIpAddr : CfgKey.NetworkSettings_IpAddr);
		}

		/// <summary>
		/// The dial-up of the modem: the provider's number, user and password, the SIM's PIN and
		/// the GPRS access point (nothing without a modem).
		/// </summary>
		private static void ApplyModemSettings()
		{
			ListDictionary settings = new ListDictionary();
			settings[RasParam.PhoneNumber] = Config.Get(CfgKey.Modem_IspPhone);
			settings[RasParam.User] = Config.Get(CfgKey.Modem_IspId);
			settings[RasParam.Password] = Config.Get(CfgKey.Modem_IspPw);
			settings[RasParam.Pin] = Config.Get(CfgKey.Modem_GsmPin);
			settings[RasParam.Apn] = Config.Get(CfgKey.Modem_GprsApn);
			RasManager.Configure(settings);
		}

		/// <summary>
		/// The mean interval (minutes) and the export of the stored values (CSV/XML, SD card).
		/// </summary>
		private static void ApplyStorageSettings()
		{
			_meanInterval = (int)Config.GetNum(CfgKey.DataStorage_MeanInterval);
			cArchives.SetAveragingInterval(_meanInterval);

			ExportCSV.FileNameFormat = Config.Get(CfgKey.ExportCsv_FileNameFormat);
			ExportCSV.TimeStampFormat = Config.Get(CfgKey.ExportCsv_TimestampFormat);
			ExportCSV.NumericFormat = Config.Get(CfgKey.ExportCsv_NumberFormat);
			ExportCSV.EndOfLineTag = Config.Get(CfgKey.ExportCsv_EndOfLineTag);
			ExportCSV.ColumnSorting = Config.Get(CfgKey.ExportCsv_ColumnSorting);
			ExportCSV.ColumnSeparator = Config.Get(CfgKey.ExportCsv_ColumnSeparator);
			ExportCSV.WriteColumnHeader = Config.GetBool(CfgKey.ExportCsv_WriteColumnHeader);
			ExportCSV.WriteStatChanNumeric = Config.GetBool(CfgKey.ExportCsv_WriteStatChanNumeric);

			DataManager.UseExportCSV = Config.GetBool(CfgKey.ExportCsv_Usage);
			DataManager.UseExportXML = Config.GetBool(CfgKey.ExportXml_Usage);
			DataManager.UseSdCard = Config.GetBool(CfgKey.Security_AccessExternalMemory);
			DataManager.ExportExternal = Config.GetBool(CfgKey.Export_Data1Recorder);
			DataManager.Initialized = true;
		}

		/// <summary>
		/// At the end of each mean interval (its minutes divide the hour: 1, 2, 5, ..., 15, 30, 60):
		/// the mean values into the archives, the daily energy stored, then the archives exported.
		/// </summary>
		private static void OnMeanInterval(DateTime time, Hashtable execTimes)
		{
			if (_meanInterval > 0 && time.Minute % _meanInterval == 0)
			{
				cArchives.StoreData(time, execTimes);
				cDataBase.StoreEnergy();
				DataManager.SyncVolumes(time, execTimes);
			}
		}

		/// <summary>
		/// Raised by StoreConfig before the file is written, so the changed marks are still set.
		/// </summary>
		private static void OnConfigChanged()
		{
			if (Config.NW_Changed)
				ApplyNetworkSettings();
			if (Config.Modem_Changed)
				ApplyModemSettings();
			ApplyStorageSettings();
			// Rebinds the LAN address of the bus, the web server and Modbus; takes the device count.
			ComManager.Refresh();
			if (Config.SEC_Changed)
				ComManager.MngSspSlave.RefreshConfig();
		}

		public static void WebBoxShutDown(string source, string reason)
		{
			cEventLog.User.Information("WebBox", "SYSTEM", source, evt.SYSTEM_Shutdown, reason);
			Scheduler.Abort();
			ComManager.Stop();
			cArchives.Pause();
			cArchives.Abort();
			cDataBase.StoreEnergy();
			// The communication is down: the settings are only stored.
			Config.EvConfigChanged -= OnConfigChanged;
			Config.StoreConfig();
			cFileManager.Abort();
			LEDS.SetAll(LedState.OFF);
			_shutDown.Set();
		}

		public static void ShutDownAndReset(string source, string reason)
		{
			_reset = true;
			WebBoxShutDown(source, reason);
			cHardware.Reset();
		}

		/// <summary>
		/// Not a reboot: the communication takes the stored settings again (the number of devices
		/// of the master), and the master starts anew.
		/// </summary>
		public static void Restart()
		{
			ComManager.Refresh();
			ComManager.MngMaster.Start();
		}

		public static void ResetFactoryDefaults()
		{
			Config.ResetAll();
			Config.SetDefaults();
			Config.StoreConfig();
			cEventLog.User.Information(evt.SYSTEM_ResetFactoryDefaults);
			ShutDownAndReset("MainClass", "ResetFactoryDefaults");
		}
	}
}
