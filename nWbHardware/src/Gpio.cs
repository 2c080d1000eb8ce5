using nHardware;

namespace nWbHardware
{
    /// <summary>
    /// Gpio - General Purpose input/output
    /// This class acts as a wrapper to the native gpiolib.dll and
    /// additionally provides a port activity and direction check and automatisation.
    /// </summary>
	class Gpio
	{
        [System.Runtime.InteropServices.DllImport("gpiolib.dll", EntryPoint = "gpioSet", SetLastError = true)]
        static extern int WbGpioSet(uint uiIndex, uint uiValue);

        [System.Runtime.InteropServices.DllImport("gpiolib.dll", EntryPoint = "gpioGet", SetLastError = true)]
        static extern int WbGpioGet(uint uiIndex, out uint uiValue);


        /// <summary>
        /// The order must match the Ports table, because each value is used as an index into it;
        /// adding a port means adding an entry at the same position.
        /// </summary>
        public enum Port : int			
        // these values are used as index into PortInfo 
		{
			PT300, PT301, SD_DET, PT302,
			PT303, PT304, PT305, AUX_DTR,

			MEMORY_ERR, REPORT_OK, SYSTEM_OK, REPORT_ERR,
			MEMORY_OK, SMACOM_OK, NETCOM_OK, NETCOM_ERR,

			USBCOM_OK, USBCOM_ERR, MDM_RESET, SYSTEM_ERR,
			SW_RESET, SMACOM_ERR, PB_ERK0, PB_ERK1,

			PB_ERK2, PB_ERK3, SD_LOCK, UMB0,
			UMB1, UMB2, BOOT_SEL, WEBBOX, 
            PT309, PT308, PT307, PT306
		};
		/// <summary>
		/// Direction and Activity are only kept as data; Set, Clear and Get do not check them.
		/// </summary>
		public enum Direction { IN = 0, OUT = 1 };
		public enum Activity  { LOW = 0, HIGH = 1};

		public class PortInfo
		{
			public Port id; 
            public uint pin;
			public Direction dir; 
            public Activity act;
			public PortInfo(Port id, uint  pin, Direction dir, Activity act)
			{
				this.id  = id;
				this.pin = pin;
				this.dir = dir;
				this.act = act;
			}
		}

		#region Port descriptions

