namespace RENMENO.Utilities.Checksum
{
    /// <summary>
    /// CRC-16 of the devices (HDLC FCS-16: reflected polynomial 0x8408, start 0xFFFF). The package
    /// stores the running value without the final inversion, as UpdatePackageExtractor computes it.
    /// </summary>
    public static class Crc16
    {
        public static ushort Update(ushort crc, byte b)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
            {
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            return crc;
        }

        public static ushort Build(byte[] data)
        {
            ushort crc = 0xffff;
            foreach (byte b in data)
            {
                crc = Update(crc, b);
            }
            return crc;
        }
    }
}
