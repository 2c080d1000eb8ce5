using System;
using System.Text;
using System.Collections;
using nHardware;
using nWbHardware.Tools;

namespace nFileIO
{
	/// <summary>
	/// This class implements a raw file system. It assumes unique file names. It
	/// does not implement directory entries or subdirectories. 
	/// 
	/// Layout per entry {file header, data, postamble}.
	///	The file name must not be empty.
	///	The Flags are designed such that a "new" entry is EmptyByte on both words
	///	Once the archive bit is cleared the file is considered archived
	///	Once the delete bit is cleared the file is considered deleted
	///	Once the private bit is cleared the file is considered private
	/// 
	/// Offset	Field	Description
	///	0 *50	Name	The file name is the ASCII string of up to 50 letters
	///	50 *4	Length	Total length of the data (4 bytes long). Range 0-2GByte.
	///	54 *2	CRC		CRC of the data. Used to check if the data is correct.
	/// 56 *8	Time	Timestamp. What time was the file created?
	/// 64 *2	Flags	Flags: private, archive, deleted
	///					0x0001 - archived, 0x0002 - deleted, 0x0004 - private
	///					Note: inverse logic is used.
	///	66 *	Data	Data to encompass the file
	/// EOD *3	End		Fixed 3 char string "eof" marks end of file. This is used
	///					when the directory is checked and files are found then no
	///					more characters, therefore to stop looking for files.
	/// 
	/// </summary>
	public class RawFileDisk
	{
		/// <summary>
		/// The first 12 bytes of the flash block hold the disk label; the rest is the data area.
		/// </summary>
		public static readonly int DISK_DAT_SIZE = cHardware.GetFlash().BlockSize - 12;
		private const int DISK_ID_START = 0;
		private const int DISK_ID_LEN = 12;
		private const int DISK_DAT_START = DISK_ID_LEN;
		private const int FILE_NAME_LEN = 50;
		private const int FILE_LENGTH_LEN = 4;
		private const int FILE_CRC_LEN = 2;
		private const int FILE_TIME_LEN = 8;
		private const int FILE_ATTR_LEN = 2;
		public const int FILE_HEADER_SIZE = FILE_NAME_LEN + FILE_LENGTH_LEN + FILE_CRC_LEN + FILE_TIME_LEN + FILE_ATTR_LEN;
		private const int FILE_END_ID_LEN = 3;
		private const string FILE_END_ID = "eof";
		private const int FILE_OVERHEAD = FILE_HEADER_SIZE + FILE_END_ID_LEN;

		#region READ_WRITE_FUNCTIONS

		private uint _RawBlockNo;
		private uint _MemFree;
		private uint _MemUsed;
		private uint _MemTotal;
		private string _Label = String.Empty;
		private Hashtable FileList = new Hashtable();

		public RawFileDisk(uint RawBlockNo, string Label)
		{
			_RawBlockNo = RawBlockNo;
			_Label = Label;
			_MemTotal = (uint)DISK_DAT_SIZE;
			InitFileDisk();
		}

		private bool isLocked = false;
		private bool hasNewData = false;

		private void InitFileDisk()
		{
			bool allok = true;
			string DiskID = string.Empty;
			if (DiskReadID(_RawBlockNo, out DiskID) == 0)
			{
				// A label mismatch or read failure erases the block and writes a fresh label, so
				// all entries on it are lost.
				if (DiskID.TrimEnd((char)0) != _Label)
				{
					allok = false;
				}
			}
			else
			{
				allok = false;
			}

			FileList.Clear();
			_MemUsed = 0;
			_MemFree = _MemTotal;
			hasNewData = false;

			if (allok) DiskGetDirectory();

			// Format is reached only when the label check fails; a failed directory scan leaves
			// the disk full instead.
			if (!allok) Format();
		}

		public string Label
		{
			get { return _Label; }
		}

		public uint MemFree
		{
			get
			{
				// A locked disk reports no free space.
				if (!isLocked) return _MemFree;
				return 0;
			}
		}

		public uint MemUsed
		{
			get { return _MemUsed; }
		}


		public uint MemTotal
		{
			get { return _MemTotal; }
		}

		public uint FileCount
		{
			get { return (uint)FileList.Count; }
		}

		public bool HasNewData
		{
			get { return hasNewData; }
			set { hasNewData = value; }
		}

