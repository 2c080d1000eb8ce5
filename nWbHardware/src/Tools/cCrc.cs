namespace nWbHardware.Tools
{
    /// <summary>
    /// CRC-16 of the PPP frame check sequence (RFC 1662: reflected polynomial 0x8408, start value
    /// 0xFFFF). Run over data plus its complemented CRC (low byte first) it leaves 0xF0B8.
    /// </summary>
    public static class cCrc
    {
        public static ushort Update(ushort crc, byte data)
        {
            crc ^= data;
            for (int i = 0; i < 8; i++)
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            return crc;
        }
    }
}
