/*
 * Stores text log lines in one raw flash block: a 12-byte header holding BLOCK_ID, then ASCII
 * messages each ended by a 0x00 byte, appended until the block is full. The constructor checks the
 * header and scans the content to find where writing resumes, erasing and re-stamping the block
 * when either check fails. Add appends, while Export and ExportNotArchived read messages back
 * newest first. The two-character AS and AE markers written by the archive-flag methods let
 * ExportNotArchived stop at the last archived section. Every member locks the cTextLog type, which
 * all instances share; Monitor locks are re-entrant, so the nested locks do not block.
 */
using System;
using System.Collections;
using System.Text;

using nHardware;

namespace nWbLogging
{
	public class cTextLog
	{
		private const string BLOCK_ID = "TEXTLOG-102";
		private const int BLOCK_ID_LEN = 12;
		private const int BLOCK_DAT_START = 12;

		private const byte DELIM = (byte)0x00;
		private const int DELIM_LENGTH = 1;

		private const uint FLAG_LENGTH = 2;
		private const string FLAG_ARCHIVE_START = "AS";
		private const string FLAG_ARCHIVE_END = "AE";

		private uint BLOCK_IDX = 0;
		public int BLOCK_SIZE = cHardware.GetFlash().BlockSize;
		private int BLOCK_DAT_SIZE = cHardware.GetFlash().BlockSize - BLOCK_ID_LEN;
		private byte EMPTY_BYTE = cHardware.GetFlash().EmptyByte;

		private bool IsInit = false;
		/// <summary>
		/// Free bytes left in the data area; BLOCK_DAT_SIZE minus this value is the number already
		/// written after the header.
		/// </summary>
		private UInt32 freeBlockMem = 0;

		public cTextLog(UInt32 RawBlockNo)
		{
			this.BLOCK_IDX = RawBlockNo;
			Init();
		}

		public UInt32 BlockNo
		{
			get { return BLOCK_IDX; }
		}

		private void Init()
		{
			lock (typeof(cTextLog))
			{
				// Either failure erases the block; after an erase the content scan still runs and,
				// on the fresh block, succeeds.
				if (ProofBlockID() != 0) InitBlock();
				if (ProofBlockContent() != 0) InitBlock();

				IsInit = true;
			}
		}

		private int ProofBlockID()
		{
			lock (typeof(cTextLog))
			{
				int rc = -1;
				byte[] idData = new byte[BLOCK_ID_LEN];
				cHardware.GetFlash().Read(BLOCK_IDX, 0, BLOCK_ID_LEN, ref idData);

				string strID = System.Text.Encoding.ASCII.GetString(idData, 0, BLOCK_ID_LEN);
				// Compares only the 11 characters of BLOCK_ID; the 12th header byte is not
				// checked.
				rc = string.Compare(strID, 0, BLOCK_ID, 0, BLOCK_ID.Length);

				return rc;
			}
		}

		private int ProofBlockContent()
		{
			byte[] block_data = new byte[BLOCK_SIZE];
			int lastFF = 0;
			int lastDelim = 0;

			cHardware.GetFlash().Read(BLOCK_IDX, 0, (uint)block_data.Length, ref block_data);

			// lastFF is the first empty byte, that is, the end of written data; a block with no
			// empty byte counts as full.
			lastFF = FindFirstEmptyByte(block_data);
			if (lastFF < 0)
			{
				lastFF = block_data.Length;
			}
			if (lastFF < BLOCK_ID_LEN)
			{
				return -1;
			}

			// Searches back for the last 0x00. In a fresh block the 12th header byte is the
			// padding 0x00 written by InitBlock, so lastDelim is 11 and passes the check below.
			for (int i = Math.Min(lastFF, block_data.Length - 1); i > 0; i--)
			{
				if (block_data[i] == DELIM)
				{
					lastDelim = i;
					break;
				}
			}

			if (lastDelim < BLOCK_ID_LEN - 1)
			{
				return -1;
			}

			// Bytes between the last delimiter and the first empty byte form an unterminated
			// message and are overwritten with 0x00, with both ends rounded up to even offsets.
			// For example, lastDelim 41 and lastFF 46 give a 4-byte write at offset 42.
			if (lastDelim != lastFF - 1)
			{
				int iStart = lastDelim;
				int iStop = lastFF - 1;

				if ((iStart & 0x01) > 0) iStart++;
				if ((iStop & 0x01) > 0) iStop++;

				byte[] emptyData = new byte[iStop - iStart];
				cHardware.GetFlash().Write(BLOCK_IDX, (uint)iStart, (uint)(iStop - iStart), emptyData);
			}

			// For a fresh block lastFF is 12, giving the full BLOCK_DAT_SIZE.
			freeBlockMem = (uint)(BLOCK_SIZE - lastFF);

			return 0;
		}

		/// <summary>
		/// Binary search for the first EMPTY_BYTE, assuming written bytes come first and empty ones
		/// follow. The step halves each pass down to 1, and the search ends when it lands twice on
		/// the same empty byte. With 16 bytes and the first empty at 5, it probes 8, 4, 6, 5, 4, 5
		/// and returns 5. It returns -1 when the pointer runs past the end without a hit, and 0
		/// when it would step below zero.
		/// </summary>
		private int FindFirstEmptyByte(byte[] dat)
		{
			int q = dat.Length;
			int s = q / 2;
			int iPointer = q / 2;
			int iResult = -1;

			while (true)
			{
				if (s > 1)
					s /= 2;

				if (iPointer < 0 || iPointer >= q)
					break;

				if (dat[iPointer] == EMPTY_BYTE)
				{
					if (iResult == iPointer)
						break;
					iResult = iPointer;

					if (iPointer - s < 0)
					{
						iResult = 0;
						break;
					}
					iPointer -= s;
				}
				else
				{
					iPointer += s;
				}
			}
			return iResult;
		}

