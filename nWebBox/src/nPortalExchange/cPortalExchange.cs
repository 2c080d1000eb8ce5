using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Services.Protocols;

using nFileManager;
using nScheduler;
using nWbLogging;
using nWbRas;
using nWbHardware.Configuration;
using nWbProtocolStack;
using nWebBox;
using nWebBox.Config;
using nWebBox.Configuration;
using nWebBox.Interfaces.FtpUpload;
using nWebBox.MelroBex.RegisterI2;
using nWebBox.MelroBex.SunnyDNS;
using nWebBox.Webserver.Culture;
using nWebExchange;
using static nWebBox.Info;

namespace nPortalExchange
{
	/// <summary>
	/// Parameter of cWebExchange.InvokePeripheryUpdate, which hands over to the broadcast update
	/// manager without reading it.
	/// </summary>
	public class PeripheryBinaryInfo
	{
	}

	/// <summary>
	/// The WebBox's client of the portal (web services under PortalSettings_PortalServer, or the
	/// test portal for test versions, through the proxy of the portal settings; over the modem when
	/// it is the portal interface): registration, data and channel-list upload, e-mail, time,
	/// update checks and downloads, the device locator, FTP push, and the daily upload and update
	/// tasks. Each action writes its time and result message into Info for the pages.
	/// </summary>
	public class cPortalExchange
	{
		/// <summary>
		/// Result messages (keys of the low-level message texts; the arguments go with them into
		/// Info's ResArgs).
		/// </summary>
		public enum msg
		{
			PortalAccess_Deferred,
			Register_ok,
			Register_failed_1,
			Refresh_ok,
			Refresh_failed_1,
			Upload_ok_1,
			Upload_failed_1,
			UplChList_ok_1,
			UplChList_failed_1,
			TimeSync_ok_1,
			TimeSync_failed_1,
			Update_failed_1,
			FtpUpload_ok_1,
			FtpUpload_Failed,
			FtpUpload_Nothing_ToDo,
			SendEMail_ok,
			SendEMail_failed_1
		}

		private const string LogDevice = "WebBox";
		private const string LogCategory = "Portal";
		private const int WebServiceTimeout = 120000;
		private const int DownloadBlockSize = 32 * 1024;
		/// <summary>Where DBIF_RenmenoData keeps the channel lists of the device types.</summary>
		private const string CInfoPath = @"\data\cinfo";

		private bool _forceDevTypeUpload;
		private bool _updateInProgress;
		/// <summary>Reason of the last failed update check or download, null when none failed.</summary>
		private string _lastError;
		private DailyTask _uploadTask;
		private DailyTask _updateTask;
		private string _taskSettings;
		private static Timer _switchTimer;

		public cPortalExchange()
		{
			// Until the first look at the portal the versions on offer are unknown.
			if (cWebExchange.PortalUsage)
			{
				cPortalAccess.RefreshResMsg = msg.PortalAccess_Deferred.ToString();
			}
		}

		#region properties
		public bool UpdateInProgress
		{
			get { return _updateInProgress; }
		}

		/// <summary>
		/// Folder of the file log (Drive.ConfigReadWrite) for the alarm logs: the public one, so
		/// the next upload takes them along.
		/// </summary>
		public string AlarmUploadDirectory
		{
			get { return nFileIO.cFileLog.VFOLDER_PUBLIC; }
		}

		/// <summary>
		/// Set when the plant's device types changed: the next daily upload sends the channel lists.
		/// </summary>
		public bool ForceDevTypeUpload
		{
			set { _forceDevTypeUpload = value; }
		}

		public string DeviceClass
		{
			get { return cWebBox.HW_DeviceType.ToUpper(); }
		}

		private static string PlantId
		{
			get { return MainClass.Config.Get(CfgKey.PortalSettings_PlantID); }
		}

		private static string UserId
		{
			get { return MainClass.Config.Get(CfgKey.PortalSettings_OperatorEmail); }
		}

		private static byte[] Mac
		{
			get
			{
				MacAddress mac = MacAddress.Parse(cWebBox.MAC);
				return mac == null ? new byte[MacAddress.Length] : mac.Address;
			}
		}

