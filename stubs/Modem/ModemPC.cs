// Stand-in for the GSM modem of the device (011's MdmMTSmcGF1 on COM1): it keeps the modem state,
// the PIN state of its SIM card, the operator it registered with and a signal strength that
// varies; each SMS it is given is appended to sms.txt in the device root (cHardware.RootPath).
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace nHardware
{
    public class ModemPC : IModem
    {
        readonly Random random = new Random();
        ListDictionary settings;
        string pin;

        public ModemState State { get; set; }
        public string UserInfo { get { return "GSM modem stand-in"; } }
        public ModemError PinState { get { return pin != null ? ModemError.SIMCARD : ModemError.SIM_PIN_INVALID; } }
        public string InvalidPIN { get { return "----"; } }
        public int SignalStrength { get { return pin != null ? random.Next(10, 100) : 0; } }
        public string OperatorName { get { return pin != null ? "Stand-in GSM" : String.Empty; } }
        public string MacAddress { get { return "NO_ADAPTER"; } }

        public ModemError Init() { return settings == null ? ModemError.ERROR_INIT : Init(settings); }

        /// <summary>
        /// As the modems of 011: refused while busy; the SIM takes any PIN but none or the
        /// invalid marker, and then the modem registers and is idle.
        /// </summary>
        public ModemError Init(ListDictionary modemSettings)
        {
            if (State != ModemState.Idle && State != ModemState.Undefined)
                return ModemError.BUSY;
            settings = modemSettings;
            State = ModemState.Undefined;
            string newPin = modemSettings["pin"] as string;
            if (String.IsNullOrEmpty(newPin) || newPin == InvalidPIN)
                return ModemError.SIM_PIN_INVALID;
            pin = newPin;
            State = ModemState.Idle;
            return ModemError.NO_ERROR;
        }

        public void Reset() { pin = null; State = ModemState.Undefined; }

        public ModemError Prepare4DialUp() { return ModemError.NO_ERROR; }
        public ModemError Prepare4DialIn() { return ModemError.NO_ERROR; }

        public ModemError SendSMS(string number, string body)
        {
            if (State != ModemState.Idle && State != ModemState.SignalTest && State != ModemState.Undefined)
                return ModemError.BUSY;
            if (pin == null)
                return ModemError.SMS_ERROR;
            File.AppendAllText(cHardware.RootPath + "/sms.txt", number + "\t" + body + "\n");
            return ModemError.NO_ERROR;
        }

        public string GetIPAddress() { return IPAddress.Any.ToString(); }
        public void SetIPAddress(bool dhcp, string[] ipAddresses, string[] subNets, string[] gateways, string[] dns) { }
    }
}
