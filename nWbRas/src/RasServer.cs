/*
 * Controls a dial-in RAS server on a modem through native start, stop and user functions and
 * through RasIOControl. Init takes a settings dictionary, stores the modem and the enabled flag,
 * and registers users, then in a finally block calls Start or Stop. Start and Stop lock on the
 * stored modem, check its state, and confirm the outcome by reading the server's Enable registry
 * value. AcceptConnection runs a worker thread that waits, then checks the modem's IP address. The
 * worker moves the modem between Idle and ServerInUse, and restarts or reinitialises the server
 * when a dial-in ends.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Specialized;
using System.Net;
using nHardware;
using Microsoft.Win32;
using nWbLogging;
using System.IO.Ports;

namespace nWbRas
{
	public class RasServer
	{
        const string RasApiDll = "coredll.dll";

        const string RASDT_Direct = "direct";
        /// <summary>
        /// Device name passed to every native start and stop call in this class.
        /// </summary>
        const string DEFAULT_DEVICE_NAME = "Hayes Compatible on COM1:";
        const string RASDT_Modem = "modem";
        /// <summary>
        /// Registry key whose Enable value IsRunning reads to decide whether the server is up.
        /// </summary>
        const string REGISTRY_PATH = @"\Comm\ppp\Server\Parms";
        const string LOG_MODULE = "RasServer";

        /// <summary>
        /// Modem stored by Init, and the object Init, Start and Stop lock on. Start returns NoModem
        /// while it is null. Stop still issues the native stop without it.
        /// </summary>
        private static IModem _mdm = null;
        /// <summary>
        /// Copied from the rasServerEnabled setting by Init. Init picks Start or Stop from it, and
        /// Start does nothing while it is false.
        /// </summary>
        private static bool _isEnabled = false;
        /// <summary>
        /// One-shot flag read by the worker thread when a dial-in ends: if set, it is cleared and
        /// RasManager.Init runs instead of a plain server stop and start.
        /// </summary>
        private static bool _initOnDisconnect = false;
        public static bool InitOnDisconnect
        {
            get { return _initOnDisconnect; }
            set { _initOnDisconnect = value; }
        }

        /// <summary>
        /// The native two-string Start and Stop take a device name and type. They are separate
        /// overloads from the parameterless managed Start and Stop below.
        /// </summary>
        [DllImport("WbCeTools.dll", EntryPoint = "WBRasServerStart", SetLastError = true)]
        private static extern void Start(string deviceName, string deviceType);

        [DllImport("WbCeTools.dll", EntryPoint = "WBRasServerStop", SetLastError = true)]
        private static extern void Stop(string deviceName, string deviceType);

        [DllImport("WbCeTools.dll", EntryPoint = "WBRasServerConfig", SetLastError = true)]
        private static extern void Config(string deviceName, string deviceType, uint baud, uint timeout, uint options);

        [DllImport("WbCeTools.dll", EntryPoint = "WBRasAddUser", SetLastError = true)]
        private static extern void AddUser(string user, string pwd);

        [DllImport("WbCeTools.dll", EntryPoint = "WBRasRemoveUser", SetLastError = true)]
        private static extern void RemoveUser(string user);

        /// <summary>
        /// Both buffers are passed by reference as the fixed-size struct below, so one struct type
        /// serves for input and output.
        /// </summary>
        [DllImport(RasApiDll, EntryPoint = "RasIOControl", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint RasIOControl(int handleRasConn, int dwCode, ref RasCntlServerStatus pBufIn, int dwLenIn, ref RasCntlServerStatus pBufOut, int dwLenOut, ref int pdwActualOut);
        /// <summary>
        /// Size = 1024 makes the marshalled struct 1024 bytes whatever its fields add up to.
        /// Marshal.SizeOf therefore reports 1024, and the fields sit in declared order at its
        /// start.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, Size = 1024)]
        struct RasCntlServerStatus
        {
            public int bEnable;

            public UInt32 bmFlags;

            public int bUseDhcpAddresses;

            public uint dwStaticIpAddrStart;

            public UInt32 dwStaticIpAddrCount;

            public UInt32 bmAuthenticationMethods;

            public UInt32 dwNumLines;

        }

        /// <summary>
        /// AcceptConnection starts a new worker only while this is null, and the worker sets it
        /// back to null in its finally block.
        /// </summary>
        static Thread _acceptConnectionThread = null;

        /// <summary>
        /// All members are static; the private constructor keeps the class from being instantiated.
        /// </summary>
        private RasServer()
        {

        }

        /// <summary>
        /// Acts only when the modem is Idle or already ServerInUse, so both a connect and a
        /// disconnect can be tracked; other states are logged and ignored. A call that arrives
        /// while a worker is still running is dropped, not queued.
        /// </summary>
        public static void AcceptConnection()
        {
            ModemState state = RasManager.CurrentModemState;
            if (state == ModemState.Idle || state == ModemState.ServerInUse)
            {
                RasManager.DebugMsg("RasServer.AcceptConnection", "Accepting RAS server connection");
                if (_acceptConnectionThread == null)
                {
                    _acceptConnectionThread = new Thread(new ThreadStart(AcceptConnectionThread));
                    _acceptConnectionThread.Start();
                }
            }
            else
            {
                RasManager.DebugMsg("RasServer.AcceptConnection", string.Format("Ignoring IP change due to incorrect modem state: {0}", state));
            }
        }

        /// <summary>
        /// Device type passed to the native start and stop calls; nothing here assigns it anything
        /// but the modem type.
        /// </summary>
        static string RASDT = RasServer.RASDT_Modem;

        /// <summary>
        /// True only on WebBox hardware when the Enable value under REGISTRY_PATH is 1. A missing
        /// key or value gives false. A value that is not an int throws on the cast, is logged, and
        /// also gives false.
        /// </summary>
        internal static bool IsRunning
        {
            get 
            {
                try
                {
                    if (cHardware.IsWebBox)
                    {
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey(REGISTRY_PATH);
                        if (rk != null)
                        {
                            int enabled = (int)rk.GetValue("Enable", 0);
                            rk.Close();
                            if (1 == enabled)
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    RasManager.DebugMsg("RasServer.IsRunning", e.Message);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns NotStarted at once when the settings lack users, leaving the enabled flag and
        /// the server untouched. Otherwise the result comes from the modem branch: NoModem for a
        /// null entry, ModemMissing for no modem key, else the Execute result. An exception is
        /// logged and leaves the result as it was. The finally block then starts or stops the
        /// server, and that outcome is not returned.
        /// </summary>
        internal static ServerResult Init(ListDictionary mdmSettings)
        {
            ServerResult result = ServerResult.Success;

            if (!mdmSettings.Contains("users"))
            {
                return ServerResult.NotStarted;
            }

            if (mdmSettings.Contains("rasServerEnabled"))
            {
                _isEnabled = (bool)mdmSettings["rasServerEnabled"];
            }

            // users is an n-by-2 array of name and password pairs, one row per user.
            string[,] users = (string[,])mdmSettings["users"];

            try
            {
                if (mdmSettings.Contains(RASDT_Modem))
                {
                    _mdm = (IModem)mdmSettings[RASDT_Modem];

                    if (_mdm != null)
                    {
                        RasManager.DebugMsg("RasServer.Init", string.Format("Starting RasServer initialization ...  {0}", _mdm.State.ToString()));
                        lock (_mdm)
                        {
                            // An Error state is only logged; initialisation carries on regardless.
                            if (_mdm.State == ModemState.Error)
                            {
                                RasManager.DebugMsg("RasServer.Init", "Failed! Modem not ready.");
                            }
                        }

                        if (cHardware.IsWebBox)
                        {
                            // Length counts every cell, so halving it gives the row count: two
                            // users make Length 4 and two AddUser calls.
                            for (int i = 0; i < users.Length / 2; i++)
                            {
                                AddUser(users[i, 0], users[i, 1]);
                            }
                        }

                        StringBuilder sb = new StringBuilder("addUser");

                        // foreach over a two-dimensional array walks the rows in order, so two
                        // users give addUser;name1;pwd1;name2;pwd2.
                        foreach (string p in users)
                        {
                            sb.Append(';');
                            sb.Append(p);
                        }

                        string csvParams = sb.ToString();
                        result = Execute(csvParams);
                    }
                    else
                    {
                        result = ServerResult.NoModem;
                    }
                }
                else
                {
                    result = ServerResult.ModemMissing;
                }
            }
            catch (System.Exception e)
            {
                RasManager.DebugMsg("RasServer.Init", "Init RAS server FAILED! " + e);
            }
            finally
            {
                // Runs even after a caught exception, so the server is still started or stopped to
                // match the enabled flag.
                if (_isEnabled)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
            return result;
        }

        /// <summary>
        /// Reports Success without acting when the server is disabled or GPRS always-on is active.
        /// Under the modem lock, and only in the Idle state, it polls signal strength, restarts the
        /// native server, applies the static IP setting and checks IsRunning. Any other state gives
        /// ModemBusy, and a null modem gives NoModem.
        /// </summary>
        internal static ServerResult Start()
        {
            if (!_isEnabled || RasClient.GPRSAlwaysOnActive)
            {
                return ServerResult.Success;
            }
            if (_mdm != null)
            {
                lock(_mdm)
                {
                    if (_mdm.State == ModemState.Idle)
                    {
                        int signal = 0;

                        // Up to five reads, ending at the first non-zero value; modem exceptions
                        // are swallowed, so a failed read still counts as an attempt.
                        for (int counter = 0; counter < 5 && signal == 0; counter++)
                        {
                            try
                            {
                                signal = _mdm.SignalStrength;
                            }
                            catch
                            {					
                            }
                        }

                        // Stopping before starting makes this path act as a restart when the
                        // server is already enabled.
                        Stop(DEFAULT_DEVICE_NAME, RASDT);

                        Start(DEFAULT_DEVICE_NAME, RASDT);

                        SetStaticIPAddress();

                        // IsRunning depends on the registry Enable value, so off WebBox hardware
                        // this path reports NotStarted.
                        if (IsRunning)
                        {
                            RasManager.DebugMsg("RasServer.Start", "RAS server started!");
                            return ServerResult.Success;
                        }

                        RasManager.DebugMsg("RasServer.Start", "Failed! Server is not running!");
                        return ServerResult.NotStarted;
                    }
                    else
                    {
                        return ServerResult.ModemBusy;
                    }
                }
            }
            return ServerResult.NoModem;
        }

        /// <summary>
        /// Does nothing unless RasManager.Settings has StaticIPAddressStart. The first RasIOControl
        /// call has only an output buffer and fills sBufOut. That result is copied, its start
        /// address replaced, and passed back as input to a second code. Two more codes follow with
        /// empty lengths.
        /// </summary>
        internal static void SetStaticIPAddress()
        {            
            if (RasManager.Settings["StaticIPAddressStart"] != null)
            {
                int cbBufOut = 0;
                RasCntlServerStatus sBufIn = new RasCntlServerStatus();
                RasCntlServerStatus sBufOut = new RasCntlServerStatus();

                // Only a zero return goes on; cbBufOut then holds the returned byte count, which
                // the next call reuses as its input length.
                if (RasIOControl(0, 11, ref sBufIn, 0, ref sBufOut, Marshal.SizeOf(sBufOut), ref cbBufOut) == 0)
                {
                    string address = RasManager.Settings["StaticIPAddressStart"].ToString();
                    string[] addressParts = address.Split('.');

                    // Only dotted strings with exactly four parts are applied; anything else ends
                    // the method silently.
                    if (addressParts.Length == 4)
                    {
                        sBufIn = sBufOut;
                        try
                        {
                            // Packs the parts high byte first: parts 1, 2, 3 and 4 give
                            // 0x01020304. Byte.Parse limits each part to 0–255. Larger values
                            // throw OverflowException and non-numbers throw FormatException. Both
                            // are logged and end the method before anything is passed back.
                            sBufIn.dwStaticIpAddrStart = (uint)((Byte.Parse(addressParts[0]) << 24) | (Byte.Parse(addressParts[1]) << 16) | (Byte.Parse(addressParts[2]) << 8) | Byte.Parse(addressParts[3]));
                        }
                        catch (FormatException e)
                        {
                            RasManager.DebugMsg("RasServer.SetStaticIPAddress", e.Message);
                            return;
                        }
                        catch (OverflowException e)
                        {
                            RasManager.DebugMsg("RasServer.SetStaticIPAddress", e.Message);
                            return;
                        }

                        // sBufIn holds the fetched status with only the start address changed,
                        // sent with the byte count the first call returned.
                        RasIOControl(0, 12, ref sBufIn, cbBufOut, ref sBufOut, 0, ref cbBufOut);
                        RasIOControl(0, 10, ref sBufIn, 0, ref sBufOut, 0, ref cbBufOut);
                        RasIOControl(0, 9, ref sBufIn, 0, ref sBufOut, 0, ref cbBufOut);
                    }
                }
            }
        }

        /// <summary>
        /// With a modem, acts only when its state is not ServerInUse and the server is running. It
        /// then issues the native stop and polls IsRunning up to five times at 500 ms, 2.5 s in
        /// all. A modem in use, or a server already down, falls through to NoModem. Without a modem
        /// the native stop is issued with the same wait and no state check.
        /// </summary>
        internal static ServerResult Stop()
        {
            if (_mdm != null)
            {
                lock (_mdm)
                {
                    if (_mdm.State != ModemState.ServerInUse)
                    {
                        if (IsRunning)
                        {
                            Stop(DEFAULT_DEVICE_NAME, RASDT);

                            for (int counter = 0; counter < 5 && IsRunning; counter++)
                            {
                                Thread.Sleep(500);
                            }
					
                            if (!IsRunning)
                            {
                                RasManager.DebugMsg("RasServer.Stop", "RAS server stopped!");
                                return ServerResult.Success;
                            }

                            RasManager.DebugMsg("RasServer.Stop", "Failed! RAS server is still running!");
                            return ServerResult.NotStopped;
                        }
                    }
                }
            }
            else
            {
                Stop(DEFAULT_DEVICE_NAME, RASDT);

                for (int counter = 0; counter < 5 && IsRunning; counter++)
                {
                    Thread.Sleep(500);
                }
				
                if (!IsRunning)
                {
                    RasManager.DebugMsg("RasServer.Stop", "RAS server stopped!");
                    return ServerResult.Success;
                }

                RasManager.DebugMsg("RasServer.Stop", "Failed! RAS server is still running!");
                return ServerResult.NotStopped;
            }
			return ServerResult.NoModem;
        }

		static ServerResult Execute(string args)
		{
			return ServerResult.Success ;
		}

        private static bool ComPortAvailable()
        {
            bool isAvailable = true;
            SerialPort sp = null;
            try
            {
                sp = new SerialPort("COM1", 9600, Parity.None, 8, StopBits.One);
                sp.Open();
                isAvailable = sp.IsOpen;
            }
            catch
            {
                isAvailable = false;
            }
            finally
            {
                if (sp != null)
                {
                    sp.Close();
                }
            }
            return isAvailable;
        }

        /// <summary>
        /// Waits 5 s, then compares the modem's IP address as text with IPAddress.Any, 0.0.0.0. Any
        /// other address while Idle marks a dial-in as connected; the Any address while ServerInUse
        /// marks it as disconnected. The finally block clears the thread field even when an
        /// exception escapes, so AcceptConnection can start the next worker.
        /// </summary>
        private static void AcceptConnectionThread()
        {
            try
            { 
                Thread.Sleep(5000);
                IModem mdm = RasManager.Modem;

                if (mdm != null)
                {
                    string modemIp = ((IIpAdapter)mdm).GetIPAddress() ;
                    if (modemIp.ToString() != IPAddress.Any.ToString())
                    {
                        if (mdm.State == ModemState.Idle)
                        {
                            mdm.State = ModemState.ServerInUse;
                            RasManager.InformationMsg(LOG_MODULE, evt.Generic_MSG, "Dial in connected");
                            RasLed.ServerConnected();
                        }
                    }
                    else
                    {
                        if (mdm.State == ModemState.ServerInUse)
                        {
                            RasManager.InformationMsg(LOG_MODULE, evt.Generic_MSG, "Dial in disconnected");
                            // The state returns to Idle before Stop and Start: Stop skips a modem
                            // in ServerInUse, and Start acts only in Idle.
                            mdm.State = ModemState.Idle;
                            RasLed.Restore();
                            if (InitOnDisconnect)
                            {
                                // The flag is cleared before RasManager.Init runs, so one request
                                // leads to one full reinitialisation.
                                InitOnDisconnect = false;
                                RasManager.Init();
                            }
                            else
                            {
                                Stop();
                                Thread.Sleep(1000);
                                Start();
                            }
                        }
                    }
                }
            }
            finally
            {
                _acceptConnectionThread = null;
            }
        }
	}
}
