/*
 * Helpers for splitting and hex-formatting words, swapping byte order, and converting dotted IPv4
 * strings to and from 32-bit integers. oDataStream is a memory buffer that is read and written
 * through one shared position. IpToInt feeds both CalcBroadcastAddr and IsInSubnet, and IntToIp
 * formats the broadcast result.
 */
namespace nWbProtocolStack {
    using System;
    using System.IO;

    public class Tools
    {
        /// <summary>
        /// Returns the mostsignificant Byte of a Word.
        /// </summary>
        public static byte HiByte(ushort usWord)
        {
            return (byte)(usWord >> 8);
        }

        /// <summary>
        /// Returns the leastsignificant Byte of a Word.
        /// </summary>
        public static byte LoByte(ushort usWord)
        {
            return (byte)(usWord & 0xff);
        }


        public static string IntToHex8(byte bData)
        {
            string val = "0123456789ABCDEF";
            string res = "";
            // Looks up each nibble: 0xAB (171) gives 171/16 = 10, which is 'A', and 171%16 = 11,
            // which is 'B', so the result is always two uppercase characters.
            res += val[bData / 16];
            res += val[bData % 16];
            return res;
        }

        private string IntToHex16(ushort usData)
        {
            string res = "";
            res += IntToHex8(((byte)(usData >> 8)));
            res += IntToHex8(((byte)(usData & 0xFF)));
            return res;
        }

        /// <summary>
        /// Only the low 32 bits of ulData are formatted; 0x12345678 gives "12345678".
        /// </summary>
        private string IntToHex32(ulong ulData)
        {
            string res = "";
            res += IntToHex16(((ushort)(ulData >> 16)));
            res += IntToHex16(((ushort)(ulData & 0xFFFF)));
            return res;
        }


        private ushort NetToHost16(ushort usWord)
        {
            // The ushort cast drops the bits shifted above 16, so 0x1234 becomes 0x3412. A swap
            // undoes itself, so both directions use the same formula.
            usWord = (ushort)((usWord >> 8) | (usWord << 8));
            return usWord;
        }

        private ushort HostToNet16(ushort usWord)
        {
            usWord = (ushort)((usWord >> 8) | (usWord << 8));
            return usWord;
        }

        private ulong HostToNet32(ulong l)
        {
            // Read only the low 32 bits of the result: for 0x12345678 they hold 0x78563412.
            l = (l >> 24) | (l << 24) | ((l & 0x00FF0000) >> 8) | ((l & 0x0000FF00) << 8);
            return l;
        }

        private ulong NetToHost32(ulong l)
        {
            l = (l >> 24) | (l << 24) | ((l & 0x00FF0000) >> 8) | ((l & 0x0000FF00) << 8);
            return l;
        }

        /// <summary>
        /// The reader and writer share the MemoryStream's single position, so set DataPos back
        /// after writing before reading what was written.
        /// </summary>
        public class oDataStream
        {
            private MemoryStream Data;

            internal BinaryReader DataRead;
            internal BinaryWriter DataWrite;

            public oDataStream() {
                Data = new MemoryStream();
                DataRead = new BinaryReader(Data);
                DataWrite = new BinaryWriter(Data);
                Data.Position = 0;
            }

            public long DataPos
            {
                set
                {
                    Data.Position = value;
                }
                get
                {
                    return Data.Position;
                }
            }

            public long Length
            {
                get
                {
                    return Data.Length;
                }
            }

            /// <summary>
            /// Resets the length as well as the position, so old bytes cannot be read back after a
            /// shorter write.
            /// </summary>
            public void Clear()
            {
                Data.Position = 0;
                Data.SetLength(0);
            }

            public void CopyTo(oDataStream DataStream)
            {
                // WriteTo copies the whole buffer whatever this stream's position, and appends it
                // at the target's current position.
                Data.WriteTo(DataStream.Data);
            }

            public byte[] ToArray()
            {
                return Data.ToArray();
            }

        }

        // convert integer to ipAddr:
        public static string IntToIp(int IpAddr) {
            string ret = string.Format("{0}.{1}.{2}.{3}",((IpAddr>>24)&0xff),((IpAddr>>16)&0xff),((IpAddr>>8)&0xff),(IpAddr&0xff));
            return ret;
        }

        // convert ipAddr to integer:
        public static int IpToInt(string IpAddr) {
            // Byte.Parse throws OverflowException for a part above 255 and FormatException for a
            // non-number. Fewer than four parts throws IndexOutOfRangeException, and parts after
            // the fourth are ignored.
            string [] ipParts = IpAddr.Split('.');
            int ret = (Byte.Parse(ipParts[0])<<24) | (Byte.Parse(ipParts[1])<<16) | (Byte.Parse(ipParts[2])<<8) | (Byte.Parse(ipParts[3]));
            return ret;
        }

        public static string CalcBroadcastAddr (string IpAddr, string SubnetMask) {
            int broadcastAddr = ~IpToInt(SubnetMask) | IpToInt(IpAddr);
            return Tools.IntToIp  (broadcastAddr);
        }

        public static bool IsInSubnet (string TestIpAddr, string ReferenceIpAddr, string SubnetMask) {
            int testAddr      = Tools.IpToInt(TestIpAddr);
            int refAddr       = Tools.IpToInt(ReferenceIpAddr);
            int subnet        = Tools.IpToInt(SubnetMask);
            
            return (testAddr & subnet) == (refAddr & subnet);
        }

    }
}
