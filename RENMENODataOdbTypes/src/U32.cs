/*
 * Reads and writes an unsigned 32-bit integer as four bytes at a buffer position, building or
 * splitting it with shifts so the byte order follows the record's endianness setting rather than
 * the host's.
 */
using System;

namespace RENMENO.Data.Odb.Types
{
    public class U32 : OdbRecord
    {
        private const int size = 4;

        public UInt32 Value;

        public override int Size()
        {
            return size;
        }

        public U32()
            : base()
        { }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            if (endianness == Endianness.BigEndian)
            {
                // Big-endian puts the most significant byte first: bytes 12 34 56 78 give
                // 0x12345678, while the little-endian branch reads the same bytes as 0x78563412.
                Value = (UInt32)(((UInt32)buffer[pos++] << 24) |
                    ((UInt32)buffer[pos++] << 16) |
                    ((UInt32)buffer[pos++] << 8) |
                    ((UInt32)buffer[pos++]));
            }
            else
            {
                Value = (UInt32)(((UInt32)buffer[pos++]) |
                    ((UInt32)buffer[pos++] << 8) |
                    ((UInt32)buffer[pos++] << 16) |
                    ((UInt32)buffer[pos++] << 24));
            }
            return pos;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            if (endianness == Endianness.BigEndian)
            {
                buffer[pos++] = (Byte)(Value >> 24);
                buffer[pos++] = (Byte)(Value >> 16);
                buffer[pos++] = (Byte)(Value >> 8);
                buffer[pos++] = (Byte)(Value);
            }
            else
            {
                buffer[pos++] = (Byte)(Value);
                buffer[pos++] = (Byte)(Value >> 8);
                buffer[pos++] = (Byte)(Value >> 16);
                buffer[pos++] = (Byte)(Value >> 24);
            }
            return pos;
        }

        public override string ToString()
        {
            // Both placeholders use Value, printing decimal and then zero-padded hex; for example,
            // 255 gives "255\t[0x000000ff]".
            return string.Format("{0}\t[0x{0:x8}]", Value);
        }
    }
}
