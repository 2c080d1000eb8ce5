/*
 * Builds and holds the box's communication setup: a serial, a USB, a UDP and an auxiliary serial
 * adapter, each with a protocol stack on top. A plant master is bound to one chosen stack, an SSP
 * slave runs on the UDP stack, and a set of IP services (web server, Modbus, JSON-RPC) runs beside
 * them. Start and Refresh both run InitAll, whose configuration steps create each object on the
 * first call and reconfigure it on later calls. A USB plug event rebuilds the USB adapter and
 * rebinds the master. OnMinuteTimer watches the serial or USB adapter, keeps rolling frame-error
 * counts and copies plant values into the static Modbus fields, using MngIpServices, which only
 * exists once InitAll has run.
 */
using System;
using System.Collections;
using System.Threading;
using nWbProtocolStack;
using nRenmenoData;
using nRenmenoData.Slave;
using nRenmenoData.Master;
using static nRenmenoData.Master.Operations;
using nHardware;
using nWbLogging;
using nSSP;
using nWebExchange;
using nWebBox.Config;
using nWebBox.Interfaces.ModBus;
using nWebBox.Interfaces.Json;
using nWebBox.Webserver;
using nWebBox.Diagnostic;
using nDataBase;
using nDataBase.Interface.RenmenoData;
using nWebBox.Configuration;

namespace nWebBox.Communication
{
	/// <summary>
	/// Manages the communication adapters, protocol stacks and IP services.
	/// </summary>
	public class cComManager
	{
		/// <summary>
		/// Signature shared with cMngMaster: its MessageHdl is set to PvComMessage, so master
		/// messages reach EvComMessage with a flag telling whether the output should end the line.
		/// </summary>
		public delegate void ComMessage (bool newLine, string format, params object[] args);

		public event ComMessage EvComMessage;
		/// <summary>
		/// Raises EvComMessage only when a handler is attached; with no subscriber the message is
		/// dropped.
		/// </summary>
		public void PvComMessage (bool newLine, string format, params object[] args)
		{
			if (EvComMessage != null)
				EvComMessage (newLine, format, args);
		}

		/// <summary>
		/// Read again by every Cfg step, so changed settings take effect on the next Refresh or USB
		/// event.
		/// </summary>
		private cConfig Config;
		public cMngMaster MngMaster;
		public cMngSspSlave MngSspSlave;
		public cMngIpServices MngIpServices;
		/// <summary>
		/// Each stack is created together with its adapter in the Cfg steps and stays null until
		/// then; NETCOM_STACK runs over the UDP socket SMAUDP_ADAPTER.
		/// </summary>
		public RenmenoNetStack SMACOM_STACK;
		public RenmenoNetStack USBCOM_STACK;
		public RenmenoNetStack NETCOM_STACK;
		public RenmenoNetStack AUXCOM_STACK;
		public SerAdapter SMACOM_ADAPTER;
		public UsbAdapter USBCOM_ADAPTER;
		public UdpSock SMAUDP_ADAPTER;
		public SerAdapter AUXCOM_ADAPTER;
		private RenmenoNetSlave AUXCOM_SLAVE;
		public RenmenoNetSlave NETCOM_SLAVE;
		private DBIF_SunnyBeam AUXCOM_SBEAMIF;

		/// <summary>
		/// Size of the per-minute ring _frameError; indexes run 0 to 1439, one per minute of the
		/// day.
		/// </summary>
		private const Int32 ArrayLen = 1440;	// 24 hours of minutes

		/// <summary>
		/// Reads the adapter counter directly; gives 0 while no serial adapter has been created.
		/// </summary>
		public int FrameErrCurrent
		{
			get 
			{
				int erg = 0;
				if (SMACOM_ADAPTER != null)
				{
					erg = SMACOM_ADAPTER.frameErrorCnt;
				}
				return erg;
			}
		}
		/// <summary>
		/// Holds the total read from the serial adapter at each minute of the day. A slot is only
		/// overwritten one day later, so just before writing it still holds the reading from the
		/// same minute of the previous day, and 0 if it was never written.
		/// </summary>
		private int[] _frameError = new int[ArrayLen];		// each element represents the minute of the day

		/// <summary>
		/// The four window counts are changed only by OnMinuteTimer on the serial path, through
		/// their backing fields; they stay 0 on the USB and ETHERNET paths.
		/// </summary>
		public int FrameErrLast1M
		{
			get
			{
				return _frameErrLast1M;
			}
			private set
			{
				_frameErrLast1M = value;
			}
		}
		private int _frameErrLast1M = 0;
		public int FrameErrLast15M
		{
			get
			{
				return _frameErrLast15M;
			}
			private set
			{
				_frameErrLast15M = value;
			}
		}
		private int _frameErrLast15M = 0;
		public int FrameErrLast1H
		{
			get
			{
				return _frameErrLast1H;
			}
			private set
			{
				_frameErrLast1H = value;
			}
		}
		private int _frameErrLast1H = 0;
		public int FrameErrLast24H
		{
			get
			{
				return _frameErrLast24H;
			}
			private set
			{
				_frameErrLast24H = value;
			}
		}
		private int _frameErrLast24H = 0;


