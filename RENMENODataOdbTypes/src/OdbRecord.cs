using System;

/// <summary>
/// The Types namespace.
/// </summary>
namespace RENMENO.Data.Odb.Types
{
    /// <summary>
    /// The OdbRecord class is the base class for all record classes.
    /// </summary>
    /// <remarks>
    /// An OdbRecord class consists of data elements and a constructor.
    /// The data elements (such as U24, U08 or U32) include Serialize and Deserialize methods,
    /// and the record calls them in field order, passing the buffer and the position along.
    /// <para>
    /// Each call reads or writes its bytes at the current position and advances it,
    /// honouring the endianness set in <see cref="endianness"/>.
    /// </para>
    /// </remarks>
    public abstract class OdbRecord
    {
        /// <summary>
        /// The Endianness definition
        /// </summary>
        public static Endianness endianness = Endianness.LittleEndian;

        /// <summary>
        /// This method reads buffer[pos] and obtains data from it.
        /// </summary>
        /// <param name="buffer">The data to be read</param>
        /// <param name="pos">The position to be read</param>
        /// <returns>The new position</returns>
        public abstract int Deserialize(byte[] buffer, ref int pos);

        /// <summary>
        /// This method reads data from the object and stores it to the buffer position.
        /// </summary>
        /// <param name="buffer">The data storage</param>
        /// <param name="pos">The storage position</param>
        /// <returns>The new position</returns>
        public abstract int Serialize(byte[] buffer, ref int pos);

        /// <summary>
        /// The size of the data to be read/written.
        /// </summary>
        /// <returns>Size in bytes</returns>
        public abstract int Size();

        /// <summary>
        /// The textual representation of this object
        /// </summary>
        /// <returns></returns>
        public abstract override String ToString();
    }
}
