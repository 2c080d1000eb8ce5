namespace RENMENO.Data.Odb.Types
{
    using System;
    using System.Text;

    /// <summary>
    /// Represents a string.
    /// </summary>
	public class Str : OdbRecord
	{
        /// <summary>
        /// Fixed-width byte string field, UTF-8 encoded and zero padded to the size given at
        /// construction.
        /// </summary>
        private const char NullTerminator = '\0';

        /// <summary>
        /// Size in bytes.
        /// </summary>
        private int _size;

        /// <summary>
        /// Value.
        /// </summary>
        private byte[] _value;
        
        public override Int32 Size()
        {
            return _size;
        }

        /// <summary>
        /// Initializes a new instance of the Str class.
        /// </summary>
        public Str()
        {
            _size = 0;
            _value = new byte[_size];
        }

        /// <summary>
        /// Initializes a new instance of the Str class.
        /// </summary>
        /// <param name="size">Defines the size of this string in bytes.</param>
        public Str(int size)
        {
            _size = size;
            _value = new byte[_size];
        }

        /// <summary>
        /// Checks if the string is null terminated.
        /// </summary>
        public bool IsNullTerminated
        {
            // True only if the last of the size bytes decodes to a NUL; a string with a zero byte
            // earlier but not at the end reports false.
            get { return Encoding.UTF8.GetString(_value, 0, _size).EndsWith(Str.NullTerminator.ToString()); }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value
        {
            get 
            {
                // The text stops at the first zero byte; with no zero byte, all size bytes are
                // decoded.
                int k = Array.IndexOf(_value, (byte) 0);
                if (k == -1)
                {
                    k = _size;
                }

                if (k >= 0) {
                    return Encoding.UTF8.GetString(_value, 0, (k));
                }
                // Unreachable, since k is never negative at this point.
                return string.Empty;		
            }
            set
            {
                // determine number of UTF8 bytes
                int utf8ByteCnt = Encoding.UTF8.GetByteCount(value);
                // The extra byte leaves a trailing zero in the scratch buffer, which is never
                // copied when the text fills the field.
                byte[] utf8Buffer = new byte[utf8ByteCnt + 1];
                // get UTF8 encoded bytes
                utf8ByteCnt = Encoding.UTF8.GetBytes(value, 0, value.Length, utf8Buffer, 0);
                
                // be sure to not write too much bytes
                if (utf8ByteCnt > _size)
                {
                    // Truncation is by byte, so a multibyte UTF-8 character can be cut in half;
                    // the getter then decodes a replacement character.
                    utf8ByteCnt = _size;
                }

                // copy to internal value
                Array.Copy(utf8Buffer, _value, utf8ByteCnt);

                // fill rest with 0
                for (int restIdx = utf8ByteCnt; restIdx < _size; restIdx++)
                {
                    // Padding with zeros keeps leftover bytes from an earlier, longer value out of
                    // the getter's result.
                    _value[restIdx] = 0;
                }
            }
        }

        /// <summary>
        /// Deserializes the record.
        /// </summary>
        /// <param name="buffer">buffer to use for deserialization.</param>
        /// <returns>Position in the buffer after the deserialization process.</returns>
        public override int Deserialize(byte[] buffer, ref int pos)
        {
            // A null or empty buffer leaves pos unchanged, unlike a short buffer.
            if (buffer != null && buffer.Length > 0)
            {
                // be sure to not read too much
                int restCnt = (buffer.Length - pos > _size ? _size : buffer.Length - pos);
                Array.Copy(buffer, pos, _value, 0, restCnt);

                // pos always advances by the full field size, so fields after it stay aligned even
                // after a short copy.
                pos += _size;
            }

            return pos;
        }

        /// <summary>
        /// Gets the buffer.
        /// </summary>
        /// <returns>Copy of the internal bytes.</returns>
        public byte[] GetBytes()
        {
            byte[] result = new byte[_size];

            // Returns a copy, so changing the result does not change the field.
            _value.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Serializes the record.
        /// </summary>
        /// <param name="buffer">buffer to use for serialization.</param>
        /// <returns>Position in the buffer after the serialization process.</returns>
        public override int Serialize(byte[] buffer, ref int pos)
        {
            if (buffer != null && buffer.Length > 0)
            {
                // be sure to not write too much
                int restCnt = (buffer.Length - pos > _size ? _size : buffer.Length - pos);
                Array.Copy(_value, 0, buffer, pos, restCnt);
                
                pos += _size;
            }
            return pos;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="uft8Bytes">UTF8 bytes for the string.</param>
        /// <param name="index">Start position of the source buffer</param>
        /// <returns>Number of copied UTF8 bytes.</returns>
        public int SetBytes(byte[] uft8Bytes, int index)
        {
            int utf8Cnt = 0;
            if (uft8Bytes != null)
            {
                // The index must be within the source; an index past its length makes the count
                // negative and Array.Copy throws.
                utf8Cnt = uft8Bytes.Length - index;

                // be sure to not write too much bytes
                if (utf8Cnt > _size)
                {
                    utf8Cnt = _size;
                }

                // copy value to intern byte array
                Array.Copy(uft8Bytes, index, _value, 0, utf8Cnt);

                // fill rest with 0
                for(int restIdx = utf8Cnt; restIdx < _size; restIdx++)
                {
                    _value[restIdx] = 0;
                }
            }

            // A null source returns 0 and leaves the current value as it is.
            return utf8Cnt;
        }

        /// <summary>
        /// String representation.
        /// </summary>
	    public override string ToString()
	    {
		    return this.Value;
	    }
    }
}
