using System;
using System.Threading;

using nFileManager;
using nHardware;
using nScheduler;
using nWbLogging;
using nWebBox.Config;
using nWebBox.Configuration.TimeZone;
using nWebBox.DeviceProfiles;
using nWebBox.Diagnostic;
using nWebBox.International;
using nWebBox.Update;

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

			ApplyNetworkSettings();
			nDebug.Debug.Start();

			_monitoring = new Monitoring();

			Scheduler = new cScheduler();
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
		/// Raised by StoreConfig before the file is written, so the changed marks are still set.
		/// </summary>
		private static void OnConfigChanged()
		{
			if (Config.NW_Changed)
				ApplyNetworkSettings();
		}

		public static void WebBoxShutDown(string source, string reason)
		{
			cEventLog.User.Information("WebBox", "SYSTEM", source, evt.SYSTEM_Shutdown, reason);
			Scheduler.Abort();
			Config.StoreConfig();
			cFileManager.Abort();
			LEDS.SetAll(LedState.OFF);
			_shutDown.Set();
		}

		public static void ShutDownAndReset(string source, string reason)
		{
			WebBoxShutDown(source, reason);
			cHardware.Reset();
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
