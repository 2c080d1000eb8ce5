using System;

// 4 Types 

// Definition of the basic odb types: U08, U16, U32, S08, S16, S32, str 
// It is expected that in the future on demand other odb16 related types will be added here.

namespace RENMENO.Data.Odb.Types
{
    // --------------------------------------------------------------------------
    /// <summary>
    /// class S08 - signed byte used within odb records.
    /// </summary>
    public class S08 : OdbRecord
    {
        /// <summary>
        /// One byte on the wire, the same as U08. Only the meaning of the value differs.
        /// </summary>
        private const int size = 1;

        /// <summary>
        /// sbyte, signed byte value und entry in odb record
        /// </summary>
        public sbyte Value;

		/// <summary>
		/// Size of S08 object
		/// </summary>
		/// <returns>returns one byte</returns>
        public override int Size()
        {
            return size;
        }

		/// <summary>
		/// Default constructor for S08 object
		/// </summary>
		public S08()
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
            // The cast reinterprets the bit pattern, so 0xff reads as -1.
            Value = (sbyte)buffer[pos++];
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
            // The cast back keeps the two's-complement bits, so -1 is written as 0xff and the
            // round trip is exact.
            buffer[pos++] = (byte)Value;

            return pos;
        }

		/// <summary>
		/// Give description of used for this class.
		/// 
		/// Value property is formated with the string function returning:
		/// Value
		/// </summary>
		/// <returns>String representation</returns>
        public override string ToString()
		{
			// Unlike U08, there is no hex suffix, only the signed decimal value.
			return Value.ToString();
		}

    }

}
