using System;
using System.IO;
using System.Collections.Specialized;
using nWebBoxIPC;
using nHardware;
using nWbLogging;

namespace nWbRas
{
	/// <summary>
	/// IPC protocol encoder for calls to class RasManager in library WbRas.
	/// </summary>
	public class RasIPC : ProtocolEncoder
	{
		/// <summary>
		/// Every message this encoder sends is addressed to the RasManager service, and the caller
		/// and the handler must both use this id.
		/// </summary>
		private const WebBoxService serviceId = WebBoxService.RasManager;
		/// <summary>
		/// The protocol id tells this encoder's messages apart from other encoders on the same
		/// transport, so it must stay the same on both sides.
		/// </summary>
		public override ushort ProtocolId { get { return 767; } }

		private static Transceiver _transceiver = null;
		private static MessageEncoder _messageEncoder = null;
		private static RasIPC _protocolEncoder = null;
		private static RasIPC _instance = null;
		/// <summary>
		/// The cache is static and shared by every RasIPC instance, and nothing here clears it, so
		/// a cached value outlives StopService.
		/// </summary>
		private static ListDictionary _cache = new ListDictionary();

		/// <summary>
		/// Gets the object to send IPC messages to RasManager.
		/// </summary>
		public static Transceiver Transceiver
		{ get { return _transceiver; } }

		/// <summary>
		/// Gets the object to send IPC messages to RasManager.
		/// </summary>
		public static MessageEncoder MessageEncoder
		{ get { return _messageEncoder; } }

		/// <summary>
		/// Gets the RasIPC protocol encoder.
		/// </summary>
		public static RasIPC ProtocolEncoder
		{ get { return _protocolEncoder; } }

		/// <summary>
		/// Gets the RasIPC service.
		/// </summary>
		public static RasIPC Instance
		{ get { return _instance; } }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="messageEncoder">The MessageEncoder object to send messages to and receive messages from the service.</param>
		public RasIPC(MessageEncoder messageEncoder) : base(messageEncoder)
		{ }

		/// <summary>
		/// Starts the RasManager service.
		/// </summary>
		public static void StartService()
		{
			// Start only once: a second call while the encoder exists would open a second
			// transceiver for the same service id.
			if (_protocolEncoder == null)
			{
				_transceiver = new Transceiver(serviceId);
				_messageEncoder = new MessageEncoder(_transceiver);
				_protocolEncoder = new RasIPC(_messageEncoder);
				// Logging is registered on the message encoder before Connect, so log traffic can
				// flow as soon as the transceiver is up.
				LoggingIPC.Register(_messageEncoder);
				RasManager.IPCLogging = true;
				_transceiver.Connect();

			}
		}

		/// <summary>
		/// Stops the RasManager service.
		/// </summary>
		public static void StopService()
		{
			if (_protocolEncoder != null)
			{
				// The transceiver is disconnected before the references are dropped; if the fields
				// were cleared first, the open connection could no longer be reached.
				_transceiver.Disconnect();
				_protocolEncoder = null;
				_messageEncoder = null;
				_transceiver = null;
			}
		}

		/// <summary>
		/// Register the caller's service.
		/// </summary>
		/// <param name="messageEncoder">The MessageEncoder object to send messages to the caller's service.</param>
		public static void Register(MessageEncoder messageEncoder)
		{
			// Only the first registered encoder is kept, and later calls are ignored until
			// Unregister clears it.
			if (_instance == null)
			{
				_instance = new RasIPC(messageEncoder);
				RasManager.IPCLogging = true;
			}
		}

		/// <summary>
		/// Unregister the caller's service.
		/// </summary>
		public static void Unregister()
		{
			if (_instance != null)
				_instance = null;
		}


		/// <summary>
		/// Create a new RAS connection without applying settings.
		/// </summary>
		/// <returns>The RAS connection handle.</returns>
		public UInt32 Connect()
		{
			ConnectParam parameter = new ConnectParam();
			// A null reply, from a failed send or an unexpected type, makes the next line throw
			// NullReferenceException rather than return a default.
			ConnectParam result = Send(serviceId, parameter.MethodId, parameter) as ConnectParam;
			return result.__result;
		}
		/// <summary>
		/// Create a new RAS connection without applying settings.
		/// </summary>
		/// <returns>The RAS connection handle.</returns>
		public ConnectParam Connect(ConnectParam p)
		{
			// This server-side overload runs RasClient.Connect in the RasManager process and
			// returns the handle in the same parameter object.
			p.__result = RasClient.Connect();
			return p;
		}