		public int Add(String msg)
		{
			lock (typeof(cTextLog))
			{
				if (!IsInit)
				{
					Init();
				}
				int rc = int.MinValue;

				ASCIIEncoding utf8 = new ASCIIEncoding();

				// dataFree holds the bytes already used, so the message goes right after them.
				uint dataFree = (uint)(BLOCK_DAT_SIZE - freeBlockMem);
				int iMsgLen = msg.Length + DELIM_LENGTH;

				// Needs room for the message plus its 0x00, at one byte per character under ASCII.
				// With 100 bytes used, "abc" writes 4 bytes at offset 112.
				if (BLOCK_DAT_SIZE >= dataFree + msg.Length + DELIM_LENGTH)
				{
					byte[] dat = new byte[iMsgLen];
					utf8.GetBytes(msg).CopyTo(dat, 0);

					Byte[] b = BitConverter.GetBytes(DELIM);
					Array.Copy(b, 0, dat, iMsgLen - DELIM_LENGTH, DELIM_LENGTH);

					rc = cHardware.GetFlash().Write(BLOCK_IDX, BLOCK_DAT_START + dataFree, (uint)dat.Length, dat);
					if (rc == 0)
					{
						// freeBlockMem moves only on a successful write, so a failed write leaves
						// the next Add at the same offset.
						freeBlockMem = (uint)(BLOCK_DAT_SIZE - (dataFree + dat.Length));
					}
				}
				else
				{
					// -2 means the block is full; other codes come from the flash write.
					rc = -2;
				}

				return rc;
			}
		}

		private int Export(bool OnlyNew, ref ArrayList eventList)
		{
			lock (typeof(cTextLog))
			{
				if (!IsInit)
				{
					Init();
				}

				bool isStop = false;
				bool isFileEnd = false;

				ASCIIEncoding utf8 = new ASCIIEncoding();

				int rc = -1;
				uint dataSize = (uint)(BLOCK_DAT_SIZE - freeBlockMem);
				if (dataSize == 0)
				{
					rc = 0;
				}
				else
				{
					byte[] Data = new byte[dataSize];
					cHardware.GetFlash().Read(BLOCK_IDX, (uint)BLOCK_DAT_START, (uint)Data.Length, ref Data);

					// Walks backwards from the final delimiter, each pass moving iPointer to the
					// previous delimiter or to 0, so messages come out newest first.
					int iPointer = (int)dataSize - DELIM_LENGTH;
					int iLimit = (int)dataSize - DELIM_LENGTH;
					int iEnd = (int)dataSize - DELIM_LENGTH;

					while (iLimit > 0 && !isStop)
					{
						iEnd = iPointer;

						do
						{
							iPointer--;
						}
						while (iPointer > 0 && Data[iPointer] != DELIM);

						if (Data[iEnd] == DELIM)
						{
							// The first message starts at 0 with no delimiter before it.
							if (iPointer == 0)
								iLimit = iPointer;
							else
								iLimit = iPointer + DELIM_LENGTH;

							int iMsgLen = iEnd - iLimit;

							try
							{
								String newEvent = utf8.GetString(Data, iLimit, iMsgLen);
								// For ExportNotArchived, scanning back from the newest, an AE
								// marker followed by an older AS stops the walk, but entries
								// between them are still exported: m1, AS, m2, AE, m3 yields m3
								// then m2.
								if(OnlyNew && FLAG_LENGTH == iMsgLen)
								{
									switch (newEvent)
									{
										case FLAG_ARCHIVE_END:
											isFileEnd = true;
											break;
										case FLAG_ARCHIVE_START:
											if (isFileEnd)
											{
												isStop = true;
											}
											break;
										default:
											break;
									}
								}

								// Messages of two characters or fewer are left out, which drops
								// the AS and AE markers and the empty entries left by the content
								// repair.
								if (FLAG_LENGTH < iMsgLen)
								{
									eventList.Add(newEvent);
								}
							}
							catch
							{
							}
						}
					}

					rc = 0;
				}

				return rc;
			}
		}

		public int Export(ref ArrayList eventList)
		{
			return Export(false, ref eventList);
		}

		public int ExportNotArchived(ref ArrayList eventList)
		{
			return Export(true, ref eventList);
		}

		public int ClearBlock()
		{
			lock (typeof(cTextLog))
			{
				if (!IsInit)
				{
					Init();
				}

				return InitBlock();
			}
		}

		private int InitBlock()
		{
			lock (typeof(cTextLog))
			{
				int rc = -1;
				rc = cHardware.GetFlash().Erase(BLOCK_IDX);

				if (rc == 0)
				{
					byte[] idData = new byte[BLOCK_ID_LEN];
					// BLOCK_ID is 11 characters, so the 12th header byte stays 0x00 from the new
					// array.
					System.Text.Encoding.ASCII.GetBytes(BLOCK_ID).CopyTo(idData, 0);
					rc = cHardware.GetFlash().Write(BLOCK_IDX, 0, BLOCK_ID_LEN, idData);
					if (rc == 0)
					{
						// The free size is reset only when both the erase and the header write
						// succeed.
						freeBlockMem = (uint)(BLOCK_DAT_SIZE);
					}
				}

				return rc;
			}
		}

		public int FreeMemSize
		{
			get
			{
				lock (typeof(cTextLog))
				{
					if (!IsInit)
					{
						Init();
					}

					return (int)freeBlockMem;
				}
			}
		}

		public int WriteArchiveFlagStart()
		{
			return Add(FLAG_ARCHIVE_START);
		}

		public int WriteArchiveFlagEnd()
		{
			return Add(FLAG_ARCHIVE_END);
		}
	}
}
