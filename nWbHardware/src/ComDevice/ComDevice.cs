namespace nHardware
{
    /// <summary>
    /// Interface to communication devices like FTDI USB chips or other IO adapater hardware.
    /// </summary>
    public class ComDevice : nHardware.IComDevice
    {
        /// <summary>
        /// Registry driver keys under which the USB adapters are listed; the suffix tells the
        /// adapter variants apart, so each value must stay unique.
        /// </summary>
        public const string ID_FtdiUsb      = @"Drivers\USB\FTDI_DEVICE_6001";
        public const string ID_SwrComUsb    = @"Drivers\USB\FTDI_DEVICE_0042";		// left  USB port = SWR compatible communication
        public const string ID_UsbDebug     = @"Drivers\USB\FTDI_DEVICE_9001";		// USB B      port
        public const string ID_UsbEvents    = @"Drivers\USB\FTDI_DEVICE_9002";		// USB A      port

        /// <summary>
        /// All four fields are set once in the constructor and only read afterwards, so a ComDevice
        /// never changes once it is built.
        /// </summary>
        nHardware.ComDeviceId name;			        // device defined name
        string type;				// device type from ComPort.Device
        string baudRate;			// baud rate for serial protocols	
        string hwPort;				// hardware port

        /// <summary>
        /// The device defined name.
        /// </summary>
        public nHardware.ComDeviceId Name
        {
            get { return name; }
        }

        /// <summary>
        /// Device type from registry.
        /// </summary>
		public string Type
        {
            get { return type;}
        }

        /// <summary>
        /// Default baud rate for serial protocol.
        /// </summary>
		public string BaudRate
        {
            get { return baudRate;}
        }

        /// <summary>
        /// Hardware mounting point for this device on the PCB.
        /// </summary>
		public string HardwarePort
        {
            get { return hwPort;}
        }

        /// <summary>
        /// This constructor is used by the WebBox design and defines the
        /// known and accepted devices.
        /// </summary>
        public ComDevice(nHardware.ComDeviceId name, string type, string baudRate, string hwPort)
        {
            this.name = name;
            this.type = type;
            this.baudRate = baudRate;
		    this.hwPort = hwPort;
        }
    }
}
