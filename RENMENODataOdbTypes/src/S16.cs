/*
 * A signed 16-bit field stored as two bytes, in the byte order given by the static
 * OdbRecord.endianness.
 */
using System;

namespace RENMENO.Data.Odb.Types
{
    public class S16: OdbRecord
    {
        private const int size = 2;
        public Int16 Value;

        public override int Size()
        {
            return size;
        }

        public S16()
        {
        }

      public override int Deserialize(byte[] buffer, ref int pos)
      {
         // C# evaluates operands left to right, so the first pos++ reads the earlier byte. The
         // little-endian bytes FF FE give 0xFEFF, which the short cast turns into -257.
         if (OdbRecord.endianness == Endianness.BigEndian)
              Value = (short)((buffer[pos++] << 8) | buffer[pos++]);
         else
              Value = (short)(buffer[pos++] | (buffer[pos++] << 8));

         return pos;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
         if (OdbRecord.endianness == Endianness.BigEndian)
         {
              // The shifts work on the value after it is promoted to int, and the byte cast keeps
              // the low eight bits. For example, -2 is written as FF then FE.
              buffer[pos++] = (byte)(this.Value >> 8);
              buffer[pos++] = (byte)(this.Value);
         }
         else
         {
              buffer[pos++] = (byte)(this.Value);
              buffer[pos++] = (byte)(this.Value >> 8);
         }

         return pos;
      }

      public override String ToString()
      {
         return Value.ToString();
      }


    }
}
