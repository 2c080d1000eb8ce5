using System;

// 4 Types 

// Definition of the basic odb types: U08, U16, U32, S08, S16, S32, Str 
// It is expected that in the future on demand other odb16 related types will be added here.

namespace RENMENO.Data.Odb.Types
{
    /// <summary>
    /// class U08 - unsigned byte used within odb objects.
    /// </summary>
    public class U08 : OdbRecord
    {
        private const int size = 1;

        /// <summary>
        /// byte, unsigned byte value und entry in odb object
        /// </summary>
        public byte Value;

		/// <summary>
		/// Size of U08 object
		/// </summary>
		/// <returns>returns one byte</returns>
        public override int Size()
        {
            return size;
        }

		/// <summary>
		/// Default constructor for U08 object
		/// </summary>
		public U08()
        {
        }

        /// <summary>
        /// De-serializes a byte buffer
        /// </summary>
        /// <param name="buffer">The buffer to de-serialize</param>
        /// <param name="pos">Index into the buffer to begin at.  On return points to the
        ///  the byte just after what was de-serialized into this object</param>
        /// <returns>Index after the de-serializied buffer part</returns>
        public override int Deserialize(byte[] buffer, ref int pos)
        {
            // Reads exactly one byte and advances pos by one; the caller must ensure pos is inside
            // the buffer, or indexing throws IndexOutOfRangeException.
            Value = buffer[pos++];
            return pos;
        }

		/// <summary>
		/// Serializes an object
		/// </summary>
		/// <param name="buffer">The buffer to receive the serialized object data</param>
		/// <param name="pos">Index into the buffer to begin at.  On return the index is
		/// one past the serialized data</param>
		/// <returns>Index after the serialized buffer part</returns>
		public override int Serialize(byte[] buffer, ref int pos)
        {
            // Writes exactly one byte at pos. The buffer is sized by the caller from Size(), so
            // this must stay in step with the size constant.
            buffer[pos++] = Value;
            return pos;
        }

		/// <summary>
		/// Give description of used for this class
		/// Format: Value[Hex]
		/// 
		/// Value hold actual value in Hexadecimal form
		/// </summary>
		/// <returns>String representation of U08 object</returns>
		public override string ToString()
		{
			// Both placeholders refer to the same argument, so 200 prints as "200" then a tab then
			// "[0xc8]".
			return string.Format("{0}\t[0x{0:x2}]", Value);
		}
	}
}
