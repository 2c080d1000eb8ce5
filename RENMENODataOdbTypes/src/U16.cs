// 4 Types 

// Definition of the basic odb types: U08, U16, U32, S08, S16, S32, Str 
// It is expected that in the future on demand other odb16 related types will be added here.

namespace RENMENO.Data.Odb.Types
{
    // --------------------------------------------------------------------------
    /// <summary>
    /// class U16 - unsigned 16-bit integer used within odb objects.
    /// </summary>
    public class U16 : OdbRecord
    {
        private const int size = 2;

        /// <summary>
        /// ushort, unsigned short (16-bit integer) value und entry in odb object
        /// </summary>
        public ushort Value;

        public override int Size()
        {
            return size;
        }

        public U16()
        {
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            // The byte order comes from the inherited endianness setting. Reading and writing only
            // round-trip when both sides use the same setting.
            if (endianness == Endianness.BigEndian)
            {
                // Both operands in one expression advance pos; C# evaluates them left to right, so
                // the first byte read is the high byte. Example: 01 02 gives 0x0102.
                Value = (ushort) ( (buffer[pos++] << 8) | (buffer[pos++]));
            }
            else
            {
                // Little-endian: 01 02 gives 0x0201.
                Value = (ushort)((buffer[pos++]) | (buffer[pos++] << 8));    

            }
            return pos;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            if (endianness == Endianness.BigEndian)
            {
                buffer[pos++] = (byte)(Value >> 8);      // high byte
                buffer[pos++] = (byte)(Value);           // low byte
            }
            else
            {
                buffer[pos++] = (byte)(Value);           // low byte
                buffer[pos++] = (byte)(Value >> 8);      // high byte
            }
            return pos;
        }

        public override string ToString()
        {
            // Prints the number in decimal and then as four hex digits; 258 gives "258\t[0x0102]".
            return string.Format("{0}\t[0x{0:x4}]", Value);
        }

    }
}
