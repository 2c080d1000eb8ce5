/*
 * Drives one modem model on top of the shared Modem base class, which handles the registry setup
 * and the hardware reset. Init runs the base Init, restarts the modem, sends its own init string,
 * applies the stored ring count and marks the modem Idle. The two Prepare methods repeat the
 * restart and the init but end with different AT+IPR settings. Each sequence holds the instance
 * lock and closes the port in a finally block.
 */
using nHardware;

namespace nWbHardware.Modems
{
    class MdmMT5600SMI : Modem
    {
        public override string UserInfo { get { return "MultiTech MT5600 SMI"; } }

        public MdmMT5600SMI() {
            // This replaces the default that the base constructor assigns, and the base Init
            // writes it into the registry through InitString.
            initString = "AT&FE0V1&C1&D2%E1&K3S6=5S8=5";
        }

         public override byte[] DevConfig  { get { return new byte[] { 0x10, 0x00, 0x00, 0x00, 0x78, 0x00, 0x00, 0x00, 0x10, 0x03, 0x00, 0x00, 0x00, 0xC2, 0x01, 0x00, 0x00, 0x00, 0x08, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; } }

        public override ModemError Init(System.Collections.Specialized.ListDictionary settings) {
			string ret;

            modemError = base.Init(settings);		// reset/init the hardware
            // Base Init returns BUSY when the state is neither Undefined nor Idle, so a busy modem
            // is not restarted here.
            if (modemError != ModemError.NO_ERROR) return modemError;

            lock (this)
            {
                try
                {
			        modemComm.PortInit(Comm.BaudRates.CBR_115200);

			        if(modemComm.Query("ATZ", out ret) != 0) {				// make modem restart
                        modemError = ModemError.ERROR_INIT; Reset(); return modemError;
			        }

			        // A nonzero Query result means failure, and the init string gets a 1000 ms
			        // timeout.
			        if(modemComm.Query(initString, out ret, 1000) != 0) {
                        modemError = ModemError.ERROR_INIT; Reset(); return modemError;
			        }

                    SetNumberOfRings(modemComm);

                    State = ModemState.Idle;
			        modemError = ModemError.NO_ERROR;
                }
		        catch(System.Exception ex) {
                    // Reset holds the lock for about 8.3 seconds and leaves the state Undefined
                    // before the exception is rethrown.
                    Reset();
                    throw ex;
		        }
		        finally	{
			        if (modemComm != null)
				        modemComm.PortClose();
		        }
            }
            return modemError;
        }

        public override ModemError Prepare4DialIn() {
            // called from DialIn - main thread should count for exceptions
            ModemError    result = ModemError.NO_ERROR;
			string        ret;
		
            lock (this)
            {
                // No Query result is checked, so the method returns NO_ERROR whenever no exception
                // escapes.
                try {
					    modemComm.PortInit(Comm.BaudRates.CBR_115200);
					    modemComm.Query("ATZ", out ret);				// make modem restart
					    modemComm.Query(initString, out ret);
						modemComm.Query("AT+IPR=0", out ret);			// auto=baud rate:
                } finally {
                    modemComm.PortClose();
                }
            }
            return result;
        }

        public override ModemError Prepare4DialUp() {
            // main thread should count for exceptions
            ModemError    result = ModemError.NO_ERROR;
			string        ret;
		
            lock (this)
            {
                try {
					    modemComm.PortInit(Comm.BaudRates.CBR_115200);
					    modemComm.Query("ATZ", out ret);				// make modem restart
					    modemComm.Query(initString, out ret);
						modemComm.Query("AT+IPR=115200", out ret);
                } finally {
                    modemComm.PortClose();
                }
            }
            return result;
        }
    }
}
