/*
 * Holds the web server's request and login state in static members that every request shares: the
 * parsed query string, the posted form data, the upload progress and a table of issued session IDs
 * with their expiry ticks. Setting QueryString fills the query table, and typed properties such as
 * CurrentDeviceKey and CurrentGroupCriterion read it, falling back to defaults when a key is
 * absent. GenerateSessionId registers a new ID for ten minutes; assigning PeerManager.SessionId
 * checks it, renews it when it is valid and blanks it otherwise. cPeerManager keeps one cPeer per
 * IP address, and when a peer's timer runs out it raises OnTimeout so the manager logs that IP out
 * and drops it. _thisLock guards the session table and Peers.SyncRoot guards the peer table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using OpenNETCF;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.Html.Pages;
using nWebExchange;
using cTreeDevice = nWebExchange.PlantControl.cTreeDevice;

namespace nWebBox.Webserver.Session
{
	public class cSession
	{
		#region Dims

		public enum SidState
		{
			rejected = 1,
			accepted = 2,
			delete = 0
		}

		// Login-state
		public enum LOGINSTATE : uint
		{
			LOGIN_OK = 0,
			LOGIN_FAIL,
			LOGIN_FAIL_HINT,
			LOGIN_LOCKED
		};

		/// <summary>
		/// Guards _sessionList; when cPeerManager needs both locks it takes Peers.SyncRoot first
		/// and this one second.
		/// </summary>
		private static readonly object _thisLock = new object();
		private static string _queryString = string.Empty;
		private static readonly cPeerManager _peerManager = new cPeerManager();
		private static DevicePages _currentDevicePage = DevicePages.WEBBOX;

		/// <summary>
		/// Maps each issued session ID to the Environment.TickCount value, in milliseconds, after
		/// which it expires; adding 600000 to the current tick gives ten minutes.
		/// </summary>
		private static readonly Dictionary<string, int> _sessionList = new Dictionary<string, int>();

		/// <summary>
		/// Filled by the QueryString setter and by the property setters below; a lookup of an
		/// absent key returns null, which the getters turn into defaults.
		/// </summary>
		public static Hashtable _queryItems { get; private set; }
		public static Hashtable PostData { get; set; }

		public static int UploadProgressPercent { get; set; }
		public static string UploadStatus { get; set; }
		#endregion
		static cSession()
		{
			PostData = new Hashtable(5);
			_queryItems = new Hashtable(5);
			// no upload yet: the ajax pages translate the status as a text key
			UploadStatus = string.Empty;
		}

		/// <summary>
		/// Returns null when the current query string has no Page parameter.
		/// </summary>
		public static string RequestedEventPage
		{
			get
			{
				return (string)_queryItems["Page"];
			}
			set
			{
				_queryItems["Page"] = value;
			}
		}


		//загенерация Cookies SID  
		public static string GenerateSessionId()
		{
			// The lock serializes ID creation with the validity checks and removals that share
			// _sessionList.
			lock (_thisLock)
			{
				long time = DateTime.Now.ToUniversalTime().ToFileTime();
				uint leasetime = (uint)(time >> 32) + 0x00F4146B;
				byte[] rndbytes = new byte[8];
				new RNGCryptoServiceProvider().GetBytes(rndbytes);
				// The GUID combines the low 32 bits of the UTC file time and two 16-bit slices of
				// leasetime with eight random bytes, so IDs created at the same instant still
				// differ in their random tail.
				Guid session = new Guid((int)time, (short)leasetime, (short)((leasetime | 0x10000000) >> 16), rndbytes);
				var s = session.ToString("D");
				// The new ID is valid for ten minutes from now, and IsValid extends that window
				// each time the ID is presented.
				_sessionList[s] = Environment.TickCount + 600000;
				return s;
			}
		}

		#region device class

		// property: current device key
		public static string CurrentDeviceKey
		{
			set
			{
				_queryItems["DevKey"] = value;
			}

			get
			{
				// Falls back to the WebBox device key when the query carried no DevKey.
				if (_queryItems.ContainsKey("DevKey"))
				{
					return (string)_queryItems["DevKey"];
				} 
				else
				{
					return nWebExchange.PlantControl.WebBoxDevKey;
				}
			}
		}


		// property: current profile class
		public static string CurrentDeviceClass
		{
			set
			{
				_queryItems["DevClass"] = value;
			}

			get
			{
				if (_queryItems.ContainsKey("DevClass"))
				{
					return (string)_queryItems["DevClass"];
				} 
				else
				{
					// default profile class
					return DeviceProfiles.ProfileManager.WebBox.Name;
				}
			}
		}

		// last device class on cyclic pages
		public static DevicePages CurrentDevicePage
		{
			get
			{
				DevicePages page;
				// A DevPage query value takes precedence over anything stored through the setter,
				// because the setter only writes _currentDevicePage.
				if (_queryItems.ContainsKey("DevPage"))
				{
					page = (DevicePages)EnumEx.Parse(typeof(DevicePages), (string)_queryItems["DevPage"]);
				}
				else
				{
					// default device class
					page = _currentDevicePage;
				}
				return page;
			}

			set
			{
				_currentDevicePage = value;
			}
		}
		#endregion
		/// <summary>
		/// Returns the current grouping criterion of the device tree:
		/// - parent-child relationship
		/// - class association
		/// If at some point the user should not provide the grouping
		/// criterion then a default will be returned
		/// </summary>
		public static cTreeDevice.GroupCriteria CurrentGroupCriterion
		{
			get
			{
				cTreeDevice.GroupCriteria criterion;
				string criterionText = (string)_queryItems["group"];

				// Enum.IsDefined matches the exact member name, so an unknown or differently cased
				// group value falls back to PARENT.
				if (criterionText != null && Enum.IsDefined(typeof(cTreeDevice.GroupCriteria), criterionText))
				{
					criterion = (cTreeDevice.GroupCriteria)EnumEx.Parse(typeof(cTreeDevice.GroupCriteria), criterionText);
				}
				else
				{
					criterion = cTreeDevice.GroupCriteria.PARENT;
				}

				return criterion;
			}
		}


		// number of devices to search
		public static int NumDevicesToSearch
		{
			get
			{
				int numDevices = 0;
				try
				{
					// A missing key, or text that Int32.Parse rejects, leaves the count at 0
					// because the exception is swallowed.
					if (PostData.ContainsKey("NumDevicesToSearch"))
					{
						numDevices = Int32.Parse((string)PostData["NumDevicesToSearch"]);
					}
				}
				catch { }
				return numDevices;
			}
		}

		// property: logout flag (events key)
		public static bool Logout
		{
			get
			{
				// A missing Logout key casts to null, which compares unequal to "true", so the
				// flag defaults to false.
				return (string)_queryItems["Logout"] == "true";
			}
			set
			{
				if (value)
				{
					_queryItems["Logout"] = "true";
				}
				else
				{
					_queryItems["Logout"] = "false";
				}
			}
		}


		// property: flag for triggering firmware check (installation key)
		public static bool UpdateDeviceDescriptions
		{
			get
			{
				bool updateDevDesc = false;
				// The comparison ignores case, so True or TRUE also set the flag.
				if (_queryItems.ContainsKey("UpdateDevDesc") && ((string)_queryItems["UpdateDevDesc"]).ToLower() == "true")
				{
					updateDevDesc = true;
				}
				return updateDevDesc;
			}
		}


		#region class
		// property: query string
		public static string QueryString
		{
			get
			{
				return _queryString;
			}

			set
			{
				_queryString = value;

				// Strings of two characters or fewer, including the empty string, clear every
				// query item. Longer strings only add or overwrite keys, so items from earlier
				// requests stay. For example, "a=b" is parsed, while "a" clears the table.
				if (_queryString.Length > 2)
				{
					// parameters
					string[] parameters = _queryString.Split('&');
					foreach (string s in parameters)
					{
						// key and value
						string[] kv = s.Split('=');
						// Each pair is split at '='. A key without one gets an empty value, and
						// only %20 is decoded, so "Page=my%20page" stores "my page".
						_queryItems[kv[0]] = kv.Length > 1 ? kv[1].Replace("%20", " ") : string.Empty; // remove blanks
					}
				} 
				else
				{
					// delete list
					_queryItems.Clear();
				}
			}
		}

		// property: peer manager
		public static cPeerManager PeerManager
		{
			get
			{
				return _peerManager;
			}
		}
		#endregion
		/// <summary>
		/// Must be called with _thisLock held. A known, unexpired ID gets a fresh ten-minute
		/// window, so its expiry slides forward with use; an unknown or expired ID is removed from
		/// the table.
		/// </summary>
		private static bool IsValid(string value)
		{
			bool valid = false;

			if (_sessionList.ContainsKey(value) && _sessionList[value] >= Environment.TickCount)
			{
				_sessionList[value] = Environment.TickCount + 600000;
				valid = true;
			}
			else
			{
				_sessionList.Remove(value);
			}

			return valid;
		}

		/// <summary>
		/// This class provides the peer manager.
		/// Each one could log in.
		/// </summary>
		public class cPeerManager
		{
			public SidState SessionState { get; set; }

			public LOGINSTATE LoginState { get; set; }

			public nSecurity.AccessLevels LoginLevel { get; private set; }

			private string _sessionId = string.Empty;
			public string SessionId
			{
				get
				{
					return _sessionId;
				}

				// Assigning an unknown or expired ID stores an empty string, so a later comparison
				// with a peer's recorded ID fails.
				set
				{
					lock (cSession._thisLock)
					{
						if (IsValid(value))
						{
							_sessionId = value;
						}
						else
						{
							_sessionId = string.Empty;
						}
					}
				}
			}

			/// <summary>
			/// Starts with empty strings and an empty peer table, so PeerList and PeerCount work
			/// before anyone has logged in.
			/// </summary>
			public cPeerManager()
			{
				this.RecentLoggedOutPeer = string.Empty;
				this.PeerToLogOut = string.Empty;
				this.RequestingPeerIP = string.Empty;
				this.Peers = new Hashtable(1);
			}

			/// <summary>
			/// Hashtable containing the peers' ip addresses as key
			/// and the peers as values
			/// </summary>
			public Hashtable Peers { get; private set; }


			/// <summary>
			/// Provide a "string" with all peer ip-addresses for output
			/// </summary>
			public string PeerList
			{
				get
				{
					StringBuilder sb = new StringBuilder(20);
					// The lock keeps Add and Remove from changing the table while it is being
					// enumerated.
					lock (this.Peers.SyncRoot)
					{
						foreach (DictionaryEntry pair in this.Peers)
						{
							sb.Append(pair.Key);
							sb.Append(", ");
						}
					}
					// Trimming drops the trailing separator: peers a and b give "a, b", and no
					// peers give an empty string.
					char[] charsToTrim = new char[] { ',', ' ' };
					return sb.ToString().TrimEnd(charsToTrim);
				}
			}


			public int PeerCount
			{
				get { return this.Peers.Count; }
			}

			/// <summary>
			/// IP address of the peer which requests a login or logout
			/// </summary>
			public string RequestingPeerIP { get; set; }

			/// <summary>
			/// IP address of the peer to log out
			/// </summary>
			public string PeerToLogOut { private get; set; }

			/// <summary>
			/// IP address of the peer which was logged out from the session
			/// </summary>
			public string RecentLoggedOutPeer { private get; set; }

			// adding a new peer
			public void Add(cPeer peer)
			{
				// Hashtable.Add throws on a duplicate IP, and then the timeout handler below is
				// never attached, so a peer must be removed before its IP is added again.
				lock (this.Peers.SyncRoot) this.Peers.Add(peer.IpAddress, peer);

				// provide a time out event from peer
				peer.OnTimeout += new cPeer.timeoutDelegate(this.HandleTimeout);
			}

			// removing an existing peer
			public void Remove(string peerIpAddress)
			{
				// logout peer
				lock (this.Peers.SyncRoot)
				{
					// Terminate stops and disposes the peer's timer before its entry is dropped
					// from the table.
					if (this.Peers.ContainsKey(peerIpAddress))
					{
						((cPeer)this.Peers[peerIpAddress]).Terminate();
						this.Peers.Remove(peerIpAddress);

						// reset session-Id
						if (this.PeerCount == 0)
						{
							// When the last peer leaves, every issued session ID is discarded, so
							// all clients must obtain a new one.
							lock (cSession._thisLock)
							{
								cSession._sessionList.Clear();
							}
						}
					}
				}
				// Runs whether or not the IP was in the peer table.
				lock (cSession._thisLock)
				{
					cSession._sessionList.Remove(peerIpAddress); // remove peer version of SID
				}
			}

			// processing a peer's request of login level
			public bool SetLoginLevel()
			{
				// A peer is accepted only if its IP is known and the current SessionId equals the
				// ID recorded when it logged in. SessionId is already empty for an invalid or
				// expired ID, so such a peer fails here; every failure sets LOCKED and returns
				// false.
				bool peerPresent = false;

				if (this.Peers.ContainsKey(this.RequestingPeerIP))
				{
					// verify peer at current time
					if (cSession.PeerManager.SessionId == ((cPeer)this.Peers[this.RequestingPeerIP]).oldSessionId)
					{
						// peer is in peer list
						cSession.PeerManager.LoginLevel = nSecurity.cSecurity.AccessManager.GetAccessLevel(this.RequestingPeerIP);
						peerPresent = true;
					}
					else
					{
						// peer let his sessionId change (verification by peerIP only), but will be rejected
						cSession.PeerManager.LoginLevel = nSecurity.AccessLevels.LOCKED;
					}
				}
				else
				{
					// peer is not in peer list
					cSession.PeerManager.LoginLevel = nSecurity.AccessLevels.LOCKED;
				}

				return peerPresent;
			}

			/// <summary>
			/// triggers the peer's login-timeout
			/// </summary>
			/// <param name="ipAddress">IP-address of the peer to trigger the login-timeout</param>
			public void TriggerPeer(string ipAddress)
			{
				((cPeer)this.Peers[ipAddress]).TriggerTimer();
			}

			// handling of a peer's logout timeout
			private void HandleTimeout(cPeer peer)
			{
				// Logs the IP out of cWebExchange first, then Remove terminates the peer; this
				// runs on the timer's thread-pool thread.
				cWebExchange.Logout(peer.IpAddress);
				this.Remove(peer.IpAddress);
			}
		}
	}

	#region class
	/// <summary>
	/// Tracks one logged-in client by its IP address and the session ID it logged in with, and runs
	/// a periodic timer that raises OnTimeout when no TriggerTimer call has renewed it within the
	/// lease.
	/// </summary>
	public class cPeer
	{
		// default value of time normally until a peer will be logged out
		public const int DefaultLeaseTime = 600; // in seconds; width of {10 * 60} = {10 min}


		/// <summary>
		/// Delegate to handle a time out event.
		/// </summary>
		/// <param name="peer">In charge peer</param>
		public delegate void timeoutDelegate(cPeer peer);


		/// <summary>
		/// Event which is raised by the peer timer if a timeout occurs.
		/// </summary>
		public event timeoutDelegate OnTimeout;



		/// <summary>
		/// Initializes a peer object to control a particular peer connection.
		/// This is mainly done by providing a time-out mechanism to log out
		/// the peer if no messaging is provided until time-out.
		/// </summary>
		/// <param name="ipAddress">peer's IP address</param>
		/// <param name="sessionId">Sierra session id</param>
		/// <param name="loginTime">login time of peer</param>
		public cPeer(string ipAddress, string sessionId, DateTime loginTime, int leaseTime)
		{
			IpAddress = ipAddress;
			LoginTime = loginTime;
			oldSessionId = sessionId;
			// The lease is given in seconds and stored in milliseconds, so DefaultLeaseTime 600
			// becomes 600000, the same ten minutes a session ID lasts.
			this._leaseTime = leaseTime * 1000;

			// create delegate to stop login timer and raise events
			_timerDelegate = new System.Threading.TimerCallback(LoginTimerCallback);

			// create a time-based event to log out the peer after an idle period
			this._loginTimer = new System.Threading.Timer(
				this._timerDelegate,
				null,
				this._leaseTime,
				this._leaseTime);
		}

		private readonly int _leaseTime;
		private System.Threading.Timer _loginTimer;
		private readonly System.Threading.TimerCallback _timerDelegate;

		/// <summary>
		/// Peer IP address associated to a peer object
		/// </summary>
		public string IpAddress { get; private set; }

		/// <summary>
		/// Peer SID address associated to a peer object
		/// </summary>
		public string oldSessionId { get; private set; }

		/// <summary>
		/// Time when the peer has logged in
		/// </summary>
		public DateTime LoginTime { private get; set; }


		/// <summary>
		/// Renews the timer for not being timed out immediately.
		/// </summary>
		public void TriggerTimer()
		{
			if (this._loginTimer != null)
			{
				// Restarts the countdown with a full lease; after dispose the timer is null and
				// renewals do nothing.
				this._loginTimer.Change(this._leaseTime, this._leaseTime);
			}
		}

		/// <summary>
		/// Stops the login-timer.
		/// 
		/// Please use this command to dispose a peer object.
		/// </summary>
		public void Terminate()
		{
			this.dispose();
		}


		/// <summary>
		/// Handling of the login timeout event.
		/// 
		/// This provides a clean up of the timer object and
		/// forwards the event to the outside by raising an event.
		/// </summary>
		/// <param name="status">timer object status</param>
		private void LoginTimerCallback(object status)
		{
			// raise an event to logout the peer
			if (this.OnTimeout != null)
			{
				// Handlers run before dispose. The manager's handler calls Remove, which
				// terminates this peer, so the dispose below then finds the timer already null.
				this.OnTimeout(this);
			}

			// clean up the peer itself
			this.dispose();
		}

		// disposing the peer by stopping and releasing the timer object
		private void dispose()
		{
			if (this._loginTimer != null)
			{
				// Change(-1, -1) stops further callbacks before Dispose, and setting the field to
				// null makes later calls to dispose and TriggerTimer do nothing.
				this._loginTimer.Change(-1, -1);
				this._loginTimer.Dispose();
				this._loginTimer = null;
			}
		}

	}
	#endregion
}