		private int DiskGetDirectory()
		{
			lock (typeof(RawFileDisk))
			{
				int ret = 0;
				try
				{
					FileList.Clear();
					uint block = 0;
					byte[] header = new byte[FILE_HEADER_SIZE];
					byte[] fname = new byte[3];

					// The scan stops early enough that a full header plus the "eof" marker could
					// still fit; entries are packed back to back from offset 0 of the data area.
					while (block < RawFileDisk.DISK_DAT_SIZE - RawFileDisk.FILE_OVERHEAD)
					{
						cHardware.GetFlash().Read(_RawBlockNo, DISK_DAT_START + block, FILE_HEADER_SIZE, ref header);
						byte ck = cHardware.GetFlash().EmptyByte;
						for (int i = 0; i < header.Length; i++)
						{
							ck &= header[i];
						}
						// A header whose bytes are all EmptyByte has never been written, so it
						// marks the end of the used area.
						if (ck == cHardware.GetFlash().EmptyByte) break;

						int index = 0;
						string name = System.Text.Encoding.ASCII.GetString(header, index, FILE_NAME_LEN);
						name = name.Trim(new char[] { (char)0 });
						index += FILE_NAME_LEN;
						uint length = BitConverter.ToUInt32(header, index);
						index += 4;
						ushort crc = BitConverter.ToUInt16(header, index);
						index += 2;
						long time = BitConverter.ToInt64(header, index);
						index += 8;
						ushort flags = BitConverter.ToUInt16(header, index);
						index += 2;
						uint _block = block;
						// The 3 bytes right after the data must read "eof"; otherwise the length
						// field or the entry is damaged and the scan stops with -1.
						cHardware.GetFlash().Read(_RawBlockNo, DISK_DAT_START + block + FILE_HEADER_SIZE + length, 3, ref fname);
						string end_of_file = System.Text.Encoding.ASCII.GetString(fname, 0, fname.Length);
						if (end_of_file == FILE_END_ID)
						{
							RawFileInfo fi =
								new RawFileInfo(name, length, crc, time, flags, _RawBlockNo, _block);
							FileList.Add(name, fi);
							if (!fi.ArchiveFlag & !fi.DeleteFlag)
							{
								hasNewData = true;
							}
							ret = 0;
							// Example: a 10 byte file takes 66 + 10 + 3 = 79 bytes, so the next
							// header starts 79 bytes later.
							block += length + FILE_OVERHEAD;
							_MemUsed = block;
						}
						else
						{
							ret = -1;
							break;
						}
					}
				}
				catch 
				{
					ret = -10;
				}
				if (ret == 0)
				{
					_MemFree = _MemTotal - _MemUsed;
				}
				else
				{
					// On any scan failure the disk reports itself full so no write is appended
					// after an unreadable entry.
					_MemFree = 0;
					_MemUsed = _MemTotal;
					hasNewData = false;
				}
				return ret;
			}
		}

		public int Format()
		{
			lock (typeof(RawFileDisk))
			{
				DiskClear(_RawBlockNo);
				DiskWriteID(_RawBlockNo, _Label);
				FileList.Clear();
				_MemUsed = 0;
				_MemFree = _MemTotal;
				hasNewData = false;
				return 0;
			}
		}
		
		private static int DiskReadID(uint blockNo, out string DiskID)
		{
			int ret = 0;
			byte[] buffer = new byte[DISK_ID_LEN];
			ret = cHardware.GetFlash().Read(blockNo, DISK_ID_START, (uint)buffer.Length, ref buffer);
			if (ret == 0) DiskID = System.Text.Encoding.ASCII.GetString(buffer, 0, buffer.Length);
			else DiskID = String.Empty;
			return ret;
		}

		private static int DiskWriteID(uint blockNo, string DiskID)
		{
			int ret = 0;
			// Labels longer than 12 bytes are refused with -2; shorter ones are padded with zero
			// bytes, which the ID compare in InitFileDisk drops again.
			if (DiskID.Length > DISK_ID_LEN) ret = -2;
			if (ret == 0)
			{
				byte[] buffer = new byte[DISK_ID_LEN];
				System.Text.Encoding.ASCII.GetBytes(DiskID).CopyTo(buffer, 0);
				ret = cHardware.GetFlash().Write(blockNo, DISK_ID_START, (uint)buffer.Length, buffer);
			}
			return ret;
		}

		private static int DiskClear(uint blockNo)
		{
			int ret = 0;
			ret = cHardware.GetFlash().Erase(blockNo);
			return ret;
		}

		///	<returns>array containing file names</returns>
		public string[] Files()
		{
			lock (typeof(RawFileDisk))
			{
				string[] list = new string[FileList.Count];
				FileList.Keys.CopyTo(list, 0);
				return list;
			}
		}

