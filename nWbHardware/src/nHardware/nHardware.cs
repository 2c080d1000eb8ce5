using System.Collections.Specialized;

namespace nHardware
{
    /// <summary>
    /// Raw flash: blocks of BlockSize bytes that read back EmptyByte after Erase.
    /// </summary>
    public interface IFlash
    {
        int  BlockCnt  { get; }
        int  BlockSize { get; }
        byte EmptyByte { get; }
        int Read(uint blockNo, uint address, uint length, ref byte[] data);
        int Write(uint blockNo, uint address, uint length, byte[] data);
        int Erase(uint blockNo);
    }

    public interface IWatchdog
    {
        bool StartTask(int seconds);
        bool Trigger();
        bool StopTask();
        bool DeleteTask();
        void Close();
    }

    public interface ILed
    {
        LedState State { get; set; }
        string Name { get; }
        void Blink(LedState state1);
        void Blink(LedState state1, uint period1);
        void Blink(LedState state1, uint period1, LedState state2, uint period2);
        void Blink(LedState state1, uint period1, LedState state2, uint period2, uint cycles);
    }

    public interface ILeds
    {
        ILed this[LedId name] { get; set; }
        void SetAll(LedState state);
        void Spin(LedSpinType type, LedState color, LedState backColor);
    }

    public interface IIpAdapter
    {
        string MacAddress { get; }
        string GetIPAddress();
        void SetIPAddress(bool dhcp, string[] ipAddresses, string[] subNets, string[] gateways, string[] dns);
    }

    public interface IModem : IIpAdapter
    {
        ModemState State { get; set; }
        string UserInfo { get; }
        ModemError PinState { get; }
        string InvalidPIN { get; }
        int SignalStrength { get; }
        string OperatorName { get; }
        ModemError Init();
        ModemError Init(ListDictionary modemSettings);
        void Reset();
        ModemError Prepare4DialUp();
        ModemError Prepare4DialIn();
        ModemError SendSMS(string number, string body);
    }

    public interface IComDevice
    {
    }

    public interface IComDevices
    {
        ComDevice this[ComDeviceId id] { get; }
    }

    public interface IExternalService
    {
        void Start();
        void Stop();
        void AddUser(string user, string password);
        void RemoveUser(string user);
        void SetHomeDirectory(string user, string path);
    }

    /// <summary>
    /// PIN states as the modems report them (IModem.PinState): a ready SIM card answers SIMCARD.
    /// </summary>
    public static class PinState
    {
        public const ModemError Ok = ModemError.SIMCARD;
    }

    public enum LedState
    {
        OFF, Off = OFF,
        GREEN, Green = GREEN, ON = GREEN,
        RED, Error = RED,
        ORANGE, Amber = ORANGE,
        DOWNLOAD, Blink200, ShortBlink, HeavyBlink, LightBlink
    }

    /// <summary>
    /// The first six are the progress LEDs of the update; the values are consecutive.
    /// </summary>
    public enum LedId
    {
        SYSTEM, REPORT, MEMORY, SMACOM, NETCOM, USBCOM, SDCard, SdCard = SDCard, GPRS, SMANET, Blue, Right
    }

    public enum LedSpinType { NightRider, Sync }

    public enum ComDeviceId { UNKNOWN, MODEM, AUX, RENMENO, USB, SbeamComDev }

    /// <summary>
    /// Sent over IPC as one byte. 015 holds the modem in Connecting for the whole dial-out
    /// connection, which RasManager.Connected and RasSMS call InSession and Connected; RasSMS
    /// holds it in QueryingGsmNetwork to send, which the modems of 011 accept as SignalTest.
    /// </summary>
    public enum ModemState : byte
    {
        Undefined, Uninit = Undefined,
        Idle, ModemIdle = Idle,
        SignalTest, QueryingGsmNetwork = SignalTest,
        InSession, ClientConnected = InSession, Busy = InSession, Connecting = InSession, Connected = InSession,
        RasSession,
        ServerInUse, ServerConnected = ServerInUse,
        Dialing, Ppp, Disabled, Error
    }

    /// <summary>
    /// The registration states are the AT+CREG/AT+CGREG stat plus 300; no other value lies in
    /// 300..305.
    /// </summary>
    public enum ModemError
    {
        NO_ERROR = 0, Success = NO_ERROR, NoError = NO_ERROR, None = NO_ERROR,
        UNINITIALIZED, ERROR_INIT,
        BUSY, Busy = BUSY, BusyError = BUSY, ModemBusy = BUSY,
        OTHER_ERROR, SMS_ERROR, SIMCARD, SIM_OTHER,
        SIM_CARD_ERROR, SimCradInvalid = SIM_CARD_ERROR,
        SIM_PIN_INVALID, WrongPIN = SIM_PIN_INVALID, SimPin = SIM_PIN_INVALID,
        SIM_PUK_REQUIRED, SimPuk = SIM_PUK_REQUIRED,
        GPRS_ERROR, APN_OK,
        APN_ERROR, ApnError = APN_ERROR, InvalidContext = APN_ERROR,
        QOS_OK,
        QOS_REQ_ERROR, ServiceOptionsFailed = QOS_REQ_ERROR,
        INVALID_FREQUECY,
        REGISTRATION, RegistrationFail = REGISTRATION,
        REGISTER_UNKOWN, SimNetRegFailed = REGISTER_UNKOWN,
        NoModem, NoModemAvailable, NotBusy, NoStationPresent, NoServicePresent, WrongState,
        GsmActionInProgress, SimNoNetSignal, NoCarrier, NoPIN,
        REGISTRED_HOME = 301, REGISTRED_ROAMING = 305
    }
}
