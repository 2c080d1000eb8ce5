/*
 * Reads big-endian integers and byte runs from a message's raw buffer through a single cursor.
 * Each call starts where the previous one stopped, so fields must be read in the same order and
 * with the same widths they were written.
 */
using System;

namespace RENMENO.Net.IPC
{
	public class ByteReader
	{
        byte[] m_buffer;

        int m_pos;

        public ByteReader(Message reader)
		{
			m_buffer = reader.RawMessage;
			// Reading skips the first eight bytes of the raw message, so the first field comes
			// from offset 8.
			m_pos = 8;
		}

        public void Byte(ref Byte data)
		{ 
            data = m_buffer[m_pos++];
		}

        /// <summary>
        /// Allocates a new array of exactly size bytes, replacing whatever the ref argument held
        /// before.
        /// </summary>
        public void Bytes(ref Byte[] data, int size)
		{
			data = new Byte[size];
            Array.Copy(m_buffer, m_pos, data, 0, size);
            m_pos += size;
		}

        public void Word(ref UInt16 data)
		{
			// High byte first: bytes 0x12 then 0x34 give 0x1234.
			data  = (ushort) (m_buffer[m_pos++] << 8);
			data += (ushort) (m_buffer[m_pos++]);
		}

        public void DWord(ref UInt32 data)
		{
			data  = (uint) m_buffer[m_pos++] << 24;
			data += (uint) m_buffer[m_pos++] << 16;
			data += (uint) m_buffer[m_pos++] << 8;
			data += (uint) m_buffer[m_pos++];
		}

		public void SByte(ref SByte data)
		{
            data = (sbyte)m_buffer[m_pos++];
		}

        public void Short(ref short data)
		{
			data  = (short) (m_buffer[m_pos++] << 8);
			data += (short) (m_buffer[m_pos++]);
		}

        public void Int(ref int data)
		{
			data  = (int) m_buffer[m_pos++] << 24;
			data += (int) m_buffer[m_pos++] << 16;
			data += (int) m_buffer[m_pos++] << 8;
			data += (int) m_buffer[m_pos++];
		}		
	}
}