		internal static string PortalServerUrl
		{
			get { return (cWebExchange.UseTestPortalServer ? cConfig.TestPortalServer : MainClass.Config.Get(CfgKey.PortalSettings_PortalServer)).TrimEnd('/'); }
		}

		private static MelroBexWebBoxBaseService Portal
		{
			get { return Service(new MelroBexWebBoxBaseService(), cConfig.PortalUpdateService); }
		}
		#endregion

		#region portal page
		public int OnBtnRegister()
		{
			cPortalAccess.Register = DateTime.Now;
			try
			{
				WebBoxServiceResult result;
				using (new Connection())
				{
					result = Check(Portal.RegisterWebBox(DeviceClass, cWebBox.APP_Version, Mac, cWebBox.HW_SerialNo, UserId, PlantId,
						cWebExchange.NS_Plantname, cWebExchange.Language, 0, new string[0], new byte[0]));
				}
				// The address the portal sees the WebBox from.
				if (result.IP != null && result.IP.Length > 0)
				{
					cNetwork.WAN_IP = new IPAddress(result.IP).ToString();
				}
				cPortalAccess.RegisterResMsg = msg.Register_ok.ToString();
				cPortalAccess.RegisterResArgs = null;
				return 0;
			}
			catch (Exception ex)
			{
				cPortalAccess.RegisterResMsg = msg.Register_failed_1.ToString();
				cPortalAccess.RegisterResArgs = new object[] { Failed("Register", evt.PORTAL_Register_failed_1, evt.WEBSERVICE_RegisterWebBox_failed, ex) };
				return -1;
			}
		}

		/// <summary>
		/// Uploads the new files of the file log (Mean, Log, ... in \public and \private) one by
		/// one; each one sent is marked archived, so it is not sent again.
		/// </summary>
		public int OnBtnUpload()
		{
			cPortalAccess.Upload = DateTime.Now;
			int count = 0;
			long bytes = 0;
			try
			{
				using (new Connection())
				{
					DataManagerWebService dataManager = Service(new DataManagerWebService(), cConfig.PortalUploadService);
					foreach (string name in cFileManager.cDirectory.GetFiles(Drive.Ftp, nFileIO.cFileLog.VFOLDER_ALLNEW))
					{
						byte[] data;
						if (cFileManager.cFile.Read(Drive.Ftp, nFileIO.cFileLog.VFOLDER_ALLNEW, name, out data) != 0)
						{
							continue;
						}
						Check(dataManager.ReceiveData(cWebBox.HW_SerialNo, Mac, UserId, PlantId, name, data));
						cFileManager.SetArchiveFlag(Drive.Ftp, nFileIO.cFileLog.VFOLDER_ALLNEW, name);
						count++;
						bytes += data.Length;
					}
				}
				cEventLog.User.Information(LogDevice, LogCategory, "Upload", evt.PORTAL_Upload_ok_2, count, bytes);
				cPortalAccess.UploadResMsg = msg.Upload_ok_1.ToString();
				cPortalAccess.UploadResArgs = new object[] { count };
				return 0;
			}
			catch (Exception ex)
			{
				cPortalAccess.UploadResMsg = msg.Upload_failed_1.ToString();
				cPortalAccess.UploadResArgs = new object[] { Failed("Upload", evt.PORTAL_Upload_failed_3, evt.WEBSERVICE_ReceiveData_failed, ex) };
				return -1;
			}
		}

		/// <summary>
		/// Registers each device type whose channel list the WebBox holds, described by DTIFile.
		/// </summary>
		public int OnBtnUploadChList()
		{
			cPortalAccess.UplChList = DateTime.Now;
			int count = 0;
			try
			{
				using (new Connection())
				{
					MelroBexWebBoxBaseService portal = Portal;
					foreach (string file in cFileManager.cDirectory.GetFiles(Drive.FlashDisk, CInfoPath, "*.cinfo"))
					{
						string deviceType = Path.GetFileNameWithoutExtension(file);
						MemoryStream dti = new MemoryStream();
						new DTIFile(deviceType, UserId, cWebExchange.Language, null).BuildStream(ref dti);
						byte[] data = dti.ToArray();
						ushort crc = 0xFFFF;
						foreach (byte b in data)
						{
							crc = nWbHardware.Tools.cCrc.Update(crc, b);
						}
						Check(portal.RegisterDeviceType(deviceType, cWebBox.APP_Version, Mac, UserId, data, crc, 0, new string[0], new byte[0]));
						count++;
					}
				}
				_forceDevTypeUpload = false;
				MainClass.Config.Set(CfgKey.MelroBex_ChannelListUpload, DateTime.Now);
				MainClass.Config.StoreConfigNoEvent();
				cPortalAccess.UplChListResMsg = msg.UplChList_ok_1.ToString();
				cPortalAccess.UplChListResArgs = new object[] { count };
				return 0;
			}
			catch (Exception ex)
			{
				cPortalAccess.UplChListResMsg = msg.UplChList_failed_1.ToString();
				cPortalAccess.UplChListResArgs = new object[] { Failed("UploadChList", evt.PORTAL_Not_Accessable, evt.WEBSERVICE_RegisterDeviceType_failed, ex) };
				return -1;
			}
		}

