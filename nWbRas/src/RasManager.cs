using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using nHardware;
using nWbLogging;

namespace nWbRas
{
	/// <summary>
	/// Implements modem (GPRS) and dial in (telephone) connection handling.
	/// It is the main handling class of the whole Remote Access Service.
	/// </summary>
	public class RasManager
	{
		/// <summary>
		/// Names the watchdog task created during initialisation.
		/// </summary>
		const string LogModule = "RasManager";
		static Thread _initThread = null;
		static System.Collections.Specialized.ListDictionary _settings = new ListDictionary();
		static bool _settingsChanged = false;
		static int _timeOut = 20; // Default timeout for modem requests
		static Timer _timer = null;
		static bool _disconnecting = false;
		static ModemError _error = ModemError.Success;
		public static ResetPinDelegate ResetPin = null;
		static bool _IPCLogging = false;
		/// <summary>
		/// Matches both cEventLog.Add and LoggingIPC.Instance.Add, so the log sink can be swapped
		/// at run time by IPCLogging.
		/// </summary>
		private delegate void AddLoggDelegate(cEventLog.EvType type, cEventLog.AccessLevel level, string category, string device, string module, evt msgCode, string msg, params object[] msgArgs);
		private static AddLoggDelegate _addLog = cEventLog.Add;

		private RasManager()
		{
		}

		/// <summary>
		/// Gets the settings used by the Remote Access Service.
		/// </summary>
		/// <value>The settings as a <see cref="System.Collections.Specialized.ListDictionary"/>.</value>
		internal static System.Collections.Specialized.ListDictionary Settings
		{
			// Returns a shallow copy so that callers can enumerate the settings without holding
			// the lock on _settings; the values themselves are shared.
			get
			{
				ListDictionary LD = new ListDictionary();
				foreach (string s in _settings.Keys)
					LD[s] = _settings[s];

				return LD;
			}
		}

		/// <summary>
		/// TEST - Do not use it!
		/// </summary>
		public static bool FakeModem
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns whether a modem is installed.
		/// </summary>
		public static bool ModemInstalled
		{
			get
			{
				if (FakeModem)
					return true;

				return (cHardware.GetModem() != null);
			}
		}

		/// <summary>
		/// Returns whether a GSM modem is installed.
		/// </summary>
		public static bool GsmModemInstalled
		{
			get
			{
				if (FakeModem)
					return true;

				IModem M = cHardware.GetModem();
				// Only the modem's UserInfo text tells GSM and dial-in modems apart, so a GSM
				// modem is assumed whenever it contains "GSM".
				if ((M != null) && (M.UserInfo.IndexOf("GSM") != -1))
					return true;

				return false;
			}
		}

		/// <summary>
		/// Gets/sets the time-out for modem requests in seconds.
		/// </summary>
		/// <remarks>
		/// The default time-out is 20 seconds.
		/// </remarks>
		public static int TimeOut
		{
			get { return _timeOut; }
			set
			{
				_timeOut = value;
				if (_timer != null)
					_timer.Change(1000 * _timeOut, 1000 * _timeOut);
			}
		}

		/// <summary>
		/// Returns the most recent modem error code.
		/// </summary>
		/// <value>One of the <see cref="ModemError"/> values indicating the current state.</value>
		public static ModemError Error
		{
			get { return _error; }
		}

		/// <summary>
		/// Sets the last occured modem error. Newer calls will overwrite the set value.
		/// </summary>
		/// <param name="error">One of the <see cref="ModemError"/> values indicating the state.</param>
		internal static void SetError(ModemError error)
		{
			if (error != ModemError.Success)
				DebugMsg("RasManager.SetError", "Error " + error.ToString());
			_error = error;
		}

		/// <summary>
		/// Gets the instance of the modem used by the Remote Access Service.
		/// </summary>
		/// <value>The modem as a <see cref="IModem"/> object; null, if there is not modem available.</value>
		internal static IModem Modem
		{
			get
			{
				// Re-applies the current timeout to a running timer on every modem lookup; with no
				// timer this does nothing. The status queries look the modem up without it, so
				// polling them does not hold the modem.
				TimeOut = _timeOut;  
				return cHardware.GetModem();
			}
		}

