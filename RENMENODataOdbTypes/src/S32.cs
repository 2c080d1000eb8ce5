namespace RENMENO.Data.Odb.Types
{
    using System;
    
    /// <summary>
    /// Fixed four-byte signed field; byte order follows the inherited endianness setting.
    /// </summary>
    public class S32 : OdbRecord
	{
        /// <summary>
        /// Defines the size of this type in Bytes.
        /// </summary>
        private const int size = 4;
    
        /// <summary>
        /// Represents the value of this type.
        /// </summary>
        public Int32 Value;

        /// <summary>
        /// Gets the record size in bytes.
        /// </summary>
        public override int Size()
        {
            return S32.size;
        }

        /// <summary>
        /// Initializes a new instance of the S32 class.
        /// </summary>
        public S32()
		: base()
        {
        }

        /// <summary>
        /// Deserializes the record.
        /// </summary>
        /// <returns>Position in the buffer after the deserialization process.</returns>
        public override int Deserialize(byte[] buffer, ref int pos)
        {
            if (endianness == Endianness.BigEndian)
            {
                // The byte 0x80 shifted left 24 sets the int sign bit, so big-endian 80 00 00 00
                // reads as -2147483648.
                this.Value = ((buffer[pos++] << 24)
                          | (buffer[pos++] << 16)
                          | (buffer[pos++] << 8)
                          | buffer[pos++]);

            }
            else
            {
                this.Value = (buffer[pos++]
                          | (buffer[pos++] << 8)
                          | (buffer[pos++] << 16)
                          | (buffer[pos++] << 24));
            }

            // Advances pos by four with no bounds check; the caller must supply four readable
            // bytes.
            return pos;
        }

        
        /// <summary>
        /// Serializes the record.
        /// </summary>
        /// <returns>Position in the buffer after the serialization process.</returns>
        public override int Serialize(byte[] buffer, ref int pos)
        {
            if (endianness == Endianness.BigEndian)
            {
                // Arithmetic right shift keeps the sign, but the byte casts keep only the low
                // eight bits, so -1 writes FF FF FF FF.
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
            }

            return pos;
        }

        /// <summary>
        /// Converts the value to its decimal string representation.
        /// </summary>
        /// <returns>String representation of the S32</returns>
	    public override string ToString()
	    {
		    return this.Value.ToString();
	    }
    }
}
