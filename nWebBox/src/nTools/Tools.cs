/*
 * Offers small helpers for byte splitting, hex text, byte-order swapping and IPv4 arithmetic, plus
 * a nested in-memory stream wrapper. IPv4 addresses travel as dotted strings and are turned into a
 * 32-bit int by IpToInt and back by IntToIp. CalcBroadcastAddr and IsInSubnet are built on that
 * round trip. oDataStream keeps one MemoryStream behind a reader and a writer, so both share a
 * single position.
 */
using System;
using System.IO;

namespace nTools
{
    public class Tools
    {
        public static byte HiByte(ushort usWord)
        {
            return (byte) (usWord >> 8);
        }


        public static byte LoByte(ushort usWord)
        {
            return (byte) (usWord & 0xFF);
        }


        public static string IntToHex8(byte bData)
        {
            // Each nibble indexes this table, e.g. 171 gives 171/16 = 10 → 'A' and 171%16 = 11 →
            // 'B', so the result is "AB".
            string sHexChar = "0123456789ABCDEF";
            string sHexNum = "";

            sHexNum += sHexChar[bData/16]; //hoehere 4 bit
            sHexNum += sHexChar[bData%16]; //niedrige 4 bit

            return sHexNum;
        }


        private string IntToHex16(ushort usData)
        {
            string sHexNum = "";

            // The high byte comes first, so 0x1234 becomes "12" + "34".
            sHexNum += IntToHex8((byte) (usData >> 8));
            sHexNum += IntToHex8((byte) (usData & 0xFF));

            return sHexNum;
        }


        private string IntToHex32(ulong ulData)
        {
            string sHexNum = "";

            // The ushort casts keep only bits 0–31 of the ulong, so the output is always eight hex
            // digits.
            sHexNum += IntToHex16((ushort) (ulData >> 16));
            sHexNum += IntToHex16((ushort) (ulData & 0xFFFF));

            return sHexNum;
        }


        private ushort NetToHost16(ushort usWord)
        {
            // Swaps the two bytes, e.g. 0x1234 → 0x3412. The cast drops the bits that the left
            // shift pushes above 16.
            usWord = (ushort) ((usWord >> 8) | (usWord << 8));

            return usWord;
        }


        private ushort HostToNet16(ushort usWord)
        {
            usWord = (ushort) ((usWord >> 8) | (usWord << 8));

            return usWord;
        }


        private ulong HostToNet32(ulong l)
        {
            // The lowest 32 bits of the result hold the input's four low bytes reversed, e.g.
            // 0x12345678 gives 0x78563412 in those bits.
            l = (l >> 24) | (l << 24) | ((l & 0x00FF0000) >> 8) | ((l & 0x0000FF00) << 8);

            return l;
        }


        private ulong NetToHost32(ulong l)
        {
            l = (l >> 24) | (l << 24) | ((l & 0x00FF0000) >> 8) | ((l & 0x0000FF00) << 8);

            return l;
        }


        public static string IntToIp(int IpAddr)
        {
            // Masking with 0xFF after each shift removes sign extension, so a negative int such as
            // 0xC0A80001 still prints as 192.168.0.1.
            string sIpString = string.Format("{0}.{1}.{2}.{3}",
                                             (IpAddr >> 24) & 0xFF,
                                             (IpAddr >> 16) & 0xFF,
                                             (IpAddr >> 8) & 0xFF,
                                             (IpAddr) & 0xFF);

            return sIpString;
        }


        public static int IpToInt(string IpAddr)
        {
            // Needs at least four dot-separated parts, each 0–255; byte.Parse throws otherwise,
            // and parts after the fourth are ignored.
            string[] sAddrBytes = IpAddr.Split('.');

            int nIpInt = (byte.Parse(sAddrBytes[0]) << 24)
                         | (byte.Parse(sAddrBytes[1]) << 16)
                         | (byte.Parse(sAddrBytes[2]) << 8)
                         | (byte.Parse(sAddrBytes[3]));

            return nIpInt;
        }

/*
         * Eine IP-Adresse A ist genau dann im Subnetz von N, wenn gilt
         * A (& {bitweises und} S) = N (& {bitweises und} S)
         *
         * mit IP-Adresse X = A oder N, Subnetzmaske S = SubnetMask
         */


        public static string CalcBroadcastAddr(string IpAddr, string SubnetMask)
        {
            return IntToIp(~IpToInt(SubnetMask) | IpToInt(IpAddr));
        }


        public static bool IsInSubnet(string TestIpAddr, string ReferenceIpAddr, string SubnetMask)
        {
            return ((IpToInt(TestIpAddr) & IpToInt(SubnetMask)) == (IpToInt(ReferenceIpAddr) & IpToInt(SubnetMask)));
        }


        #region oDataStream

        /// <summary>
        /// Reader and writer wrap the same MemoryStream, so after writing you must set DataPos back
        /// before reading what was written.
        /// </summary>
        public class oDataStream
        {
            private MemoryStream Data;

            internal BinaryReader DataRead;
            internal BinaryWriter DataWrite;

            public oDataStream()
            {
                Data = new MemoryStream();
                DataRead = new BinaryReader(Data);
                DataWrite = new BinaryWriter(Data);

                Data.Position = 0;
            }


            public long DataPos
            {
                get { return Data.Position; }
                set { Data.Position = value; }
            }


            public long Length
            {
                get { return Data.Length; }
            }


            public void Clear()
            {
                Data.Position = 0;
                // Position is reset before the length is truncated, so both the next write and the
                // next read start at offset 0.
                Data.SetLength(0);
            }


            public void CopyTo(oDataStream DataStream)
            {
                // MemoryStream.WriteTo copies the whole content whatever the current position is,
                // and appends it at the target's current position.
                Data.WriteTo(DataStream.Data);
            }


            public byte[] GetBuffer()
            {
                // The returned array can be longer than Length, so only its first Length bytes are
                // data.
                return Data.GetBuffer();
            }
        }

        #endregion
    }
}