		/// <summary>
		/// Only stores the configuration and subscribes to USB plug events; no adapter is opened
		/// until Start, Refresh or a USB event runs the Cfg steps.
		/// </summary>
		public cComManager (cConfig hdlConfig)
		{
			// Config handle
			Config = hdlConfig;
			Info.EvInfoUsbChanged += new Info.EvInfo (OnUsbDeviceChanged);
		}

		/// <summary>
		/// Called once a minute; when execTimes is given it receives the elapsed milliseconds under
		/// "OnTimerMinute", measured with Environment.TickCount.
		/// </summary>
		public void OnMinuteTimer (DateTime dt, Hashtable execTimes)
		{
			int start = Environment.TickCount;
			// Same choice as CfgStackPvCom: any value other than "ETHERNET", including an empty
			// one, takes the serial/USB path.
			switch (Config.Get (CfgKey.RenmenoDataMaster_Interface))
			{
				case "SMACOM":
				case "":
				default:
					//Check serial interface for borken pipes
					if (Info.cHwCom.USBCOM_Available==true)
					{
						if (USBCOM_ADAPTER != null)
						{
							if (USBCOM_ADAPTER.CheckState () == false)
							{
								nWebBox.MainClass.ShutDownAndReset ("ComManager", "USBCOM state");
							}
						}					
					}
					else
					{
						if (SMACOM_ADAPTER != null)
						{
							// Worked indexes at 10:00, now = 600: prev1M = 599, prev15M = 585,
							// prev60M = 540. Just after midnight, now = 0, prev1M = (1440 + 0 - 1)
							// % 1440 = 1439, so the ring wraps to the previous day's last minute.
							Int32 total = SMACOM_ADAPTER.ReadFrameErrors ();
							int now = (int)DateTime.Now.TimeOfDay.TotalMinutes;	// count, when the server was up since yesterday midnight
							int prev1M = (ArrayLen + now - 1) % ArrayLen;		// previous minute
							int prev15M = (ArrayLen + now - 15) % ArrayLen;		// minus 15 minutes
							int prev60M = (ArrayLen + now - 60) % ArrayLen;		// minus 60 minutes
							int value = _frameError [now];						// remaining from yesterday same time
							_frameError [now] = total;					// set current count to actual position
							// Adds the growth since the same minute one day back; e.g. stored 40,
							// current total 55 adds 15. Slots never written hold 0, so during the
							// first day the full reading is added.
							_frameErrLast24H += total - value;

							// Each window count is increased by the current total minus the
							// snapshot that many minutes back, e.g. total 55 and a snapshot of 50
							// at prev15M adds 5; the fields are added to each minute, not set.
							value = _frameError [prev1M];
							_frameErrLast1M += total - value;					// add to last 1m
							value = _frameError [prev15M];
							_frameErrLast15M += total - value;					// add to last 15m
							value = _frameError [prev60M];
							_frameErrLast1H += total - value;					// add to last 1h

							// True once per hour at minute 1 (e.g. 10:01, now = 601), and only
							// when the hour count is positive.
							if (now % 60 == 1 && _frameErrLast1H > 0)
							{
								// The event id is FREE_MESSAGE (99999): the text is the whole message.
								cEventLog.Service.Warning (evt.FREE_MESSAGE, string.Format ("{0} frame errors occured", _frameErrLast1H));
							}

							// The state check runs after counting, so this minute's reading is
							// stored even if the box is then reset.
							if (SMACOM_ADAPTER.CheckState () == false)
							{
								nWebBox.MainClass.ShutDownAndReset ("ComManager", "SMACOM state");
							}
						}
					}
					break;
				// No adapter check or frame counting here; only the Modbus refresh below runs.
				case "ETHERNET":
					break;
			}
			// Runs for every interface choice and needs MngIpServices, which InitAll creates.
			MngIpServices.RefreshModBusValues ();
			if (execTimes != null)
				execTimes ["OnTimerMinute"] = Environment.TickCount - start;
		}
		/// <summary>Adapts communication configuration due to changed (by plug & play event) USB informations to the communication components</summary>
		void OnUsbDeviceChanged ()
		{
			// Adapter first, so USBCOM_STACK exists or is reconfigured before CfgStackPvCom picks
			// USB or SMACOM by availability and rebinds the master.
			CfgAdapterUsbCom ();
			CfgStackPvCom ();
		}
		/// <summary>Initializes the USBCOM-Adapter/Setup</summary>
		void CfgAdapterUsbCom ()
		{
			//Allways setup system the same way
			if (Info.cHwCom.USBCOM_Available == true)
			{
				// The USB link uses fixed 1200;8;N;1 settings, whatever RenmenoDataMaster_BaudRate
				// holds.
				string usbSerialType = Info.cHwCom.USBCOM_Type;
				string usbSerialPort = Info.cHwCom.USBCOM_Port;
				string usbSerialCfg = string.Format ("1200;8;N;1");

				// First call builds adapter and stack and opens the adapter; later calls reuse
				// both, apply the current name, port and settings, and open again.
				if (USBCOM_ADAPTER == null)
				{
					USBCOM_ADAPTER = new UsbAdapter (usbSerialType, usbSerialPort, usbSerialCfg);
					USBCOM_STACK = new RenmenoNetStack (USBCOM_ADAPTER);
					USBCOM_STACK.FrameUsed = Config.Get (CfgKey.RenmenoDataMaster_ProtocolFrame);
					USBCOM_ADAPTER.Open ();
				}
				else
				{
					USBCOM_ADAPTER.AdapterName = Info.cHwCom.USBCOM_Type;
					USBCOM_ADAPTER.ChangePort (usbSerialPort);
					USBCOM_ADAPTER.ChangeConfig (usbSerialCfg);
					// The protocol frame is applied again on reconfiguration, as it is when the
					// USB stack is first created.
					USBCOM_STACK.FrameUsed = Config.Get (CfgKey.RenmenoDataMaster_ProtocolFrame);
					USBCOM_ADAPTER.Open ();
				}
				return;
			}
			else
			{
				// On removal only the adapter is aborted; USBCOM_ADAPTER and USBCOM_STACK are
				// kept, so the next plug event takes the reconfigure branch and reopens the same
				// objects.
				if (USBCOM_ADAPTER != null)
					USBCOM_ADAPTER.Abort ();
			}
		}
		/// <summary>Initializes the SMACOM-Adapter/Setup</summary>
		void CfgAdapterRenmenoCom ()
		{
			// Settings string from the configured rate, e.g. 19200 gives "19200;8;N;1".
			string port = Config.Get (CfgKey.RenmenoDataMaster_Port);
			string settings = string.Format ("{0};8;N;1", Config.GetNum (CfgKey.RenmenoDataMaster_BaudRate));

			if (SMACOM_ADAPTER == null)
			{
				SMACOM_ADAPTER = new SerAdapter ("SMACOM", port, settings);
				SMACOM_STACK = new RenmenoNetStack (SMACOM_ADAPTER);
				SMACOM_STACK.FrameUsed = Config.Get (CfgKey.RenmenoDataMaster_ProtocolFrame);
				SMACOM_ADAPTER.Open ();
			}
			else
			{
				// Once the adapter exists, only the settings are changed. A changed
				// RenmenoDataMaster_Port is not applied.
				SMACOM_ADAPTER.ChangeConfig (settings);
				SMACOM_STACK.FrameUsed = Config.Get (CfgKey.RenmenoDataMaster_ProtocolFrame);
			}
		}
		/// <summary>Initializes the SMAUDP-Adapter/Setup</summary>
		void CfgAdapterRenmenoUdp ()
		{
			// Socket and NETCOM_STACK are created once; later calls only rebind to the current LAN
			// IP and subnet mask. No protocol frame is set on this stack.
			if (SMAUDP_ADAPTER == null)
			{
				SMAUDP_ADAPTER = new UdpSock ("RENMENO-NEToUDP", Info.cNetwork.LAN_IP + ";24272");
				SMAUDP_ADAPTER.SubnetMask = cWebExchange.PV_SubnetMask;
				NETCOM_STACK = new RenmenoNetStack (SMAUDP_ADAPTER);
				SMAUDP_ADAPTER.Open ();
			}
			else
			{
				SMAUDP_ADAPTER.ChangeConfig (Info.cNetwork.LAN_IP + ";24272");
				SMAUDP_ADAPTER.SubnetMask = cWebExchange.PV_SubnetMask;
			}
		}
		/// <summary>Sets up the AUX Comport (legacy desaster that has to be fixed)</summary>
		void CfgAdapterAuxCom ()
		{
			// The AUX adapter is only set up when a SbeamComDev entry exists with Type "SBEAMPB";
			// otherwise nothing is touched.
			IComDevices comDevs = cHardware.GetComDevices ();
			if (comDevs [ComDeviceId.SbeamComDev] == null)
				return;
			if (comDevs [ComDeviceId.SbeamComDev].Type != "SBEAMPB")
				return;
			string auxCom = comDevs [ComDeviceId.SbeamComDev].HardwarePort;
			string comset = "1200;8;N;1";
			// Created once; later calls change nothing, even if the hardware port differs.
			if (AUXCOM_ADAPTER == null)
			{
				AUXCOM_ADAPTER = new SerAdapter ("AUXCOM", auxCom, comset);
				AUXCOM_STACK = new RenmenoNetStack (AUXCOM_ADAPTER);
				// The AUX link always uses the RENMENO-NET frame and 1200 baud, whatever the
				// configured master frame.
				AUXCOM_STACK.FrameUsed = "RENMENO-NET";
				AUXCOM_ADAPTER.Open ();
				// A slave is started on the AUX stack, wrapped by the database interface, and only
				// then started with SlaveStart.
				AUXCOM_SLAVE = AUXCOM_STACK.NewSlave ();
				RenmenoDataSlave slave = AUXCOM_SLAVE.StartRenmenoDataSlave ();
				AUXCOM_SBEAMIF = new DBIF_SunnyBeam (slave);
				slave.SlaveStart ();
			}
		}
		/// <summary>Sets up the protocol stack and the master for the PV communication</summary>
		void CfgStackPvCom ()
		{
			//Choosing used wires (stack makes final line selection if multiple adapters of same type)
			RenmenoNetStack pvComStack = null;
			// Picks the stack for the master; with "ETHERNET" the master runs over the UDP stack.
			switch (Config.Get (CfgKey.RenmenoDataMaster_Interface))
			{
				case "SMACOM":
				case "":
				default:
					if (Info.cHwCom.USBCOM_Available == true)
						pvComStack = USBCOM_STACK;
					else
						pvComStack = SMACOM_STACK;
					break;
				case "ETHERNET":
					pvComStack = NETCOM_STACK;
					break;
			}

			//Starting
			if (MngMaster == null)
			{
				// First call creates the master on the chosen stack and routes its messages to
				// PvComMessage; later calls use BindTo, which keeps the current binding when the
				// adapter name is unchanged.
				MngMaster = new cMngMaster (pvComStack);
				MngMaster.MessageHdl = new ComMessage (PvComMessage);
			}
			else
				MngMaster.BindTo (pvComStack);

			//Setting all options
			MngMaster.Devices = (byte)Config.GetNum (CfgKey.RenmenoDataMaster_Devices);
			// Options are applied on every call, including after a rebind, because cMngMaster.Init
			// resets Devices to 0. The values are cast to byte, so a configured 256 becomes 0; the
			// idle time is stored times 60, e.g. 5 becomes 300.
			MngMaster.IdleTimeOnMasterCollision = (byte)Config.GetNum (CfgKey.RenmenoDataMaster_MasterCollisionIdleTime);
			// Each call starts or stops the recorder according to the current setting.
			MngMaster.UseRecorder = Config.GetBool (CfgKey.Export_Data1Recorder);
		}
		/// <summary>Sets up the SSP slave and the IP services on the network stack</summary>
		void CfgStackNetCom ()
		{
			// The SSP slave is created only once on NETCOM_STACK; the IP services are created on
			// the first call and restarted on later ones.
			if (MngSspSlave == null)
			{
				NETCOM_SLAVE = NETCOM_STACK.NewSlave ();
				NETCOM_SLAVE.StartSspSlave ();
				MngSspSlave = new cMngSspSlave (Config, NETCOM_SLAVE.SSP);
			}
			if (MngIpServices == null)
			{
				MngIpServices = new cMngIpServices (Config);
			}
			else
			{
				MngIpServices.ReStart ();
			}
		}
		/// <summary>Initialize adapters and the protocol stacks on top of including the PV MASTER</summary>
		private bool InitAll ()
		{
			// Order matters: all adapters and their stacks must exist before CfgStackPvCom and
			// CfgStackNetCom take them. Always returns true.
			CfgAdapterRenmenoCom ();
			CfgAdapterUsbCom ();
			CfgAdapterRenmenoUdp ();
			CfgAdapterAuxCom ();
			CfgStackPvCom ();
			CfgStackNetCom ();
			return true;
		}

