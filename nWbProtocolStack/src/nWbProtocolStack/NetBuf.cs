using System;
using System.Collections;

namespace nWbProtocolStack
{
    /// <summary>
    /// Growable byte buffer with a single cursor (Pos) shared by all forward reads and writes, plus
    /// a separate comparison cursor (CmpPos). Multi-byte values are written and read high byte
    /// first.
    /// </summary>
    public class NetBuf
    {
        private ArrayList Data;
        private int iIdx;
        private string strName;
        private int iComparePos;

        public NetBuf(ushort usInitialBufferSize)
        {
            // The initial size only reserves capacity. usCount stays 0 until bytes are written.
            Data = new ArrayList(usInitialBufferSize);
        }

        /// <summary>
        /// Get or set a specific byte from whitin the collection using the "indexed" form
        /// </summary>
        public byte this[int index]
        {
            get
            {
                return (byte) Data[index];
            }
            set
            {
                Data[index] = value;
            }
        }

        /// <summary>
        /// Name of this network buffer
        /// </summary>
        public string Name
        {
            get
            {
                return strName;
            }
            set
            {
                strName = value;
            }
        }

        /// <summary>
        /// Get/Set the position of the comparison pointer within the network buffer
        /// </summary>
        public int CmpPos
        {
            get
            {
                return iComparePos;
            }
            set
            {
                iComparePos = value;
            }
        }

        /// <summary>
        /// Gets the number of bytes contained in the available data portion
        /// </summary>
        public ushort usCount
        {
            get
            {
                // The count is truncated to 16 bits, so a buffer above 65535 bytes reports a
                // wrapped count.
                return (ushort)Data.Count;
            }
        }

        /// <summary>
        /// Get/Set the current position ("cursor position") within the network buffer
        /// </summary>
        public int Pos
        {
            get
            {
                return iIdx;
            }
            set
            {
                iIdx = value;
            }
        }

        /// <summary>
        /// Clears the contents and the write/read cursor. CmpPos and Name are kept.
        /// </summary>
        public void Reset()
        {
            iIdx = 0;
            Data.Clear();
        }

        /// <summary>
        /// Save a byte value to the network buffer, advance on position
        /// </summary>
        public void FwdWriteByte(byte bByte)
        {
            // Writes always append at the end, whatever Pos is. Pos only stays in step with the
            // end if nothing moved it between writes.
            Data.Add(bByte);
            iIdx++;
        }

        /// <summary>
        /// Save a word value (16 bit) to the network buffer, high byte first
        /// </summary>
        public void FwdWriteWord(ushort usWord)
        {
            // Big-endian example: 0x1234 is stored as 0x12, 0x34.
            FwdWriteByte((byte)(usWord >> 8));      // High-Byte
            FwdWriteByte((byte)(usWord & 0xFF));    // Low-Byte
        }

        /// <summary>
        /// Writes 32 bits as two big-endian words. For example, 0x11223344 is stored as 0x11, 0x22,
        /// 0x33, 0x44.
        /// </summary>
        public void FwdWriteDword(uint uiDWord)
        {
            FwdWriteWord((ushort)(uiDWord >> 16));       //High-Word
            FwdWriteWord((ushort)(uiDWord & 0xFFFF));    //Low-Word
        }

        /// <summary>
        /// Read a byte value from the network buffer, advance position
        /// </summary>
        public byte FwdReadByte()
        {
            // Reading past the end throws, because ArrayList bounds are checked. Pos is advanced
            // only when the read succeeds.
            return (byte)Data[iIdx++];
        }

        /// <summary>
        /// Reverses FwdWriteWord. Reading 0x12, 0x34 gives 0x1234.
        /// </summary>
        public ushort FwdReadWord()
        {
            ushort usResult;

            usResult = (ushort)(FwdReadByte() << 8);
            usResult |= FwdReadByte();
            return usResult;
        }

        public uint FwdReadDword()
        {
            UInt32 uiResult;

            // The word is widened to 32 bits before the shift, so the high word is not lost.
            uiResult = (UInt32)FwdReadWord() << 16;
            uiResult |= FwdReadWord();
            return uiResult;
        }

        public void SetPosToStart()
        {
            iIdx = 0;
        }

        /// <summary>
        /// There is no bounds check. The next read or insert fails if Pos moves outside the data.
        /// </summary>
        public void AdvancePos(ushort usOffset)
        {
            iIdx += usOffset;
        }

        public void RetreatPos(ushort usOffset)
        {
            iIdx -= usOffset;
        }

        /// <summary>
        /// Insert a new byte into the byte collection
        /// </summary>
        ///<param name="iIndex">Position where the byte is to inserted</param> 
        ///<param name="bByte">Byte value to be inserted</param> 
        public void InsertByte(int iIndex, byte bByte)
        {
            Data.Insert(iIndex, bByte);
            // After an insert, Pos points just behind the inserted byte, not at its old place.
            iIdx = iIndex + 1;
        }

        /// <summary>
        /// Set new byte in the byte collection
        /// </summary>
        ///<param name="iIndex">Position where the byte is to inserted</param> 
        ///<param name="bByte">Byte value to be inserted</param> 
        public void SetByte(int iIndex, byte bByte)
        {
            Data[iIndex] = bByte;
        }

        /// <summary>
        /// Insert a new word into the byte collection
        /// </summary>
        ///<param name="iIndex">Position where the byte is to inserted</param> 
        ///<param name="usWord">Word value to be inserted</param> 
        public void InsertWord(int iIndex, ushort usWord)
        {
            Data.Insert(iIndex, (byte)(usWord >> 8));
            Data.Insert(iIndex + 1, (byte)(usWord & 0xFF));
            iIdx = iIndex + 2;
        }