		/// <summary>
		/// Gets the current state of the modem.
		/// </summary>
		/// <value>One of the <see cref="ModemState"/> enumeration values.</value>
		public static ModemState CurrentModemState
		{
			get
			{
				if (FakeModem)
				{
					if ((DateTime.Now.Minute % 2) == 0)
						return ModemState.ModemIdle;
					else
						return ModemState.InSession;
				}

				IModem M = cHardware.GetModem();
				if (M != null)
				{
					// While GPRS always-on is active the link counts as in session, whatever the
					// modem reports.
					if (RasClient.GPRSAlwaysOnActive)
						return ModemState.InSession;
					else
						return M.State;
				}

				return ModemState.Uninit;
			}
		}

		/// <summary>
		/// Returns whether the modem is in the state idle.
		/// </summary>
		/// <value>true, if the modem is idle; false, otherwise.</value>
		public static bool Idle
		{
			get 
			{
				ModemState State = CurrentModemState;
				// An uninitialised modem counts as idle, since it can still be initialised and
				// handed out.
				return (State == ModemState.ModemIdle) || (State == ModemState.Uninit);
			}
		}

		/// <summary>
		/// Returns whether the modem has an internet connection.
		/// </summary>
		/// <value>true, if the modem is connected to the interner; otherwise, false.</value>
		public static bool Connected
		{
			get 
			{
				ModemState State = CurrentModemState;
				return (State == ModemState.InSession) || (State == ModemState.RasSession);
			}
		}

		/// <summary>
		/// Returns whether a PIN is required to access the modem.
		/// </summary>
		/// <value>true, if PIN is required; otherwise, false.</value>
		public static bool PinRequired
		{
			get
			{
				bool PinReq = false;
				IModem M = Modem;
				if ((M != null) && (M.State != ModemState.RasSession))
				{
					try
					{
						// The dial-in server holds the modem, so it is stopped before the PIN
						// query and always restarted in the finally block, even if no server was
						// running before.
						if (RasServer.IsRunning)
							RasServer.Stop(); // To to grab modem

						// Any PIN state other than Ok, including states still in progress, counts
						// as PIN required.
						PinReq = (PinState.Ok == M.PinState) ? false : true;
					}
					catch (Exception E)
					{
						DebugMsg("RasManager.PinRequired", E.Message);
					}
					finally
					{
						RasServer.Start();
					}
				}
				return PinReq;
			}
		}

		internal static bool IPCLogging
		{
			get { return _IPCLogging; }
			set
			{
				_IPCLogging = value;
				if( _IPCLogging )
					_addLog = nWbLogging.LoggingIPC.Instance.Add;
				else
					_addLog = cEventLog.Add;
			}
		}

		/// <summary>
		/// Trys to request the modem for a dial out.
		/// </summary>
		/// <param name="newState">Defines the wished state.</param>
		/// <returns>null if modem is already busy; otherwise the modem is returned if the state could be set.</returns>
		internal static IModem RequestModem(ModemState newState)
		{
			IModem M = Modem;
			if (M == null)
			{
				SetError(ModemError.NoModem);
				return M;
			}

			if (M.State == ModemState.Uninit)
			{
				// Init returns false while a background initialisation thread exists, so the
				// caller gets null rather than waiting for it.
				if (Init() == false)
					return null; // Modem is somehow busy
			
				// A synchronous Init can end with the modem still uninitialised, for example after
				// a wrong PIN, so the state is checked again.
				if (M.State == ModemState.Uninit)
					return null; // Modem initiation failed
			}

			lock(_settings)
			{
				_settings["modem"] = M;
				IModem Modem = M;

				// The state is read once so that every branch below tests the same value.
				ModemState CM = M.State; // Local reference is faster
				if (RasClient.GPRSAlwaysOnActive)
					CM = ModemState.InSession;

				if (CM == ModemState.ModemIdle)
				{ // Modem is already idle
					// Incoming calls request RasSession; any other request is an outgoing call, so
					// dial-in listening must stop to free the line.
					if ((newState != ModemState.RasSession) && RasServer.IsRunning)
					{ // Call is outgoing
						RasServer.Stop(); // Stop listening for dial in
					}
				}
				else if (CM != newState)
				{ // Modem is already busy
					// A dial-in session may be taken over for an internet session; any other
					// mismatch is refused as busy.
					if ((CM == ModemState.RasSession) && (newState == ModemState.InSession))
					{ // Session shall continue
						// Just proceed with the modem!
					}
					else
					{
						Modem = null;
						SetError(ModemError.BusyError);
					}
				}
				// When the modem is idle or already in the requested state it is returned without
				// changing its state.
				return Modem;
			}
		}