		/// <summary>Starts the communication: </summary>
		/// <returns>true if started communication, false otherwise</returns>
		public bool Start ()
		{
			// Init first, then the IP services and the master are started; the result is always
			// true.
			InitAll ();
			MngIpServices.Start ();
			MngMaster.Start ();
			return true;
		}



		/// <summary>Stops the communication: </summary>
		/// <returns>true if stopped, false otherwise</returns>
		public bool Stop ()
		{
			// Aborts the master and IP services; the adapters stay open. Always returns true.
			MngMaster.Abort ();
			MngIpServices.Abort ();
			return true;
		}

		/// <summary>Refresh the configuration</summary>
		/// <returns>true if done, false otherwise</returns>
		public bool Refresh ()
		{
			// Reconfigures everything in place but starts nothing that was aborted by Stop.
			InitAll ();
			return true;
		}

		/// <summary>Invokes to write out parameter values...</summary>
		public void EvParameterOut ()
		{
			// Forwards to the master, which asks its data layer to write parameter values out.
			MngMaster.ForceSetParameter ();
		}

		/// <summary>
		/// class to control/interface the communication critical servers like http, modbus, json, ..
		/// </summary>
		public class cMngIpServices
		{
			/// <summary>
			/// LAN IP seen at construction or the last ReStart; ReStart rebuilds the UDP Modbus and
			/// JSON sockets only when it differs.
			/// </summary>
			string lanIP = string.Empty;

