// Stand-in for the Modbus library's data collections (Modbus.Data.RegisterCollection and
// DiscreteCollection): lists of 16-bit registers and of bits, with their bytes as they go on the
// wire (registers big endian, bits packed from the lowest bit of the first byte).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Modbus.Data
{
    public class RegisterCollection : Collection<ushort>
    {
        public RegisterCollection(params ushort[] registers) : base(new List<ushort>(registers)) { }

        public byte ByteCount { get { return (byte)(Count * 2); } }

        public byte[] NetworkBytes
        {
            get
            {
                byte[] bytes = new byte[Count * 2];
                for (int i = 0; i < Count; i++)
                {
                    bytes[2 * i] = (byte)(this[i] >> 8);
                    bytes[2 * i + 1] = (byte)this[i];
                }
                return bytes;
            }
        }
    }

    public class DiscreteCollection : Collection<bool>
    {
        public DiscreteCollection(params bool[] bits) : base(new List<bool>(bits)) { }

        public byte ByteCount { get { return (byte)((Count + 7) / 8); } }

        public byte[] NetworkBytes
        {
            get
            {
                byte[] bytes = new byte[ByteCount];
                for (int i = 0; i < Count; i++)
                    if (this[i])
                        bytes[i / 8] |= (byte)(1 << (i % 8));
                return bytes;
            }
        }
    }
}