		public int OnBtnSyncPortalTime()
		{
			cPortalAccess.TimeSync = DateTime.Now;
			try
			{
				string utcNow;
				using (new Connection())
				{
					utcNow = Portal.GetUtcNow();
				}
				DateTime utc = DateTime.Parse(utcNow, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
				cTime.SetLocalTimeFromUTC(utc);
				cPortalAccess.TimeSyncResMsg = msg.TimeSync_ok_1.ToString();
				cPortalAccess.TimeSyncResArgs = new object[] { utc.ToString("s") };
				return 0;
			}
			catch (Exception ex)
			{
				cPortalAccess.TimeSyncResMsg = msg.TimeSync_failed_1.ToString();
				cPortalAccess.TimeSyncResArgs = new object[] { Failed("TimeSync", evt.PORTAL_Not_Accessable, evt.PORTAL_Not_Accessable, ex) };
				return -1;
			}
		}

		/// <summary>
		/// Application and operating system: asks the portal for newer versions; when it offers one,
		/// hands over to WbSUSy, which downloads and installs the packet (after 3 s, so that the page
		/// still gets its answer).
		/// </summary>
		public int OnBtnUpdate()
		{
			_lastError = null;
			BinaryI2[] offered = new BinaryI2[0];
			bool checkedOk = CheckForUpdates(cWebBox.SUSyId, new BinaryI2[] { Installed("APPLICATION", cWebBox.APP_Version), Installed("OS", cWebBox.OS_Version) }, ref offered);
			int result = UpdateResult();
			if (checkedOk && offered.Length > 0)
			{
				_updateInProgress = true;
				cEventLog.Installer.Information(LogDevice, LogCategory, "Update", evt.FREE_MESSAGE, "Update from the portal: " + offered[0].Identifier + " " + offered[0].Version);
				_switchTimer = new Timer(delegate { SystemUpdate.Switch2UpdateMode("WWW", MainClass.Config); }, null, 3000, Timeout.Infinite);
			}
			return result;
		}

		/// <summary>
		/// The packet uploaded through the page lies on the SD card (SDMMC\Update), from where the
		/// upload itself hands over to WbSUSy: the update is in progress when it is there.
		/// </summary>
		public int OnBtnUploadApp()
		{
			if (cFileManager.cDirectory.GetFiles(Drive.SDCARD, "Update", "*.upd").Length == 0)
			{
				return -1;
			}
			_updateInProgress = true;
			return 0;
		}

		public int OnBtnProfileUpdate()
		{
			_lastError = null;
			try
			{
				ProfileUpdate.DoUpdate(this);
			}
			catch (Exception ex)
			{
				_lastError = ex.Message;
			}
			return UpdateResult();
		}

		/// <summary>
		/// Updates the language the WebBox shows.
		/// </summary>
		public int OnBtnLanguageUpdate()
		{
			_lastError = null;
			try
			{
				LanguageUpdate.DoUpdate(this, cWebExchange.Language.ToUpper());
			}
			catch (Exception ex)
			{
				_lastError = ex.Message;
			}
			return UpdateResult();
		}

		public int OnBtnRegisterSunnyDNS()
		{
			return DeviceLocator(true);
		}

		public int OnBtnDeRegisterSunnyDNS()
		{
			return DeviceLocator(false);
		}

		/// <summary>
		/// 1 = ok. Uploads the test file when the page asks for it (UL_FTPPushServerCreateTestFile),
		/// otherwise the new Mean and Log files.
		/// </summary>
		public int OnBtnFtpUpload()
		{
			cFtpUpload.FtpUploadResMsg = null;
			cFtpUpload.FtpUploadResArgs = null;
			try
			{
				uint traffic = 0;
				cFtpUploadClient client = new cFtpUploadClient();
				int packages = cWebExchange.UL_FTPPushServerCreateTestFile ? client.UploadTestFile() : client.UploadFiles(ref traffic);
				// The client writes a message only when it failed or had nothing to do.
				if (cFtpUpload.FtpUploadResMsg == null)
				{
					cFtpUpload.FtpUploadResMsg = msg.FtpUpload_ok_1.ToString();
					cFtpUpload.FtpUploadResArgs = new object[] { packages };
				}
			}
			catch (Exception ex)
			{
				cEventLog.User.WarningFTP(ex.Message);
				cFtpUpload.FtpUploadResMsg = msg.FtpUpload_Failed.ToString();
				cFtpUpload.FtpUploadResArgs = new object[] { ex.Message };
			}
			cFtpUpload.FtpUploadLastTime = DateTime.Now;
			return cFtpUpload.FtpUploadResMsg == msg.FtpUpload_Failed.ToString() ? 0 : 1;
		}

		/// <summary>
		/// 1 = ok. A test e-mail to the monitoring address.
		/// </summary>
		public int OnBtnEMailTest()
		{
			return ProcessEMailSend(cLanguage.t("Alarming.eMail.TestSubject") + " " + cWebExchange.NS_Plantname, cLanguage.t("Alarming.eMail.TestBody"));
		}
		#endregion

		#region alarming and device master
		/// <summary>
		/// 1 = ok. The portal's alarm service mails the text to the monitoring address.
		/// </summary>
		public int ProcessEMailSend(string subject, string body)
		{
			try
			{
				using (new Connection())
				{
					Check(Service(new AlarmManagerWebService(), cConfig.AlarmManagerWebService).ReceiveData(
						cWebBox.HW_SerialNo, Mac, UserId, PlantId, cWebExchange.DM_EMailAddress, subject, body));
				}
				cSendEMail.SendEMailResMsg = msg.SendEMail_ok.ToString();
				cSendEMail.SendEMailResArgs = null;
				return 1;
			}
			catch (Exception ex)
			{
				cSendEMail.SendEMailResMsg = msg.SendEMail_failed_1.ToString();
				cSendEMail.SendEMailResArgs = new object[] { Failed("EMail", evt.PORTAL_Not_Accessable, evt.WEBSERVICE_Alarm_ReceiveData_failed, ex) };
				return 0;
			}
		}

		/// <summary>
		/// The alarm log lies in AlarmUploadDirectory: uploaded at once (uploadNow), with the e-mail
		/// (mailResult 0 when it went out), or else with the next daily upload.
		/// </summary>
		public int ProcessAlarmUpload(bool uploadNow, string subject, string body, out int mailResult)
		{
			int result = ProcessAlarmUpload(uploadNow);
			mailResult = (uploadNow && ProcessEMailSend(subject, body) == 1) ? 0 : -1;
			return result;
		}

		public int ProcessAlarmUpload(bool uploadNow)
		{
			return uploadNow ? OnBtnUpload() : 0;
		}

		/// <summary>
		/// After error logs of the devices: the FTP push, when it is in use.
		/// </summary>
		public void ProcessFTPPushAfterBinary2Log()
		{
			if (cWebExchange.UL_FTPPushUsage)
			{
				OnBtnFtpUpload();
			}
		}
		#endregion

		#region updates
		public BINARYREVISION SWRev2BinRev(SWRevision revision)
		{
			switch (revision)
			{
				case SWRevision.A: return BINARYREVISION.ALPHA;
				case SWRevision.B: return BINARYREVISION.BETA;
				case SWRevision.Release: return BINARYREVISION.RELEASE;
				case SWRevision.SC: return BINARYREVISION.SPECIAL;
				case SWRevision.T:
				case SWRevision.X: return BINARYREVISION.EXPERIMENTAL;
				default: return BINARYREVISION.NOREV;
			}
		}

		/// <summary>
		/// Asks the portal which binaries it has for the device with susyId, given those it has
		/// (request). For the WebBox itself the versions on offer go into Info (APPLICATION, OS,
		/// PROFILE, LANGUAGES; empty when none is newer).
		/// </summary>
		public bool CheckForUpdates(int susyId, BinaryI2[] request, ref BinaryI2[] result)
		{
			cPortalAccess.Refresh = DateTime.Now;
			try
			{
				UpdateListResultI2 list;
				using (new Connection())
				{
					list = Portal.RequestUpdateListBySusy(PlantId, UserId, Mac, cWebBox.HW_SerialNo, susyId, request);
				}
				if (list.ReturnCode != 0)
				{
					throw new PortalException(list.ReturnCode, list.Description);
				}
				result = list.BinaryI2VersionList ?? new BinaryI2[0];
				if (susyId == cWebBox.SUSyId)
				{
					foreach (BinaryI2 installed in request)
					{
						SetVersionUpdate(installed.Identifier, string.Empty);
					}
					foreach (BinaryI2 offered in result)
					{
						SetVersionUpdate(offered.Identifier, offered.Identifier == "PROFILE"
							? string.Format("{0}.{1:00}", offered.BinaryVersion.MajorVersion, offered.BinaryVersion.MinorVersion) : offered.Version);
					}
				}
				cPortalAccess.RefreshResMsg = msg.Refresh_ok.ToString();
				cPortalAccess.RefreshResArgs = null;
				return true;
			}
			catch (Exception ex)
			{
				_lastError = Failed("CheckForUpdates", evt.PORTAL_Download_failed_1, evt.PORTAL_Download_failed_1, ex);
				cPortalAccess.RefreshResMsg = msg.Refresh_failed_1.ToString();
				cPortalAccess.RefreshResArgs = new object[] { _lastError };
				return false;
			}
		}

		/// <summary>
		/// Downloads a binary in blocks into file and confirms it to the portal; on a failure the
		/// file is removed.
		/// </summary>
		public void DownloadFile(Drive drive, string path, string file, int susyId, string identifier, BinaryVersion version, int size)
		{
			_updateInProgress = true;
			try
			{
				if (cFileManager.cFile.Exists(drive, path, file))
				{
					cFileManager.cFile.Delete(drive, path, file);
				}
				using (new Connection())
				{
					MelroBexWebBoxBaseService portal = Portal;
					for (int offset = 0; offset < size; offset += DownloadBlockSize)
					{
						UpdateResultI2 block = portal.GetUpdateBySusy(PlantId, UserId, Mac, cWebBox.HW_SerialNo, susyId, identifier, version, offset, Math.Min(DownloadBlockSize, size - offset));
						if (block.ReturnCode != 0)
						{
							throw new PortalException(block.ReturnCode, block.Description);
						}
						if (cFileManager.cFile.Append(drive, path, file, block.Update, 0, block.ByteCount) != 0)
						{
							throw new IOException("Can not write " + file);
						}
					}
					portal.UpdateDownloaded(PlantId, UserId, Mac, cWebBox.HW_SerialNo, susyId, identifier, version);
				}
				cEventLog.Installer.Information(LogDevice, LogCategory, "Download", evt.PORTAL_Download_ok_4, identifier,
					string.Format("{0}.{1:00}.{2}", version.MajorVersion, version.MinorVersion, version.BuildNumber), size, file);
			}
			catch (Exception ex)
			{
				if (cFileManager.cFile.Exists(drive, path, file))
				{
					cFileManager.cFile.Delete(drive, path, file);
				}
				_lastError = Failed("Download", evt.PORTAL_Download_failed_1, evt.PORTAL_Download_failed_1, ex);
			}
			finally
			{
				_updateInProgress = false;
			}
		}

		private BinaryI2 Installed(string identifier, string version)
		{
			RENMENOVersion installed = new RENMENOVersion(version);
			BinaryI2 binary = new BinaryI2();
			binary.Identifier = identifier;
			binary.Version = version;
			binary.Device = DeviceClass;
			binary.BinaryVersion = new BinaryVersion();
			binary.BinaryVersion.MajorVersion = installed.Major;
			binary.BinaryVersion.MinorVersion = installed.Minor;
			binary.BinaryVersion.BuildNumber = installed.Build;
			binary.BinaryVersion.Revision = SWRev2BinRev(installed.Revision);
			return binary;
		}

		private static void SetVersionUpdate(string identifier, string version)
		{
			switch (identifier)
			{
				case "APPLICATION": cWebBox.APP_VersionUpdate = version; break;
				case "OS": cWebBox.OS_VersionUpdate = version; break;
				case "PROFILE": cWebBox.Profile_VersionUpdate = version; break;
				case "LANGUAGES": cWebBox.Language_VersionUpdate = version; break;
			}
		}

		/// <summary>
		/// The result of an update action for the page: nothing when it went well, else the reason.
		/// </summary>
		private int UpdateResult()
		{
			cPortalAccess.UpdateResMsg = _lastError == null ? null : msg.Update_failed_1.ToString();
			cPortalAccess.UpdateResArgs = _lastError == null ? null : new object[] { _lastError };
			return _lastError == null ? 0 : -1;
		}
		#endregion

		#region daily tasks
		/// <summary>
		/// Scheduler's minute event: starts the daily upload (PortalSettings_Upload* window, cycles
		/// and attempts) and the daily update (PortalSettings_Update* window, once) when due; the
		/// tasks are made anew when their settings change.
		/// </summary>
		public void OnTimerMinute(DateTime time, Hashtable execTimes)
		{
			cConfig config = MainClass.Config;
			string settings = string.Join("|", new string[] { config.Get(CfgKey.PortalSettings_UploadStartTime), config.Get(CfgKey.PortalSettings_UploadEndTime),
				config.Get(CfgKey.PortalSettings_UploadCycle), config.Get(CfgKey.PortalSettings_UploadAttempts),
				config.Get(CfgKey.PortalSettings_UpdateStartTime), config.Get(CfgKey.PortalSettings_UpdateEndTime) });
			if (settings != _taskSettings)
			{
				_taskSettings = settings;
				string[] s = settings.Split('|');
				_uploadTask = new DailyTask("PortalUpload", new DailyTask.TaskOperation(DailyUpload), DateTime.Parse(s[0]), DateTime.Parse(s[1]), s[2], s[3]);
				_updateTask = new DailyTask("PortalUpdate", new DailyTask.TaskOperation(DailyUpdate), DateTime.Parse(s[4]), DateTime.Parse(s[5]), "1", s[3]);
				// Spreads the once-a-day calls of many WebBoxes over some minutes.
				_updateTask.IsRandomDelay = true;
			}
			if (_uploadTask.ExecuteNow())
			{
				_uploadTask.Execute();
			}
			if (_updateTask.ExecuteNow())
			{
				_updateTask.Execute();
			}
		}

		private int DailyUpload()
		{
			int result = 0;
			if (cWebExchange.PortalUsage)
			{
				result = OnBtnUpload();
				if (MainClass.Config.GetBool(CfgKey.PortalSettings_TimeSync))
				{
					OnBtnSyncPortalTime();
				}
				if (_forceDevTypeUpload || MainClass.Config.GetDateTime(CfgKey.MelroBex_ChannelListUpload) == DateTime.MinValue)
				{
					OnBtnUploadChList();
				}
			}
			if (cWebExchange.UL_FTPPushUsage && OnBtnFtpUpload() != 1)
			{
				result = -1;
			}
			return result;
		}

		/// <summary>
		/// With automatic updates: profiles, language, then application and operating system (which
		/// may hand over to WbSUSy); otherwise only a look at the versions on offer.
		/// </summary>
		private int DailyUpdate()
		{
			if (!cWebExchange.PortalUsage)
			{
				return 0;
			}
			if (!cWebExchange.AutoUpdate)
			{
				BinaryI2[] offered = new BinaryI2[0];
				return CheckForUpdates(cWebBox.SUSyId, new BinaryI2[] { Installed("APPLICATION", cWebBox.APP_Version), Installed("OS", cWebBox.OS_Version) }, ref offered) ? 0 : -1;
			}
			OnBtnProfileUpdate();
			OnBtnLanguageUpdate();
			return OnBtnUpdate();
		}
		#endregion

		#region portal access
		private int DeviceLocator(bool register)
		{
			try
			{
				DeviceLocatorResult result;
				using (new Connection())
				{
					DeviceLocatorWebService locator = Service(new DeviceLocatorWebService(), cConfig.PortalSunnyDnsService);
					result = register
						? locator.Register(cWebBox.HW_SerialNo, int.Parse(cWebExchange.NW_NatPort), cWebBox.HW_DeviceType, cWebExchange.NW_SunnyDNS_Password, new byte[0])
						: locator.DeRegister(cWebBox.HW_SerialNo, cWebExchange.NW_SunnyDNS_Password, new byte[0]);
				}
				if (result.returnCode != (register ? DeviceLocatorReturnCode.SuccessfullyRegistered : DeviceLocatorReturnCode.SuccessfullyDeRegistered))
				{
					throw new PortalException((int)result.returnCode, result.returnCode.ToString());
				}
				cEventLog.User.Information(LogDevice, LogCategory, "DeviceLocator", evt.PORTAL_Update_RENMENO_DNS_ok_1, result.returnCode);
				return 0;
			}
			catch (Exception ex)
			{
				Failed("DeviceLocator", evt.PORTAL_Update_RENMENO_DNS_failed_1, evt.PORTAL_Update_RENMENO_DNS_failed_1, ex);
				return -1;
			}
		}

		private static T Service<T>(T service, string path) where T : SoapHttpClientProtocol
		{
			service.Url = PortalServerUrl + "/" + path;
			service.Timeout = WebServiceTimeout;
			if (cWebExchange.SP_ProxyServerUsage)
			{
				WebProxy proxy = new WebProxy(new UriBuilder(cWebExchange.SP_ProxyServerUrl) { Port = int.Parse(cWebExchange.SP_ProxyServerPort) }.Uri);
				if (cWebExchange.SP_ProxyServerAuthenticationUsage)
				{
					proxy.Credentials = new NetworkCredential(cWebExchange.SP_ProxyServerAuthenticationUser, cWebExchange.SP_ProxyServerAuthenticationPassword);
				}
				service.Proxy = proxy;
			}
			return service;
		}

		private static WebBoxServiceResult Check(WebBoxServiceResult result)
		{
			if (result.ReturnCode != 0)
			{
				throw new PortalException(result.ReturnCode, result.Description);
			}
			return result;
		}

		/// <summary>
		/// Logs a failed portal action and gives its reason: a refusal by the portal as the
		/// service's event (the one for its return code where there is one), a proxy refusing the
		/// login, else the action's event.
		/// </summary>
		private static string Failed(string module, evt failure, evt serviceFailure, Exception ex)
		{
			PortalException refused = ex as PortalException;
			WebException web = ex as WebException;
			HttpWebResponse response = web == null ? null : web.Response as HttpWebResponse;
			if (refused != null)
			{
				evt code = Enum.IsDefined(typeof(evt), (int)serviceFailure + refused.ReturnCode) ? (evt)((int)serviceFailure + refused.ReturnCode) : serviceFailure;
				cEventLog.Service.Error(LogDevice, LogCategory, module, code, refused.ReturnCode, refused.Message);
			}
			else if (response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
			{
				cEventLog.User.Error(LogDevice, LogCategory, module, evt.PORTAL_Proxy_Authentication_failed);
			}
			else
			{
				cEventLog.User.Warning(LogDevice, LogCategory, module, failure, ex.Message);
			}
			return ex.Message;
		}

		/// <summary>
		/// A portal's answer other than OK.
		/// </summary>
		private class PortalException : ApplicationException
		{
			public readonly int ReturnCode;

			public PortalException(int returnCode, string description)
				: base(returnCode + " " + description)
			{
				ReturnCode = returnCode;
			}
		}

		/// <summary>
		/// The way to the portal for one action: with the modem as portal interface a dial-up,
		/// which Dispose hangs up.
		/// </summary>
		private class Connection : IDisposable
		{
			private uint _handle;

			public Connection()
			{
				if (cWebExchange.SP_Interface1 == "MOD")
				{
					_handle = RasClient.Connect();
					if (_handle == 0)
					{
						throw new ApplicationException("Dial-up failed: " + RasManager.Error);
					}
				}
			}

			public void Dispose()
			{
				if (_handle != 0)
				{
					RasClient.Disconnect(_handle);
				}
			}
		}
		#endregion
	}
}
