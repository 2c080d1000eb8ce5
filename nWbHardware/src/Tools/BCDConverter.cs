/*
 * Converts between unsigned integers and packed BCD: two decimal digits per byte, with the most
 * significant digit in the high nibble of the first byte.
 */
using System;

namespace nWbHardware.Tools
{
    public class BCDConverter
    {
        private BCDConverter() { }

        public static byte[] ToBCD(ulong n)
        {
            int l = n.ToString().Length;
            byte[] bcd = null;


            // An odd digit count gets one extra byte whose high nibble stays zero: 123 gives 0x01
            // 0x23, and 0 gives a single 0x00.
            if ((l & 0x0001) == 0)
            {
                bcd = new byte[l >> 1];
            }
            else
            {
                bcd = new byte[(l >> 1) + 1];
            }

            int index = bcd.Length * 2;
            while (n > 0)
            {
                ulong rem = n % 10;
                n = n / 10;
                // Digits are placed from the last nibble backwards: an even index fills the low
                // nibble and an odd index the high one. So 1234 fills 0x34, then 0x12.
                bcd[(index - 1) >> 1] |= (byte)(rem << ((index & 0x0001) * 4));
                index--;
            }
            return bcd;
        }

        public static ulong ToULong(byte[] bcd)
        {
            ulong num = 0;
            int index = 0;
            int n = bcd.Length * 2;

            // Arrays longer than 20 bytes return 0.
            if (bcd.Length > 20) return 0;
            if (bcd.Length == 20 && bcd[0] > 18 && bcd[1] >= 44) return 0;



            // Nibble i gets weight 10^(n-i), so 0x12 0x34 adds 1000, 200, 30 and 4. An empty array
            // gives 0.
            for (int i = 1; n >= i; i++)
            {
                if (1 == i % 2)
                {
                    num += (ulong)(((bcd[index] & 0xf0) >> 4) * Math.Pow(10.0, n - i));
                }
                else
                {
                    num += (ulong)((bcd[index] & 0x0f) * Math.Pow(10.0, n - i));
                    index++;
                }
            }
            return num;
        }

        public static string ToString(byte[] bcd)
        {
            return ToULong(bcd).ToString();
        }
    }
}
