using System.Runtime.InteropServices;

namespace nWbHardware.Led
{
    class LedPC: nWbHardware.Led.Led
    {
        /// <summary>
        /// Shared by every LedPC instance. Each light changes only its own two bits, but every
        /// change rewrites the whole field to the port, so the other lights keep their state.
        /// </summary>
        static uint LedBitField;

        [DllImport("inpout32.dll")]
        private static extern void Out32(int address, int val);
        [DllImport("inpout32.dll")]
        private static extern int Inp32(int address);
        public enum LptLed
        {
            Led1 = 8, // System_Run
            Led2 = 0, // System_Error
            Led3 = 1, // Report_Pending
            Led4 = 2, // Report_Error
            Led5 = 3, // Memory_Run
            Led6 = 4, // Memory_Error
            Led7 = 5, // SMACOM_Run
            Led8 = 6, // SMACOM_Error
            Led9 = 7, // NETCOM_Run
            Led10 = 9,// NETCOM_Error
            Led11 = 10,// USBCOM_Run (BluetoothConnect)
            Led12 = 11,// USBCOM_Error (BluetoothConnect)
            Led13 = 12, Led14 = 13, Led15 = 14, Led16 = 15, Led17 = 16, // SD card, GPRS, SMANET,
            Led18 = 17, Led19 = 18, Led20 = 19, Led21 = 20, Led22 = 21  // Blue and Right: no port lines
        };

        LptLed LptLedOk, LptLedErr;
        public LedPC(string name, LptLed LedOk, LptLed LedErr)
            :base(name)
        {
            LptLedOk = LedOk;
            LptLedErr = LedErr;
        }

        private void SetLpt()
        {
            // Bits 0 to 7 of the field drive the eight data lines at 0x378.
            Out32(0x378, (int)LedBitField & 0xff);
            // Bits 8 to 11 go to the four low bits of 0x37A and are inverted before writing, so a
            // set bit is written as 0.
            Out32(0x37A, ~((int)LedBitField >> 8) & 0xf);
        }

        private void SetLedOff(LptLed Led)
        {
            // Clears only this light's bit, then pushes all bits out again.
            LedBitField &= ~(1u << (int)Led);
            SetLpt();
        }

        private void SetLedOn(LptLed Led)
        {
            LedBitField |= 1u << (int)Led;
            SetLpt();
        }

        protected override void Off() { SetLedOff(LptLedOk); SetLedOff(LptLedErr); }
        protected override void Green() { SetLedOn(LptLedOk); SetLedOff(LptLedErr); }
        protected override void Orange() { SetLedOn(LptLedOk); SetLedOn(LptLedErr); }
        protected override void Red() { SetLedOff(LptLedOk); SetLedOn(LptLedErr); }
    }
}