		/// <summary>
		/// Releases the modem from busy state to idle state, if the state matches the expectation.
		/// </summary>
		/// <param name="expectedState">Defines the expected state of the modem.</param>
		/// <remarks>
		/// If any other state is set at the moment, the modem stays locked until timed out.
		/// </remarks>
		internal static void ReleaseModem(ModemState expectedState)
		{
			lock(_settings)
			{
				IModem M = Modem;
				if (M == null)
					return;

				// A caller that expects a different state cannot release the modem; it stays held
				// until the timer fires.
				if (M.State != expectedState)
					return;

				if (_timer != null)
				{
					_timer.Dispose();
					_timer = null;
				}

				if(M.State != ModemState.Uninit)
					M.State = ModemState.ModemIdle;

				// During AbortConnections the modem is only set idle, and dial-in is not
				// restarted.
				if (_disconnecting)
					return;

				if (!RasClient.GPRSAlwaysOnActive)
				{
					M.Prepare4DialIn();
					RasServer.Start();
				}

			}
		}

		/// <summary>
		/// Starts the Timer.
		/// </summary>
		internal static void StartTimer()
		{
			// stop existing timer
			if (_timer != null)
				_timer.Dispose();
			// The timer fires periodically, not once; each tick releases whatever state the modem
			// is in. Example: a timeout of 20 gives a period of 20000 ms.
			_timer = new Timer(new TimerCallback(OnTimer), null, 1000 * _timeOut, 1000 * _timeOut);
		}

		/// <summary>
		/// Starts the timer using a new time-out.
		/// </summary>
		/// <param name="timeOut">The time-out in seconds.</param>
		internal static void StartTimer(int timeOut)
		{
			_timeOut = timeOut;
			StartTimer();
		}

		/// <summary>
		/// Called by the timer and aborts the current action, clearing all internal values.
		/// </summary>
		/// <param name="state">Unused parameter.</param>
		private static void OnTimer(object state)
		{
			DebugMsg("RasManager.OnTimer", "Releasing modem due to time-out.");
			// Passes the current state as the expected one so that the release always passes the
			// state check.
			IModem M = Modem;
			if (M != null)
				ReleaseModem(M.State);
		}

		/// <summary>
		/// Creates a debug message.
		/// </summary>
		/// <param name="method">Debugging method name.</param>
		/// <param name="msg">The message.</param>
		internal static void DebugMsg(string method, string msg)
		{
			try
			{
				// Console output in the finally block still happens if writing to the log throws;
				// the exception itself is not caught.
				_addLog(cEventLog.EvType.Technical, cEventLog.AccessLevel.Manufacturer, "RAS", "WebBox", string.Format("RAS:{0}", method), evt.DebugMsg, msg);
			}
			finally
			{
				Console.WriteLine(string.Format("DEBUG: RasManager: {0}: {1}", method, msg));
			}
		}

		internal static void InformationMsg(string module, evt msgCode, params object[] msgArgs)
		{
			try
			{
				string s = msgCode.ToString();
				// The log category is the text before the first underscore in the event name, for
				// example "Ras" from Ras_PIN_Required. A name with no underscore, such as
				// RasConnected, gets the category RAS.
				string module1 = (s.IndexOf('_') < 0) ? "RAS" : s.Substring(0, s.IndexOf('_', 0));
				_addLog(cEventLog.EvType.Event, cEventLog.AccessLevel.User, module1, "WebBox", module, msgCode, s, msgArgs);
			}
			finally
			{
				Console.WriteLine(string.Format("INFO: RasManager: {0}: {1}", module, msgCode));
				Console.WriteLine(string.Format(msgCode.ToString(), msgArgs));
			}
		}