			const int JsonPort = 34268;
			private cConfig config;
			public cWebServer WebServer;
			private cModBus ModBusClientUdpRENMENO;
			private cModBus ModBusClientUdpPublic;
			private cRealModBus RealModBusServer;
			private bool ModBusUse;
			private int ModBusPort;
			private UdpSock JsonUdpSocket;
			private AdapterInterface JsonAdapterIF;
			private JsonRPC JsonClientUdp;

			/// <summary>
			/// Creates all services; the JSON socket is created closed and is only opened by Start
			/// or by ReStart after an IP change.
			/// </summary>
			public cMngIpServices (cConfig Config)
			{
				lanIP = Info.cNetwork.LAN_IP;		// save actual ip
				config = Config;
				WebServer = new cWebServer (System.Net.IPAddress.Any.ToString (), (int)config.GetNum (CfgKey.NetworkSettings_WebserverPort));		// bint to all possible IPs on the box, to avoid stop the webserver on an IP change
				ModBusClientUdpRENMENO = new cModBus (PROTOCOLS.UDP, 502, COMSUMERS.RENMENO);				// old school ModBus standard paket
				ModBusUse = config.GetBool (CfgKey.NetworkSettings_ModbusUsage);
				ModBusPort = (int)config.GetNum (CfgKey.NetworkSettings_ModbusPort);
				RealModBusServer = new cRealModBus (ModBusPort, ModBusUse, DISPLAYUSAGE.WITHOUT_DISPLAY);
				ModBusClientUdpPublic = new cModBus (PROTOCOLS.UDP, 34266, COMSUMERS.PUBLIC);
				JsonUdpSocket = new UdpSock ("JSON_RPC", JsonPort, JsonPort);
				JsonAdapterIF = new AdapterInterface (JsonUdpSocket);
				JsonClientUdp = new JsonRPC (JsonAdapterIF);
			}

