/*
 * Serializes values big-endian into a buffer allocated once at construction, with one cursor that
 * advances per call. GetMessage wraps the buffer together with the number of bytes written so far.
 * Call it after the last field is written. Every write indexes the fixed buffer, so bufferSize
 * must cover all fields.
 */
using System;

namespace RENMENO.Net.IPC
{
	public class ByteWriter
	{
		byte[] m_buffer;

		int m_pos;

        public ByteWriter(int bufferSize)
		{
			m_buffer = new byte[bufferSize];
		}

		/// <summary>
		/// The cursor serves as the message length, so only bytes written before this call count.
		/// </summary>
		public Message GetMessage()
		{
			return new Message(m_buffer, m_pos);
		}

		public void Byte(ref byte data)
		{
            m_buffer[m_pos++] = data;
		}

        /// <summary>
        /// Always advances by exactly size bytes. A longer array is cut to size. A shorter one is
        /// copied whole and the rest is zeroed: a 3-byte array with size 20 leaves 17 zero bytes.
        /// </summary>
        public void Bytes(ref byte[] data, int size)
        {
            if (size <= data.Length)
            {
				Array.Copy(data, 0, m_buffer, m_pos, size);
                m_pos += size;
            }
            else
            {
                Array.Copy(data, 0, m_buffer, m_pos, data.Length);
                Array.Clear(m_buffer, m_pos + data.Length, size - data.Length);
                m_pos += size;
            }
        }

        public void Word(ref UInt16 data)
		{
			m_buffer[m_pos++] = (byte)(data >> 8);
            m_buffer[m_pos++] = (byte)(data);
		}


        public void DWord(ref UInt32 data)
		{
			m_buffer[m_pos++] = (byte)(data >> 24);
			m_buffer[m_pos++] = (byte)(data >> 16);
			m_buffer[m_pos++] = (byte)(data >> 8);
            m_buffer[m_pos++] = (byte)(data);
		}

        public void SByte(ref SByte data)
		{
            m_buffer[m_pos++] = (byte)data;
		}

        public void Short(ref short data)
		{
			m_buffer[m_pos++] = (byte)(data >> 8);
            m_buffer[m_pos++] = (byte)(data);
		}

        public void Int(ref int data)
		{
			m_buffer[m_pos++] = (byte)(data >> 24);
			m_buffer[m_pos++] = (byte)(data >> 16);
			m_buffer[m_pos++] = (byte)(data >> 8);
            m_buffer[m_pos++] = (byte)(data);
		}		
	}
}