		internal static void WarningMsg(string module, evt msgCode, params object[] msgArgs)
		{
			try
			{
				string s = msgCode.ToString();
				string module1 = (s.IndexOf('_') < 0) ? "RAS" : s.Substring(0, s.IndexOf('_', 0));
				_addLog(cEventLog.EvType.Warning, cEventLog.AccessLevel.User, module1, "WebBox", module, msgCode, s, msgArgs);
			}
			finally
			{
				Console.WriteLine(string.Format("WARNING: RasManager: {0}: {1}", module, msgCode));
				Console.WriteLine(string.Format(msgCode.ToString(), msgArgs));
			}
		}

		internal static void ErrorMsg(string module, evt msgCode, params object[] msgArgs)
		{
			try
			{
				string s = msgCode.ToString();
				string module1 = (s.IndexOf('_') < 0) ? "RAS" : s.Substring(0, s.IndexOf('_', 0));
				// Errors always go through the IPC logger, whatever IPCLogging is set to.
				LoggingIPC.Instance.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.User, module1, "WebBox", module, msgCode, s, msgArgs);
			}
			finally
			{
				Console.WriteLine(string.Format("ERROR: RasManager: {0}: {1}", module, msgCode));
				Console.WriteLine(string.Format(msgCode.ToString(), msgArgs));
			}
		}

		/// <summary>
		/// Creates a debug message. The code is only compiled if the preprocessor symbol 'TRACE' is set.
		/// </summary>
		/// <param name="msg">The message to write.</param>
		[Conditional("TRACE")]
		internal static void TraceMsg(string msg)
		{
			Console.WriteLine("\tRAS {0}", msg);
		}

		/// <summary>
		/// Initiate RAS
		/// </summary>
		/// <returns>true, if modem-initialization is running; otherwise false, if it was finished</returns>
		internal static bool Init()
		{
			// With no thread running, initialisation runs synchronously on the caller's thread; a
			// retry then moves it to its own thread.
			if (_initThread == null)
			{
				InitThread();
				return true;
			}

			return false;
		}

		private static void InitThread()
		{
			bool RetryInit = false;
			do
			{
				lock(_settings)
				{
					DebugMsg("RasClient:Init", "Starting modem initialization ...");
					SetError(ModemError.Success);

					RetryInit = false;
					IWatchdog Watchdog = cHardware.CreateWatchdog(LogModule);
					// Registered with a 10-minute period so that a long modem init does not
					// trigger the watchdog; it is removed again in finally.
					Watchdog.StartTask(10 * 60); // Call watchdog each 10 minutes ...
					try
					{
						IModem Modem = RasManager.Modem;
						_settings["modem"] = Modem;
						int StartTick = System.Environment.TickCount;

						if (Modem != null)
						{
							if ((Modem.State == ModemState.ModemIdle) ||
								(Modem.State == ModemState.Uninit))
							{ // Modem is idle

								if (RasServer.IsRunning)
									RasServer.Stop(); // Modem is busy 

								// Initialize the modem for RASL
								lock (Modem)
								{
									// Cleared before Init so that settings changed by Configure
									// during the init cause another pass of the loop.
									_settingsChanged = false;
									SetError(Modem.Init(Settings));
									if (Error == ModemError.Success)
									{ // Prepare for dial-in
										RasServer.Init(Settings);
									}
									else // There was an error
										RetryInit = HandleModemError(Error);
								}
								DebugMsg("RasClient:Init", string.Format("Init finished after {0}ms with state {1}", System.Environment.TickCount - StartTick, Modem.State.ToString()));
							}
							else
							{
								_settingsChanged = false;
								DebugMsg("RasClient:Init", "Initialization not possible, because modem is used!");
							}
						}
						else
						{
							SetError(ModemError.NoModem);
							DebugMsg("RasClient:Init", "No modem found!");
						}
					}
					catch (System.Exception E)
					{ // Init failed.
						DebugMsg("RasClient:Init", string.Format("Exception {0}", E.Message));
						_settingsChanged = false;
					}
					finally
					{
						Watchdog.StopTask();
						Watchdog.DeleteTask();
					}
				}

				// The first failure hands the loop over to a new thread and returns; later
				// failures on that thread wait five minutes before trying again.
				if (RetryInit)
				{
					if (_initThread != null)
					{
						DebugMsg("RasClient:Init", "Retrying modem initialization in 5 minutes ...");
						Thread.Sleep(5 * 60000); // retry in five minutes
					}
					else
					{
						DebugMsg("RasClient:Init", "Starting modem initialization in an own thread ...");
						(_initThread = new Thread(new ThreadStart(InitThread))).Start();
						return;
					}
				}
			}
			while (RetryInit || _settingsChanged);
			// Clearing this field allows the next Init or background Configure to start a new
			// initialisation.
			_initThread = null;
			DebugMsg("RasClient:Init", "Initialization finished successful.");
		}

