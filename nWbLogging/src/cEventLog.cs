/*
 * Records events and serves them back to readers. Static Add, or the User, Installer, Service and
 * Developer helpers that take category and message text from an EventCode, builds an Event and
 * stores it as a pipe-separated line in one of two rotating block pairs chosen by access level.
 * Once the shared EventCache is loaded, Add also mirrors each event into it, and it raises
 * EvNewEvent; Debug-type events skip storage and only raise EvNewDebugMsg. GetEvents blocks until
 * StartCaching has loaded the cache from both pairs, while the XML methods pull the
 * not-yet-archived lines of one pair and the archive methods flag that pair. All writes, exports,
 * flag changes and cache updates share one static lock, _thisLock.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using System.IO;
using System.Text;

namespace nWbLogging
{
	/// <summary>
	/// Add stores the integer value of a code as MessageCode, and Name turns a value back into the
	/// first field GetFields reports with it. GetCategory then cuts that name's text before the
	/// first '_' as the category. Many names share a value, so an alias logs under the name
	/// declared first: RasDialFailed and Ras_CallFailed both store 13002 with message
	/// RAS_Dial_failed_1.
	/// </summary>
	public enum EventCode: int
	{
		/// <summary>
		/// Value 0 is shared by EXCEPTION, DEBUGMSG and every alias set to DEBUGMSG; Name resolves
		/// all of them to EXCEPTION, the code that Exception and DebugMsg below pass explicitly.
		/// </summary>
		EXCEPTION							=         0,
		DEBUGMSG							=         0,

		/// <summary>
		/// Many aliases further down resolve to this value (Generic_MSG, Success, MODBUS and
		/// others), so all of them log as code 99999 with text FREE_MESSAGE and category FREE.
		/// </summary>
		FREE_MESSAGE						=     99999,

		SYSTEM_Startup							=  10000,
		SYSTEM_Startup_BootTime_1				=  10001,
		SYSTEM_Shutdown							=  10002,
		SYSTEM_CommPortException_1				=  10003,
		SYSTEM_Exception_1						=  10004,
		SYSTEM_WatchdogShutdown					=  10005,
		SYSTEM_DhcpIpChanged_1					=  10006,
		SYSTEM_Update_carried_out_2 			=  10007,
		SYSTEM_Update_missing_requirement	 	=  10008,
		SYSTEM_ResetFactoryDefaults 			=  10009,
		SYSTEM_Power_fail_restart				=  10010,
		SYSTEM_ResetButtonPressed1				=  10020,
		SYSTEM_ResetButtonPressed2				=  10021,
		SYSTEM_ResetButtonPressed3				=  10022,

		SYSTEM_MESSAGE							=  10050,

		USBCOM_Adapter_detected_1				=  10100,
		USBCOM_Adapter_removed_1			 	=  10101,
		USBCOM_Overcurrent						=  10102,

		SECURITY_Logout_ok_1					=  11000,
		SECURITY_Logout_failed_1				=  11001,
		SECURITY_Login_ok_2						=  11002,
		SECURITY_Login_failed_1 				=  11003,
		SECURITY_Login_timeout_1				=  11004,
		SECURITY_UserPassword_changed			=  11005,
		SECURITY_InstallerPassword_changed		=  11006,

		COM_Startup_Interface_3					=  12000,
		COM_Startup_Interface_failed_3			=  12001,
		COM_Change_Framing_3					=  12002,
		COM_Device_comes_online_2				=  12003,
		COM_Response_failure_wrong_Mask_6		=  12004,
		COM_Response_failure_wrong_Synctime_4	=  12005,
		COM_Device_goes_offline_2				=  12006,
		COM_Adapter_Error_3						=  12007,
		COM_MasterCollision_Occured_2			=  12008,
		COM_MasterCollision_Expired_1			=  12009,
		COM_MasterPaused_2						=  12010,

		RAS_Start_Dialing_1						=  13000,
		RAS_Connection_established				=  13001,
		RAS_Dial_failed_1						=  13002,
		RAS_Connection_closed_by_Watchdog		=  13003,
		RAS_Connection_closed_1					=  13004,
		RAS_Create_Phonebookentry_failed_1		=  13005,
		RAS_Set_dial_parameter_failed_1			=  13006,
		RAS_Open_Connection_Error_1				=  13007,
		RAS_Missing_phonenumber					=  13008,
		RAS_Daily_Connection_Summary_2			=  13009,
		RAS_SIM_card_error						=  13010,
		RAS_SIM_pin_invalid						=  13011,
		RAS_Search_net							=  13012,
		RAS_Net_access_denied					=  13013,
		RAS_APN_invalid_1						=  13014,
		RAS_PUK_required						=  13015,

		PORTAL_Register_failed_1				=  14000,
		PORTAL_Not_Accessable					=  14001,
		PORTAL_Update_WANIP_ok_1				=  14002,
		PORTAL_Update_WANIP_failed_1			=  14003,
		PORTAL_Upload_ok_3						=  14004,
		PORTAL_Upload_failed_3					=  14005,
		PORTAL_Download_ok_4					=  14006,
		PORTAL_Download_failed_1				=  14007,
		PORTAL_Daily_Transfer_Summary_2			=  14008,
		PORTAL_Down_for_maintenance				=  14009,
		PORTAL_Down_for_maintenance_due_1		=  14010,
		PORTAL_Down_for_maintenance_1			=  14011,
		PORTAL_Can_not_connect_to_internet		=  14012,
		PORTAL_Update_RENMENO_DNS_ok_1				=  14013,
		PORTAL_Update_RENMENO_DNS_failed_1			=  14014,
		PORTAL_Upload_ok_2						=  14015,
		PORTAL_Proxy_Authentication_failed		=  14016,
		// FTP
		FTPPUSH_CantConnectToServer_TimeOut		=  14501,
		FTPPUSH_CantConnectToServer_Refused		=  14502,
		FTPPUSH_CantConnectToServer_TooManyUser	=  14503,
		FTPPUSH_AuthenticationInvalid			=  14504,
		FTPPUSH_FTPError_ActionNotTaken			=  14505,
		FTPPUSH_FTPError_Other					=  14506,

		FILEIO_File_Not_Found_1					=  15000,
		FILEIO_MemoryCard_inserted_2			=  15001,
		FILEIO_MemoryCard_removed_0				=  15002,
		FILEIO_MemoryCard_low_memory_2			=  15003,
		FILEIO_MemoryCard_full_2				=  15004,
		FILEIO_MemoryCard_write_protected		=  15005,
		FILEIO_MemoryCard_not_usable			=  15006,

		ALARMING_LogEntry						=  16001,
		ALARMING_LogEntry_2nd					=  16002,
		ALARMING_LogEntry_3rd					=  16003,
		ALARMING_LogEntrySMS_2nd				=  16004,
		ALARMING_LogEntrySMS_3rd				=  16005,
		ALARMING_SendNotPossible				=  16010,

		WEBSERVICE_RegisterDeviceType_failed	=  17000,
		WEBSERVICE_RegisterDeviceType_failed_4	=  17004,
		WEBSERVICE_RegisterDeviceType_failed_11	=  17011,
	
		WEBSERVICE_RegisterWebBox_failed		=  17100,
		WEBSERVICE_RegisterWebBox_failed_4		=  17104,
		WEBSERVICE_RegisterWebBox_failed_11		=  17111,

		WEBSERVICE_UpdateWebBoxAdress_failed	=  17200,
		WEBSERVICE_UpdateWebBoxAdress_failed_4	=  17204,
		WEBSERVICE_UpdateWebBoxAdress_failed_11	=  17211,

		WEBSERVICE_ReceiveData_failed			=  17300,
		WEBSERVICE_ReceiveData_failed_4			=  17304,
		WEBSERVICE_ReceiveData_failed_11		=  17311,

		WEBSERVICE_Alarm_ReceiveData_failed		=  17400,
		WEBSERVICE_Alarm_ReceiveData_failed_4	=  17404,
		WEBSERVICE_Alarm_ReceiveData_failed_11	=  17411,
		
		PLANT_Set_Parameter_ok_3				=  21000,
		PLANT_Set_Parameter_failed_4			=  21001,
		PLANT_End_of_day_Total_Yield_1			=  21002,
		PLANT_PLimit_is_active					=  21003,
		PLANT_QPreset_is_active					=  21004,
		PLANT_cosphi_is_active					=  21005,
		PLANT_PLimit_duplicate_hwaddress		=  21006,
		PLANT_QPreset_duplicate_hwaddress		=  21007,
		PLANT_CosPhi_duplicate_hwaddress		=  21008,

		BU_Update_Started						=  22000,		
		BU_Update_Started_By_User				=  22001,
		BU_Update_Freezed_By_User				=  22002,
		BU_Update_Resumed_By_User				=  22003,
		BU_Update_Canceled_By_User				=  22004,
		BU_Update_File_Parse_Error				=  22005,
		BU_Update_Finished						=  22006,
		BU_Update_Finished_2					=  22007,

		BINLOG_ERRRequest_Failed				=  23001,
		BINLOG_EVTRequest_Failed				=  23002,

		// Names other parts use for the codes above.
		DebugMsg								= DEBUGMSG,
		/// <summary>
		/// Each alias below reuses a value declared earlier, so logging it yields the earlier name
		/// and number; e.g. Running_SDMMC_Locked logs as FILEIO_MemoryCard_write_protected with
		/// category FILEIO.
		/// </summary>
		Generic_MSG								= FREE_MESSAGE,
		RasDialIn								= RAS_Start_Dialing_1,
		RasConnected							= RAS_Connection_established,
		RasDialFailed							= RAS_Dial_failed_1,
		Ras_CallFailed							= RAS_Dial_failed_1,
		RasTimeOut								= RAS_Connection_closed_by_Watchdog,
		RasDisconnected							= RAS_Connection_closed_1,
		RasEntryFailed							= RAS_Create_Phonebookentry_failed_1,
		RasOpenFailed							= RAS_Open_Connection_Error_1,
		RasNoPhoneNumber						= RAS_Missing_phonenumber,
		RasDailyStatistics						= RAS_Daily_Connection_Summary_2,
		Ras_Wrong_Release						= RAS_SIM_card_error,
		Ras_PIN_Required						= RAS_SIM_pin_invalid,
		Ras_GPRS_Error							= RAS_Net_access_denied,
		Ras_APN_Required						= RAS_APN_invalid_1,
		Ras_PIN_Handling						= RAS_PUK_required,
		Running_SDMMC_Unlocked					= FILEIO_MemoryCard_inserted_2,
		Running_SDMMC_Unmounted					= FILEIO_MemoryCard_removed_0,
		Running_SDMMC_Locked					= FILEIO_MemoryCard_write_protected,
		Running_SDMMC_Not_Present				= FILEIO_MemoryCard_not_usable,
		D_DEV_NOT_ACCESSIBLE_ERR				= BINLOG_ERRRequest_Failed,
		D_DEV_NOT_ACCESSIBLE_EVT				= BINLOG_EVTRequest_Failed,
		UnknownError							= FREE_MESSAGE,
		Undefined								= FREE_MESSAGE,
		Success									= FREE_MESSAGE,
		UpdateRequiredSWInstalled				= SYSTEM_Update_missing_requirement,

		// Names of the WebBox program (017) for the codes above.
		FreeString								= FREE_MESSAGE,
		WebBox_NotLocalized_99999				= FREE_MESSAGE,
		UNKNOWN_EVENT							= FREE_MESSAGE,
		SetTime									= SYSTEM_MESSAGE,
		LOG_SERADAPTER_NEW_ADAPTER				= COM_Startup_Interface_3,
		LOG_SERADAPTER_WARNING					= COM_Adapter_Error_3,
		WBAdapterOverrun						= COM_Adapter_Error_3,
		WBUISConnected							= USBCOM_Adapter_detected_1,
		MSG_DEVICE_ONLINE						= COM_Device_comes_online_2,
		MSG_DEVICE_OFFLINE						= COM_Device_goes_offline_2,
		FullExtSDCard							= FILEIO_MemoryCard_full_2,
		LowFreeSpaceExtSDCard					= FILEIO_MemoryCard_low_memory_2,
		PowerControl_PLimit						= PLANT_PLimit_is_active,
		PowerControl_ReactivePower				= PLANT_QPreset_is_active,
		PowerControl_Powerfactor				= PLANT_cosphi_is_active,
		PowerControl_PLimit_Conflict			= PLANT_PLimit_duplicate_hwaddress,
		PowerControl_ReactivePower_Conflict		= PLANT_QPreset_duplicate_hwaddress,
		PowerControl_Powerfactor_Conflict		= PLANT_CosPhi_duplicate_hwaddress,
		// Messages of the device master about the plant file (device, serial number).
		MSG_NEW_DEVICE_IN_PLANT					=  12011,
		MSG_DEVICE_MISSING						=  12012,
		MSG_DEVICE_WITH_WRONG_SN				=  12013,
		// Free texts of the broadcast update, portal updates, Modbus and the web server.
		DebugString								= FREE_MESSAGE,
		DEBUG_LOGGING_TRACE						= DEBUGMSG,
		INVALID_UPDGETFILE						= FREE_MESSAGE,
		MSG_NODE								= FREE_MESSAGE,
		MODBUS									= FREE_MESSAGE,
		TestEvent								= DEBUGMSG,
		MsgBuStart								= BU_Update_Started_By_User,
		MsgBuFreeze								= BU_Update_Freezed_By_User,
		MsgBuResume								= BU_Update_Resumed_By_User,
		MsgBuStop								= BU_Update_Canceled_By_User,
		WarnBuFile								= BU_Update_File_Parse_Error,
	}

	/**********************************************************************************/

	public class cEventLog
	{
		/// <summary>
		/// Kept as an int in Event.AccLevel and written into each raw line as digits. Add routes
		/// USER and INSTALLER to the public pair and SERVICE and DEVELOPER to the private one;
		/// LOCKED (with Free and All) reaches neither. The aliases map onto these five values, so
		/// Expert or Administrator behave exactly like SERVICE.
		/// </summary>
		public enum AccessLevel : byte
		{
			LOCKED					= 0,
			USER					= 1,
			INSTALLER				= 2,
			SERVICE					= 3,
			DEVELOPER				= 4,

			// Names other parts use for the levels above.
			Free = LOCKED, All = LOCKED,
			User = USER, AdvancedUser = USER, USER_PLUS_3 = USER,
			Installer = INSTALLER,
			Service = SERVICE, Partner = SERVICE, Expert = SERVICE, Administrator = SERVICE, ADMIN_PLUS = SERVICE,
			Developer = DEVELOPER, Manufacturer = DEVELOPER, Debug = DEVELOPER
		}

		/// <summary>
		/// Add stores the type as text through Name, so SecurityViolation is logged as Warning and
		/// Information as Info. Debug, also reached as Technical or DEBUG_EV, is never stored and
		/// only goes to EvNewDebugMsg.
		/// </summary>
		public enum EvType : byte
		{
			Info					= 0,
			Warning					= 1,
			Error					= 2,
			Debug					= 3,
			Exception				= 4,
			Disturbance				= 5,

			// Names other parts use for the types above.
			Information = Info, INFORMATION = Info, INFO = Info, Event = Info,
			Technical = Debug, DEBUG_EV = Debug,
			SecurityViolation = Warning
		}

		public delegate void EventItem(Event evt);
		/// <summary>
		/// Raised by NewEvent for each event written to a raw log, on the thread calling Add and
		/// while _thisLock is held, so a handler that waits on another thread needing that lock
		/// blocks both.
		/// </summary>
		public static event EventItem EvNewEvent;
		/// <summary>
		/// Raised only for Debug-type events, also from inside Add's lock; these events are in
		/// neither the cache nor a raw log, so without a subscriber they are lost.
		/// </summary>
		public static event EventItem EvNewDebugMsg;

		/// <summary>
		/// One log entry, kept as fields and as the pipe-separated line ToString builds; the string
		/// constructor parses that same line back, so the field order in both must stay identical.
		/// </summary>
		public class Event
		{
			public DateTime		TimeStamp;
			public string		EventType;
			public int			AccLevel;
			public string		Category;
			public string		Device;
			public string		Module;
			public string		MessageCode;
			public string		Message;
			public string		MessageArgs;              // pipe ('|') seperated list

			public Event()
			{
			}

			/// <summary>
			/// Parses a line written by ToString: fields 0 to 7 are fixed, and all fields from
			/// index 8 on are joined back with '|', because MessageArgs itself contains separators.
			/// E.g. for "T|Info|1|RAS|WebBox||13002|RAS_Dial_failed_1|3|COM1", with T the
			/// timestamp, MessageArgs becomes "3|COM1".
			/// </summary>
			public Event(string rawMsg)
			{
				try
				{
					string[] fields = rawMsg.Split('|');
					// DateTime.Parse reads the sortable 's' text back; that format has no fraction
					// of a second, so parsed events carry whole seconds only.
					TimeStamp   = DateTime.Parse(fields[0]);
					EventType   = fields[1];
					// ToString writes AccLevel as digits and Enum.Parse accepts a numeric string,
					// so "1" becomes USER and then 1 again; a number not declared in AccessLevel
					// still parses to that number.
					AccLevel    = Convert.ToInt32(Enum.Parse(typeof(AccessLevel),fields[2], false));
					Category    = fields[3];
					Device      = fields[4];
					Module      = fields[5];
					MessageCode = fields[6];
					Message     = fields[7];
					MessageArgs = string.Empty;
					for (int i = 8; i < fields.Length; i++)
					{
						if (i > 8)
						{
							MessageArgs += '|';
						}

						MessageArgs += fields[i];
					}
				}
				catch (Exception e)
				{
					// A line that is too short or has a bad timestamp or level ends up here.
					// Fields set before the failing one keep their values, the rest stay at
					// defaults (AccLevel 0, which is LOCKED), and the constructor still completes.
					Console.WriteLine(e.Message);
					string now = DateTime.Now.ToString(TIMESTAMP_FORMAT);
					Console.WriteLine(now);  
				}
			}

			/// <summary>
			/// Builds the raw line stored in the blocks, timestamp first so lines sort by time as
			/// plain text. No field is escaped, so a '|' inside any field before MessageArgs shifts
			/// every later field when the line is parsed again.
			/// </summary>
			public override string ToString()
			{
				// '|' seperated list of fields
				// use for cached event messages
				StringBuilder sb = new StringBuilder();

				sb.Append(TimeStamp.ToString(TIMESTAMP_FORMAT));
				sb.Append('|');
				sb.Append(EventType);
				sb.Append('|');
				sb.Append(AccLevel);
				sb.Append('|');
				sb.Append(Category);
				sb.Append('|');
				sb.Append(Device);
				sb.Append('|');
				sb.Append(Module);
				sb.Append('|');
				sb.Append(MessageCode);
				sb.Append('|');
				sb.Append(Message);
				sb.Append('|');
				sb.Append(MessageArgs);

				return sb.ToString();
			}

			/// <summary>
			/// Hashes the complete line, so two events with equal fields within the same second
			/// hash alike; Equals is not overridden here and stays reference equality.
			/// </summary>
			public override int GetHashCode()
			{
				return this.ToString().GetHashCode();
			}
		}

		/// <summary>
		/// Separates the fields of a raw line; Add also joins message arguments with it, which is
		/// why the parser rejoins fields 8 and up.
		/// </summary>
		public const char SEPARATOR           = '|';
		/// <summary>
		/// The 's' format gives a fixed-width yyyy-MM-ddTHH:mm:ss, so raw lines compare in time
		/// order as strings, which ReverseSort depends on.
		/// </summary>
		public const string TIMESTAMP_FORMAT  = "s";
		/// <summary>
		/// One lock guards the cache, both block pairs and event raising. The methods here nest it
		/// (Add to NewEvent, EventsGetNewXml to EventsGetNew), which works because Monitor locks
		/// are reentrant on one thread.
		/// </summary>
		static readonly object _thisLock = new object();
		/// <summary>
		/// Holds the events GetEvents returns; StartCaching fills it, and once its ReadyEvt is set,
		/// Add keeps it current.
		/// </summary>
		static readonly EventCache _eventCache = new EventCache();

		/// <summary>
		/// Public events (USER, INSTALLER) go to blocks 0 and 1; _privateActive holds SERVICE and
		/// DEVELOPER in blocks 2 and 3.
		/// </summary>
		static readonly RawEventLog _publicActive = new RawEventLog((uint)0, (uint)1);
		static readonly RawEventLog _privateActive = new RawEventLog((uint)2, (uint)3);

		/// <summary>
		/// Orders raw lines in descending string order; since each line begins with its fixed-width
		/// timestamp, the newest lines come first.
		/// </summary>
		class ReverseSort : IComparer
		{
			int IComparer.Compare(object x, object y)
			{ 
				return((string)y).CompareTo((string)x);
			} 
		} 

		/// <summary>
		/// Empties all four blocks and the cache in one locked step, so no Add lands in between;
		/// ReadyEvt is left untouched.
		/// </summary>
		public static void ClearAllEvents()
		{
			lock(_thisLock)
			{
				_publicActive.ClearAll();
				_privateActive.ClearAll();
				_eventCache.Clear();
			}
		}
		
		/// <summary>
		/// Loads the cache from both raw logs, newest first, then signals ReadyEvt, so GetEvents
		/// stops blocking and Add starts inserting into the cache. The unused object parameter
		/// gives the method the shape of a timer or thread-pool callback.
		/// </summary>
		public static void StartCaching(object state)
		{
			ArrayList allEvents = new ArrayList();

			// The export runs before _thisLock is taken; only parsing and the cache fill below
			// hold the lock.
			_publicActive.Export(ref allEvents);
			_privateActive.Export(ref allEvents);

			allEvents.Sort(new ReverseSort());
			
			lock(_thisLock)
			{
				int count = 0;
				foreach(string e in allEvents)
				{
					// A line that fails to parse still yields an Event, with the failing fields
					// left at defaults.
					Event evt = new Event(e);

					// An exception from AddEvent for one line is swallowed, so loading goes on
					// with the next line.
					try
					{
						if (_eventCache.AddEvent(evt))
						{
							// Only USER events the cache accepted are counted. The loop ends right
							// after the one that brings the count past MaxEvent, so the 501st
							// accepted USER event is still added, and nothing older of any level
							// is loaded.
							if ((evt.AccLevel == (int)AccessLevel.USER) && ((++count) > MaxEvent))
							{
								break;
							}
						}
					}
					catch
					{
					}
				}

				// The cache is sorted once after all inserts, and ReadyEvt is set last while still
				// inside the lock, so no Add sees a ready but half-filled cache.
				_eventCache.Sort();
				_eventCache.ReadyEvt.Set();
			}
		}
		
		/// <summary>
		/// Waits on ReadyEvt with no timeout until StartCaching has signalled it, then reads the
		/// cache without taking _thisLock.
		/// </summary>
		public static ArrayList GetEvents(AccessLevel level, int maxCount)
		{
			_eventCache.ReadyEvt.WaitOne();

			return _eventCache.GetEvents(level, maxCount);
		}

		/// <summary>
		/// Turns the not-yet-archived lines of one pair into Events sorted by
		/// EventCache.SortByDate; with logDeveloper false, DEVELOPER entries are dropped.
		/// </summary>
		static ArrayList EventsGetNew(RawEventLog rawEventLog, bool logDeveloper)
		{
			lock(_thisLock)
			{
				ArrayList amn = new ArrayList();
			
				rawEventLog.ExportNotArchived(ref amn);

				ArrayList newList = new ArrayList();
				for (int i = 0; i < amn.Count; i++)
				{
					Event evt = new Event((string)amn[i]);
					if (logDeveloper)
					{
						newList.Add(evt);
					}
					else if(evt.AccLevel != (byte)AccessLevel.DEVELOPER) // dont send to public port
					{
						newList.Add(evt);
					}
				}

				newList.Sort(new EventCache.SortByDate());

				return(newList);
			}
		}

		/// <summary>
		/// The caller decides through logDeveloper whether DEVELOPER entries are exported; SERVICE
		/// entries always are.
		/// </summary>
		public static int PrivateEventsGetNewXml(MemoryStream xmlStream, bool logDeveloper)
		{
			return EventsGetNewXml(xmlStream, _privateActive, logDeveloper);
		}
		
		/// <summary>
		/// Sets the start flag on both private blocks under _thisLock, so no Add or export
		/// interleaves; the flag's meaning lives in cTextLog.
		/// </summary>
		public static void PrivateEventsArchiveStart()
		{
			lock(_thisLock)
			{
				_privateActive.WriteArchiveFlagStart();
			}
		}

		public static void PrivateEventsArchiveDone()
		{
			lock(_thisLock)
			{
				_privateActive.WriteArchiveFlagEnd();
			}
		}

		/// <summary>
		/// Passes true: Add writes only USER and INSTALLER events to the public pair, so the filter
		/// has nothing to drop there.
		/// </summary>
		public static int PublicEventsGetNewXml(MemoryStream xmlStream)
		{
			return EventsGetNewXml(xmlStream, _publicActive, true);
		}

		/// <summary>
		/// Writes each pending event as its own XML fragment and returns how many were written, 0
		/// when none were pending; the stream position advances and is not reset.
		/// </summary>
		static int EventsGetNewXml(MemoryStream xmlStream, RawEventLog rawEventLog, bool logDeveloper)
		{
			lock(_thisLock)
			{
				ArrayList newList = EventsGetNew(rawEventLog, logDeveloper);
				foreach (cEventLog.Event evt in newList)
				{
					EventToXml(evt, xmlStream);
				}

				return newList.Count;
			}
		}
			
		public static void PublicEventsArchiveStart()
		{
			lock(_thisLock)
			{
				_publicActive.WriteArchiveFlagStart();
			}
		}

		public static void PublicEventsArchiveDone()
		{
			lock(_thisLock)
			{
				_publicActive.WriteArchiveFlagEnd();
			}
		}

		/// <summary>
		/// Each call opens a new XmlTextWriter on the same stream and never writes a declaration or
		/// common root, so the stream gets a series of Event elements. Flush pushes the text out
		/// without closing the writer, which would close the stream.
		/// </summary>
		static void EventToXml(Event evt, Stream xmlStream)
		{
			XmlTextWriter writer = new XmlTextWriter(xmlStream, Encoding.UTF8);
			writer.Formatting = Formatting.Indented;
			writer.Namespaces = false;

			writer.WriteStartElement("Event");
			writer.WriteStartElement("Key");
			// Key and DateTime carry the same timestamp text.
			writer.WriteString(evt.TimeStamp.ToString(TIMESTAMP_FORMAT));
			writer.WriteEndElement();

			writer.WriteStartElement("DateTime");
			writer.WriteString(evt.TimeStamp.ToString(TIMESTAMP_FORMAT));
			writer.WriteEndElement();

			writer.WriteStartElement("EventType");
			writer.WriteString(evt.EventType);
			writer.WriteEndElement();

			writer.WriteStartElement("AccessLevel");
			// The level is written as the first enum name for its value, e.g. 3 gives SERVICE, not
			// Expert; a number outside the enum comes out as its digits.
			writer.WriteString(Name((AccessLevel)evt.AccLevel));
			writer.WriteEndElement();

			writer.WriteStartElement("Category");
			writer.WriteString(evt.Category);
			writer.WriteEndElement();

			writer.WriteStartElement("Device");
			writer.WriteString(evt.Device);
			writer.WriteEndElement();

			writer.WriteStartElement("Module");
			writer.WriteString(evt.Module);
			writer.WriteEndElement();

			writer.WriteStartElement("MessageCode");
			writer.WriteString(evt.MessageCode);
			writer.WriteEndElement();

			// MessageArgs stays pipe-separated inside one element and is written before Message.
			writer.WriteStartElement("MessageArgs");
			writer.WriteString(evt.MessageArgs);
			writer.WriteEndElement();

			writer.WriteStartElement("Message");
			writer.WriteString(evt.Message);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.Flush();
			// Written straight to the stream after Flush, so the line break lands after the
			// closing tag of the element.
			xmlStream.WriteByte((byte)13);  // CR LF
			xmlStream.WriteByte((byte)10);
		}


		//--- Internals -----------------------------------------------------
		

		static void NewEvent(RawEventLog eventLog, Event evt)
		{
			// Storing and notifying form one locked step: EvNewEvent handlers run after the line
			// is stored, before any other thread can write or export.
			lock(_thisLock)
			{
				eventLog.Add(evt);						// NB: Is in _thisLock to prevent export in
				if (EvNewEvent != null)					// the middle of new event
				{
					EvNewEvent(evt);
				}
			}
		}

		/// <summary>
		/// Limit of USER events StartCaching loads into the cache; internal, so other classes of
		/// this assembly can read it.
		/// </summary>
		internal const int MaxEvent  = 500;

		/// <summary>
		/// Threshold on a block's FreeMemSize below which RawEventLog.Add moves on to the other
		/// block.
		/// </summary>
		const uint MinFreeBlockmem = 1000;

		/// <summary>
		/// Two cTextLog blocks used in turns. New lines go to the active block until its free space
		/// drops under MinFreeBlockmem, then to the other block, which is cleared first if it is
		/// also too full; each full rotation wipes the older block.
		/// </summary>
		class RawEventLog
		{
			readonly cTextLog[] _eventLog;			
			int _activeBlock;

			internal RawEventLog(uint blockA, uint blockB)
			{
				_eventLog = new cTextLog[2]
				{
					new cTextLog(blockA),			
					new cTextLog(blockB)
				};
				
				// The active index is not stored with the blocks, so each instance starts at block
				// 0, and Add switches away if that block is already too full.
				_activeBlock = 0;
			}

			internal void ClearAll()
			{
				_eventLog[0].ClearBlock();
				_eventLog[1].ClearBlock();
			}

			/// <summary>
			/// Appends block 0's lines, then block 1's, without sorting; callers sort them.
			/// </summary>
			internal void Export(ref ArrayList rawEventList)
			{
				_eventLog[0].Export(ref rawEventList);
				_eventLog[1].Export(ref rawEventList);
			}
			
			internal void WriteArchiveFlagStart()
			{
				_eventLog[0].WriteArchiveFlagStart();
				_eventLog[1].WriteArchiveFlagStart();
			}

			internal void WriteArchiveFlagEnd()
			{
				_eventLog[0].WriteArchiveFlagEnd();
				_eventLog[1].WriteArchiveFlagEnd();
			}

			internal void Add(Event evt)
			{
				// E.g. active block 0 with 800 free is under 1000, so block 1 becomes active; if
				// block 1 has only 500 free, it is cleared before the line is written there.
				if (_eventLog[_activeBlock].FreeMemSize < MinFreeBlockmem)
				{
					_activeBlock = 1 - _activeBlock;
					if (_eventLog[_activeBlock].FreeMemSize < MinFreeBlockmem)
					{
						_eventLog[_activeBlock].ClearBlock();
					}
				}

				_eventLog[_activeBlock].Add(evt.ToString());
			}

			/// <summary>
			/// Same order as Export, limited to lines not yet archived.
			/// </summary>
			internal void ExportNotArchived(ref ArrayList rawEventList)
			{
				_eventLog[0].ExportNotArchived(ref rawEventList);
				_eventLog[1].ExportNotArchived(ref rawEventList);
			}
		}

		//--- API interface -------------------------------------------------

		public static void Add(EvType type, AccessLevel level, string category, string device, 
								string module, EventCode msgCode, string msg, params object[] msgArgs)
		{
			// Stamps the event with local time from DateTime.Now.
			Add(type, level, DateTime.Now, category, device, module, msgCode, msg, msgArgs);
		}

		/// <summary>
		/// Builds the Event, hands Debug events to EvNewDebugMsg only, and for other types inserts
		/// into the cache when it is ready. If inserted, it also writes to the pair of the level;
		/// the whole step holds _thisLock.
		/// </summary>
		public static void Add(EvType type, AccessLevel level, DateTime ts, string category, string device, 
								string module, EventCode msgCode, string msg, params object[] msgArgs)
		{
			lock(_thisLock)
			{
				Event evt = new Event();
				evt.TimeStamp		= ts;
				evt.EventType		= Name(type);
				evt.AccLevel		= (byte)level;
				evt.Category		= category;
				evt.Device			= device;
				evt.Module			= module;
				// MessageCode holds the numeric value as text, e.g. RasDialFailed gives "13002",
				// so aliases can't be told apart afterwards.
				evt.MessageCode		= ((int)msgCode).ToString();
				evt.Message			= msg;
				evt.MessageArgs	= string.Empty;
				// Each argument is followed by '|', then trailing separators are trimmed: (3,
				// "COM1") gives "3|COM1|", then "3|COM1". TrimEnd removes every trailing '|', so
				// ("a", "") gives "a"; a null element makes m.ToString() throw.
				foreach(object m in msgArgs)
				{
					evt.MessageArgs	+= m.ToString() + SEPARATOR;
				}
				evt.MessageArgs = evt.MessageArgs.TrimEnd(SEPARATOR);

				if (type == EvType.Debug)
				{
					NewDebugMessage(evt);
				}
				else
				{
					bool insert = true;

					// WaitOne(0, false) only polls. Before StartCaching has signalled, the cache
					// is skipped and insert stays true, so the event still reaches a raw log and
					// is read in when the cache loads.
					if (_eventCache.ReadyEvt.WaitOne(0, false))
					{
						// When the cache rejects the event, it is written to no raw log either;
						// sorting after each accepted insert keeps the cache ordered for
						// GetEvents.
						insert = _eventCache.AddEvent(evt);
						if (insert)
						{
							_eventCache.Sort();
						}
					}

					if (insert)
					{
						// add event to respective log depending on the level
						switch (level)
						{
						// LOCKED has no case, so such events reach the cache at most, never a raw
						// log or EvNewEvent.
						case AccessLevel.USER:
						case AccessLevel.INSTALLER:
							NewEvent(_publicActive, evt);
							break;
						case AccessLevel.DEVELOPER:
						case AccessLevel.SERVICE:
							NewEvent(_privateActive, evt);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// The name a value is declared with first, so that the other names of the same value (the
		/// names other parts use) never change what is logged.
		/// </summary>
		static string Name(Enum value)
		{
			// For an enum, the public static fields are its members; the loop returns the first
			// one whose value equals the argument, and for an undeclared number ToString gives its
			// digits.
			foreach (System.Reflection.FieldInfo field in value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
				if (field.GetValue(null).Equals(value))
					return field.Name;
			return value.ToString();
		}

		/// <summary>
		/// Debug events end here; they are handed to subscribers and never stored or cached.
		/// </summary>
		static void NewDebugMessage(Event evt)
		{
			if (EvNewDebugMsg != null)
			{
				EvNewDebugMsg(evt);
			}
		}
		
		//-------------------------------------------------------------------
		//--- Internal API functions for WebBox
		//-------------------------------------------------------------------
		public abstract class LogEntryBase
		{
			/// <summary>
			/// Device name the short overloads below fill in; Exception and DebugMsg pass the same
			/// text directly.
			/// </summary>
			protected const string LogDevice	= "WebBox";

			/// <summary>
			/// Returns the code's first name up to its first '_', e.g. PORTAL_Upload_ok_3 gives
			/// PORTAL and Running_SDMMC_Locked gives FILEIO. A name without '_', as EXCEPTION for
			/// value 0, makes IndexOf return -1 and Substring throw ArgumentOutOfRangeException.
			/// </summary>
			protected static string GetCategory(EventCode msgCode)
			{
				string code = Name(msgCode);
				string category = code.Substring(0, code.IndexOf('_', 0));
			
				return category;
			}
		}

		//-------------------------------------------------------------------
		//--- Developer
		//-------------------------------------------------------------------
		public class Developer : LogEntryBase
		{
			/// <summary>
			/// Developer entries go to the private pair and are left out of private XML exports
			/// called with logDeveloper false.
			/// </summary>
			protected const AccessLevel Level = AccessLevel.DEVELOPER;

			public static void Information(EventCode msgCode, params object[] msgArgs)
			{
				// The short form fixes device to WebBox, derives the category from the code and
				// leaves module empty; the message text is the code's first name, not a formatted
				// string.
				Information(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Information(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Info, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Warning(EventCode msgCode, params object[] msgArgs)
			{
				Warning(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Warning(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Warning, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Error(EventCode msgCode, params object[] msgArgs)
			{
				Error(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}
			
			public static void Error(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Error, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}
		}

		//-------------------------------------------------------------------
		//--- User
		//-------------------------------------------------------------------

		public class User : LogEntryBase
		{
			/// <summary>
			/// USER entries go to the public pair and are the only ones counted toward MaxEvent
			/// when the cache is loaded.
			/// </summary>
			protected const AccessLevel Level = AccessLevel.USER;

			public static void Information(EventCode msgCode, params object[] msgArgs)
			{
				Information(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Information(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Info, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Warning(EventCode msgCode, params object[] msgArgs)
			{
				Warning(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Warning(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Warning, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Error(EventCode msgCode, params object[] msgArgs)
			{
				Error(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}
			
			public static void Error(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Error, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			/// <summary>
			/// These overloads take the timestamp from the caller instead of DateTime.Now.
			/// </summary>
			public static void Information(DateTime tmstamp, string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Info, Level, tmstamp, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Warning(DateTime tmstamp, string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Warning, Level, tmstamp, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			/// <summary>
			/// Disturbance is stored and routed like Info, Warning and Error.
			/// </summary>
			public static void Disturbance(DateTime tmstamp, string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Disturbance, Level, tmstamp, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			/// <summary>
			/// Takes the text before the first space as a reply code and compares it with five
			/// known codes, e.g. "530 Login incorrect." gives FTPPUSH_AuthenticationInvalid, logged
			/// with msgArgs. An unknown or missing code gives FTPPUSH_FTPError_Other, logged with
			/// msgOrg as its only argument so the text is kept; the category is the fixed
			/// FTPUpload.
			/// </summary>
			public static void WarningFTP(string msgOrg, params object[] msgArgs)
			{
				EventCode msgCode = EventCode.FTPPUSH_FTPError_Other;
				string resCode = msgOrg;

				// A message without a space is never looked up and stays FTPPUSH_FTPError_Other; a
				// null msgOrg throws here.
				if (msgOrg.IndexOf(' ') >= 0)
				{
					resCode = msgOrg.Substring(0, msgOrg.IndexOf(" ", 0));

					if (resCode == "421")
					{
						msgCode = EventCode.FTPPUSH_CantConnectToServer_TooManyUser;
					}
					else if (resCode == "530")
					{
						msgCode = EventCode.FTPPUSH_AuthenticationInvalid;
					}
					else if (resCode == "550")
					{
						msgCode = EventCode.FTPPUSH_FTPError_ActionNotTaken;
					}
					else if  (resCode == "10060")
					{
						msgCode = EventCode.FTPPUSH_CantConnectToServer_TimeOut;
					}
					else if  (resCode == "10061")
					{
						msgCode = EventCode.FTPPUSH_CantConnectToServer_Refused;
					}
				
				}

				string msg = Name(msgCode);

				if (msgCode == EventCode.FTPPUSH_FTPError_Other)
				{
					cEventLog.Add(EvType.Warning, AccessLevel.USER, "FTPUpload", LogDevice, string.Empty, msgCode, msg, msgOrg);
				}
				else
				{
					cEventLog.Add(EvType.Warning, AccessLevel.USER, "FTPUpload", LogDevice, string.Empty, msgCode, msg, msgArgs);
				}

			}

			public static void Error(DateTime tmstamp, string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Error, Level, tmstamp, category, device, module, msgCode, Name(msgCode), msgArgs);
			}


		}

		//-------------------------------------------------------------------
		//--- Installer
		//-------------------------------------------------------------------

		public class Installer : LogEntryBase
		{
			/// <summary>
			/// INSTALLER entries share the public pair with USER but do not count toward MaxEvent
			/// when the cache is loaded.
			/// </summary>
			protected const AccessLevel Level = AccessLevel.INSTALLER;

			public static void Information(EventCode msgCode, params object[] msgArgs)
			{
				Information(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Information(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Info, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Warning(EventCode msgCode, params object[] msgArgs)
			{
				Warning(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Warning(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Warning, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Error(EventCode msgCode, params object[] msgArgs)
			{
				Error(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}
			
			public static void Error(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Error, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}
		}

		//-------------------------------------------------------------------
		//--- Service
		//-------------------------------------------------------------------

		public class Service : LogEntryBase
		{
			/// <summary>
			/// SERVICE entries go to the private pair and, unlike DEVELOPER ones, are kept in every
			/// private XML export.
			/// </summary>
			protected const AccessLevel Level = AccessLevel.SERVICE;

			public static void Information(EventCode msgCode, params object[] msgArgs)
			{
				Information(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Information(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Info, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Warning(EventCode msgCode, params object[] msgArgs)
			{
				Warning(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}

			public static void Warning(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Warning, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}

			public static void Error(EventCode msgCode, params object[] msgArgs)
			{
				Error(LogDevice, GetCategory(msgCode), string.Empty, msgCode, msgArgs);
			}
			
			public static void Error(string device, string category, string module, EventCode msgCode, params object[] msgArgs)
			{
				Add(EvType.Error, Level, category, device, module, msgCode, Name(msgCode), msgArgs);
			}
		}

		/// <summary>
		/// Logs at DEVELOPER level to the private pair with code 0; category is the source plus "
		/// EXCEPTION" and module is the source. msgFormat is stored as given, not formatted, and
		/// msgArgs go to MessageArgs.
		/// </summary>
		public static void Exception(string source, string msgFormat, params object[] msgArgs)
		{
			Add(EvType.Exception, AccessLevel.DEVELOPER, source + " EXCEPTION", "WebBox", source, EventCode.EXCEPTION, msgFormat, msgArgs);
		}

		/// <summary>
		/// Uses EvType.Debug, so the entry only reaches EvNewDebugMsg subscribers; its level and
		/// category travel on the event but are never used for routing.
		/// </summary>
		public static void DebugMsg(string source, string msgFormat, params object[] msgArgs)
		{
			Add(EvType.Debug, AccessLevel.DEVELOPER, "DEBUG", "WebBox", source, EventCode.EXCEPTION, msgFormat, msgArgs);
		}
	}
}
