namespace RENMENO.Data.Odb.Types
{
    using System;
	
	/// <summary>
	/// Fixed eight-byte unsigned field whose byte order follows the inherited endianness setting,
	/// so a record written with one setting must be read back with the same one.
	/// </summary>
	public class U64 : OdbRecord
	{
        /// <summary>
        /// Defines the size of this type in Bytes.
        /// </summary>
        private const int size = 8;

        /// <summary>
        /// Represents the value of this type.
        /// </summary>
        public UInt64 Value;

        /// <summary>
        /// Gets the record size in bytes.
        /// </summary>
        public override int Size()
        {
            return U64.size;
        }

        /// <summary>
        /// Initializes a new instance of the U64 class.
        /// </summary>
        public U64()
		: base()
        {
        }
        
        /// <summary>
        /// Deserializes the record.
        /// </summary>
        /// <returns>Position in the buffer after the deserialization process.</returns>
        public override int Deserialize(byte[] buffer, ref int pos)
        {
            // Any endianness other than BigEndian is handled as little-endian.
            if (endianness == Endianness.BigEndian)
            {
                // Each byte is widened to UInt64 before shifting; a shift of 32 or more on a plain
                // int would wrap the shift count and lose the upper bytes.
                this.Value = (UInt64)buffer[pos++] << 56
                          | (UInt64)buffer[pos++] << 48
                          | (UInt64)buffer[pos++] << 40
                          | (UInt64)buffer[pos++] << 32
                          | (UInt64)buffer[pos++] << 24
                          | (UInt64)buffer[pos++] << 16
                          | (UInt64)buffer[pos++] << 8
                          | (UInt64)buffer[pos++];
            }
            else
            {
                // Example: bytes 01 00 00 00 00 00 00 00 read as 1 here, but as 2^56 in big-endian
                // order.
                this.Value = (UInt64)buffer[pos++]
                          | (UInt64)buffer[pos++] << 8
                          | (UInt64)buffer[pos++] << 16
                          | (UInt64)buffer[pos++] << 24
                          | (UInt64)buffer[pos++] << 32
                          | (UInt64)buffer[pos++] << 40
                          | (UInt64)buffer[pos++] << 48
                          | (UInt64)buffer[pos++] << 56;
            }

            // No bounds check: the caller must leave at least eight bytes from pos, or the read
            // throws with pos already advanced.
            return pos;
        }

        /// <summary>
        /// Serializes the record.
        /// </summary>
        /// <returns>Position in the buffer after the serialization process.</returns>
        public override int Serialize(byte[] buffer, ref int pos)
        {
            // Writes exactly eight bytes and advances pos by eight; the buffer must have room from
            // pos.
            if (endianness == Endianness.BigEndian)
            {
                buffer[pos++] = (byte)(this.Value >> 56);
                buffer[pos++] = (byte)(this.Value >> 48);
                buffer[pos++] = (byte)(this.Value >> 40);
                buffer[pos++] = (byte)(this.Value >> 32);
                buffer[pos++] = (byte)(this.Value >> 24);
                buffer[pos++] = (byte)(this.Value >> 16);
                buffer[pos++] = (byte)(this.Value >> 8);
                buffer[pos++] = (byte)this.Value;
            }
            else
            {
                buffer[pos++] = (byte)this.Value;
                buffer[pos++] = (byte)(this.Value >> 8);
                buffer[pos++] = (byte)(this.Value >> 16);
                buffer[pos++] = (byte)(this.Value >> 24);
                buffer[pos++] = (byte)(this.Value >> 32);
                buffer[pos++] = (byte)(this.Value >> 40);
                buffer[pos++] = (byte)(this.Value >> 48);
                buffer[pos++] = (byte)(this.Value >> 56);
            }

            return pos;
        }

        /// <summary>
        /// Converts the value to its decimal and hex string representation.
        /// </summary>
        /// <returns>String representation of the U64</returns>
        public override string ToString()
        {
            // Both placeholders use the same value, e.g. 255 prints as
            // "255\t[0x00000000000000ff]".
            return string.Format("{0}\t[0x{0:x16}]", this.Value);
        }

	
	}
}