			/// <summary>
			/// Each service is null-checked, so Abort can run on a partly built set.
			/// </summary>
			public void Abort ()
			{
				if (WebServer != null) WebServer.Terminate ();
				if (ModBusClientUdpRENMENO != null) ModBusClientUdpRENMENO.Abort ();
				if (ModBusClientUdpPublic != null) ModBusClientUdpPublic.Abort ();
				if (JsonUdpSocket != null)
				{
					JsonUdpSocket.Abort ();
				}
				if (RealModBusServer != null) RealModBusServer.Abort ();
			}

			/// <summary>
			/// Only the web server and JSON socket are started here; the Modbus objects get no
			/// separate start call.
			/// </summary>
			public void Start ()
			{
				if (WebServer != null) WebServer.Start();
				if (JsonUdpSocket != null) JsonUdpSocket.Open();
			}

			/// <summary>
			/// Three independent steps: the web server always restarts with the current port; the
			/// Modbus server is rebuilt only when usage or port changed (e.g. port 502 to 503); the
			/// UDP services are rebuilt only when the LAN IP changed.
			/// </summary>
			public void ReStart ()
			{
				if (WebServer != null) WebServer.Restart (System.Net.IPAddress.Any.ToString (), (int)config.GetNum (CfgKey.NetworkSettings_WebserverPort));		// bint to all possible IPs on the box, to avoid stop the webserver on an IP change
				if (ModBusUse != config.GetBool (CfgKey.NetworkSettings_ModbusUsage) || ModBusPort != (int)config.GetNum (CfgKey.NetworkSettings_ModbusPort))
				{
					ModBusPort = (int)config.GetNum (CfgKey.NetworkSettings_ModbusPort);
					ModBusUse = config.GetBool (CfgKey.NetworkSettings_ModbusUsage);
					if (RealModBusServer != null)
						RealModBusServer.Abort ();
					RealModBusServer = new cRealModBus (ModBusPort, ModBusUse, DISPLAYUSAGE.WITHOUT_DISPLAY);
				}
				if (lanIP == Info.cNetwork.LAN_IP)
					return;

				lanIP = Info.cNetwork.LAN_IP;
				if (ModBusClientUdpRENMENO != null)
				{
					ModBusClientUdpRENMENO.Abort ();
					ModBusClientUdpRENMENO = new cModBus (PROTOCOLS.UDP, 502, COMSUMERS.RENMENO);		// old school ModBus standard paket
				}
				if (ModBusClientUdpPublic != null)
				{
					ModBusClientUdpPublic.Abort ();
					ModBusClientUdpPublic = new cModBus (PROTOCOLS.UDP, 34266, COMSUMERS.PUBLIC);
				}
				// The JSON chain is rebuilt in the constructor's order and opened at once, since
				// Start is not called again for it.
				if (JsonUdpSocket != null)
				{
					JsonUdpSocket.Abort ();
					JsonUdpSocket = new UdpSock ("JSON_RPC", JsonPort, JsonPort);
					JsonAdapterIF = new AdapterInterface (JsonUdpSocket);
					JsonClientUdp = new JsonRPC (JsonAdapterIF);
					JsonUdpSocket.Open ();
				}
			}

			public void RealModBusDeviceGoesOffine (string devKey)
			{
				if (RealModBusServer != null)
					RealModBusServer.DeviceGoesOffline (devKey);
			}

			public void RealModBusDeviceComesOnline (string DevKey)
			{
				if (RealModBusServer != null)
					RealModBusServer.DeviceComesOnline (DevKey);
			}

			/// <summary>
			/// Returns true whenever the Modbus server exists, not whether data actually changed.
			/// </summary>
			public bool RealModBusDeviceDataChanged (string DevKey)
			{
				bool dataChanged = false;
				if (RealModBusServer != null)
				{
					RealModBusServer.DeviceDataChanged (DevKey);
					dataChanged = true;
				}
				return dataChanged;
			}

			public void RealModBusReInitGateway ()
			{
				if (RealModBusServer != null)
					RealModBusServer.ReInitGateway ();
			}

