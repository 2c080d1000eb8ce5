/*
 * Gives block-addressed access to a flash memory of block_cnt blocks of block_size bytes, leaving
 * the device calls to subclasses through four abstract methods. Reads and writes by linear
 * position are split at block boundaries and recursed block by block. Writes shorter than
 * bufmode_size take a word path that pads to even addresses. Longer writes take a buffer path that
 * pads to bufmode_size chunks and erases a block when the write starts at its offset 0. ToFile and
 * FromFile copy ranges between flash and a file, and FromFile reads each chunk back to verify it.
 */
using System;
using System.IO;

namespace nWbHardware.Flash
{
    internal abstract class cFlash : nHardware.IFlash
	{
		/// <summary>
		/// Writes with fewer bytes than this take the word path, and the buffer path aligns to
		/// chunks of this size. The defaults describe 104 blocks of 128 KiB, 13 MiB in all.
		/// </summary>
		protected int bufmode_size = 64;
		protected uint block_cnt = 104;
		protected uint block_size = 128*1024;
		protected byte empty_byte = 0xFF;
		
		public cFlash()
		{			
		}
		public int	BlockCnt   { get { return (int)block_cnt; } }
		public int	BlockSize  { get { return (int)block_size; } }
		public byte	EmptyByte  { get { return empty_byte; } }
		
		/// <summary>
		/// Example with 128 KiB blocks: pos 131000 and 1000 bytes give block 0, address 131000. The
		/// 72 bytes left in block 0 are read first, and the other 928 are read by recursion from
		/// pos 131072 and copied in after them. Returns -1 if the first part fails and -2 if the
		/// rest does.
		/// </summary>
		public int Read(uint pos, ref byte[] data)
		{
			uint	blockNo = pos / block_size;
			uint address = pos % block_size;
			
			// A read ending exactly on the block boundary stays within this block.
			if (address + data.Length <= block_size)
			{
				return Read(blockNo, address, (uint)data.Length, ref data);
			}
			else
			{
				uint	tmpLength = block_size - address; // rest until end of this block
				byte[]	tmpData = new byte[data.Length - tmpLength];
				if (0 == Read(blockNo, address, tmpLength, ref data))
				{
					if (0 == Read(pos + tmpLength, ref tmpData))
					{
						Array.Copy(tmpData, 0, data, (int)tmpLength, tmpData.Length);
						return 0;
					}
					else
						return -2;
				}
				else
					return -1;
			}
		}
			
		/// <summary>
		/// Checks the block index, the array capacity and that the range stays inside the block,
		/// returning -1, -2 or -3 respectively; otherwise returns the device result. The data fills
		/// the array from index 0.
		/// </summary>
		public int Read(uint blockNo, uint address, uint length, ref byte[] data)
		{
			if (block_cnt > blockNo)
			{
				if (length <= data.Length)
				{
					if (address + length <= block_size)
					{
						return (int)FlashRead(blockNo, address, length, data);
					}
					else
						return -3;
				}
				else
					return -2;
			}
			else
				return -1;
		}
		
		/// <summary>
		/// The path is chosen by data.Length alone: with the default size, 63 bytes or fewer are
		/// written word-wise and 64 or more through the buffer path.
		/// </summary>
		public int Write(uint pos, byte[] data)
		{
			if (data.Length < bufmode_size)
				return this.WriteWord(pos, data);
			else
				return this.WriteBuffer(pos, data);
		}
		
		/// <summary>
		/// The path is chosen by data.Length, not by length.
		/// </summary>
		public int Write(uint blockNo, uint address, uint length, byte[] data)
		{
			if (data.Length < bufmode_size)
				return this.WriteWord(blockNo, address, length, data);
			else
				return this.WriteBuffer(blockNo, address, length, data);
		}