        /// <summary>
        /// Port pin description.
        /// Every port is defined by its direction (IN/OUT) and its activity
        /// (HIGH/LOW). The translation to set and check the appropriate port
        /// is provided by Gpio. 
        /// </summary>
		public static readonly PortInfo[] Ports = new PortInfo[]
		{
			// LBA0    PT300    it may be connected to LPT1 if a WBLPT1 extension board is available on LBA
			new PortInfo(Port.PT300,       10, Direction.OUT, Activity.LOW ),

			// LBA1    PT301    it may be connected to LPT1 if a WBLPT1 extension board is available on LBA
			new PortInfo(Port.PT301,       11, Direction.OUT, Activity.LOW ),

			//         SD_DET   SD card inserted
			new PortInfo(Port.SD_DET,      12, Direction.IN,  Activity.LOW ),

			// p4      PT302
			new PortInfo(Port.PT302,       13, Direction.OUT, Activity.LOW ),

			// p5      PT303
			new PortInfo(Port.PT303,       14, Direction.OUT, Activity.LOW ),

			// p6      PT304
			new PortInfo(Port.PT304,       21, Direction.OUT, Activity.LOW ),

			// p7      PT305
			new PortInfo(Port.PT305,       22, Direction.OUT, Activity.LOW ),

			//         observes if the AUX COM is powered
			new PortInfo(Port.AUX_DTR,     40, Direction.OUT, Activity.LOW ),

			//         disables SD card internal device start up procedere
			new PortInfo(Port.MEMORY_ERR,  46, Direction.OUT, Activity.LOW ),

			//         shows that a starter had Ok. Is used by sw belt to check whether a test was finished without having an error
			new PortInfo(Port.REPORT_OK,   47, Direction.OUT, Activity.LOW ),

			//         is used by sw belt to check whether there was a software exception (software blocks) during test driving
			new PortInfo(Port.SYSTEM_OK,   48, Direction.OUT, Activity.LOW ),

			//         shows that a starter had error. Is used by sw belt to check whether a test was finished without having an error
			new PortInfo(Port.REPORT_ERR,  49, Direction.OUT, Activity.LOW ),

			//         is used by sw belt to check whether the SD card has been installed properly
			new PortInfo(Port.MEMORY_OK,   50, Direction.OUT, Activity.LOW ),

			//         blocks RENMENO switchover (on the COMM port) - RENMENO communication works on COM2
			new PortInfo(Port.SMACOM_OK,   51, Direction.OUT, Activity.LOW ),

			// p29     NETCOM_OK
			new PortInfo(Port.NETCOM_OK,   52, Direction.OUT, Activity.LOW ),

			// p28     NETCOM_ERR
			new PortInfo(Port.NETCOM_ERR,  53, Direction.OUT, Activity.LOW ),

			//         indicates if USB COM blocked by RENMENO – RENMENO communication is blocked if p33 is High
			new PortInfo(Port.USBCOM_OK,   55, Direction.OUT, Activity.LOW ),

			//         is used to detect if USB COM is in error state – if p37 is High USB COM in error state
			new PortInfo(Port.USBCOM_ERR,  56, Direction.OUT, Activity.LOW ),

			//         modem is switched by on/off or application restart (cycle: low(300ms),high(all other time))
			new PortInfo(Port.MDM_RESET,   58, Direction.OUT, Activity.HIGH),

			//         is used to mark the system if an error occurs. System can be HW or SW
			new PortInfo(Port.SYSTEM_ERR,  59, Direction.OUT, Activity.HIGH),

			//         used to execute SW reset (on and of)
			new PortInfo(Port.SW_RESET,    60, Direction.OUT, Activity.LOW ),

			//         indicates error status for RENMENO communication
			new PortInfo(Port.SMACOM_ERR,  61, Direction.OUT, Activity.LOW ),

			//         back IO inputs
			new PortInfo(Port.PB_ERK0,     64, Direction.IN, Activity.HIGH),
			new PortInfo(Port.PB_ERK1,     65, Direction.IN, Activity.HIGH),
			new PortInfo(Port.PB_ERK2,     66, Direction.IN, Activity.HIGH),
			new PortInfo(Port.PB_ERK3,     67, Direction.IN, Activity.HIGH),

			//         SD_LOCK is switched ON if 1) a SD is in and 2) no ERROR by SD found 
			new PortInfo(Port.SD_LOCK,     68, Direction.IN, Activity.HIGH),

			//         PT Polling Telegramm 0,1,2, if UMB2== 1 and UMB1==0 and UMB0==0 then the WebBox as NC reacts
			new PortInfo(Port.UMB0,        69, Direction.IN, Activity.LOW ),
			new PortInfo(Port.UMB1,        70, Direction.IN, Activity.LOW ),
			new PortInfo(Port.UMB2,        71, Direction.IN, Activity.LOW ),

            //         shows if the system is booted on an emergency SD card
			new PortInfo(Port.BOOT_SEL,    73, Direction.IN, Activity.LOW ),
            
            //         disables WB command handling if = 0 

			new PortInfo(Port.WEBBOX,      77, Direction.IN, Activity.LOW ),

            //         PT309      ONLY for WebBoxMS with added FPGA version 
			new PortInfo(Port.PT309,       81, Direction.OUT, Activity.LOW),

			//         PT308      ONLY for WebBoxMS with added FPGA version 
			new PortInfo(Port.PT308,       82, Direction.OUT, Activity.LOW),
		
            //         PT307      ONLY for WebBoxMS with added FPGA version 
			new PortInfo(Port.PT307,       83, Direction.OUT, Activity.LOW),
			
            //         PT306      ONLY for WebBoxMS with added FPGA version 
			new PortInfo(Port.PT306,       84, Direction.OUT, Activity.LOW ),
		};

		#endregion

        /// <summary>
        /// Writes the raw level 1, whatever the port's activity; use Activate to honour it.
        /// </summary>
        public static void Set(Port pin) {
            if (cHardware.IsWebBox) {
                Gpio.WbGpioSet(Ports[(int)pin].pin, 1);
            }
        }

        public static void Clear(Port pin) {
            if (cHardware.IsWebBox) {
                Gpio.WbGpioSet(Ports[(int)pin].pin, 0);
            }
        }

        /// <summary>
        /// Returns 0 off the board; on the board the raw pin level, with the call's return code
        /// ignored.
        /// </summary>
        public static int Get(Port pin) {
            if (cHardware.IsWebBox) {
                uint ret = 0x04;
                Gpio.WbGpioGet(Ports[(int)pin].pin, out ret);

                return (int)ret;
            }
            return 0;
        }

		/// <summary>
		/// Writes 1 for active-high ports and 0 for active-low ports; Deactivate writes the
		/// opposite.
		/// </summary>
		public static void Activate(Port pin) 
		{
            if (cHardware.IsWebBox)
            {
                if (Ports[(int)pin].act == Activity.HIGH)
                    Gpio.WbGpioSet(Ports[(int)pin].pin, 1);
                else
                    Gpio.WbGpioSet(Ports[(int)pin].pin, 0);
            }
		}

		public static void Deactivate(Port pin) 
		{
            if (cHardware.IsWebBox)
            {
                if (Ports[(int)pin].act == Activity.HIGH)
                    Gpio.WbGpioSet(Ports[(int)pin].pin, 0);
                else
                    Gpio.WbGpioSet(Ports[(int)pin].pin, 1);
            }
		}

		/// <summary>
		/// Checks only whether the raw level is non-zero; off the board it always returns false.
		/// </summary>
		public static bool IsActive(Port pin) 
		{
            uint value = 0x04;

            if (cHardware.IsWebBox) {
                Gpio.WbGpioGet(Ports[(int)pin].pin, out value);
            } else {
                value = 0;
            }

            if (value == 0)
                return false;
        
            return true;
		}
	}
}