			/// <summary>
			/// lock(this) keeps concurrent callers from writing the static Modbus fields at the
			/// same time; the empty catch swallows any failure, which can leave the fields partly
			/// updated.
			/// </summary>
			public void RefreshModBusValues ()
			{
				lock (this)
				{
					try
					{
						cModBus.CurrentPower = cDataBase.PlantPower;
						cModBus.DailyYield = cDataBase.PlantEnergyToday;
						cModBus.TotalYield = cDataBase.PlantEnergyTotal;
						cModBus.TimestampUTC = cTime.GetUTCFromLocalTime (DateTime.Now);

						cDataBase.cDeviceInfo sensBox = null;
						cDataBase.cDeviceInfo island = null;
						cDataBase.cDeviceInfo meter = null;
						string[] devKeys = cDataBase.DeviceKeys ();
						// For each family the device with the lowest serial number is kept; e.g.
						// sensors with serials 300 and then 200 leave 200. An equal serial
						// replaces the earlier pick.
						foreach (string devKey in devKeys)
						{
							cDataBase.cDeviceInfo dev = new cDataBase.cDeviceInfo (devKey);
							switch (dev.Profile.Family)
							{
								case "SENSOR":
									if ((sensBox != null) && (sensBox.ulSerialNo < dev.ulSerialNo))
										continue;
									sensBox = new cDataBase.cDeviceInfo (devKey);
									break;
								case "SI_INVERTER":
									if ((island != null) && (island.ulSerialNo < dev.ulSerialNo))
										continue;
									island = new cDataBase.cDeviceInfo (devKey);
									break;
								case "SENSOR_COUNTER":
									if ((meter == null) || (meter.ulSerialNo >= dev.ulSerialNo))
										meter = new cDataBase.cDeviceInfo (devKey);
									break;
								default:
									break;
							}
						}
						if (sensBox != null)
						{
							// temp is set to 0 before each read so one channel's value is never
							// carried into the next field.
							decimal temp = 0;
							cDataBase.GetValue (DatType.Prv, sensBox.Key, "IntSolIrr", ref temp);
							cModBus.SBOX_GIint = temp;
							temp = 0;
							cDataBase.GetValue (DatType.Prv, sensBox.Key, "ExlSolIrr", ref temp);
							cModBus.SBOX_GIext = temp;
							temp = 0;
							cDataBase.GetValue (DatType.Prv, sensBox.Key, "TmpMdul C", ref temp);
							cModBus.SBOX_TmpMdul = temp;
							temp = 0;
							cDataBase.GetValue (DatType.Prv, sensBox.Key, "TmpAmb C", ref temp);
							cModBus.SBOX_TmpAmb = temp;
							temp = 0;
							cDataBase.GetValue (DatType.Prv, sensBox.Key, "WindVel m/s", ref temp);
							cModBus.SBOX_Vwind = temp;
						}
						else
						{
							// Without such a device the fields are zeroed rather than left at an
							// earlier value.
							cModBus.SBOX_GIint = 0;
							cModBus.SBOX_GIext = 0;
							cModBus.SBOX_TmpMdul = 0;
							cModBus.SBOX_TmpAmb = 0;
							cModBus.SBOX_Vwind = 0;
						}
						if (meter != null)
						{
							decimal temp = 0;
							cDataBase.GetValue (DatType.Prv, meter.Key, "m_S0 kWh", ref temp);
							cModBus.S0_Cnt = temp;
						}
						else
						{
							cModBus.S0_Cnt = 0;
						}
						if (island != null)
						{
							decimal temp = 0;
							// The channel name is looked up by meta data on the device rather than
							// given as a fixed name.
							cDataBase.GetValue (DatType.Prv, island.Key, island.GetChNameByMeta ("TODO|Soc"), ref temp);
							cModBus.SI_Soc = temp;
						}
						else
						{
							cModBus.SI_Soc = 0;
						}
					}
					catch
					{}
				}
			}
		}

		/// <summary>
		/// class to control the Master inside the protocol stack
		/// </summary>
		public class cMngMaster
		{
			/// <summary>
			/// Master, recorder and database interface are created by Init and replaced when BindTo
			/// moves to another stack.
			/// </summary>
			private RenmenoNetStack PLANT_STACK;
			private RenmenoNetMaster PLANT_MASTER;
			private Recorder PLANT_RECORDER;
			private nDataBase.Interface.RenmenoData.DBIF_RenmenoData PLANT_MASTER_DBIF;

			public cComManager.ComMessage MessageHdl;
			private int lastActivity = Environment.TickCount;
			public cMngMaster (RenmenoNetStack myStack)
			{
				PLANT_STACK = myStack;
				Init ();
			}

			/// <summary>
			/// Compares adapter names only; a different name tears the old master down with Remove
			/// before Init builds one on the new stack.
			/// </summary>
			public void BindTo (RenmenoNetStack newStack)
			{
				if (PLANT_STACK.AdapterName == newStack.AdapterName)
					return;
				Remove ();
				PLANT_STACK = newStack;
				Init ();
			}

			/// <summary>
			/// The removals use new delegates of the same target and method as in Init, which C#
			/// treats as equal, so the handlers added there are detached.
			/// </summary>
			public void Remove ()
			{
				PLANT_MASTER.Abort ();
				PLANT_MASTER.ResetAll ();
				PLANT_MASTER.RenmenoData.EvComMessage -= new RenmenoDataMaster.ComMessage(this.ComMessage);
				PLANT_MASTER.RenmenoData.EvRxActivity -= new RenmenoNetStack.Signal(OnActivity);
				PLANT_MASTER_DBIF.Abort ();
			}