		private int WriteBuffer(uint pos, byte[] data)
		{
			uint blockNo = pos / block_size;
			uint address = pos % block_size;
			
			// A range that ends at or before the block end is written in one call.
			if (address + data.Length <= block_size)
			{
				return WriteBuffer(blockNo, address, (uint)data.Length, data);
			}
			else
			{
				uint tmpLength = block_size - address; // rest until end of this block
				if (0 == WriteBuffer(blockNo, address, tmpLength, data))
				{
					byte[] tmpData = new byte[data.Length - tmpLength];
					Array.Copy(data, (int)tmpLength, tmpData, 0, tmpData.Length);
					// The remainder recurses from the next block's address 0, so the buffer path
					// erases that block before writing it, and a range over several blocks is
					// written one block per call.
					return WriteBuffer(pos + tmpLength, tmpData);
				}
				else 
					return -1;
			}
		}
		/// <summary>
		/// Writes length bytes at address by widening the range to whole bufmode_size chunks and
		/// filling the padding with bytes read from flash, so the bytes around the range are
		/// rewritten with their old content. Returns -1 for a bad block and -2 for a range past the
		/// block end.
		/// </summary>
		private int WriteBuffer(uint blockNo, uint address, uint length, byte[] data)
		{
			int	retVal = -1;
			if (block_cnt > blockNo)
			{				
				if (address + length <= block_size)
				{
					// A write starting at offset 0 erases the whole block first, so the rest of
					// that block does not keep its old content.
					if (0 == address)
						this.Erase(blockNo);
					
					int start = (int)address;
					int end = (int)(address + length);
					int start_buffer = start / bufmode_size * bufmode_size;
					// Rounds end up to the next chunk boundary. For
					// example, start 10 and end 70 with size 64 give the range 0..128.
					int end_buffer = (end + bufmode_size - 1) / bufmode_size * bufmode_size;
					int length_buffer = end_buffer - start_buffer;
					byte[] buffer = new byte[length_buffer];
					
					// keep unmodified data
					if (start_buffer < start)
						this.Read(blockNo, (uint)start_buffer, (uint)(start - start_buffer), ref buffer);
					
					if (end_buffer > end)
					{
						int length_last_bytes = end_buffer - end;
						byte[] last_bytes = new byte[length_last_bytes];
						// Reads the bytes after the range up to the chunk end and places them at
						// the tail of buffer.
						this.Read(blockNo,(uint)(end_buffer - length_last_bytes), (uint)length_last_bytes, ref last_bytes);							
						Array.Copy(last_bytes, 0, buffer, length_buffer - length_last_bytes, length_last_bytes);
					}
					
					// inject new data 
					Array.Copy(data, 0, buffer, start - start_buffer, (int)length);
					
					retVal = (int) this.FlashWriteBuffer(blockNo, (uint)start_buffer, (uint)length_buffer, buffer);
					if (0 == retVal)
					{
						// currBlockNo and currAddress are static, so all instances share one last
						// successful write position.
						currBlockNo = blockNo;
						currAddress = address;
					}
					return retVal;
				}
				else 
					return -2;
			}
			else 
				return -1;
		}
		private int WriteWord(uint pos, byte[] data)
		{
			uint	blockNo = pos / block_size;
			uint	address = pos % block_size;
			
			if (address + data.Length <= block_size)
			{
				return WriteWord(blockNo, address, (uint)data.Length, data);
			}
			else
			{
				uint tmpLength = block_size - address; // rest until end of this block
				if (0 == WriteWord(blockNo, address, tmpLength, data))
				{
					byte[] tmpData = new byte[data.Length - tmpLength];
					Array.Copy(data, (int)tmpLength, tmpData, 0, tmpData.Length);
					return WriteWord(pos + tmpLength, tmpData);
				}
				else 
					return -1;
			}
		}
		/// <summary>
		/// Aligns the write to an even address and length for the word call. An odd address moves
		/// back one byte, and that byte is read from flash into local[0]; an odd end gets a 0xFF
		/// pad byte. Example: address 5 and length 3 become address 4 and length 4 with the bytes
		/// old, d0, d1, d2.
		/// </summary>
		private int WriteWord(uint blockNo, uint address, uint length, byte[] data)
		{
			int	retVal = -1;
			// The two spare bytes leave room for the leading byte and the pad byte.
			byte[] local = new byte[length+2];
			if (block_cnt > blockNo)
			{				
				if (address + length <= block_size)
				{
					if (0x1 == (address & 0x01))
					{
						length++;
						address--;
						this.Read(blockNo, address, 1, ref local);
						Array.Copy(data, 0, local, 1, (int)length-1);
					}
					else
						Array.Copy(data, 0, local, 0, (int)length);
						
					if (0x01 == ((address + length) & 0x01))
						local[length++] = 0xFF;
						
					retVal = (int) FlashWriteWord(blockNo, address, length, local);
					if (0 == retVal)
					{
						currBlockNo = blockNo;
						currAddress = address;
					}
					return retVal;
				}
				else 
					return -2;
			}
			else 
				return -1;
		}

		/// <summary>
		/// Erases one block through the device and returns its result, or returns -1 for a block
		/// index out of range. It also resets the shared last-write position to 0.
		/// </summary>
		public int Erase(uint blockNo)
		{
			if (block_cnt > blockNo)
			{
				currAddress = 0;
				currBlockNo = 0;
				uint rv = FlashErase(blockNo);
				return (int)rv;
			}
			else
				return -1;
		}
		
		protected abstract uint FlashWriteBuffer(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData);
		protected abstract uint FlashWriteWord(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData);
		protected abstract uint FlashRead(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData);
		protected abstract uint FlashErase(uint uiBlockNo);
		private static uint currBlockNo;
		private static uint currAddress;
		