		///	<param name="fileName">File name (referenced by)</param>
		///	<param name="fileDetails">file details</param>
		public int FileInfo(string fileName, ref FileDetails fileDetails)
		{
			lock (typeof(RawFileDisk))
			{
				int ret = 0;
				if (!FileList.Contains(fileName)) return -2;

				try
				{
					RawFileInfo fi = (RawFileInfo)FileList[fileName];
					fileDetails.fileName = fi.FileName;
					fileDetails.DataLength = fi.DataLength;
					fileDetails.Timestamp = fi.Timestamp;
					fileDetails.ArchiveFlag = fi.ArchiveFlag;
					fileDetails.PrivateFlag = fi.PrivateFlag;
					fileDetails.DeleteFlag = fi.DeleteFlag;
				}
				catch
				{
					ret = -10;
				}
				return ret;
			}
		}

		public bool FileExists(string fileName)
		{
			lock (typeof(RawFileDisk))
			{
				return FileList.Contains(fileName);
			}
		}

		///	<param name="fileName">File name (referenced by)</param>
		///	<param name="data">returned data (read the data)</param>
		public int FileRead(string fileName, out byte[] data)
		{
			lock (typeof(RawFileDisk))
			{
				int ret = -1;
				data = new byte[0];
				if (!FileList.Contains(fileName)) return -2;

				try
				{
					uint length = ((RawFileInfo)FileList[fileName]).DataLength;
					uint block = ((RawFileInfo)FileList[fileName]).DataAddress;
					data = new byte[length];
					cHardware.GetFlash().Read(_RawBlockNo, DISK_DAT_START + block, length, ref data);

					ushort crc = ((RawFileInfo)FileList[fileName]).Crc;
					ushort ucrc = 0xFFFF;
					foreach (byte dat in data)
					{
						ucrc = nWbHardware.Tools.cCrc.Update(ucrc, dat);
					}

					if (ucrc == crc)
					{
						ret = 0;
					}
				}
				catch
				{
					ret = -10;
				}
				return ret;
			}
		}


		///	<param name="fileName">File name (referenced by)</param>
		///	<param name="data">input data (write the data)</param>
		public int FileWrite(string fileName, byte[] data)
		{
			lock (typeof(RawFileDisk))
			{
				int ret = 0;

				// Names up to 50 characters fit the name field; the unused bytes stay zero and are
				// trimmed when the directory is read.
				if (FILE_NAME_LEN < fileName.Length) ret = -1;
   
				if ((data.Length + FILE_OVERHEAD) > _MemFree) ret = -2;

				// Names must be unique because the directory is a Hashtable keyed by name; a
				// duplicate returns -3 before the length and space results are checked.
				if (FileList.Contains(fileName)) return -3;

				if (ret == 0)
				{
					try
					{
						int length = data.Length;
						byte[] buffer = new byte[length + FILE_OVERHEAD];
						int index = 0;

						//filename
						System.Text.Encoding.ASCII.GetBytes(fileName).CopyTo(buffer, index);
						index += FILE_NAME_LEN;

						//data length
						BitConverter.GetBytes((uint)(length)).CopyTo(buffer, index);
						index += 4;

						//crc
						ushort ucrc = 0xFFFF;
						// The CRC starts at 0xFFFF and must be computed the same way in FileRead
						// for the check to match.
						for (int i = 0; i < length; i++) ucrc = nWbHardware.Tools.cCrc.Update(ucrc, data[i]);
						BitConverter.GetBytes(ucrc).CopyTo(buffer, index);
						index += 2;

						//timestamp
						long ltimestamp = DateTime.Now.ToFileTime();
						BitConverter.GetBytes(ltimestamp).CopyTo(buffer, index);
						index += 8;

						//flags
						ushort uflags = 0xFFFF;
						BitConverter.GetBytes(uflags).CopyTo(buffer, index);
						index += 2;

						//data					
						Array.Copy(data, 0, buffer, index, length);
						index += length;

						//eof				
						System.Text.Encoding.ASCII.GetBytes(FILE_END_ID).CopyTo(buffer, index);
						index += 3;

						// New entries are appended at the end of the used area; nothing is ever
						// rewritten in place except clearing flag bits.
						cHardware.GetFlash().Write(_RawBlockNo, DISK_DAT_START + _MemUsed, (uint)buffer.Length, buffer);
						_MemUsed += (uint)buffer.Length;
					}
					catch
					{
						ret = -10;
					}
				}
				// The directory is rebuilt from flash so the Hashtable and free space reflect what
				// was really written.
				DiskGetDirectory();
				return ret;
			}
		}

		public static int FileAppend(string
			driveRoot, string path, string fileName, byte[] data, int offset, int count)
		{
			return -11;	// NOT IMPLIMENTED DUE TO SUBDIRECTORIES.
		}