			public void Init ()
			{
				// Order: start the master, wrap its data layer in the database interface, reset
				// Devices to 0, attach handlers, start the master, then the recorder and both
				// broadcast updates. AutoGetBin is read from MainClass.Config, not from the
				// cConfig passed to cComManager.
				PLANT_MASTER = PLANT_STACK.StartMaster ();
				PLANT_MASTER_DBIF = new nDataBase.Interface.RenmenoData.DBIF_RenmenoData (PLANT_MASTER.StartRenmenoData ());
				ActiveAlarming.InitData ();
				PLANT_MASTER.RenmenoData.Devices = 0;
				PLANT_MASTER.RenmenoData.EvComMessage += new RenmenoDataMaster.ComMessage(this.ComMessage);
				PLANT_MASTER.RenmenoData.EvRxActivity += new RenmenoNetStack.Signal (OnActivity);

				PLANT_MASTER.Start ();
				PLANT_RECORDER = PLANT_MASTER.StartRecorder ();
				PLANT_MASTER.StartBU ();
				PLANT_MASTER.StartBU2 ();

				PLANT_MASTER.RenmenoData.AutoGetBin = MainClass.Config.GetBool (CfgKey.Bin2Log_Usage);
			}

			public void OnActivity ()
			{
				lastActivity = Environment.TickCount;
				// Each receive activity records the tick count and restarts the network LED blink.
				MainClass.LEDS[LedId.SMANET].Blink (LedState.ON, 200, LedState.OFF, 60000, 1);
			}

			/// <summary>
			/// Messages listed first are dropped; recording messages switch the network LED;
			/// detection messages are sent with newLine false so their output continues on the same
			/// line.
			/// </summary>
			public void ComMessage (msg msg, params object [] args)
			{
				bool newLine = true;
				string sMsg;
				switch (msg)
				{
					// handled internally
					case nRenmenoData.msg.DataOut:
					case nRenmenoData.msg.LineTuningEnd:
					case nRenmenoData.msg.LineTuningStart:
					case nRenmenoData.msg.SetChannel:
					case nRenmenoData.msg.SetTimer:
						return;

					case nRenmenoData.msg.DataRecorded:
						nWebBox.MainClass.LEDS [LedId.SMANET].State = LedState.DOWNLOAD;
						break;
					case nRenmenoData.msg.DataRecordedEnd:
						nWebBox.MainClass.LEDS [LedId.SMANET].State = LedState.ON;
						break;
					case msg.Detect:
					case msg.DetectDeviceAdd:
					case msg.DetectDone:
						newLine = false;
						break;
					case msg.BinStart:
						break;
					case msg.BinDone:
						break;
					case msg.BinFail:
						break;
					case msg.BinAbortBegin:
						break;
					default:
						break;
				}
				// The message's enum name is passed as the format string together with the
				// original args.
				sMsg = msg.ToString ();
				if (MessageHdl != null)
					MessageHdl (newLine, sMsg, args);
			}

			#region Interface to protocol stack
			public byte Devices
			{
				get
				{
					return PLANT_MASTER.RenmenoData.Devices;
				}
				set
				{
					PLANT_MASTER.RenmenoData.Devices = value;
				}
			}
			public bool UseRecorder
			{
				set
				{
					if (value)
					{
						PLANT_RECORDER.SetRecordHandler (nWebBox.Export.Data1Recorder.WriteData);
						PLANT_RECORDER.Start ();
					}
					else
					{
						PLANT_RECORDER.Stop ();
						PLANT_RECORDER.SetRecordHandler (null);
					}
				}
			}
			/// <summary>
			/// The data layer holds 60 times the stored value: setting 5 stores 300, and the getter
			/// returns 300 / 60 = 5.
			/// </summary>
			public byte IdleTimeOnMasterCollision
			{
				get
				{
					return (byte)(PLANT_MASTER.RenmenoData.IdleTimeOnMasterCollision / 60);
				}
				set
				{
					PLANT_MASTER.RenmenoData.IdleTimeOnMasterCollision = 60 * value;
				}
			}

			public void ForceDetection ()
			{
				PLANT_MASTER.RenmenoData.ForceDetection ();
			}

			public void SetFavoriteDevice (string DevKey)
			{
				PLANT_MASTER.RenmenoData.FavoriteDevice = DevKey;
			}

			public bool GetBinActivity ()
			{
				return PLANT_MASTER.RenmenoData.GetBinActivity ();
			}

			public bool TestActivity(string devKey, BinDataPollDevice.Cmd cmd, ref int progress, ref int status)
			{
				return PLANT_MASTER.RenmenoData.TestActivity (devKey, cmd, ref progress, ref status);
			}

			public void GetBinStatus(ref string devKey, ref string status, ref int progress)
			{
				PLANT_MASTER.RenmenoData.GetBinStatus (ref devKey, ref status, ref progress);
			}

			public bool BinAbort ()
			{
				return PLANT_MASTER.RenmenoData.BinAbort ();
			}

			public bool WaitForReady ()
			{
				return PLANT_MASTER.RenmenoData.WaitForReady ();
			}

			public bool GetBinInfoList (string devKey)
			{
				return PLANT_MASTER.RenmenoData.GetBinInfoList (devKey);
			}

			public bool GetBinData (string devKey, byte index, int start, int size)
			{
				return PLANT_MASTER.RenmenoData.GetBinData (devKey, index, start, size);
			}

			public bool SetBinData (string devKey, byte index, int start, int size, byte[] data)
			{
				return PLANT_MASTER.RenmenoData.SetBinData (devKey, index, start, size, data);
			}

			public void SetAutoGetBinData (bool value)
			{
				PLANT_MASTER.RenmenoData.AutoGetBin = value;
			}

			public int RequestErrBinData ()
			{
				return PLANT_MASTER.RenmenoData.BinRequestErr ();
			}

