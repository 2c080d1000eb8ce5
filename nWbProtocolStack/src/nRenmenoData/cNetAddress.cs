/*
 * Splits a 16-bit network address into a 4-bit bus in the top nibble, a 4-bit string in the next
 * nibble and an 8-bit device in the low byte. It converts between that number, the three parts and
 * the text "bus/string/device".
 */
namespace nRenmenoData
{
    public partial class RenmenoData : nWbProtocolStack.CommLayer
    {
        public class cNetAddress
        {
            private byte bBus;
            private byte bString;
            private byte bDevAdr;

            public cNetAddress(byte adrBus, byte adrString, byte adrDevice)
            {
                bBus = adrBus;
                bString = adrString;
                bDevAdr = adrDevice;
            }

            public cNetAddress(ushort address)
            {
                Address = address;
            }

            /// <summary>
            /// The text needs exactly three slash-separated numbers. Any other part count leaves
            /// all parts 0, and a non-numeric or out-of-range part makes byte.Parse throw.
            /// </summary>
            public cNetAddress(string adrString)
            {
                string[] adrs = adrString.Split('/');
                if (adrs.Length == 3)
                {
                    bBus = byte.Parse(adrs[0]);
                    bString = byte.Parse(adrs[1]);
                    bDevAdr = byte.Parse(adrs[2]);
                }
            }

            /// <summary>
            /// High byte of the address: bus 1 and string 2 give 18, 0x12.
            /// </summary>
            public byte BusAndString
            {
                get
                {
                    return (byte)((bBus * 16) + bString);
                }
                set
                {
                    bBus = (byte)(value / 16);
                    bString = (byte)(value % 16);
                }
            }
            public byte Bus
            {
                get
                {
                    return bBus;
                }
                set
                {
                    // Values of 16 or more are ignored, and the part keeps its previous value.
                    if (value < 16)
                        bBus = value;
                }
            }
            public byte String
            {
                get
                {
                    return bString;
                }
                set
                {
                    if (value < 16)
                        bString = value;
                }
            }
            public byte Device
            {
                get
                {
                    return bDevAdr;
                }
                set
                {
                    bDevAdr = value;
                }
            }
            /// <summary>
            /// Example: bus 1, string 2 and device 3 give 18 * 256 + 3 = 4611, 0x1203; the setter
            /// reverses this with division and remainder.
            /// </summary>
            public ushort Address
            {
                get
                {
                    return (ushort)(((bBus * 16 + bString) * 256) + bDevAdr);
                }
                set
                {
                    bBus = (byte)((value / 256) / 16);
                    bString = (byte)((value / 256) % 16);
                    bDevAdr = (byte)(value % 256);
                }
            }

            public override string ToString()
            {
                return string.Format("{0}/{1}/{2}", bBus, bString, bDevAdr);
            }
        }
    }
}
