/*
 * Entry point of the updater. Main reads hardware data and the config, starts the watchdog and a
 * thread waiting on two named events, then gets the package by one of three modes. These are a web
 * service over LAN or dial-up, a SUSy listener, or a copy from the SD card. UpdateStorageManager
 * then unwraps and installs the package, InstallHistory is committed, and the device is always
 * reset at the end. The LEDs show the state: all on at start, spinning while installing, green on
 * success and on after an error.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;
using OpenNETCF;
using OpenNETCF.Threading;
using OpenNETCF.Win32;
using nHardware;
using nWbRas;
using nWbLogging;
using nWbSUSy;
using nSUSy2;
using nWbProtocolStack;

namespace nWbSUSy {
	class WbSUSy { 
		/// <summary>
		/// Slot 0 holds the end event and slot 1 the watchdog event; EventLogging reads a wait
		/// result of 1 as the watchdog.
		/// </summary>
		private static IntPtr[] eventArray = new IntPtr[2];
		private static readonly string DownloadPath = cHardware.RootPath + @"\Temp";
		/// <summary>
		/// Named auto-reset events, so other processes can signal them; evtEnd is set in Main's
		/// finally to release the EventLogging thread.
		/// </summary>
		private static OpenNETCF.Threading.EventWaitHandle evtEnd = new OpenNETCF.Threading.EventWaitHandle(false, OpenNETCF.Threading.EventResetMode.AutoReset, "__evtAbortWaiting__");
		private static OpenNETCF.Threading.EventWaitHandle evtWatchdog = new OpenNETCF.Threading.EventWaitHandle(false, OpenNETCF.Threading.EventResetMode.AutoReset, "EVENT_WATCHDOG");
		private static IWatchdog wdTask = cHardware.CreateWatchdog("WbSusy");
		private const int WdTriggerTime1 = 1200;
		private const string LogCategory = "SYSUPD";
		private const string LogDevice = "WebBox";

		/// <summary>
		/// Filled by ReadConfig; GetAppSetting depends on it, so ReadConfig must run first.
		/// </summary>
		private static Hashtable appSettings;
		private static string deviceClass;
		private static string serialNumber;
		private static string hwRevision;
		private static string currentOSVersion;
		private static int susyId;
		private static MacAddress macAddress = null;
		private static bool dhcp;
		private static string[] dns;
		private static string[] gateways;
		private static string[] ipAdresses;
		private static string[] subNetMasks;
		private static bool dialup;
		private static string gsmPin;
		private static string gprsApn;
		private static string updateMode;
		private static string installerPWD;

		static void Main(string[] args) {
			System.Threading.Timer timer = null;

			try {
				eventArray[0] = evtEnd.Handle;
				eventArray[1] = evtWatchdog.Handle;

				LEDS.SetAll(LedState.ON);
				LEDS[LedId.GPRS].Blink(LedState.ON);

				cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Installer, LogCategory, LogDevice, "Update", 0, "Update Startup.");

				ReadHardware();

				// Starts after ReadHardware; Trigger is then called before each long step and on
				// every received packet.
				wdTask.StartTask(WdTriggerTime1);
				wdTask.Trigger();

				// Started before the config is read, so a watchdog signal is handled during the
				// whole run.
				Thread evLogThread = new Thread(new ThreadStart(EventLogging));
				evLogThread.Start();

				if (ReadConfig(null) != 0) {
					throw new ApplicationException("Config file error!");
				}

				string currentVersion = GetAppSetting("currentVersion", false);
				string plantId = GetAppSetting("plantId", true);
				string userId = GetAppSetting("userId", true);

				if (null == plantId) {
					plantId = String.Empty;
				}
				if (null == userId) {
					userId = String.Empty;
				}
				// With DHCP the address arrays stay null, because ReadConfig fills them only for
				// static addressing.
				RefreshLAN(dhcp, ipAdresses, subNetMasks, gateways, dns);
				UpdateStorageManager updStore = new UpdateStorageManager(DownloadPath, currentVersion, hwRevision);

				// ReadConfig upper-cases updateMode, so the mode is matched regardless of its case
				// in the config.
				if ("WWW" == updateMode) {
					uint phoneHandle = 0;
					try {
						if (dialup) {
							ListDictionary dict = new ListDictionary();
							dict["phoneBook"] = "MelroBex";
							dict["user"] = GetAppSetting("dialupUser", true);
							dict["password"] = GetAppSetting("dialupPwd", true);
							dict["phoneNumber"] = GetAppSetting("dialupPhone", true);
							dict["pin"] = gsmPin;
							if (false == String.IsNullOrEmpty(gprsApn)) {
								dict["apn"] = gprsApn;
							}
							RasManager.Configure(dict);
							// A handle of 0 means the dial-up failed.
							phoneHandle = RasClient.Connect();
							if (phoneHandle == 0) {
								throw new ApplicationException("Dialup failed: " + RasManager.Error.ToString());
							}
						}

						WebserviceUpdateI2 webService = new WebserviceUpdateI2(DownloadPath, susyId, plantId, userId, macAddress.Address, serialNumber, currentVersion, currentOSVersion);
						string url = GetAppSetting("webServiceUrl", true);
						if (null != url) {
							webService.Url = url;
						}

						if (null != webService) {
							webService.ReceivePacketEvent += new WebserviceUpdateI2.ReceivedPacket(ReceivedPacket);
							int error = webService.DownloadUpdate();
							if (0 != error) {
								throw new ApplicationException(String.Format("Download update failed code:{0}", error));
							}
						}
					} finally {
						// Runs for every WWW update, with handle 0 when no dial-up was made.
						RasClient.Disconnect(phoneHandle);
					}
				} else if ("SUSY" == updateMode) {
					uint ver = (uint)new nWbHardware.Configuration.RENMENOVersion(currentVersion).ToBCD();
					SUSyUpdate susyUpdate = new SUSyUpdate(
						DownloadPath,
						installerPWD,
						deviceClass,
						serialNumber,
						hwRevision,
						ver,
						0x2F);
					susyUpdate.PROT_SLAVE.SUSY.ReceivePacketEvent += new nSUSy2.SUSySlave.ReceivedPacket(ReceivedPacket);
					susyUpdate.PROT_SLAVE.SUSY.OnCmdReset += new SUSySlave.CmdHandler(susyUpdate.StopListening);
					susyUpdate.StartListening();
				} else if ("EXTERNAL_MEMORY" == updateMode) {
					string externalPath = GetAppSetting("externalPath", false);
					if (false == System.IO.Directory.Exists(cHardware.RootPath + externalPath)) {
						throw new ApplicationException("External path not found: " + externalPath);
					}

					if (nFileManager.cFileManager.cDirectory.Exists(nFileManager.Drive.SDCARD, "\\UPDATE")) {
						string[] updFiles = nFileManager.cFileManager.cDirectory.GetFiles(nFileManager.Drive.SDCARD, "\\UPDATE");
						// Only the first file with an .upd extension, in any case, is copied; the
						// rest stay on the card.
						foreach (string file in updFiles) {
							string name = file.Substring(1);
							string fileExt = System.IO.Path.GetExtension(name);
							if (0 == String.Compare(".UPD", fileExt, true)) {
								System.Console.WriteLine("copy file {0} to temp", file);
								nFileManager.cFileManager.cFile.Copy(nFileManager.Drive.SDCARD, "\\UPDATE", file, nFileManager.Drive.TEMP, "\\", System.IO.Path.ChangeExtension(file, ".upd")); // RemoveWrapper looks for *.upd; file systems other than FAT keep the case
								break;
							}
						}
					} else {
						// Without an UPDATE folder nothing is installed, but finally still resets
						// the device.
						return;
					}
				}

				// Spins the LEDs once a second, starting after 1 ms, until it is disposed after
				// installing or in the catch.
				timer = new System.Threading.Timer(new TimerCallback(ToggleLeds), null, 1, 1000);
				wdTask.Trigger();
				updStore.RemoveWrapper(wdTask);
				wdTask.Trigger();
				updStore.InstallFromDir(null);

				timer.Dispose();

				LEDS.SetAll(LedState.OFF);

				// Reached only when both install steps succeeded, so after a failure the permanent
				// history stays unchanged.
				InstallHistory.Store();

				cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Installer, LogCategory, LogDevice, "Update", 0, "Update done.");
				LEDS.SetAll(LedState.GREEN);
			} catch (Exception ex) {
				if (null != timer) {
					timer.Dispose();
				}
				cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Installer, LogCategory, LogDevice, "Update", 0, ex.Message);
				LEDS.SetAll(LedState.ON);
			} finally {
				// Every path ends here: the logging thread is released, and the device resets
				// after 5 seconds.
				try {
					evtEnd.Set();
				} catch {
				}

				Thread.Sleep(5000);
				cHardware.Reset();
			}
		}

		public static ILeds LEDS {
			get { return cHardware.Led; }
		}

		private static void ShowStartupInformation() {
		}

		/// <summary>
		/// A delay that is not a boxed int, for example a boxed long, is treated as 0 ms.
		/// </summary>
		internal static void SystemReset(object delay) {
			if (null == delay || delay.GetType() != typeof(int)) {
				delay = 0;
			}
			cEventLog.User.Information(evt.SYSTEM_Shutdown);
			cEventLog.Add(cEventLog.EvType.SecurityViolation, cEventLog.AccessLevel.Installer, LogCategory, LogDevice, "Update", 0, "Reset by SUSy");
			Thread.Sleep((int)delay);
			cHardware.Reset();
		}

		/// <summary>
		/// Errors are only written to the console, so the update goes on with whatever network
		/// settings are in place.
		/// </summary>
		public static void RefreshLAN(bool dhcp, string[] ipAddresses, string[] subNets, string[] gateways, string[] dns) {
			try {
				cHardware.Ethernet.SetIPAddress(dhcp, ipAddresses, subNets, gateways, dns);
			} catch (Exception ex) {
				System.Console.WriteLine("RefreshLAN failed: {0}", ex.Message);
			}
		}

		private static void ReceivedPacket(object sender, int totalPackets, int packetNo, int paketSize, int duration, int offset) {
			wdTask.Trigger();
			if (dialup) {
				RasClient.StayConnected();
			}
			// All packets are logged when fewer than 100 are expected; otherwise only every 25th
			// and the last are. For example, with 400 packets, 25, 50 and so on up to 400 are
			// logged.
			if (totalPackets < 100 || totalPackets == packetNo || 0 == packetNo % 25) {
				string num = String.Format("{1}/{0}", totalPackets, packetNo);
				cEventLog.Installer.Information(evt.PORTAL_Download_ok_4, num, paketSize, duration, offset);
			}

			// For example, packet 50 of 100 gives 50 percent and i = 3, so LED 2 turns green and
			// LED 3 blinks. At 100 percent, i = 6 and only LED 5 turns green before all LEDs go
			// off.
			int progress = (packetNo * 100) / totalPackets;
			int i = progress / 16;
			LedId id = (LedId)i;
			LedId id2 = (LedId)(i - 1);
			if (i - 1 >= 0) {
				LEDS[id2].State = LedState.GREEN;
			}
			if (i < 6) {
				LEDS[id].Blink(LedState.GREEN);
			}
			if (totalPackets == packetNo) {
				LEDS.SetAll(LedState.OFF);
			}
		}

		/// <summary>
		/// The default path is WbSUSy.exe.config in the current directory. Every "add" element at
		/// depth 2 or 3, such as in appSettings, becomes a key/value pair, and later duplicates
		/// overwrite earlier ones. It returns 0 on success and -1 when the file is missing. It
		/// returns -2 when a required setting is missing or dhcp or dialup is not a valid boolean.
		/// </summary>
		private static int ReadConfig(string configFile) {
			if (configFile == null || configFile.Length == 0) {
				configFile = cHardware.GetCurrentDir() + "/WbSUSy.exe.config";
			}

			appSettings = new Hashtable();
			if (System.IO.File.Exists(configFile)) {
				// reading configuration file
				System.IO.StreamReader file = new System.IO.StreamReader(configFile);
				System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(file);
				reader.XmlResolver = null;
				string unnamedSection = string.Empty;
				string rootElement = string.Empty;
				while (reader.Read()) {
					if (reader.Depth == 1) { rootElement = reader.Name; }
					if (reader.Depth == 2 || reader.Depth == 3) {
						unnamedSection = reader.Name;
						string cValue = reader.Value;
						if (unnamedSection == "add") {
							string key = reader.GetAttribute("key");
							string value = reader.GetAttribute("value");
							appSettings[key] = value;
						}
					}
				}
				try {
					updateMode = GetAppSetting("updateMode", false).ToUpper();
					installerPWD = GetAppSetting("installerPwd", true);

					dhcp = Boolean.Parse(GetAppSetting("dhcp", false));
					// Static addresses are read only for the network modes and only when DHCP is
					// off.
					if ("WWW" == updateMode || "SUSY" == updateMode) {
						if (false == dhcp) {
							ipAdresses = new string[] { GetAppSetting("ipAddress", false) };
							subNetMasks = new string[] { GetAppSetting("subNetMask", false) };
							dns = new string[] { GetAppSetting("dns", false) };
							gateways = new string[] { GetAppSetting("gateway", false) };
						}
					}
					if ("WWW" == updateMode && null != GetAppSetting("dialup", true)) {
						dialup = Boolean.Parse(GetAppSetting("dialup", true));
						gsmPin = GetAppSetting("gsmPin", true);
						gprsApn = GetAppSetting("gprsApn", true);
					}
					return 0;
				} catch {
					return -2;
				}
			} else {
				cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.Installer, LogCategory, LogDevice, "Update", 0, "Missing update config file!");
			}
			return -1;
		}

		/// <summary>
		/// An empty value counts as missing: a required setting is logged and throws, while an
		/// optional one may return null or an empty string.
		/// </summary>
		private static string GetAppSetting(string propertyName, bool optional) {
			string value = null;
			if (null != propertyName && 0 != propertyName.Length) {
				value = (string)appSettings[propertyName];
			}

			if ((null == value || 0 == value.Length) && false == optional) {
				string msg = String.Format("Missing entry '{0}' in application config file.", propertyName);
				System.Console.WriteLine(msg);
				cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.Installer, LogCategory, LogDevice, "Update", 0, msg);
				throw new ApplicationException(msg);
			}
			return value;
		}

		/// <summary>
		/// Waits up to Int32.MaxValue milliseconds for either event. The end event and the results
		/// 128 and -1 end the thread without action. The watchdog event logs a warning and empties,
		/// then deletes, the staging directory, because Directory.Delete without recursion needs it
		/// empty.
		/// </summary>
		private static void EventLogging() {
			Core.Wait waitInt = Core.WaitForMultipleObjects(eventArray, false, 0x7fffffff);
			if (-1 == (int)waitInt) {
				return;
			}
			if (128 == (int)waitInt) {
				return;
			} else if (1 == (int)waitInt) {
				cEventLog.Service.Warning(evt.SYSTEM_WatchdogShutdown);

				if (System.IO.Directory.Exists(cHardware.RootPath + @"/IPSM/Update")) {
					try {
						nFileManager.cFileManager.cFile.Delete(nFileManager.Drive.IPSM, "Update", @"*.*");
						System.IO.Directory.Delete(cHardware.RootPath + @"/IPSM/Update");
					} catch { }
				}
			}
		}

		private static void ToggleLeds(object state) {
			LEDS.Spin(LedSpinType.Sync, LedState.ON, LedState.GREEN);
		}

		/// <summary>
		/// Must run before the UpdateStorageManager and the update clients are built, because they
		/// take these values.
		/// </summary>
		private static void ReadHardware() {
			macAddress = MacAddress.Parse(cHardware.Ethernet.MacAddress); // current mac address
			deviceClass = cHardware.DeviceName;
			hwRevision = cHardware.Revision;
			serialNumber = cHardware.SerialNumber;
			currentOSVersion = cHardware.OSVersion;
			susyId = (int)cHardware.SUSyId;
		}

		/// <summary>
		/// Each known modem error is logged as its own event number; any other value is logged by
		/// its name.
		/// </summary>
		public void HandleModemError(ModemError modemState) {
			switch (modemState) {
				case ModemError.NoError: break;
				case ModemError.NoCarrier: cEventLog.Service.Error(LogDevice, "Modem", "PortalExchange", (evt)13011); break;
				case ModemError.NoPIN: cEventLog.Service.Error(LogDevice, "Modem", "PortalExchange", (evt)13012); break;
				case ModemError.WrongPIN: cEventLog.Service.Error(LogDevice, "Modem", "PortalExchange", (evt)13013); break;
				case ModemError.ModemBusy: cEventLog.Service.Error(LogDevice, "Modem", "PortalExchange", (evt)13014, gprsApn); break;
				default: cEventLog.Service.Error(LogDevice, "Modem", "PortalExchange", evt.FREE_MESSAGE, modemState.ToString()); break;
			}
		}
}

}
