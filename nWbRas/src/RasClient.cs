/*
 * Dials and manages one shared RAS dial-up connection through a modem. Create builds or refreshes
 * the single static instance from RasManager settings. Open creates a phone book entry, dials,
 * tests the link by resolving a host name, and hands out numbered handles that Close releases. The
 * link stays up while handles are held or always-on is set, and a timer hangs it up after the
 * configured timeout unless StayConnected pushes it back. HangUp stops both timers, deletes the
 * entry, adds to the statistics, clears all handles and the instance, and releases the modem;
 * EndOfDay reports and resets the counters.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using System.Net;
using nWbLogging;
using nHardware;
using System.Net.Sockets;

namespace nWbRas
{
	///<summary>
	///This class provides methods to dial up a remote server.
	///</summary>
	///<remarks>
	///This class is semi-singleton. 
	///Open a connection with: uint handle = RasClient.Connect();
	///and close it with: RasClient.Disconnect(handle);
	///</remarks> 
	public class RasClient
	{
		/// <summary>
		/// All RAS entry points declared below are imported from this library.
		/// </summary>
		const string RasApiDll = "coredll.dll";	
		const string LOG_MODULE = "RasClient";
		/// <summary>
		/// Seconds between connection state polls; Open multiplies by 1000, so 4 gives a 4000 ms
		/// polling period.
		/// </summary>
		const int CHECK_INTERVALL = 4;

		/// <summary>
		/// Create enables always-on only when the configured phone number equals this or
		/// EDGE_NUMBER.
		/// </summary>
		const string GPRS_NUMBER = "*99***1#";
		const string EDGE_NUMBER = "*98#";

		/// <summary>
		/// Host name resolved over the new connection as link test; setting WEBBOX_DIALCHECK.
		/// </summary>
		static readonly string DIALCHECK_HOST = Environment.GetEnvironmentVariable("WEBBOX_DIALCHECK") ?? "www.dialcheck.example";

		/// <summary>
		/// The one shared instance; set by both constructors, reused by Create and cleared by
		/// HangUp, so static calls such as Disconnect and StayConnected do nothing after a hang-up.
		/// </summary>
		private static RasClient _self = null;

		/// <summary>
		/// Zero means no connection; RasDial writes it, HangUp resets it, and IsConnected and
		/// PollConnectionState query status with it.
		/// </summary>
		private int _hConnection = 0; // RAS handle of the active connection

		/// <summary>
		/// Set only in Create; when true, Close keeps the link and the timeout callback does not
		/// hang up.
		/// </summary>
		private bool _alwaysOn = false; // connection stays open even if no handles are active

		private nHardware.IModem _mdm; // modem we are using
		
		#region Connection parameters

		private string _phoneBookEntry; // name of the phone book entry to construct
		private string _phoneNumber; // phone number to connect to
		private string _user; // user name for authentification
		private string _password; // password for authentification

		/// <summary>
		/// Next handle number to hand out; starts at 1 so 0 can mean no handle, and numbers are not
		/// reused.
		/// </summary>
		private static uint _nextHandle = 1;
		/// <summary>
		/// Maps each open handle to the time it was issued; its count decides in Close and DialIn
		/// whether the link is in use, and HangUp clears it.
		/// </summary>
		private static ListDictionary _handles = new ListDictionary();

		#endregion

		#region RAS API

		[DllImport(RasApiDll, EntryPoint="RasGetConnectStatus", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasGetConnectStatus(int pSession, byte[] lpRasConnStatus);

		[DllImport(RasApiDll, EntryPoint="RasValidateEntryName", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasValidateEntryName(string lpszPhonebook, string lpszEntry);

		[DllImport(RasApiDll, EntryPoint="RasDial", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasDial(IntPtr pDialExtensions, string pPhonebook, byte[] pRasDialParam, uint pNotifierType, IntPtr lpvNotifier, ref int pRasConn);

		[DllImport(RasApiDll, EntryPoint="RasHangUp", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasHangUp(int pRasConn);

		[DllImport(RasApiDll, EntryPoint="RasGetEntryDialParams", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasGetEntryDialParams(string lpszPhoneBook, byte[] lpRasDialParams, ref uint lpfPassword);

		[DllImport(RasApiDll, EntryPoint="RasEnumDevices", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasEnumDevices(byte[] lpRasDevinfo, ref int lpcb, out int lpcDevices);

		[DllImport(RasApiDll, EntryPoint="RasSetEntryProperties", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasSetEntryProperties(string lpszPhoneBook, string szEntry, byte[] lpbEntry, uint dwEntrySize, byte[] lpb, out uint dwSize);

		[DllImport(RasApiDll, EntryPoint="RasGetEntryProperties", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasGetEntryProperties(string lpszPhoneBook, string szEntry, byte[] lpbEntry, ref uint lpdwEntrySize, byte[] lpb, ref uint lpdwSize);

		[DllImport(RasApiDll, EntryPoint="RasDeleteEntry", CharSet=CharSet.Auto, SetLastError=true)]
		private static extern uint RasDeleteEntry(string lpszPhoneBook, string szEntry);

		#endregion

		#region configurable properties 

		/// <summary>
		/// Instance property backed by a static field, so the value applies to every connection;
		/// setting it also restarts a running hang-up timer with the new value.
		/// </summary>
		public int TimeOut
		{
			get { return _rasTimeOut; }
			set 
			{ 
				_rasTimeOut = value;
				StayConnected();
			}
		}
		/// <summary>
		/// Seconds; multiplied by 1000 for the timer, so the default 240 gives 240000 ms.
		/// </summary>
		private static int _rasTimeOut = 240; // time out how long a connection should be hold open (seconds)

		#endregion

		#region Thread handling, flags etc ...

		private System.Threading.Timer _connTimer;  // timer that hangs up the connection 
		private System.Threading.Timer _connStatePolling; // timer that polls the connection state 

		/// <summary>
		/// Environment.TickCount at dial time; HangUp subtracts it from the current tick count to
		/// get the connected milliseconds.
		/// </summary>
		private int _startConnection = 0; // time of connection start

		/// <summary>
		/// Last polled state, used only to log transitions.
		/// </summary>
		private RasConnState _prevRasState = RasConnState.RASCS_Disconnected;

		internal RasConnState CurrentState { get; private set; }
	
		#endregion

		/// <summary>
		/// Number of successful dial-ins since the last EndOfDay.
		/// </summary>
		internal static uint ConnectionCount { get; private set; }
		/// <summary>
		/// Accumulated connected time in seconds since the last EndOfDay.
		/// </summary>
		internal static uint ConnectionTime { get; private set; }

		internal static bool GPRSAlwaysOnActive
		{
			// True only while an instance exists with always-on set and a live RAS handle.
			get { return _self != null && _self._alwaysOn && _self._hConnection != 0; }
		}

		#region Test
		/// <summary>
		/// Manual test harness: configures RasManager, opens one connection, waits for Enter while
		/// connected, then closes it; exceptions are swallowed.
		/// </summary>
		static void Main(string[] args)
		{
			ListDictionary settings = new ListDictionary();
			settings["phoneBook"] = "MelroBex";
			settings["user"] = "wap";
			settings["password"] = "<gprs-password>";
			settings["phoneNumber"] = GPRS_NUMBER;
			settings["modem"] = RasManager.Modem;
			settings["pin"] = "<sim-pin>";
			settings["apn"] = "internet.t-mobile";
			RasManager.Configure(settings);

			RasClient rc = Create();
			uint handle = 0;
			try
			{
				rc.Open(out handle);
				if(_self != null && _self.IsConnected())
				{
					Console.ReadLine();
				}
				rc.Close(handle);
			}
			catch(Exception)
			{
			}
			finally
			{
				Console.ReadLine();
			}
		}
		#endregion

		#region Constructors

		/// <summary>
		/// Privat c'tor for one instance.
		/// </summary>
		private RasClient(
			string phoneBookEntry, 
			string phoneNumber, 
			string user, 
			string password, 
			IModem mdm )
		{
			// initialize members
			_phoneBookEntry= phoneBookEntry;
			_phoneNumber = phoneNumber;			
			_user = user;
			_password = password;
			_startConnection = 0;
			_connTimer = null;
			_hConnection = 0;
			_mdm = mdm;
			CurrentState = RasConnState.RASCS_Disconnected;
			_prevRasState = RasConnState.RASCS_Disconnected;

			// The constructor itself sets the shared instance, so creating one replaces any
			// previous _self.
			_self = this;
		}


		/// <summary>
		/// Leaves the phone book entry, credentials and modem unset and also registers itself as
		/// the shared instance.
		/// </summary>
		private RasClient()
		{
			_phoneNumber = String.Empty;
			_startConnection = 0;
			_connTimer = null;
			_self = this;
		}
		#endregion

		#region static methods

		/// <summary>
		/// Initiate dial in - go online.
		/// </summary>
		/// <returns>Handle of the connection.</returns>
		public static uint Connect()
		{	
			RasManager.DebugMsg("RasClient.Connect", "Connecting ...");
			RasManager.SetError(ModemError.NoError);
			uint handle = 0;
			
			// Create returns null when no modem is available or the settings are invalid; then
			// handle stays 0.
			RasClient rc = Create();
			if (rc != null)
			{
				// On a failed Open the handle is still passed to Close, which only logs when that
				// handle was never registered.
				if(rc.Open(out handle) != ClientResult.Success)
				{
					rc.Close(handle);
					rc = null;
				}
			
			}
			// A nonzero handle is the only success signal returned to callers; 0 means failure.
			if(handle > 0)
			{
				RasManager.DebugMsg("RasClient.Connect", String.Format("Connected. Own IP = {0}!", ((nHardware.IIpAdapter)RasManager.Modem).GetIPAddress()));
			}
			else
			{
				RasManager.DebugMsg("RasClient.Connect", "Connecting failed!");
			}
			return handle;
		}


		/// <summary>
		/// Hang up the connection for the given handle.
		/// </summary>
		public static void Disconnect(uint handle)
		{
			// Without a shared instance, because HangUp already cleared it or none was created,
			// only a debug message is written.
			if(_self != null)
			{
				_self.Close( handle );
			}
			else
			{
				RasManager.DebugMsg("RasClient.Disconnect", "Cannot disconnect!");
			}
		}

		/// <summary>
		/// Reset hang up timer.
		/// </summary>
		public static void StayConnected()
		{
			if(_self != null
				&& _self._connTimer != null)
			{
				// Sets both due time and period to the timeout, so after this call the hang-up
				// timer repeats instead of firing once; with the default 240 s it next fires
				// 240000 ms from now.
				_self._connTimer.Change( 1000 * _rasTimeOut, 1000 * _rasTimeOut);
			}
		}


		public static void EndOfDay()
		{
			// ConnectionTime is in seconds, so dividing by 60 reports whole minutes, e.g. 150 s
			// gives 2.
			RasManager.InformationMsg( LOG_MODULE+".EndOfDay", evt.RasDailyStatistics, ConnectionCount, ConnectionTime/60 );
			ConnectionCount = 0;
			ConnectionTime = 0;
		}

		/// <summary>
		/// Request or create new RasClient singleton.
		/// </summary>
		internal static RasClient Create()
		{
			// Asks RasManager for the modem in the Connecting state; null means it is not
			// available and no instance is built.
			IModem mdm = RasManager.RequestModem( ModemState.Connecting );
			if(mdm == null)
			{
				return null;
			}
			ListDictionary settings = RasManager.Settings;
			if(CheckSettings( settings ) != ClientResult.Success)
			{
				return null;
			}

			// Locks on the modem object, the same object Open and its failure handling lock, so
			// instance setup does not interleave with them.
			lock(mdm)
			{
				// create singleton instance or use existing one
				if(_self == null)
				{
					_self = new RasClient(
						settings[RasParam.PhoneBook] as string, 
						settings[RasParam.PhoneNumber] as string,
						settings[RasParam.User] as string, 
						settings[RasParam.Password] as string,
						mdm);
				}
				else
				{
					// Reusing an instance refreshes number, credentials and modem, but keeps the
					// earlier phone book entry name.
					_self._phoneNumber = settings[RasParam.PhoneNumber] as string;
					_self._user = settings[RasParam.User] as string;
					_self._password = settings[RasParam.Password] as string;
					_self._mdm = mdm;
					RasManager.DebugMsg("RasClient.Create", String.Format("Use existing {0} {1} {2}", (string)settings[RasParam.PhoneBook],(string)settings[RasParam.PhoneNumber],(string)settings[RasParam.User]));
				}
				// Always-on is reset on every call and set again only when both the APN and
				// always-on keys are present and the number is the GPRS or EDGE one.
				_self._alwaysOn = false;
				if(settings.Contains(RasParam.Apn) && settings.Contains(RasParam.AlwaysOn))
				{
					if(GPRS_NUMBER == _self._phoneNumber
						|| EDGE_NUMBER == _self._phoneNumber)
					{
						_self._alwaysOn = (bool)settings[RasParam.AlwaysOn];
					}
				}
			}//lock
			return _self;
		}
		#endregion

		#region Private methods


		/// <summary>
		/// Create new handle.
		/// </summary>
		static uint NewHandle()
		{
			// Records the issue time and advances the counter; both callers hold the instance
			// lock.
			uint ret = _nextHandle;
			_handles[ret] = DateTime.Now;

			++_nextHandle;
			return ret;
		}


		/// <summary>
		/// Release handle.
		/// </summary>
		static bool ReleaseHandle(uint handle)
		{
			// Returns false for unknown handles, including every handle issued before a HangUp
			// cleared the table.
			if(_handles.Contains( handle ))
			{
				_handles.Remove( handle );
				return true;
			}
			return false;
		}

		/// <summary>
		/// Number of handles in use.
		/// </summary>
		static int UsedConnections
		{
			get { return _handles.Count; }
		}

		/// <summary>
		/// Returns Success and a new handle when the link is already up; otherwise stops the RAS
		/// server, starts the timers, creates the phone book entry and dials. Any failure hangs up,
		/// resets and reinitialises the modem and restarts the RAS server. handle is 0 on every
		/// failure.
		/// </summary>
		internal ClientResult Open(out uint handle)
		{
			ClientResult ret = ClientResult.Success;

			handle = 0;

			lock(this)
			{
				try
				{
					if(_mdm == null || _mdm.State == ModemState.Disabled)
					{
						return ClientResult.NoModem;
					}
					// While another dial is in progress no handle is issued: Success is returned
					// with handle 0, which Connect treats as failure.
					if(_mdm.State == ModemState.Dialing)
					{
						RasManager.DebugMsg("RasClient.Open", "Skip due to existing dial in connection!");
						return ClientResult.Success;
					}
					// An existing, tested link is shared: only a new handle is issued, no redial.
					if(IsConnected())
					{
						handle = NewHandle(); 
						RasManager.DebugMsg("RasClient.Open", String.Format("Connection count: {0}", UsedConnections));
						return ret;
					}

					// disconnect server
					RasServer.Stop();

					lock(_mdm)
					{
						// Prepares the modem before the state change and the RAS calls below.
						_mdm.Prepare4DialUp();
						_mdm.State = ModemState.Connecting;
						// Replaces any earlier hang-up timer; the new one fires once after
						// _rasTimeOut seconds (period -1) until StayConnected changes it.
						if(_connTimer != null)
						{
							_connTimer.Dispose();
						}
						// start timer, hang up automatically in n seconds	
						_connTimer = new System.Threading.Timer( new TimerCallback(ConnTimerElapsed), null, 1000 * _rasTimeOut, -1 ); // system.threading.timer
						
						if(_connStatePolling != null)
						{
							_connStatePolling.Dispose();
						}
						// Polling starts immediately (due 0) and repeats every CHECK_INTERVALL
						// seconds on a timer thread, updating CurrentState.
						_connStatePolling = new System.Threading.Timer( new TimerCallback( PollConnectionState ), null, /*startIn*/ 0, /*every xx ms */ CHECK_INTERVALL * 1000 );
						
 
						RasManager.DebugMsg("RasClient.Open", String.Format("Opening {0}", _phoneNumber));					

						// 1. create Phone book entry
						int ret_CreatePhoneBookEntry = (int)CreatePhoneBookEntry();
						
						// Zero from CreatePhoneBookEntry is the only success value; any other code
						// is logged by name when RasError defines it.
						if( 0 == ret_CreatePhoneBookEntry )
						{
							// 2. dial in
							handle = DialIn();
						
							// DialIn returns 0 without throwing when dialing fails, so the link is
							// checked again here to choose the result.
							if( !IsConnected() )
							{
								RasManager.DebugMsg("RasClient.Open", String.Format("Can not establish connection! Connection state: {0}", CurrentState));
								ret = ClientResult.ConnectionTestFailed;
							}
						}
						else
						{
							string mesg = Enum.IsDefined(typeof(RasError), (uint)ret_CreatePhoneBookEntry) 
											? ((RasError)ret_CreatePhoneBookEntry).ToString() 
											: ret_CreatePhoneBookEntry.ToString();

							RasManager.WarningMsg(LOG_MODULE, evt.RasOpenFailed, mesg);
							ret = ClientResult.Error;
						}
					}//lock mdm
				}
				catch(Exception ex)
				{
					RasManager.DebugMsg("RasClient.Open", String.Format("Open connection failed: {0}", ex.Message));
					RasManager.InformationMsg(LOG_MODULE, evt.RasOpenFailed, "unknown reason");
					ret = ClientResult.Exception;
				}

				// Success pushes the hang-up timer back to a full timeout; every other result goes
				// through the cleanup branch.
				if(ret == ClientResult.Success)
				{
					StayConnected();
				}
				else
				{
					// HangUp also clears the shared instance and all handles, so after a failed
					// Open this object is no longer _self.
					lock(_mdm)
					{
						// HangUp causes ReleaseModem
						HangUp();
						RasManager.DebugMsg("RasClient.Open", "Resetting modem!");
						// Reset then Init return the modem to a usable state before the RAS server
						// is started again.
						_mdm.Reset();
						_mdm.Init();
						RasServer.Start();
					} // lock
				}
			}//lock self
			
			return ret;
		}

		/// <summary>
		/// Get a list of available dail up device.
		/// </summary>
		/// <returns>Array of RasDeviceInformation objects.</returns>
		private RASDEVINFO[] RasEnumDevices()
		{
			// The first call uses a buffer for one device; if it succeeds and the required size
			// equals that buffer, exactly one device exists.
			RASDEVINFO devinfo = new RASDEVINFO();

			int lpcDevices = 0;
			int lpcb = devinfo.ByteArray.Length;
			uint retval = RasEnumDevices( devinfo.ByteArray, ref lpcb, out lpcDevices );


			if (retval == 0 && lpcb == devinfo.ByteArray.Length)
			{
				 devinfo.Deserialize();
				return new RASDEVINFO[]{ devinfo };
			}

			// Allocate memory for the RasDeviceInformation objects 
			byte[] myBuffer = new byte[lpcb];

			// The new buffer has the size RAS reported and starts with the bytes of the first
			// serialised structure, so its leading fields carry over into the second call.
			Array.Copy(devinfo.ByteArray, 0, myBuffer, 0, devinfo.ByteArray.Length );
		  
			// Return an array of RasDeviceInformation objects
			retval = RasEnumDevices( myBuffer, ref lpcb, out lpcDevices );
		
			// Reads lpcDevices structures back to back from the filled buffer, with text read as
			// Unicode.
			BinaryReader reader = new BinaryReader(new MemoryStream(myBuffer), System.Text.Encoding.Unicode );
			RASDEVINFO[] dinfo = new RASDEVINFO[lpcDevices];
			for (int loopCounter = 0; loopCounter < lpcDevices; loopCounter++)
			{
				dinfo[loopCounter] = new RASDEVINFO();
				dinfo[loopCounter].ReadFromStream( reader );
			}
			return dinfo;
		}		


		/// <summary>
		/// Creates a dial up entry in the phone book.
		/// </summary>
		private uint CreatePhoneBookEntry()
		{
			uint retVal = RasValidateEntryName(null, _phoneBookEntry);

			// Get A list of available device
			RASDEVINFO[] infoArray = this.RasEnumDevices();
            
			// The first RasGetEntryProperties call passes no buffer and only reports the required
			// sizes in dwSize and cb; the empty entry name asks for the default entry.
			uint cb = 0; 
			uint dwSize = 0;
			// get buffer size
			retVal = RasGetEntryProperties(null, string.Empty, null, ref dwSize, null, ref cb);
			
			// Make space for the object
			RASENTRY rasEntry = new RASENTRY();
			// set buffer size
			rasEntry.dwSize = dwSize;
			// Serialize instance to rasEntry.ByteArray
			rasEntry.Serialize();
		
			// Get Rasentry Studuct
			if((retVal = RasGetEntryProperties(null, string.Empty, rasEntry.ByteArray, ref dwSize, null, ref cb)) == 0)
			{
				// Deserialize rasEntry into instance rasEntry
				rasEntry.Deserialize();
				// Overrides the default entry: IP only, dial as a local call, and the configured
				// number.
				rasEntry.dwfNetProtocols = RAS_NP.Ip;
				rasEntry.dwfOptions = RAS_EO.DialAsLocalCall;
				rasEntry.LocalPhoneNumber = _phoneNumber;

				rasEntry.DeviceType = RAS_DT.Modem;
				rasEntry.DeviceName = String.Empty;				
				// Takes the first device whose type matches the modem type case-insensitively; on
				// the box only a device whose name contains COM1: qualifies, so other modems are
				// skipped.
				foreach(RASDEVINFO devinfo in infoArray)
				{
					if(String.Compare(devinfo.szDeviceType, rasEntry.DeviceType, true) == 0)
					{
						if(cHardware.IsWebBox)
						{	// do not use bluetooth modem!

							if(-1 != devinfo.szDeviceName.ToUpper().IndexOf( "COM1:"))
							{
								rasEntry.DeviceName = devinfo.szDeviceName;
								RasManager.DebugMsg("RasClient.CreatePhonebookEntry", String.Format("Using dialup device {0}, type:{1}", devinfo.szDeviceName, devinfo.szDeviceType));
								break;
							}
						}
						else
						{
							rasEntry.DeviceName = devinfo.szDeviceName;
							RasManager.DebugMsg("RasClient.CreatePhonebookEntry", String.Format("Using dialup device {0}, type:{1}", devinfo.szDeviceName, devinfo.szDeviceType));
							break;
						}
					}
				}
				// With no matching device the entry is not written and an error code is set, so
				// the caller treats the result as a failure.
				if(String.Empty == rasEntry.DeviceName )
				{
					retVal = 608;
				}
				else
				{
					// not used 
					rasEntry.AutodialFunc = String.Empty;
					rasEntry.AreaCode = String.Empty;
					rasEntry.AutodialDll = String.Empty;
					rasEntry.CustomDialDll = String.Empty;
					rasEntry.Script = String.Empty;
					rasEntry.X25Address = String.Empty;
					rasEntry.X25Facilities = String.Empty;
					rasEntry.X25PadType = String.Empty;
					rasEntry.X25UserData = String.Empty;
					rasEntry.X25Address = String.Empty;
					// Serialises the modified fields before writing the entry under the configured
					// name.
					rasEntry.Serialize();
					retVal = RasSetEntryProperties( null, _phoneBookEntry, rasEntry.ByteArray, rasEntry.dwSize, null, out cb);
				}
			}

			// Any nonzero result is logged by RasError name if defined, otherwise as a number, and
			// is returned to Open.
			if(retVal != 0)// Entry could not be created
			{
				string mesg = Enum.IsDefined(typeof(RasError), retVal) 
					? ((RasError)retVal).ToString() 
					: retVal.ToString();
			
				RasManager.WarningMsg(LOG_MODULE, evt.RasEntryFailed, mesg );
			}

			// Runs on the box whatever the entry result, writing a dialing location to the
			// registry.
			if(cHardware.IsWebBox)
			{
				// PhoneNumber in EEPROM not used, including here to prevent compatibility issues
				SetDialingParameters("0", "Work", "G", "G", "G", "49", string.Empty, "049", "0");
			}
			
			return retVal;
		}


		/// <summary>
		/// Check if there still is a connection.
		/// </summary>
		/// <returns>True if there IS a connection.</returns>
		private bool IsConnected()
		{
			// Reports connected only if the RAS status is the connected state and the check host
			// resolves to at least one address.
			bool isConnected = false;
			uint retval = uint.MaxValue;

			RASCONNSTATUS rasConnStatus = new RASCONNSTATUS();

			// get buffer size
			rasConnStatus.Serialize();

			if((retval = RasGetConnectStatus(_hConnection, rasConnStatus.ByteArray)) == 0)
			{
				// Deserialize returned object into rasConnStatus
				rasConnStatus.Deserialize();

				if(8192 == rasConnStatus.rasconnstate )//Connected
				{
					isConnected = true;
				} 

			}

			if( isConnected && retval == 0 )
			{
				try
				{
					// The DNS lookup is the link test; an empty answer releases the modem and
					// throws into the catch below, so the method returns false.
					IPHostEntry entry = System.Net.Dns.GetHostByName(DIALCHECK_HOST);
					if(entry != null && entry.AddressList.Length > 0)
					{
						return true;
					}
					else
					{
						// call nameserver does not work ...? -> reconfigure modem and adapter
						RasManager.ReleaseModem(ModemState.Connecting);
						throw new ApplicationException("");
					}
				}
				catch(Exception ex)
				{
					RasManager.DebugMsg("RasClient.IsConnected", "Can not resolve '" + DIALCHECK_HOST + "'! " + ex.Message);
				}
			}
			return false;
		}
	

		/// <summary>
		/// Poll connection state
		/// </summary>
		private void PollConnectionState( object state )
		{
			// Runs on the polling timer thread; unknown state codes or failed status calls leave
			// CurrentState unchanged.
			uint retval = uint.MaxValue;

			RASCONNSTATUS rasConnStatus = new RASCONNSTATUS();

			// get buffer size (available bytes in all RASCONNSTATUS objects)
			rasConnStatus.Serialize();
			
			if((retval = RasGetConnectStatus(_hConnection, rasConnStatus.ByteArray)) == 0)
			{
				// Deserialize returned object into rasConnStatus
				rasConnStatus.Deserialize();

				uint rasCode = rasConnStatus.rasconnstate;
				if(Enum.IsDefined(typeof(RasConnState), rasCode))
				{
					CurrentState = (RasConnState)rasCode;
					if(CurrentState != _prevRasState)
					{
						RasManager.DebugMsg("RasClient.PollConnectionState", String.Format("Connection state {0} --> {1}", _prevRasState, CurrentState));
					}
				}
			}
			// Updated after every poll, so each transition is logged once.
			_prevRasState = CurrentState;
		}

		/// <summary>
		/// Close connection if no more handles point to it.
		/// </summary>
		internal void Close(uint handle)
		{
			// Releases the handle first; the link is hung up only when no handles remain and
			// always-on is off.
			lock(this)
			{
				if(ReleaseHandle( handle))
				{
					RasManager.DebugMsg("RasClient.Close", String.Format("Disconnecting ID = {0}, {1} users left.", handle, UsedConnections));
				
					// close only if it was least user
					if(_hConnection != 0)
					{
						if(!_alwaysOn && UsedConnections == 0)
						{
							HangUp();
							LogConnectionSpeed();
						}
						else
						{
							RasManager.DebugMsg("RasClient.Close", "Keeping modem connected.");
						}
					}
					else
					{
						RasManager.DebugMsg("RasClient.Close", "Modem already closed!");
					}
				}
				else
				{
					// A false release means HangUp cleared the table, for example after the
					// timeout, or the handle was never issued.
					RasManager.DebugMsg("RasClient.Close", "Connection already closed by time-out!");
				}
			}//lock
		}

		/// <summary>
		/// Tears down everything even if handles are still held; the finally block resets state,
		/// clears the shared instance and handles, and releases the modem even when a RAS call
		/// throws.
		/// </summary>
		private void HangUp()
		{
			if(UsedConnections != 0)
			{
				RasManager.DebugMsg("RasClient.HangUp", String.Format("Hang up though {0} users are still connected.", UsedConnections));
			}
			else
			{
				RasManager.DebugMsg("RasClient.HangUp", "Hang up");
			}
			try
			{
				if(_connStatePolling != null)
				{
					_connStatePolling.Dispose();
					_connStatePolling = null;
				}
				if(_connTimer != null)
				{
					_connTimer.Dispose(); 
					_connTimer = null;
				}

				if(_hConnection != 0)
				{
					RasHangUp(_hConnection);
					_hConnection = 0;

					// TickCount difference in milliseconds; dividing by 1000 gives seconds, e.g.
					// 90500 ms adds 90 to ConnectionTime.
					int connected = Environment.TickCount - _startConnection;

					// Removes the phone book entry that CreatePhoneBookEntry wrote, so the next
					// Open writes it again.
					RasDeleteEntry( null , _phoneBookEntry );    // Delete Entry
					RasManager.InformationMsg(LOG_MODULE, evt.RasDisconnected, connected/1000 );
					ConnectionTime += (uint)((connected)/1000);
				} 
			}
			finally
			{
				CurrentState = RasConnState.RASCS_Disconnected;
				_prevRasState = RasConnState.RASCS_Disconnected;
				_self = null;
				_startConnection = 0;
				_handles.Clear();
				// This second hang-up covers an exception thrown before the handle was cleared in
				// the try block.
				if(_hConnection != 0)
				{
					RasHangUp(_hConnection);
					_hConnection = 0;
				}
				RasManager.ReleaseModem( ModemState.Connecting ); 
			}
		}

		/// <summary>
		/// Forces a hang-up regardless of handles held or always-on.
		/// </summary>
		internal static void Abort()
		{
			if(_self != null)
			{
				_self.HangUp();
			}
		}


		/// <summary>
		/// Initiate dial up connection.
		/// </summary>
		/// <returns>Handle of the connection or 0 if dial in failed.</returns>
		private uint DialIn()
		{
			// Dials only when no handles are in use; otherwise returns 0.
			uint ret = 0;
			lock(this)
			{
				RasManager.DebugMsg("RasClient.OpenConnection", String.Format("Connection counter: {0}", UsedConnections));
				if(UsedConnections == 0)
				{
					try
					{
						RasManager.InformationMsg(LOG_MODULE, evt.RasDialIn, this._phoneNumber );

						// Make space for the object
						RASDIALPARAMS rasDialParams = new RASDIALPARAMS();

						rasDialParams.EntryName = _phoneBookEntry;

						// get size
						rasDialParams.Serialize();

						// Get call connect parameters
						uint dwCb = 0;
						// Fills the structure with the stored dial parameters for the entry; a
						// nonzero code throws, which Open catches as an Exception result.
						uint rcGetEntry = RasGetEntryDialParams( null, rasDialParams.ByteArray, ref dwCb);
				
						if (rcGetEntry != 0)	
						{
							throw new ApplicationException("RasGetEntryDialParams(null, RasDialParams.ByteArray, ref lpfPassword) failed with error code: " + rcGetEntry );
						}
			
						rasDialParams.Deserialize();

						// Set EntryName
						rasDialParams.EntryName = _phoneBookEntry;
						// Set UserName
						rasDialParams.UserName = _user;
						// Set Password
						rasDialParams.Password = _password;
						rasDialParams.CallBackNumber = String.Empty;
						rasDialParams.PhoneNumber = _phoneNumber;
						
						rasDialParams.Domain = String.Empty;
						rasDialParams.Serialize();

						// 20 checks with 500 ms pauses wait up to about 10 seconds for IsConnected
						// to succeed after RasDial returns.
						const int MAX_TRIES = 20;
						const int DELAY = 500;

						uint rcDial = RasDial(IntPtr.Zero, null, rasDialParams.ByteArray, 0, IntPtr.Zero, ref _hConnection );
						// The start time is taken right after RasDial whatever its result, so
						// HangUp can measure the duration.
						_startConnection = Environment.TickCount;
						if( rcDial == 0)
						{
							for(int i = 0; i < MAX_TRIES; i++)
							{
								if(!IsConnected())
								{
									Thread.Sleep( DELAY );
									rcDial = 799;
								}
								else
								{
									RasManager.InformationMsg(LOG_MODULE, evt.RasConnected);
									StayConnected();
									rcDial = 0;
									// A handle is issued and ConnectionCount increased only after
									// the link test passes; if all tries fail, ret stays 0.
									ret = NewHandle();
									ConnectionCount++;
									break;
								}
							}
						}
						else
						{
							_startConnection = Environment.TickCount;
							string mesg = Enum.IsDefined(typeof(RasError), rcDial) 
											? ((RasError)rcDial).ToString() 
											: rcDial.ToString();
							RasManager.WarningMsg(LOG_MODULE, evt.RasDialFailed, mesg );
						}
					}
					catch(Exception ex)
					{
						RasManager.DebugMsg("RasClient.OpenConnection", String.Format("Connect failed: {0}", ex.Message));
						// Logged and rethrown to Open, which turns it into ClientResult.Exception.
						throw ex;
					}
				}
			}//lock(this)
			return ret;
		}

		/// <summary>
		/// Time out elapsed - hang up connection.
		/// </summary>
		private void ConnTimerElapsed(object state)
		{
			// Fires on a timer thread after the timeout. With always-on the link is left open;
			// otherwise it hangs up even with handles held and restarts the RAS server, and a
			// later Close on those handles finds them gone.
			if(!_alwaysOn) 
			{  
				RasManager.WarningMsg(LOG_MODULE, evt.RasTimeOut );
				// EDGE connection is always on! 
				HangUp(); 
				RasServer.Start();
			}
		}
		#endregion	

		/// <summary>
		/// Requires a modem and a non-empty phone number; other settings are not checked here.
		/// </summary>
		private static ClientResult CheckSettings( ListDictionary settings )
		{
			// check modem
			if(settings[RasParam.Modem] == null )
			{
				RasManager.DebugMsg("RasClient.CheckSettings", "No modem in settings");
				return ClientResult.NoModem;
			}
			if( settings[ RasParam.PhoneNumber ] == null 
				|| ((string)settings[ RasParam.PhoneNumber ]).Length == 0 )
			{
				RasManager.WarningMsg( LOG_MODULE, evt.RasNoPhoneNumber );
				return ClientResult.NoPhoneNumber;
			}
			return ClientResult.Success;
		}

		/// <summary>
		/// Reads the modem log file and logs the text after the first CONNECT up to the next
		/// carriage return; e.g. 'CONNECT 115200\r' gives ' 115200'. A missing carriage return
		/// makes Substring throw, which is caught and logged.
		/// </summary>
		void LogConnectionSpeed()
		{
			if(File.Exists( "\\mdmlog4.txt") )
			{
				try
				{
					StreamReader reader = new StreamReader("\\mdmlog4.txt");
					string size = reader.ReadToEnd();
					reader.Close();
					int connectSpeed = size.IndexOf( "CONNECT" );
					if(-1 != connectSpeed)
					{
						// 7 is the length of CONNECT, so the speed text starts right after it.
						connectSpeed += 7;
						int end = size.IndexOf( '\r', connectSpeed );
						string speed = size.Substring(connectSpeed, end-connectSpeed );
						RasManager.DebugMsg("RasClient.LogConnectionSpeed", String.Format( "Connection speed: {0}", speed ));
					}
				}
				catch(Exception ex)
				{
					RasManager.DebugMsg("RasClient.LogConnectionSpeed", String.Format( "Can not determin connection speed: {0}", ex.Message ));
				}
			}
		}

		/// <summary>
		/// Native entry points in WbCeTools.dll; DeleteRoute calls WBDeleteRoute.
		/// </summary>
		private class WBCeTools
		{
			[DllImport("WbCeTools.dll", EntryPoint="WBRasDial", SetLastError=true)] 
			internal static extern uint WBRasDial(  String entryName, // entry name
				uint notifierType, //notifier type
				IntPtr notifier, // notifier
				ref IntPtr pRasConn);  // rasconnection handle

			[DllImport("WbCeTools.dll", EntryPoint="WBRasHangUp", SetLastError=true)] 
			internal static extern uint WBRasHangUp(IntPtr pRasConn);

			[DllImport("WbCeTools.dll", EntryPoint="WBSetRasEntryDialParams", SetLastError=true)] 
			internal static extern uint WBRasSetEntryDialParams(String entryName, String user, String pwd, String domain);

			[DllImport("WbCeTools.dll", EntryPoint="WBRasCreateDefaultEntry", SetLastError=true)] 
			internal static extern uint WBRasCreateDefaultEntry(String entryName, String phoneNumber); 

			[DllImport("WbCeTools.dll", EntryPoint="WBRasValidateEntryName", SetLastError=true)] 
			internal static extern uint WBRasValidateEntryName(String entryName);

			[DllImport("WbCeTools.dll", EntryPoint="WBRasDeleteEntry", SetLastError=true)] 
			internal static extern uint WBRasDeleteEntry( String entryName );

			[DllImport("WbCeTools.dll", EntryPoint="WBRasGetConnectStatus", SetLastError=true)] 
			internal static extern uint WBRasGetConnectStatus(IntPtr rasconn, ref bool isConnected, ref uint connState, ref uint errorCode );


			[DllImport("WbCeTools.dll", EntryPoint="WBGetGateway", SetLastError=true)] 
			internal static extern uint WBGetGateway(uint address);
			
			[DllImport("WbCeTools.dll", EntryPoint="WBDeleteRoute", SetLastError=true)] 
			internal static extern uint WBDeleteRoute(uint address);

			[DllImport( "WbCeTools.dll", EntryPoint="RestartNetworkAdapter", SetLastError=true, CharSet=CharSet.Unicode)]
			internal static extern uint RestartNetworkAdapter(string AdapterName);

			[DllImport( "WbCeTools.dll", EntryPoint="WBSendICMP", SetLastError=true, CharSet=CharSet.Unicode)]
			internal static extern uint WBSendPing(uint address);

		}

		/// <summary>
		/// Deletes the entry from routing table that was created by ActiveSync during Connection
		/// </summary>
		ClientResult DeleteRoute(uint address)
		{
			// The route is deleted only on the box; elsewhere Success is returned without any
			// call. A nonzero native result maps to Error.
			if(cHardware.IsWebBox)
			{
				if(WBCeTools.WBDeleteRoute( address ) == 0)
				{
					return ClientResult.Success;
				}
				else
				{
					return ClientResult.Error;
				}
			}
			else
			{
				return ClientResult.Success;
			}
		}

		private void SetDialingParameters(string keyName, string location, string localCalls, string longDistanceCalls, string internationalCalls, string areaCode, string disableCallWaitingSequence, string countryCode, string toneOrPulse)
		{
			// The eight values are stored in this order as one multi-string registry value named
			// keyName under ControlPanel\Dial\Locations of the current user.
			string[] locValue = new string[8] {location, localCalls, longDistanceCalls, internationalCalls, areaCode, disableCallWaitingSequence, countryCode, toneOrPulse};
			
			// Create a new dial entry and tags to the value
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("ControlPanel\\Dial\\Locations");
			key.SetValue(keyName, locValue);
		}

		private static void DeleteDefaultRoute()
		{
		}	

		private static void SendPing()
		{
		}	
	}
}
