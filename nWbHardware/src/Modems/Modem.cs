/*
 * Shared base for the modem drivers: it stores the settings dictionary, writes the Unimodem
 * registry values, resets the modem through the MDM_RESET GPIO line, sets the ring count, sends
 * SMS messages and looks up the dial-up adapter's IP address. The settings live in one static
 * field, so all instances share them and each constructor clears them. Methods that talk to the
 * modem take the instance lock, open modemComm at 115200 baud and close it in a finally block.
 * Reset takes the same lock, so those calls wait while it runs.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;

using Microsoft.Win32;

using OpenNETCF.Net;

using nHardware;

namespace nWbHardware.Modems
{
    /// <summary>
    /// Key names for entries in the settings dictionary; the private constructor prevents
    /// instances.
    /// </summary>
    public class ModemParam
    {
        public const string Pin = "pin";
        public const string Apn = "apn";

        private ModemParam() {}
    }

    abstract class Modem : IModem, IIpAdapter
    {
        protected const string LogCategory  = "Modem";
        protected const string LogDevice    = "WebBox";
        protected const Comm.BaudRates baudRate = Comm.BaudRates.CBR_115200;

        /// <summary>
        /// Because this field is static, constructing any Modem subclass discards settings stored
        /// by another instance.
        /// </summary>
        protected static ListDictionary settings;

        protected ModemError modemError;
        public    ModemComm  modemComm;

        public    abstract string UserInfo { get; }

        int forceInit;  public int ForceInit { get { return forceInit; } set { forceInit = value; } }

        protected string initString = "ATE0V1&C1&D2";

        protected Modem()   { ForceInit = -1; settings = null; State = ModemState.Undefined; modemError = ModemError.UNINITIALIZED; modemComm = new ModemComm(); }

        //
        // PIN related stuff
        //
        public string InvalidPIN { get { return "----"; } }

        public virtual string AccessPointName { get { return String.Empty; } }

        /// <summary>
        ///  Sets the number of rings (ATS0=5) after which the modem accepts incomming calls.
        /// </summary>
        int numberOfRings;  public int NumberOfRings { get { return numberOfRings; } set { numberOfRings = value; } }

        ModemState   modemState;   public ModemState State        { get { return modemState;  }          set { modemState = value; } }

        public string InitString { get { return initString + "<cr>"; } }
        public virtual byte[] DevConfig  { get { return new byte[] { 0x10, 0x00, 0x00, 0x00, 0x78, 0x00, 0x00, 0x00, 0x10, 0x03, 0x00, 0x00, 0x00, 0xC2, 0x01, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; } }

        /// <summary>
        /// The stored settings are copied first because Init(ListDictionary) clears the previously
        /// stored dictionary, and passing that same object would empty it. If no settings were ever
        /// stored, the state is set to Undefined and ERROR_INIT is returned.
        /// </summary>
        public virtual ModemError Init() { 
            if (settings != null) {
                ListDictionary settings4Init = new ListDictionary();
                foreach (string k in settings.Keys) {
                    settings4Init[k] = settings[k];
                }
                return Init(settings4Init);
            }
            State = ModemState.Undefined; modemError = ModemError.UNINITIALIZED;
            return ModemError.ERROR_INIT; 
        }

        /// <summary>
        /// The previous dictionary is cleared in place, so a caller still holding it sees it empty.
        /// </summary>
        public virtual ModemError Init(ListDictionary modemSettings) { 
            if (settings != null) {
                settings.Clear();
            }

            settings = modemSettings;

            // don't reset/init the hardware when modem is busy
            if ((State == ModemState.Undefined) || (State == ModemState.Idle)) {
                 modemError = ModemError.NO_ERROR;

                // On other hardware the registry is left alone, but NO_ERROR is still returned.
                if (cHardware.IsWebBox)	{
			        Microsoft.Win32.RegistryKey  initKey = Registry.LocalMachine.CreateSubKey(@"\Drivers\UniModem\Init");
			        initKey.SetValue("2", InitString);

			        Microsoft.Win32.RegistryKey  rk = Registry.LocalMachine.CreateSubKey(@"\Drivers\Unimodem");
			        rk.SetValue("DevConfig", DevConfig);
                }
                modemError = ModemError.NO_ERROR;
            }
            else {
                modemError = ModemError.BUSY; // already initialized
            }
            return modemError;
        }

        public virtual ModemError PinState { get { return ModemError.SIMCARD; } }

        public virtual int SignalStrength { get { return 100; } }

        public virtual string OperatorName { get { return String.Empty; } }

        //
        // Take care! Blocking method - see ResetThreaded
        //
		public virtual void Reset() {
            ResetThreaded();
        }

        /// <summary>
        /// This runs on the caller's thread. The reset line is set for 300 ms and then cleared, and
        /// the lock is held another 8 seconds, so other locked methods wait about 8.3 seconds in
        /// total.
        /// </summary>
        void ResetThreaded()
        {
            lock (this)
            {
                modemError = ModemError.UNINITIALIZED; 
                State = ModemState.Undefined;
                Gpio.Set(Gpio.Port.MDM_RESET); System.Threading.Thread.Sleep(300); Gpio.Clear(Gpio.Port.MDM_RESET);
                System.Threading.Thread.Sleep(8000);
            }
        }

        public virtual ModemError Prepare4DialIn() { return ModemError.NO_ERROR; }
        public virtual ModemError Prepare4DialUp() { return ModemError.NO_ERROR; }

        /// <summary>
        /// The port must already be open. With NumberOfRings 5 this sends ATS0=5 and returns
        /// NO_ERROR when Query returns 0. With 0 or a negative count nothing is sent and
        /// OTHER_ERROR is returned.
        /// </summary>
        protected virtual ModemError SetNumberOfRings(ModemComm modemComm)
        {
            ModemError result = ModemError.OTHER_ERROR;

            if (NumberOfRings > 0) {
                string ret;
                string cmd = String.Format("ATS0={0}", NumberOfRings);
            	
                if (modemComm.Query(cmd, out ret) == 0) 
                    result = ModemError.NO_ERROR;
            }

            return result;
        }

        public ModemError SetNumberOfRings(int numberOfRings)
        {
            ModemError result = ModemError.NO_ERROR;

            lock (this)
            {
                // The count is stored before the port opens, so later Init calls use it even if
                // sending fails.
                NumberOfRings = numberOfRings;
                try {
                    modemComm.PortInit(Comm.BaudRates.CBR_115200);
                    result = SetNumberOfRings(modemComm);
                } //try
                finally {
                    modemComm.PortClose();
                } // finally	
            }
            return result;
        }

        public virtual ModemError SendSMS(string number, string body)
        {
            modemError = ModemError.BUSY;

            // In any other state the method returns BUSY without touching the port.
            if ((State == ModemState.Idle) || (State == ModemState.SignalTest) || (State == ModemState.Undefined))
            {
                modemError = ModemError.SMS_ERROR;

                // the number is part of an AT command and must not start further commands
                if (number != null && number.IndexOfAny(new char[] { '\r', '\n', '\u001A', ';' }) >= 0)
                    return modemError;

                string ret;
                lock (this)
                {
                    try
                    {
			            modemComm.PortInit(Comm.BaudRates.CBR_115200);

			            // Text mode is selected first. AT+CMGS then has 15 s to return the >
			            // prompt, and the body, ended by CR, LF and Ctrl-Z, has 15 s to return
			            // +CMGS. An exception at any step is swallowed and leaves SMS_ERROR.
			            if(modemComm.Query("AT+CMGF=1", out ret) == 0) {
                            if (modemComm.Query("AT+CMGS=" + number, out ret, 15000, new string[]{">", "> "}) == 0
                                && modemComm.Query(body + (char)SpecialChar.cr + (char)SpecialChar.lf + (char)SpecialChar.ctrl_z, out ret, 15000, new string[]{"+CMGS"}) == 0)

                            // The replies to the text-mode command and to both send steps must
                            // all succeed.
                            modemError = ModemError.NO_ERROR;
			            }
		            } 
                    catch(System.Exception) {}
                    finally	{
				            modemComm.PortClose();
                    }
                }
            }
            return modemError;
        }


        //
        // local ip address stuff
        //
        public readonly static string AdapterName = "Hayes Compatible on COM1:";
        public readonly static string RegistryKey = @"\WebBox\Hardware\COM1";

        private static Adapter GetAdapterByName()
        {
            return GetAdapterByName(AdapterName);
        }

        /// <summary>
        /// Names are compared case-insensitively, and the first match is returned, or null when no
        /// adapter matches.
        /// </summary>
        private static Adapter GetAdapterByName(string adapterName)
        {
            Adapter result = null;
            AdapterCollection allAdapters = Networking.GetAdapters();
            foreach (Adapter adapter in allAdapters)
            {
                if (String.Compare(adapter.Name, adapterName, true) == 0)
                {
                    result = adapter;
                    break;
                }
            }
            return result;
        }


        // MAC address is desired, but not supported since it's 
        // not accessible via the System.Net, System.Net classes.
        public string MacAddress
        {
            get { return "NO_ADAPTER"; }
        }

        //
        // IP address stuff
        //
        public string GetIPAddress()
        {
            string result = System.Net.IPAddress.Any.ToString();
            try
            {
                Adapter adapter = GetAdapterByName();
                if (adapter != null) 
                    result = adapter.CurrentIpAddress;
            }
            catch (Exception e)
            {
                throw new ApplicationException("GetIPAddress FAILED!", e);
            }
            return result;
        }

        public void SetIPAddress(bool dhcp, string[] ipAddresses, string[] subNets, string[] gateways, string[] dns)
        {
        }

        //
        // Debug support
        //
        [Conditional("DEBUG_MODEM")]
        protected void DebugOut(string format, params object[] arg)
        {
            // Calls are removed unless DEBUG_MODEM is defined, and the type name is prefixed to
            // the format before arg fills its placeholders.
            Console.WriteLine("---  " + this.GetType().Name + ":\n     " + format, arg);
        }
    }
}
