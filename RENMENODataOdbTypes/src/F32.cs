/*
 * Reads and writes a 4-byte single-precision float at a buffer position, following the record's
 * endianness by reversing the bytes around BitConverter, which works in the host's byte order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace RENMENO.Data.Odb.Types
{
    public class F32 : OdbRecord
    {
        private const int size = 4;

        public Single Value;

        public override int Size()
        {
            return size;
        }

        public F32()
            : base() { }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            // The four bytes are taken without a length check, so if fewer than four remain an
            // IndexOutOfRangeException is thrown after pos has already moved.
            Byte[] aux = new Byte[4];
            aux[0] = buffer[pos++];
            aux[1] = buffer[pos++];
            aux[2] = buffer[pos++];
            aux[3] = buffer[pos++];

            if(endianness == Endianness.BigEndian)
            {
                Array.Reverse(aux);
            }

            Value = BitConverter.ToSingle(aux, 0);
            return pos;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            Byte[] aux = BitConverter.GetBytes(Value);

            // Writing aux backwards gives the same bytes as reversing it first and then copying.
            if (endianness == Endianness.BigEndian)            
            {
                buffer[pos++] = aux[3];
                buffer[pos++] = aux[2];
                buffer[pos++] = aux[1];
                buffer[pos++] = aux[0];
            }
            else
            {                
                aux.CopyTo(buffer, pos);
                pos += aux.Length;
            }
            return pos;            
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