		/// <summary>
		/// Close the connection with the server.
		/// </summary>
		/// <param name="handle">The RAS connection handle.</param>
		public void Disconnect(UInt32 handle)
		{
			DisconnectParam parameter = new DisconnectParam();
			parameter.handle = handle;
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Close the connection with the server.
		/// </summary>
		/// <param name="handle">The RAS connection handle.</param>
		public DisconnectParam Disconnect(DisconnectParam p)
		{
			RasClient.Disconnect(p.handle);
			// Returning null marks a call that has no reply data, and every void handler below
			// does the same.
			return null;
		}

		/// <summary>
		/// Try to keep the connection awake.
		/// </summary>
		public void StayConnected()
		{
			StayConnectedParam parameter = new StayConnectedParam();
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Try to keep the connection awake.
		/// </summary>
		public StayConnectedParam StayConnected(StayConnectedParam p)
		{
			RasClient.StayConnected();
			return null;
		}

		/// <summary>
		/// Basically, close the connection.
		/// </summary>
		public void EndOfDay()
		{
			EndOfDayParam parameter = new EndOfDayParam();
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Basically, close the connection.
		/// </summary>
		public EndOfDayParam EndOfDay(EndOfDayParam p)
		{
			RasClient.EndOfDay();
			return null;
		}

		/// <summary>
		/// Gets a value indicating that the device has no modem and the RAS Manager simulates
		/// the modem Operations. This simulation is useful for software testing purposes.
		/// </summary>
		/// <returns>True if FakeModem, false otherwise.</returns>
		public bool GetFakeModem()
		{
			// The modem flags are cached on the first successful reply because they do not change
			// while the service runs; a failed query caches nothing and returns false.
			if (!_cache.Contains ("FakeModem"))
			{
				GetFakeModemParam parameter = new GetFakeModemParam();
				GetFakeModemParam result = Send(serviceId, parameter.MethodId, parameter) as GetFakeModemParam;
				// Only a real reply is cached, so a failed call is tried again next time instead
				// of pinning false.
				if (result != null)
					_cache["FakeModem"] = result.__result;
				else
					return false;
			}
			return (bool)_cache["FakeModem"];
		}

		/// <summary>
		/// Gets a value indicating that the device has no modem and the RAS Manager simulates
		/// the modem Operations. This simulation is useful for software testing purposes.
		/// </summary>
		/// <returns>True if FakeModem, false otherwise.</returns>
		public GetFakeModemParam GetFakeModem(GetFakeModemParam p)
		{
			p.__result = RasManager.FakeModem;
			return p;
		}

		/// <summary>
		/// Gets a value indicating that the device has no modem and the RAS Manager simulates
		/// the modem Operations. This simulation is useful for software testing purposes.
		/// </summary>
		public bool FakeModem
		{
			get { return GetFakeModem(); }
		}

		/// <summary>
		/// Gets a value indicating that the device has a modem, but it's not required.
		/// If ModemInstalled is false, FakeModem is also false.
		/// </summary>
		/// <returns>True if ModemInstalled, false otherwise.</returns>
		public bool GetModemInstalled()
		{
			// Cached the same way as FakeModem: a reply is stored once, and a failure returns
			// false without caching.
			if (!_cache.Contains ("ModemInstalled"))
			{
				GetModemInstalledParam parameter = new GetModemInstalledParam();
				GetModemInstalledParam result = Send(serviceId, parameter.MethodId, parameter) as GetModemInstalledParam;
				if (result != null)
					_cache["ModemInstalled"] = result.__result;
				else
					return false;
			}
			return (bool)_cache["ModemInstalled"];
		}

		/// <summary>
		/// Gets a value indicating that the device has a modem, but it's not required.
		/// If ModemInstalled is false, FakeModem is also false.
		/// </summary>
		/// <returns>True if ModemInstalled, false otherwise.</returns>
		public GetModemInstalledParam GetModemInstalled(GetModemInstalledParam p)
		{
			p.__result = RasManager.ModemInstalled;
			return p;
		}

		/// <summary>
		/// Gets a value indicating that the device has a modem, but it's not required.
		/// If ModemInstalled is false, FakeModem is also false.
		/// </summary>
		public bool ModemInstalled
		{
			get { return GetModemInstalled(); }
		}

		/// <summary>
		/// Gets a value indicating that the device has a GSM modem.
		/// </summary>
		/// <returns>True if GsmModemInstalled, false otherwise.</returns>
		public bool GetGsmModemInstalled()
		{
			// Cached the same way as FakeModem: a reply is stored once, and a failure returns
			// false without caching.
			if (!_cache.Contains ("GsmModemInstalled"))
			{
				GetGsmModemInstalledParam parameter = new GetGsmModemInstalledParam();
				GetGsmModemInstalledParam result = Send(serviceId, parameter.MethodId, parameter) as GetGsmModemInstalledParam;
				if (result != null)
					_cache["GsmModemInstalled"] = result.__result;
				else
					return false;
			}
			return (bool)_cache["GsmModemInstalled"];
		}

		/// <summary>
		/// Gets a value indicating that the device has a GSM modem.
		/// </summary>
		/// <returns>True if GsmModemInstalled, false otherwise.</returns>
		public GetGsmModemInstalledParam GetGsmModemInstalled(GetGsmModemInstalledParam p)
		{
			p.__result = RasManager.GsmModemInstalled;
			return p;
		}

		/// <summary>
		/// Gets a value indicating that the device has a GSM modem.
		/// </summary>
		public bool GsmModemInstalled
		{
			get { return GetGsmModemInstalled(); }
		}


		/// <summary>
		/// Gets the current connect or disconnect time in milliseconds.
		/// </summary>
		/// <returns>The current timeout.</returns>
		public int GetTimeOut()
		{
			// The timeout, error, state and other live values are never cached, because they
			// change at run time; each read is one round trip.
			GetTimeOutParam parameter = new GetTimeOutParam();
			GetTimeOutParam result = Send(serviceId, parameter.MethodId, parameter) as GetTimeOutParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the current connect or disconnect time in milliseconds.
		/// </summary>
		/// <returns>The current timeout.</returns>
		public GetTimeOutParam GetTimeOut(GetTimeOutParam p)
		{
			p.__result = RasManager.TimeOut;
			return p;
		}

		/// <summary>
		/// Sets the current connect or disconnect time in milliseconds.
		/// </summary>
		/// <param name="v">The current timeout.</param>
		public void SetTimeOut(int v)
		{
			SetTimeOutParam parameter = new SetTimeOutParam();
			parameter.v = v;
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Sets the current connect or disconnect time in milliseconds.
		/// </summary>
		/// <param name="v">The current timeout.</param>
		public SetTimeOutParam SetTimeOut(SetTimeOutParam p)
		{
			// Any range limit on the value, such as the 60000 maximum in the property summary, is
			// left to RasManager.TimeOut; nothing is checked here.
			RasManager.TimeOut = p.v;
			return null;
		}

		/// <summary>
		/// Gets or sets the current connect or disconnect time in milliseconds.
		/// The maximum is 60000.
		/// </summary>
		public int TimeOut
		{
			get { return GetTimeOut(); }
			set { SetTimeOut(value); }
		}


		/// <summary>
		/// Gets the last error detected on the RAS Modem.
		/// </summary>
		/// <returns>The error.</returns>
		public ModemError GetError()
		{
			GetErrorParam parameter = new GetErrorParam();
			GetErrorParam result = Send(serviceId, parameter.MethodId, parameter) as GetErrorParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the last error detected on the RAS Modem.
		/// </summary>
		/// <returns>The error.</returns>
		public GetErrorParam GetError(GetErrorParam p)
		{
			p.__result = RasManager.Error;
			return p;
		}

		/// <summary>
		/// Gets the error detected on the RAS Modem.
		/// </summary>
		public ModemError Error
		{
			get { return GetError(); }
		}


		/// <summary>
		/// Gets the current modem state.
		/// </summary>
		/// <returns>The modem state.</returns>
		public ModemState GetCurrentModemState()
		{
			GetCurrentModemStateParam parameter = new GetCurrentModemStateParam();
			GetCurrentModemStateParam result = Send(serviceId, parameter.MethodId, parameter) as GetCurrentModemStateParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the current modem state.
		/// </summary>
		/// <returns>The modem state.</returns>
		public GetCurrentModemStateParam GetCurrentModemState(GetCurrentModemStateParam p)
		{
			p.__result = RasManager.CurrentModemState;
			return p;
		}

		/// <summary>
		/// Gets the current modem state.
		/// </summary>
		public ModemState CurrentModemState
		{
			get { return GetCurrentModemState(); }
		}

		/// <summary>
		/// Gets a value indicating if the RAS Manager is currently idle. If idle, a new
		/// connection will be made if needed.
		/// </summary>
		/// <returns>True if Idle, false otherwise.</returns>
		public bool GetIdle()
		{
			GetIdleParam parameter = new GetIdleParam();
			GetIdleParam result = Send(serviceId, parameter.MethodId, parameter) as GetIdleParam;
			return result.__result;
		}

		/// <summary>
		/// Gets a value indicating if the RAS Manager is currently idle. If idle, a new
		/// connection will be made if needed.
		/// </summary>
		/// <returns>True if Idle, false otherwise.</returns>
		public GetIdleParam GetIdle(GetIdleParam p)
		{
			p.__result = RasManager.Idle;
			return p;
		}

		/// <summary>
		/// Gets a value indicating if the RAS Manager is currently idle. If idle, a new
		/// connection will be made if needed.
		/// </summary>
		public bool Idle
		{
			get { return GetIdle(); }
		}


		/// <summary>
		/// Gets a bool indicating if there is a RAS dial-up connection.
		/// </summary>
		/// <returns>True if Connected, false otherwise.</returns>
		public bool GetConnected()
		{
			GetConnectedParam parameter = new GetConnectedParam();
			GetConnectedParam result = Send(serviceId, parameter.MethodId, parameter) as GetConnectedParam;
			return result.__result;
		}

		/// <summary>
		/// Gets a bool indicating if there is a RAS dial-up connection.
		/// </summary>
		/// <returns>True if Connected, false otherwise.</returns>
		public GetConnectedParam GetConnected(GetConnectedParam p)
		{
			p.__result = RasManager.Connected;
			return p;
		}

		/// <summary>
		/// Gets a bool indicating if there is a RAS dial-up connection.
		/// </summary>
		public bool Connected
		{
			get { return GetConnected(); }
		}


		/// <summary>
		/// Gets a bool indicating weather the Sim card is pin protected or not.
		/// </summary>
		/// <returns>True if PinRequired, false otherwise.</returns>
		public bool GetPinRequired()
		{
			GetPinRequiredParam parameter = new GetPinRequiredParam();
			GetPinRequiredParam result = Send(serviceId, parameter.MethodId, parameter) as GetPinRequiredParam;
			return result.__result;
		}

		/// <summary>
		/// Gets a bool indicating weather the Sim card is pin protected or not.
		/// </summary>
		/// <returns>True if PinRequired, false otherwise.</returns>
		public GetPinRequiredParam GetPinRequired(GetPinRequiredParam p)
		{
			p.__result = RasManager.PinRequired;
			return p;
		}

		/// <summary>
		/// Gets a bool indicating weather the Sim card is pin protected or not.
		/// </summary>
		public bool PinRequired
		{
			get { return GetPinRequired(); }
		}

		/// <summary>
		/// Field order must match WriteSettings exactly: rasServerEnabled, phoneNumber, user,
		/// password, pin, alwaysOn, apn, then the user count and the pairs.
		/// </summary>
		static ListDictionary ReadSettings (BinaryReader reader)
		{
			ListDictionary settings = new ListDictionary();
			settings["rasServerEnabled"] = reader.ReadBoolean();
			settings["phoneNumber"] = reader.ReadString();
			settings["user"] = reader.ReadString();
			settings["password"] = reader.ReadString();
			settings["pin"] = reader.ReadString();
			settings["alwaysOn"] = reader.ReadBoolean();
			settings["apn"] = reader.ReadString();
			// A count of zero or less leaves no "users" key at all, so a reader must test
			// Contains("users") rather than expect an empty array.
			int count = reader.ReadInt32();
			if (count > 0)
			{
				// Each row is one user as [name-or-key, value]. For example, 2 users give a 2x2
				// array read as four strings in row order.
				string[,] users = new string[count,2];
				for (int i = 0; i < count; i++)
				{
					users[i,0] = reader.ReadString();
					users[i,1] = reader.ReadString();
				}
				settings["users"] = users;
			}
			return settings;
		}

		static void WriteSettings (ListDictionary settings, BinaryWriter writer)
		{
			// A missing key is written as false or an empty string, so the other side always reads
			// a complete record; it cannot tell a missing key from a blank one.
			writer.Write(settings.Contains("rasServerEnabled") ? (bool)settings["rasServerEnabled"] : false);
			writer.Write(settings.Contains("phoneNumber") ? (string)settings["phoneNumber"] : "");
			writer.Write(settings.Contains("user") ? (string)settings["user"] : "");
			writer.Write(settings.Contains("password") ? (string)settings["password"] : "");
			writer.Write(settings.Contains("pin") ? (string)settings["pin"] : "");
			writer.Write(settings.Contains("alwaysOn") ? (bool)settings["alwaysOn"] : false);
			writer.Write(settings.Contains("apn") ? (string)settings["apn"] : "");
			if (settings.Contains("users"))
			{
				string [,] users = (string[,])settings["users"];
				// Length of a [n,2] array is 2n, so halving it gives the row count. For example, 3
				// users give Length 6 and write 3 rows; this holds only while the second dimension
				// is 2.
				writer.Write(users.Length / 2);
				for (int i = 0; i < users.Length / 2; i++)
				{
					writer.Write(users[i,0]);
					writer.Write(users[i,1]);
				}
			}
			else
				writer.Write(0);
		}

		/// <summary>
		/// Configures the RAS Manager using the new set of setting passed
		/// in the parameter settings.
		/// </summary>
		/// <param name="settings">new RAS Manager settings</param>
		public void Configure (ListDictionary settings)
		{
			ConfigureParam parameter = new ConfigureParam();
			parameter.settings = settings;
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Configures the RAS Manager using the new set of setting passed
		/// in the parameter settings.
		/// </summary>
		/// <param name="settings">new RAS Manager settings</param>
		public ConfigureParam Configure(ConfigureParam p)
		{
			RasManager.Configure(p.settings);
			return null;
		}

		/// <summary>
		/// Configures the RAS Manager as in the first Configure but allows the configuration
		/// is made on the background (non interactively)
		/// </summary>
		/// <param name="newSettings">new RAS Manager settings</param>
		/// <param name="inBackground">if the configuration should be made in the background</param>
		public void Configure(ListDictionary newSettings, bool inBackground)
		{
			// This overload uses its own method id, 16, and appends inBackground after the
			// settings block.
			ConfigureParam1 parameter = new ConfigureParam1();
			parameter.newSettings = newSettings;
			parameter.inBackground = inBackground;
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Configures the RAS Manager as in the first Configure but allows the configuration
		/// is made on the background (non interactively)
		/// </summary>
		/// <param name="newSettings">new RAS Manager settings</param>
		/// <param name="inBackground">if the configuration should be made in the background</param>
		public ConfigureParam1 Configure(ConfigureParam1 p)
		{
			// Both Configure overloads end in RasManager.Configure, and the flag alone picks the
			// mode.
			RasManager.Configure(p.newSettings, p.inBackground);
			return null;
		}

		/// <summary>
		/// Abort Dialup operation and drop the request.
		/// </summary>
		public void AbortConnections()
		{
			AbortConnectionsParam parameter = new AbortConnectionsParam();
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Abort Dialup operation and drop the request.
		/// </summary>
		public AbortConnectionsParam AbortConnections(AbortConnectionsParam p)
		{
			RasManager.AbortConnections();
			return null;
		}

		/// <summary>
		/// Accepts an incomming call to the phone optionally connects to the network
		/// if required by the parameters configured in PhoneServer.
		/// </summary>
		public void AcceptConnection()
		{
			AcceptConnectionParam parameter = new AcceptConnectionParam();
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Accepts an incomming call to the phone optionally connects to the network
		/// if required by the parameters configured in PhoneServer.
		/// </summary>
		public AcceptConnectionParam AcceptConnection(AcceptConnectionParam p)
		{
			// This handler goes to RasServer, not RasManager, even though the message still
			// travels on the RasManager service id.
			RasServer.AcceptConnection();
			return null;
		}


		/// <summary>
		/// Gets the current signal strenght.
		/// </summary>
		/// <remarks>It is updated with the signald or on the dialup connection.</remarks>
		/// <returns></returns>
		public int GetSignalStrength()
		{
			GetSignalStrengthParam parameter = new GetSignalStrengthParam();
			GetSignalStrengthParam result = Send(serviceId, parameter.MethodId, parameter) as GetSignalStrengthParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the current signal strenght.
		/// </summary>
		/// <remarks>It is updated with the signald or on the dialup connection.</remarks>
		/// <returns></returns>
		public GetSignalStrengthParam GetSignalStrength(GetSignalStrengthParam p)
		{
			// The signal values come from RasSignalTest, so they are only as fresh as its last
			// measurement; MeasureTime gives that time.
			p.__result = RasSignalTest.SignalStrength;
			return p;
		}

		/// <summary>
		/// Gets the current Signal Strenght.
		/// </summary>
		public int SignalStrength
		{
			get { return GetSignalStrength(); }
		}

		/// <summary>
		/// Gets the operator name to which it is registered.
		/// </summary>
		/// <remarks>It works on a GSM modem.</remarks>
		/// <returns></returns>
		public string GetOperatorName()
		{
			GetOperatorNameParam parameter = new GetOperatorNameParam();
			// The request writes __result too, and a null string cannot be written.
			parameter.__result = "";
			GetOperatorNameParam result = Send(serviceId, parameter.MethodId, parameter) as GetOperatorNameParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the operator name to which it is registered.
		/// </summary>
		/// <remarks>It works on a GSM modem.</remarks>
		/// <returns></returns>
		public GetOperatorNameParam GetOperatorName(GetOperatorNameParam p)
		{
			p.__result = RasSignalTest.OperatorName;
			return p;
		}

		/// <summary>
		/// Gets the operator name to which it is registered.
		/// </summary>
		/// <remarks>It works on a GSM modem.</remarks>
		public string OperatorName
		{
			get { return GetOperatorName(); }
		}

		/// <summary>
		/// Gets the latest signal stregnth mesuare time.
		/// </summary>
		/// <returns></returns>
		public DateTime GetMeasureTime()
		{
			GetMeasureTimeParam parameter = new GetMeasureTimeParam();
			GetMeasureTimeParam result = Send(serviceId, parameter.MethodId, parameter) as GetMeasureTimeParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the latest signal stregnth mesuare time.
		/// </summary>
		/// <returns></returns>
		public GetMeasureTimeParam GetMeasureTime(GetMeasureTimeParam p)
		{
			p.__result = RasSignalTest.MeasureTime;
			return p;
		}

		/// <summary>
		/// Gets the latest signal stregnth mesuare time.
		/// </summary>
		public DateTime MeasureTime
		{
			get { return GetMeasureTime(); }
		}

		/// <summary>
		/// Starts the periodic retrieval of the operator name and signal strength.
		/// It is done every 10 minutes.
		/// </summary>
		/// <returns>It returns true if it is a GSM modem installed, otherwise false.</returns>
		public bool StartSignalTest()
		{
			StartParam parameter = new StartParam();
			StartParam result = Send(serviceId, parameter.MethodId, parameter) as StartParam;
			return result.__result;
		}

		/// <summary>
		/// Starts the periodic retrieval of the operator name and signal strength.
		/// It is done every 10 minutes.
		/// </summary>
		/// <returns>It returns true if it is a GSM modem installed, otherwise false.</returns>
		public StartParam StartSignalTest(StartParam p)
		{
			p.__result = RasSignalTest.Start();
			return p;
		}

		/// <summary>
		/// Gets the signal strength and the operator name and the time it was measured.
		/// </summary>
		/// <remarks> This data update with signal test, or when a call is established.</remarks>
		/// <param name="strength">The output GSM signal strength in a 1-100 scale.</param>
		/// <param name="operatorName">The name of the operator or provider to which we are connected.</param>
		/// <param name="measureTime">The time in which this measurement was done.</param>
		public void GetStrengthAndOperatorname(out int strength, out string operatorName, out DateTime measureTime)
		{
			GetStrengthAndOperatornameParam parameter = new GetStrengthAndOperatornameParam();
			// The out values are placeholders: the request writes them, and only the reply's
			// fields are copied out.
			parameter.strength = 0;
			parameter.operatorName = "";
			parameter.measureTime = DateTime.Now;
			GetStrengthAndOperatornameParam result = Send(serviceId, parameter.MethodId, parameter) as GetStrengthAndOperatornameParam;
			strength = result.strength;
			operatorName = result.operatorName;
			measureTime = result.measureTime;
		}

		/// <summary>
		/// Gets the signal strength and the operator name and the time it was measured.
		/// </summary>
		/// <remarks> This data update with signal test, or when a call is established.</remarks>
		/// <param name="strength">The output GSM signal strength in a 1-100 scale.</param>
		/// <param name="operatorName">The name of the operator or provider to which we are connected.</param>
		/// <param name="measureTime">The time in which this measurement was done.</param>
		public GetStrengthAndOperatornameParam GetStrengthAndOperatorname(GetStrengthAndOperatornameParam p)
		{
			// Fills all three fields in place, so the reply carries a matching strength, operator
			// name and time.
			RasSignalTest.GetStrengthAndOperatorname(out p.strength, out p.operatorName, out p.measureTime);
			return p;
		}

		/// <summary>
		/// Stops the perdiodic check of operator and signal strength.
		/// </summary>
		public void StopSignalTest()
		{
			StopSignalTestParam parameter = new StopSignalTestParam();
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Stops the perdiodic check of operator and signal strength.
		/// </summary>
		public StopSignalTestParam StopSignalTest(StopSignalTestParam p)
		{
			RasSignalTest.Stop();
			return null;
		}

		/// <summary>
		/// Gets the current Sql Rx status.
		/// </summary>
		/// <returns>The current SqlRxStatus status.</returns>
		public RasTest.Status GetCurrentTestStatus()
		{
			GetCurrentStatusParam parameter = new GetCurrentStatusParam();
			GetCurrentStatusParam result = Send(serviceId, parameter.MethodId, parameter) as GetCurrentStatusParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the current Sql Rx status.
		/// </summary>
		/// <returns>The current SqlRxStatus status.</returns>
		public GetCurrentStatusParam GetCurrentTestStatus(GetCurrentStatusParam p)
		{
			p.__result = RasTest.CurrentStatus;
			return p;
		}

		/// <summary>
		/// Gets the current Sql Rx status.
		/// </summary>
		public RasTest.Status CurrentTestStatus
		{
			get { return GetCurrentTestStatus(); }
		}

		/// <summary>
		/// Gets the current state of the SqlRx test.
		/// </summary>
		/// <returns>The current SqlRxState.</returns>
		public RasTest.State GetCurrentTestState()
		{
			GetCurrentStateParam parameter = new GetCurrentStateParam();
			GetCurrentStateParam result = Send(serviceId, parameter.MethodId, parameter) as GetCurrentStateParam;
			return result.__result;
		}

		/// <summary>
		/// Gets the current state of the SqlRx test.
		/// </summary>
		/// <returns>The current SqlRxState.</returns>
		public GetCurrentStateParam GetCurrentTestState(GetCurrentStateParam p)
		{
			p.__result = RasTest.CurrentState;
			return p;
		}

		/// <summary>
		/// Gets the current state of the SqlRx test.
		/// </summary>
		public RasTest.State CurrentTestState
		{
			get { return GetCurrentTestState(); }
		}

		/// <summary>
		/// Starts the SQLRx test and receives data from LAN.
		/// </summary>
		public void StartTest()
		{
			StartTestParam parameter = new StartTestParam();
			Send(serviceId, parameter.MethodId, parameter);
		}

		/// <summary>
		/// Starts the SQLRx test and receives data from LAN.
		/// </summary>
		public StartTestParam StartTest(StartTestParam p)
		{
			RasTest.Start();
			return null;
		}


		#region Parameters
		public class ConnectParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public UInt32 __result;

			public ConnectParam() : base()
			{ methodId = 100; }

			public override void Read()
			{
				__result = _reader.ReadUInt32();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class DisconnectParam : StreamedParameter
		{
			/// <summary>handle</summary>
			public UInt32 handle;

			public DisconnectParam() : base()
			{ methodId = 2; }

			public override void Read()
			{
				handle = _reader.ReadUInt32();
			}
			public override void Write()
			{
				_writer.Write(handle);
			}
		}

		public class StayConnectedParam : StreamedParameter
		{
			public StayConnectedParam() : base()
			{ methodId = 3; }

			public override void Read()
			{
			}
			public override void Write()
			{
			}
		}

		public class EndOfDayParam : StreamedParameter
		{
			public EndOfDayParam() : base()
			{ methodId = 4; }

			public override void Read()
			{
			}
			public override void Write()
			{
			}
		}

		public class GetFakeModemParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public bool __result;

			public GetFakeModemParam() : base()
			{ methodId = 5; }

			public override void Read()
			{
				__result = _reader.ReadBoolean();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class GetModemInstalledParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public bool __result;

			public GetModemInstalledParam() : base()
			{ methodId = 6; }

			public override void Read()
			{
				__result = _reader.ReadBoolean();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class GetGsmModemInstalledParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public bool __result;

			public GetGsmModemInstalledParam() : base()
			{ methodId = 7; }

			public override void Read()
			{
				__result = _reader.ReadBoolean();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class GetTimeOutParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public int __result;

			public GetTimeOutParam() : base()
			{ methodId = 8; }

			public override void Read()
			{
				__result = _reader.ReadInt32();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class SetTimeOutParam : StreamedParameter
		{
			/// <summary>v</summary>
			public int v;

			public SetTimeOutParam() : base()
			{ methodId = 9; }

			public override void Read()
			{
				v = _reader.ReadInt32();
			}
			public override void Write()
			{
				_writer.Write(v);
			}
		}

		public class GetErrorParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public ModemError __result;

			public GetErrorParam() : base()
			{ methodId = 10; }

			public override void Read()
			{
				// The enum is sent as Int32 here, while ModemState and the test enums below are
				// sent as one byte, so their values must fit in 0 to 255.
				__result = (ModemError)_reader.ReadInt32();
			}
			public override void Write()
			{
				_writer.Write((Int32)__result);
			}
		}

		public class GetCurrentModemStateParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public ModemState __result;

			public GetCurrentModemStateParam() : base()
			{ methodId = 11; }

			public override void Read()
			{
				__result = (ModemState)_reader.ReadByte();
			}
			public override void Write()
			{
				_writer.Write((byte)__result);
			}
		}

		public class GetIdleParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public bool __result;

			public GetIdleParam() : base()
			{ methodId = 12; }

			public override void Read()
			{
				__result = _reader.ReadBoolean();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class GetConnectedParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public bool __result;

			public GetConnectedParam() : base()
			{ methodId = 13; }

			public override void Read()
			{
				__result = _reader.ReadBoolean();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class GetPinRequiredParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public bool __result;

			public GetPinRequiredParam() : base()
			{ methodId = 14; }

			public override void Read()
			{
				__result = _reader.ReadBoolean();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class ConfigureParam : StreamedParameter
		{
			/// <summary>settings</summary>
			public ListDictionary	settings;

			public ConfigureParam() : base()
			{ methodId = 15; }

			public override void Read()
			{
				settings = ReadSettings(_reader);
			}
			public override void Write()
			{
				WriteSettings(settings, _writer);
			}
		}

		public class ConfigureParam1 : StreamedParameter
		{
			/// <summary>newSettings</summary>
			public ListDictionary			newSettings;
			/// <summary>inBackground</summary>
			public bool			inBackground;

			public ConfigureParam1() : base()
			{ methodId = 16; }

			public override void Read()
			{
				newSettings = ReadSettings(_reader);
				inBackground = _reader.ReadBoolean();
			}
			public override void Write()
			{
				WriteSettings(newSettings, _writer);
				_writer.Write(inBackground);
			}
		}

		public class AbortConnectionsParam : StreamedParameter
		{
			public AbortConnectionsParam() : base()
			{ methodId = 17; }

			public override void Read()
			{
			}
			public override void Write()
			{
			}
		}

		public class AcceptConnectionParam : StreamedParameter
		{
			public AcceptConnectionParam() : base()
			{ methodId = 18; }

			public override void Read()
			{
			}
			public override void Write()
			{
			}
		}

		public class GetSignalStrengthParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public int __result;

			public GetSignalStrengthParam() : base()
			{ methodId = 19; }

			public override void Read()
			{
				__result = _reader.ReadInt32();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class GetOperatorNameParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public string __result;

			public GetOperatorNameParam() : base()
			{ methodId = 20; }

			public override void Read()
			{
				__result = _reader.ReadString();
			}
			public override void Write()
			{
				// BinaryWriter.Write(string) throws on null, so a null operator name on the
				// service side fails the reply.
				_writer.Write(__result);
			}
		}

		public class GetMeasureTimeParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public DateTime __result;

			public GetMeasureTimeParam() : base()
			{ methodId = 21; }

			public override void Read()
			{
				// DateTime travels as raw ticks. Kind is not kept, so the receiver gets an
				// Unspecified time.
				__result = new DateTime(_reader.ReadInt64());
			}
			public override void Write()
			{
				_writer.Write(__result.Ticks);
			}
		}

		public class StartParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public bool __result;

			public StartParam() : base()
			{ methodId = 22; }

			public override void Read()
			{
				__result = _reader.ReadBoolean();
			}
			public override void Write()
			{
				_writer.Write(__result);
			}
		}

		public class GetStrengthAndOperatornameParam : StreamedParameter
		{
			/// <summary>strength</summary>
			public int strength;
			/// <summary>operatorName</summary>
			public string operatorName;
			/// <summary>measureTime</summary>
			public DateTime measureTime;

			public GetStrengthAndOperatornameParam() : base()
			{ methodId = 23; }

			public override void Read()
			{
				strength = _reader.ReadInt32();
				operatorName = _reader.ReadString();
				measureTime = new DateTime(_reader.ReadInt64());
			}
			public override void Write()
			{
				_writer.Write(strength);
				// As with GetOperatorNameParam, a null operatorName throws when written.
				_writer.Write(operatorName);
				_writer.Write(measureTime.Ticks);
			}
		}

		public class StopSignalTestParam : StreamedParameter
		{
			public StopSignalTestParam() : base()
			{ methodId = 24; }

			public override void Read()
			{
			}
			public override void Write()
			{
			}
		}

		public class GetCurrentStatusParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public RasTest.Status __result;

			public GetCurrentStatusParam() : base()
			{ methodId = 25; }

			public override void Read()
			{
				__result = (RasTest.Status)_reader.ReadByte();
			}
			public override void Write()
			{
				_writer.Write((byte)__result);
			}
		}

		public class GetCurrentStateParam : StreamedParameter
		{
			/// <summary>__result</summary>
			public RasTest.State __result;

			public GetCurrentStateParam() : base()
			{ methodId = 26; }

			public override void Read()
			{
				__result = (RasTest.State)_reader.ReadByte();
			}
			public override void Write()
			{
				_writer.Write((byte)__result);
			}
		}

		public class StartTestParam : StreamedParameter
		{
			public StartTestParam() : base()
			{ methodId = 27; }

			public override void Read()
			{
			}
			public override void Write()
			{
			}
		}

		#endregion
	}
}