		private static bool HandleModemError(ModemError modemError)
		{
			bool HardReset = false;
			DebugMsg("RasManager.HandleModemError", string.Format("ModemError = {0}", modemError.ToString()));
			switch (modemError)
			{
				// Pin problem
				case ModemError.WrongPIN:
					WarningMsg(LogModule, evt.Ras_PIN_Required);
					if (ResetPin != null)
						ResetPin(); // Ask WbRas to reset the pin
					RasLed.Error();
					break;

				// Invalid APN
				case ModemError.InvalidContext:
					// Assumes "apn" is present in the settings; a missing key throws here.
					WarningMsg(LogModule, evt.Ras_APN_Required, _settings["apn"].ToString());
					RasLed.Error();
					break;

				// No connection possible
				case ModemError.NoStationPresent:
					// Network and service errors return true, which makes InitThread retry the
					// initialisation.
					WarningMsg(LogModule, evt.Ras_GPRS_Error);
					RasLed.Error();
					HardReset = true;
					break;
				// No connection possible
				case ModemError.NoServicePresent:
					WarningMsg(LogModule, evt.Ras_GPRS_Error);
					RasLed.Error();
					HardReset = true;
					break;

				// Weak condition
				case ModemError.ServiceOptionsFailed:
					WarningMsg(LogModule, evt.Ras_CallFailed);
					RasLed.Error();
					break;

				// Pin problem
				case ModemError.WrongState:
					WarningMsg(LogModule, evt.Ras_Wrong_Release);
					RasLed.Error();
					if (ResetPin != null)
						ResetPin();
					break;

				// Pin problem
				case ModemError.GsmActionInProgress:
					WarningMsg(LogModule, evt.Ras_PIN_Handling);
					if (ResetPin != null)
						ResetPin();
					break;

				case ModemError.Success:
					break;

				default:
					WarningMsg(LogModule, evt.Generic_MSG, "Modem error: " + modemError.ToString());
					HardReset = true;
					break;
			}
			return HardReset;
		}

		/// <summary>
		/// Sets the new settings.
		/// </summary>
		/// <param name="settings">New settings</param>
		public static void Configure(ListDictionary settings)
		{
			Configure(settings, false);
		}