        /// <summary>
        /// Insert the contents's of a collection at the current position index and advances the position
        /// </summary>
        public void InsertCollection(ICollection c)
        {
            // Locks on the source collection while its contents are taken over and counted, so
            // Count matches what was inserted.
            lock (c)
            {
                // The insert happens at Pos, not at the end. Later bytes shift right.
                Data.InsertRange(iIdx, c);
                iIdx += c.Count;
            }
        }

        /// <summary>
        /// Copy the specified number of bytes of this network buffer to the specified destination buffer, 
        /// starting at the current position
        /// </summary>
        /// <param name="nbDest">Destination buffer</param>
        /// <param name="count">Number of bytes to be copied</param>
        public void CopyTo(NetBuf nbDest, int count)
        {
            int i;

            // Locks the destination buffer object for the whole copy. Bytes are appended to it in
            // the same order.
            lock (nbDest)
            {
                for (i = 0; i < count; i++)
                {
                    // Reads this buffer from Pos onward and advances Pos once for every byte
                    // copied.
                    nbDest.FwdWriteByte((byte)Data[iIdx++]);
                }
            }
        }

        /// <summary>
        /// Copy the specified number of bytes of this network buffer to the specified array, 
        /// starting at the current position, and advance the position
        /// </summary>
        /// <param name="array">Destination array</param>
        /// <param name="arrayIndex">Index within the destination array at which copying begins</param>
        /// <param name="count">Number of bytes to be copied</param>
        public void CopyToArray(Array array, int arrayIndex, int count)
        {
            lock (array)
            {
                // ArrayList.CopyTo unboxes into the array, so the array element type must accept
                // byte values.
                Data.CopyTo(iIdx, array, arrayIndex, count);
            }

            // Pos is advanced only after the copy succeeds. A failing copy leaves Pos unchanged.
            iIdx = iIdx + count;
        }

        /// <summary>
        /// Copies the elements of the ArrayList to a new array of 8-bit values.
        /// </summary>
        /// <returns>An array of 8-bit values containing copies of the elements of the ArrayList.</returns>
        public byte[] ToArray()
        {
            // Returns a new array. Changing it does not change the buffer.
            byte[] ReturnArray = new byte[Data.Count];
            Data.CopyTo(0, ReturnArray, 0, Data.Count);
            return ReturnArray;
        }

        /// <summary>
        /// Removes the byte at the current position
        /// </summary>
        public void RemoveByte()
        {
            // Pos is not changed, so it now points at the byte that followed the removed one.
            Data.RemoveAt(iIdx);
        }

        /// <summary>
        /// Removes the byte at the specified position
        /// </summary>
        /// <param name="iIndex">The zero-based index of the byte to remove</param>
        public void RemoveByteAt(int iIndex)
        {
            Data.RemoveAt(iIndex);
        }

        /// <summary>
        /// Removes exactly 2 bytes at the specified position
        /// (Will have no effect at all if there is less than 2 bytes left after the
        /// specified index)
        /// </summary>
        /// <param name="iIndex">The zero-based index at which to start removing bytes</param>
        public void RemoveWordAt(int iIndex)
        {
            // The range is checked first, so a request near the end does nothing instead of
            // throwing.
            if ((Data.Count - iIndex) >= 2)
            {
                Data.RemoveRange(iIndex, 2);
            }
        }

        /// <summary>
        /// Removes a range of bytes at the beginning (start) of the collection
        /// </summary>
        /// <param name="iCount">Number of bytes to be removed</param>
        public void CutBytesFromStart(int iCount)
        {
            // If iCount exceeds the length, nothing is removed and Pos is untouched. Otherwise Pos
            // goes back to 0.
            if (Data.Count >= iCount)
            {
                Data.RemoveRange(0, iCount);
                iIdx = 0;
            }
        }


        /// <summary>
        /// Removes a range of bytes at the end of 
        /// the collection
        /// </summary>
        /// <param name="iCount">Number of bytes to be removed</param>
        public void CutBytesFromEnd(int iCount)
        {
            if (Data.Count >= iCount)
            {
                // After removal, Pos sits at the new end, ready for further appends.
                Data.RemoveRange(Data.Count - iCount, iCount);
                iIdx = Data.Count;
            }
        }

        /// <summary>
        /// Determines if there data compares equal by comparing the data
        /// byte by byte
        /// </summary>
        public bool Equals(NetBuf nb)
        {
            if (Data.Count != nb.Data.Count)
                return false;
            for (int i = 0; i < Data.Count; i++)
            {
                if ((byte)Data[i] != (byte)nb.Data[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Compares the specified amount of bytes of 2 buffers, returns true if equal
        /// </summary>
        public bool Compare(int iThisCmpOffset, NetBuf nb, int iCmpOffset, int iCount)
        {
            // Both comparison cursors are reset here and left one past the last compared byte when
            // every byte matched. On a mismatch they point at the differing byte. iCount 0 returns
            // true.
            CmpPos = iThisCmpOffset;
            nb.CmpPos = iCmpOffset;

            for (int i = 0; i < iCount; i++)
			{
                if ((byte)Data[CmpPos] != (byte)nb.Data[nb.CmpPos])
                    return false;
                
                CmpPos++;
                nb.CmpPos++;
			}
            return true;
        }

        public string ToStringHex8()
        {
            string str;

            str = string.Empty;

            // Builds one hex field per byte, each prefixed with a space, so a non-empty result
            // starts with a space. An empty buffer gives an empty string.
            foreach (byte bByte in Data)
            {
                str += " " + Tools.IntToHex8(bByte);
            }
            return str;
        }
       
    }
}
