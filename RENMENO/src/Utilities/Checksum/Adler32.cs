namespace RENMENO.Utilities.Checksum
{
    /// <summary>
    /// Adler-32 (zlib) over the package header and modules of update file format 1.0
    /// </summary>
    public static class Adler32
    {
        public static uint GetChecksum10(byte[] data)
        {
            uint a = 1, b = 0;
            foreach (byte d in data)
            {
                a = (a + d) % 65521;
                b = (b + a) % 65521;
            }
            return (b << 16) | a;
        }
    }
}