		public static void Configure(ListDictionary newSettings, bool inBackground)
		{
			bool isModemChanged = false;
			bool IPAddressChanged = false;

			// Settings are not stored at all while no modem is present.
			if (Modem == null)
				return;

			lock (_settings)
			{
				// check if the users to authenticate are changed
				string[,] oldUsers = (string[,]) _settings["users"];
				string[,] newUsers = (string[,]) newSettings["users"];
				if (oldUsers == null || newUsers == null ||
					oldUsers.Length != newUsers.Length)
				{
					// Clearing the user list does not count as a change; only a new or resized
					// non-null list does.
					if (newUsers != null)
					{
						IPAddressChanged = true;
					}
				}
				else
				{
					for (int i = 0; i < newUsers.Length / 2; i++)
					{
						if (oldUsers[i,1] != newUsers[i,1])
						{
							IPAddressChanged = true;
							break;
						}
					}
				}

				foreach (string KeyValue in newSettings.Keys)
				{
					// A value that is null or fails ToString is skipped silently, along with its
					// analysis.
					try
					{
						// Set some flag if the value changed
						bool Changed = !_settings.Contains(KeyValue);
						if (!Changed)
							Changed = (newSettings[KeyValue].ToString() != _settings[KeyValue].ToString());

						// Set the new value
						_settings[KeyValue] = newSettings[KeyValue];

						// ... and analyse it
						if (Changed)
						{
							// Setting the PIN to the modem's invalid marker does not trigger a new
							// modem init.
							if ((KeyValue == "pin") && (_settings[KeyValue].ToString() != Modem.InvalidPIN))
								isModemChanged = true;

							if (KeyValue == "apn")
								isModemChanged = true;

							if (KeyValue == "NumberOfRings")
								isModemChanged = true;

							if (KeyValue == "StaticIPAddressStart")
							{
								if (!inBackground)
									InformationMsg(LogModule, evt.Generic_MSG, "set RAS server ip address to " + _settings[KeyValue]);
							}
							if (KeyValue == "rasServerEnabled")
							{
								IPAddressChanged = true;
							}
						}
					}
					catch (Exception)
					{
					}
				}
				if (!_settings.Contains("phoneBook"))
					_settings["phoneBook"] = "MelroBex";

				// When the server re-initialises on disconnect, changed settings are only stored
				// here and take effect then.
				if (!RasServer.InitOnDisconnect)
				{ // OnDisconnect, a new init is called automatically ...
					if (isModemChanged)
					{
						_settingsChanged = true;
						if (inBackground)
						{ // Finish set call and restart in background
							// Only one background init thread is started; a running one picks up
							// the change through _settingsChanged.
							if (_initThread == null)
							{
								DebugMsg("RasManager.Configure", "Starting modem-initialization in background.");
								(_initThread = new Thread(new ThreadStart(InitThread))).Start();
							}
							else
								DebugMsg("RasManager.Configure", "Initialization is already running in background!");
						}
						else
							Init();
					}
					else if (IPAddressChanged)
					{
						// Re-Configure the RAS server
						RasServer.Init(Settings);
					}
				}
			}
		}

		/// <summary>
		/// Sets the static IP address for dial in connections.
		/// </summary>
		private static void SetStaticIpAddress()
		{
			// Set ras server base ip address
			try
			{
				Microsoft.Win32.RegistryKey pppRegKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Comm\ppp\Server\Parms");
				if (pppRegKey != null)
				{
					string ips = _settings["StaticIPAddressStart"].ToString();
					string[] octets = ips.Split('.');
					if (4 == octets.Length)
					{
						uint ipAddr = (((uint)(Convert.ToByte(octets[0]))) << 24) +
							(((uint)(Convert.ToByte(octets[1]))) << 16) +
							(((uint)(Convert.ToByte(octets[2]))) << 8) +
							((uint)Convert.ToByte(octets[3]));

						pppRegKey.SetValue("StaticIpAddrStart", ipAddr);
						DebugMsg("RasManager.SetStaticIpAddress", "change RAS IP to " + _settings["StaticIPAddressStart"]);
					}
					pppRegKey.Close();
				}
			}
			catch (Exception E)
			{
				DebugMsg("RasManager.SetStaticIpAddress", E.Message);
			}
		}

		/// <summary>
		/// Abort all Web service calls and the current phone connection.
		/// </summary>
		/// <remarks>
		/// This function should be called before stopping the web box service in order to abort everything synchronously..
		/// Abortion of the remote access service is not synchronously - it will take some time ...
		/// </remarks>
		public static void AbortConnections()
		{
			try
			{
				// Reset in finally so that ReleaseModem resumes dial-in handling after an abort,
				// including one that throws.
				_disconnecting = true;
				RasClient.Abort();
				if (RasServer.IsRunning)
					RasServer.Stop();
			}
			finally
			{
				_disconnecting = false;
			}
		}
	}


}
