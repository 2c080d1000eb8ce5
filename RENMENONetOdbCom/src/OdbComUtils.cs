using System;

namespace RENMENO.Net.OdbCom
{
    /// <summary>
    /// OdbComUtils provides methods to support data types of OdbComApi.
    /// </summary>
    public class OdbComUtils
    {
        /// <summary>
        /// Converts a byte offset to a dword offset.
        /// </summary>
        /// <param name="byteOffset">The byte offset.</param>
        /// <returns>The dword offset.</returns>
        public static uint ToDwordOffset(uint byteOffset)
        {
            // Offset.Max
            if (byteOffset == uint.MaxValue)
                return byteOffset;

            // Can't convert offset
            if (byteOffset % 4 > 0)
                throw new Exception("Conversion of byte-index to dword-index not possible!");

            // Offsets must be dword aligned, so a byte offset of 12 gives 3, while 13 throws;
            // uint.MaxValue is passed through unchanged as the Offset.Max marker.
            return byteOffset / 4;
        }

        /// <summary>
        /// Converts a dword offset to a byte offset.
        /// </summary>
        /// <param name="dwordOffset">The dword offset.</param>
        /// <returns>The byte offset.</returns>
        public static uint ToByteOffset(uint dwordOffset)
        {
            // Offset.Max
            if (dwordOffset == uint.MaxValue)
                return dwordOffset;

            // Multiplication wraps for inputs above 0x3FFFFFFE, so only the uint.MaxValue marker
            // is guarded; for example 3 gives 12.
            return dwordOffset * 4;
        }
    }
}
