/*
 * A three-byte unsigned field held in a uint. The byte order is taken from the static
 * OdbRecord.endianness on each call.
 */
using System;

namespace RENMENO.Data.Odb.Types
{
   public class U24: OdbRecord
   {
        private const int size = 3;
        public uint Value;

        public override int Size()
        {
            return size;
        }

        public U24()
        {
        }
      
      #region Overrides of OdbRecord

      public override int Deserialize(byte[] buffer, ref int pos)
      {
         // With big-endian order the bytes 12 34 56 give 0x123456; with little-endian order the
         // same bytes read as 0x563412. After a read, the top byte of Value is always zero.
         if (OdbRecord.endianness == Endianness.BigEndian)
              Value = (((uint)buffer[pos++] << 16) | ((uint)buffer[pos++] << 8) | ((uint)buffer[pos++]));
         else
              Value = ((uint)buffer[pos++] | (((uint)buffer[pos++]) << 8) | (((uint)buffer[pos++] << 16)));

         return pos;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
         // Only bits 0 to 23 are written. For example, 0x01234567 is stored as 23 45 67 in
         // big-endian order and reads back as 0x234567.
         if (OdbRecord.endianness == Endianness.BigEndian)
         {
              buffer[pos++] = (byte)(this.Value >> 16);
              buffer[pos++] = (byte)(this.Value >> 8);
              buffer[pos++] = (byte)(this.Value);
         }
         else
         {
              buffer[pos++] = (byte)(this.Value);
              buffer[pos++] = (byte)(this.Value >> 8);
              buffer[pos++] = (byte)(this.Value >> 16);
         }

         return pos;
      }

      public override String ToString()
      {
            // Prints decimal, a tab, then six-digit lowercase hex, so 4660 appears as
            // "4660\t[0x001234]".
            return String.Format("{0}\t[0x{0:x6}]", Value);
      }

      #endregion

    }
}