			public int RequestEvtBinData ()
			{
				return PLANT_MASTER.RenmenoData.BinRequestEvt ();
			}

			public void GetBinStatus(ref string devKey, ref byte index, ref bool idle)
			{
				PLANT_MASTER.RenmenoData.GetBinStatus (ref devKey, ref index, ref idle);
			}

			public bool ActiveDetection
			{
				get
				{
					return PLANT_MASTER.RenmenoData.IsDetectionRunning;
				}
			}

			/// <summary>Invokes to write out parameter values...</summary>
			public void ForceSetParameter ()
			{
				PLANT_MASTER.RenmenoData.ForceSetParameter ();
			}
			/// <summary>Invokes to write out limit values...</summary>
			public void ForceSetLimits ()
			{
				PLANT_MASTER.RenmenoData.ForceSetLimits ();
			}
			/// <summary>
			/// True while the data layer has not yet finished writing the forced parameters.
			/// </summary>
			public bool ActiveParamSetting
			{
				get
				{
					return !PLANT_MASTER.RenmenoData.ForceSetParameterDone;
				}
			}

			public nWbProtocolStack.Protocols.BroadcastUpdate.BU BU
			{
				get { return PLANT_MASTER.BU; }
			}

			public nWbProtocolStack.Protocols.BroadcastUpdate.BU2 BU2
			{
				get { return PLANT_MASTER.BU2; }
			}

			#region Start/stop all master activities
			/// <summary>
			/// Starts the master; RefreshConfig currently has no body, so nothing else happens.
			/// </summary>
			public void Start ()
			{
				PLANT_MASTER.Start ();
				RefreshConfig ();
			}

			public void Stop ()
			{
				PLANT_MASTER.Pause ();
			}

			public void Abort ()
			{
				PLANT_MASTER.Abort ();
			}

			/// <summary>
			/// Pairs with Stop: Stop pauses the master, ReStart continues it.
			/// </summary>
			public void ReStart ()
			{
				RefreshConfig ();
				PLANT_MASTER.Continue ();
			}

			public void ResetAllData ()
			{
				PLANT_MASTER.ResetAll ();
			}
			#endregion
			#region Interface to webbox database stack - device_0 configuration data
			/// <summary>Refresh all values that reside inside the device_0 configuration area that are made known to the user, probably by the frontend with properties</summary>
			public void RefreshConfig ()
			{
			}
			#endregion
			
			#endregion
		}
		/// <summary>
		/// class to control the StandardSlavePort and SecondarySlavePort for Sunny Smart Protocol on Ethernet/TCPIP/UDP
		/// </summary>
		public class cMngSspSlave
		{
			/// <summary>
			/// Protocol id for the secure port registered in InitSsp4Susy.
			/// </summary>
			const ushort PROTOCOL_SUSY_20 = 0x4045;
			private cConfig Config;
			private SspSlave mySspSlave;

			/// <summary>
			/// The slave gets the box's identity before the secure port is added.
			/// </summary>
			public cMngSspSlave (cConfig HdlConfig, SspSlave HdlSspSlave)
			{
				Config = HdlConfig;
				mySspSlave = HdlSspSlave;
				mySspSlave.SetDeviceInfo (Info.cWebBox.MAC, Info.cWebBox.HW_DeviceType, Info.cWebBox.HW_SerialNo, Info.cWebBox.HW_Version, (uint)new nWbHardware.Configuration.RENMENOVersion (Info.cWebBox.APP_Version).ToBCD (),nHardware.cHardware.SUSyId);
				InitSsp4Susy ();
			}

			/// <summary>
			/// Static so the one-shot timer stays referenced until it fires; an unreferenced
			/// System.Threading.Timer can be collected.
			/// </summary>
			static Timer t_restart;
			void RestartCallback (object state)
			{
				SystemUpdate.Switch2UpdateMode ("SUSY", MainClass.Config);
			}
			/// <summary>Ssp4SusyCallBack to switch the system into update mode for SUSy</summary>
			/// <param name="SusySecPort">Handle for SUSyPort</param>
			public void Ssp4SusyCallBack (SspSlave.SecPort SusySecPort)
			{
				// Logs the port state, then schedules the switch to update mode once, 1000 ms
				// later (period Infinite), on a thread-pool thread, so this callback returns
				// first.
				Console.WriteLine ("\nSTATE " + SusySecPort.State.ToString ());
				TimerCallback callback = new TimerCallback(RestartCallback);
				t_restart = new Timer (callback, null, 1000, Timeout.Infinite);
			}

			/// <summary>Init ssp4susy</summary>
			public void InitSsp4Susy ()
			{
				// The password is read on every call, so RefreshConfig, which calls this again,
				// registers a port with the current password.
				string InstallerPassword = Config.Get (CfgKey.Security_InstallerPassword);

				// The port uses MD5 with the installer password and calls Ssp4SusyCallBack when
				// triggered.
				SspSlave.SecPort susyPort = new SspSlave.SecPort (PROTOCOL_SUSY_20, 0x01, SspSlave.SecPort.EncryAlg.MD5, InstallerPassword, 30000, new SspSlave.SecPortCallBack (Ssp4SusyCallBack));
				mySspSlave.AddSecPort (susyPort);
			}

			public void RefreshConfig ()
			{
				InitSsp4Susy ();
			}
		}

	}
}
