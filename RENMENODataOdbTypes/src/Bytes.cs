/*
 * Holds a fixed-length raw byte block and copies it to and from a shared buffer at a
 * caller-supplied position, reversing the whole block when the record is big-endian. The length is
 * 32 unless the constructor sets it, and V32 and LoginDefaultEntry build on it.
 */
using System;
using System.Linq;

namespace RENMENO.Data.Odb.Types
{
    public class Bytes : OdbRecord
    {
        private int _size = 32;

        public Byte[] Value;
        
        public override int Size() { return _size; }

        public Bytes()
            : base()
        {
            Value = new Byte[_size];
        }

        public Bytes(int size) : base()
        {
            _size = size;
            Value = new Byte[size];
        }


        public override int Deserialize(byte[] buffer, ref int pos)
        {
            // A null or empty buffer leaves Value as a fresh zeroed array and returns pos
            // unchanged.
            Value = new byte[_size];
            if (buffer != null && buffer.Length > 0)
            {
                // len is the smaller of the block size and the bytes left. For example, size 12,
                // buffer length 14 and pos 4 give len 10, the last two bytes stay zero, and pos
                // still moves by the full 12 to 16.
                int len = buffer.Length - pos > _size ? _size : buffer.Length - pos;
                Array.Copy(buffer, pos, Value, 0, len);
                if (endianness == Endianness.BigEndian) { Array.Reverse(Value); }                
                pos = pos + _size; 
            }
            return pos;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            if (buffer != null && buffer.Length > 0)
            {
                int len = buffer.Length - pos > _size ? _size : buffer.Length - pos;
                Byte[] aux = new byte[len];
                Array.Copy(Value, 0, aux, 0, len);
                if (endianness == Endianness.BigEndian)  { Array.Reverse(aux);}
                Array.Copy(aux, 0, buffer, pos, len);
                pos = pos + _size;
            }
            return pos;
        }

        public override string ToString ()
        {
        	return this.Value.ToString();
        }
    }
}