		/// <summary>
		/// Copies size bytes from flash, starting at linear offset, into a newly created file, one
		/// chunk per pass that ends at the block boundary. Example: offset 131000 and size 200 read
		/// 72 bytes from block 0, then 128 from block 1. Returns 0, or -1 on any exception.
		/// </summary>
		public int ToFile(uint offset, uint size, string file)
		{
			FileStream fs = null;
			int retVal = int.MinValue;
			uint blockSize = 0;
			try
			{
				fs = new FileStream( file, FileMode.Create);
				do
				{
					uint	blockNo = offset / block_size;
					uint	address = offset % block_size;
					
					blockSize = (block_size - address < size)? block_size - address : size;
					byte[]	data = new byte[blockSize];
					this.Read(blockNo, address, blockSize, ref data);
					fs.Write(data, 0, data.Length);
					size -= blockSize;
					offset += blockSize;
				}while (size!=0);
				
				retVal = 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("Flash error write file: {0}", e.Message);
				retVal = -1;
			}
			finally
			{
				if (null != fs)
					fs.Close();
			}
			return retVal;
		}
		/// <summary>
		/// Writes the whole flash, block_cnt times block_size bytes, to a file.
		/// </summary>
		public virtual int Dump(string file)
		{
			return this.ToFile(0, block_cnt*block_size, file);
		}
		
		public int FromFile(uint offset, string file)
		{
			return FromFile(offset, file, 0);
		}
		
		/// <summary>
		/// Writes the file content after byte offset into flash from linear flashOffset, then reads
		/// each chunk back and compares it byte by byte. Returns 0 when every chunk was written and
		/// verified, -2 when any failed, and -1 on an exception such as a missing file.
		/// </summary>
		public int FromFile(uint offset, string file, uint flashOffset)
		{
			int retVal = -2;
			FileStream fs = null;
			uint blockSize = 0;
			uint address = flashOffset;
			bool ok = true;
			try
			{
				fs = new FileStream( file, FileMode.Open);
				fs.Seek(offset, SeekOrigin.Begin);

				uint fileSize = (uint)fs.Length - offset;
				uint toGo = fileSize;
				Console.WriteLine("");
				do
				{
					uint    blockNo = address / block_size;
					uint	addr = address % block_size;
					
					// Chunks end at the next block boundary, so a nonzero flashOffset only
					// shortens the first chunk.
					blockSize = (block_size - addr < toGo) ? block_size - addr : toGo;
					
					byte[] data = new byte[blockSize];
					fs.Read(data, 0, data.Length);
					
					// Each chunk goes through Write, so a chunk of 64 or more bytes starting at a
					// block's offset 0 erases that block first.
					if (0 != this.Write(blockNo, addr, blockSize, data))
					{
						// Write and verify errors are logged and make the method return -2.
						Console.WriteLine("write error at block {0}", blockNo);
						ok = false;
					}
					else
					{
						byte[] buffer = new byte[blockSize];
						this.Read(blockNo, addr, blockSize, ref buffer);
						for (int i = 0; i < blockSize; i++)
						{
							if (data[i] != buffer[i])
							{
								Console.WriteLine("verify error at block {0} byte {1}", blockNo, i);
								ok = false;
								break;
							}
						}
					}
					
					toGo -= blockSize;
					address += blockSize;
					
					// Example: with flashOffset 0 and fileSize 262144, the first 131072-byte chunk
					// prints 50% done.
					Console.Write("\r{0}% done", 100*(address-flashOffset) / fileSize);
				}while (toGo!=0);
				
				if (ok)
					retVal = 0;
			}
			catch (Exception e)
			{
				Console.WriteLine("Flash error read file: {0}", e.Message);
				retVal = -1;
			}
			finally
			{
				if (null != fs)
					fs.Close();
			}
			
			return retVal;
		}
		/// <summary>
		/// Erases each block in turn and ignores each result.
		/// </summary>
		public void Reset()
		{
			for (uint blockNo = 0; blockNo < block_cnt; blockNo++)
				Erase(blockNo);
		}

		public void ResetBlockHeaders()
		{
			// Covers every block, 0 through block_cnt - 1.
			ResetBlockHeaders(0, this.block_cnt-1);
		}

		/// <summary>
		/// Writes two zero bytes at offset 2 of each block from StartBlockNo through EndBlockNo
		/// inclusive. It goes straight to the word path, so no erase happens, and the even offset
		/// and length need no padding.
		/// </summary>
		public void ResetBlockHeaders(uint StartBlockNo, uint EndBlockNo)
		{
			byte[] data = new byte[2] {0,0};

			for (uint i = StartBlockNo; i <=  EndBlockNo; i++)
			{
				WriteWord(i, 2, (uint)data.Length, data);
			}
		}
	}
}