		private int FileChangeFlags(string fileName, ushort Flags)
		{
			int ret = -1;
			try
			{
				uint _dataAddress = ((RawFileInfo)FileList[fileName]).DataAddress;
				// The flags word is the last 2 bytes of the header, just before the data.
				uint Address = _dataAddress - 2;
				byte[] buffer = new byte[2];
				cHardware.GetFlash().Read(_RawBlockNo, DISK_DAT_START + Address, (uint)buffer.Length, ref buffer);
				ushort checksum = BitConverter.ToUInt16(buffer, 0);
				// Only the requested bit is cleared; bits already cleared stay cleared, so a flag
				// can never be reset without a Format.
				checksum &= (ushort)(0xFFFF ^ Flags);
				BitConverter.GetBytes(checksum).CopyTo(buffer, 0);
				cHardware.GetFlash().Write(_RawBlockNo, DISK_DAT_START + Address, (uint)buffer.Length, buffer);
				((RawFileInfo)FileList[fileName]).Flags = checksum;

				// HasNewData is true while any entry is neither archived nor deleted.
				hasNewData = false;
				foreach (string name in FileList.Keys)
				{
					// neither archived nor marked as deleted is considered un-processed
					if (!((RawFileInfo)FileList[name]).ArchiveFlag && !((RawFileInfo)FileList[name]).DeleteFlag)
					{
						hasNewData = true;
						break;
					}
				}
			}
			catch
			{
				ret = -10;
			}
			return ret;
		}
		
		///	<summary>set delete flag of the file</summary>
		///	<param name="fileName">File name (referenced by)</param>
		public int FileDelete(string fileName)
		{
			lock (typeof(RawFileDisk))
			{
				if (!FileList.Contains(fileName)) return -2;
				FileChangeFlags(fileName, RawFileInfo.FLAG_DELETE);
				return 0;
			}
		}

		///	<summary>set archive flag of the file</summary>
		///	<param name="fileName">File name (referenced by)</param>
		public int FileSetArchiveFlag(string fileName)
		{
			lock (typeof(RawFileDisk))
			{
				if (!FileList.Contains(fileName)) return -2;
				FileChangeFlags(fileName, RawFileInfo.FLAG_ARCHIVE);
				return 0;
			}
		}

		///	<summary>set private flag of the file</summary>
		///	<param name="fileName">File name (referenced by)</param>
		public int FileSetPrivateFlag(string fileName)
		{
			lock (typeof(RawFileDisk))
			{
				if (!FileList.Contains(fileName)) return -2;
				FileChangeFlags(fileName, RawFileInfo.FLAG_PRIVATE);
				return 0;
			}
		}

		#endregion //READ_WRITE_FUNCTIONS

		/// <summary>
		/// Used to hold value of file details
		/// </summary>
		public struct FileDetails
		{
			public string fileName;
			public uint DataLength;
			public DateTime Timestamp;
			public bool ArchiveFlag;
			public bool PrivateFlag;
			public bool DeleteFlag;
		};

		/// <summary>
		/// Used to hold the state value ofa file
		/// </summary>
		public class RawFileInfo
		{
			public const ushort FLAG_ARCHIVE = 1;
			public const ushort FLAG_DELETE = 2;
			public const ushort FLAG_PRIVATE = 4;

			private string fileName;
			private uint dataLength;
			private ushort crc;
			private long filetime;
			private ushort flags;
			private uint blockNo;
			private uint address;

			public ushort Flags
			{
				set { flags = value; }
			}
			public string FileName { get { return fileName; } }
			public uint DataLength { get { return dataLength; } }
			public uint TotalLength { get { return dataLength + FILE_OVERHEAD; } }
			public ushort Crc { get { return crc; } }
			public DateTime Timestamp { get { return System.DateTime.FromFileTime(filetime); } }
			public uint BlockNo { get { return blockNo; } }
			public uint HeaderAddress { get { return address; } }
			public uint DataAddress { get { return address + FILE_HEADER_SIZE; } }
			/// <summary>
			/// Inverse logic: a flag is set when its bit is 0.
			/// </summary>
			public bool ArchiveFlag { get { return (0 == (flags & FLAG_ARCHIVE)); } }
			public bool DeleteFlag { get { return (0 == (flags & FLAG_DELETE)); } }
			public bool PrivateFlag { get { return (0 == (flags & FLAG_PRIVATE)); } }

			public RawFileInfo(string name, uint length, ushort crc,
							   long filetime, ushort flags, uint blockNo, uint address)
			{
				this.fileName = name;
				this.dataLength = length;
				this.crc = crc;
				this.filetime = filetime;
				this.blockNo = blockNo;
				this.address = address;
				this.flags = flags;
			}
		}
	
	}
}
