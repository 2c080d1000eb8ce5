using System;
using System.IO;
using System.Collections;

namespace nDataBase.BinDataDB
{
	public class cBinDataDB
	{
		private Hashtable devBinArea = new Hashtable();
		

		/// <summary>
		/// Narrows start and size to the part of the requested range not yet cached and inside the
		/// area; size 0 means nothing needs reading.
		/// </summary>
		public void ConfigDataRange(string devKey,byte index, ref int start, ref int size)
		{
			cBinAreaInfo binInfo = null;
			GetBinInfo(devKey, index, ref binInfo);
			if (binInfo != null)
			{
				cBinAreaData binData = GetData(devKey,index);
				if (binData == null)
				{	//no data there
					// Creates an empty data entry anchored at the requested start.
					AddData(devKey,index,start,0,(new byte[]{}));
					binData = GetData(devKey,index);
				}
				else if (!binData.IsValid)
				{	//data is too old, clear it
					binData.Clear();
					AddData(devKey,index,start,0,(new byte[]{}));
					// Clear resets ValidPart to -1, then AddData with empty data replaces the
					// entry; the fresh object is fetched again.
					binData = GetData(devKey,index);
				}
				if (binData!=null)
				{
					//check if the wanted data are already within the cache
					int ValidStart = binData.ValidStart;
					// Example: ValidStart 100, ValidLength 20 gives ValidEnd 119.
					int ValidEnd = binData.ValidLength + binData.ValidStart - 1;
					if (start < ValidStart)    //data not withing cache, clear it
						binData.Clear();
					else if ((start >= ValidStart)&&(start+size > ValidEnd))	//some part of data is within cache
					{
						// With start 110, size 20, ValidEnd 119: size becomes 10 and start 120, so
						// only the uncached tail is requested.
						size = start+size-ValidEnd-1;
						start = ValidEnd + 1;
					}
					else if ((start >= ValidStart)&&(start+size <= ValidEnd))	//no additional data needed
						size = 0;

					//check if we try to read more than available
					if (start < binInfo.Start)
					{
						// Clips the range to the area bounds; the result can be zero or negative
						// when the request lies wholly outside.
						size -= ((int)binInfo.Start - start);
						start = (int)binInfo.Start;
					}
					if (start+size > binInfo.Start + binInfo.Size)
					{
						size -= (start + size - (int)(binInfo.Start + binInfo.Size));
					}
				}
			}
		}

		public void ClearBinDB(int index)
		{
			cBinArea[] binAreaInfo;
			foreach (string devKey in devBinArea.Keys)
			{
				binAreaInfo = ((cBinAreaList)devBinArea[devKey]).BinAreas;
				foreach (cBinArea binArea in binAreaInfo)
				{
					// Index -1 clears every area of every device.
					if ((-1==index) || (index == binArea.Index))
					{
						if (binArea.binAreaData != null)
						{
							binArea.binAreaData.Clear();
						}
					}
				}
			}
		}

		public void ClearBinDB(string devKey, int index)
		{
			
			if (devBinArea.ContainsKey(devKey))
			{
				cBinArea[] binAreaInfo;
				binAreaInfo = ((cBinAreaList)devBinArea[devKey]).BinAreas;
				foreach (cBinArea binArea in binAreaInfo)
				{
					if ((-1==index) || (index == binArea.Index))
					{
						if (binArea.binAreaData != null)
						{
							binArea.binAreaData.Clear();
						}
					}
				}
			}
		}
		
		public bool GetBinInfoList(string devKey, ref cBinAreaInfo[] binInfoList)
		{
			bool result = false;

			if (devBinArea.ContainsKey(devKey))
			{
				cBinArea[] binAreaInfo = ((cBinAreaList)devBinArea[devKey]).BinAreas;
				if (binAreaInfo != null)
				{
					int i = 0;

					binInfoList = new cBinAreaInfo[binAreaInfo.Length];
					foreach (cBinArea binArea in binAreaInfo)
					{
						binInfoList[i] = binArea.binAreaInfo;
						i++;
					}

					result = true;
				}
			}

			return result;
		}

		public bool GetBinInfo(string devKey, byte index, ref cBinAreaInfo binAreaInfo)
		{
			bool result = false;

			if (devBinArea.ContainsKey(devKey))
			{
				cBinArea[] dbBinArea = ((cBinAreaList)devBinArea[devKey]).BinAreas;
				if (dbBinArea != null)
				{
					foreach (cBinArea sBin in dbBinArea)
					{
						if (sBin.binAreaInfo.Index == index)
						{
							binAreaInfo = sBin.binAreaInfo;
							result = true;
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Add one BinArea to database.
		/// </summary>
		/// <param name="devKey">Uniuque key for one device.</param>
		/// <param name="sdBinAreaInfo">BinArea description read from the device.</param>
		public void AddItem(string devKey, nRenmenoData.RenmenoData.cBinAreaInfo sdBinAreaInfo)
		{
			AddItem(devKey, new cBinAreaInfo(sdBinAreaInfo));
		}

		/// <summary>
		/// Add one BinArea to database.
		/// </summary>
		/// <param name="devKey">Uniuque key for one device.</param>
		/// <param name="binAreaInfo">BinArea description.</param>
		public void AddItem(string devKey, cBinAreaInfo binAreaInfo)
		{
			if (devBinArea.ContainsKey(devKey))
			{
				((cBinAreaList)devBinArea[devKey]).AddInfo(binAreaInfo);
			}
			else
			{
				cBinAreaList binAreaList = new cBinAreaList();
				binAreaList.AddInfo(binAreaInfo);
				devBinArea[devKey] = binAreaList;
			}
		}

		/// <summary>
		/// Remove all BinAreas of one device from database.
		/// </summary>
		/// <param name="devKey">Uniuque key for one device.</param>
		public void RemoveItem(string devKey)
		{
			if(devBinArea.ContainsKey(devKey))
				devBinArea.Remove(devKey);
		}

		/// <summary>
		/// Add data for one BinArea to database.
		/// </summary>
		/// <param name="devKey">Uniuque key for one device.</param>
		/// <param name="index">BinArea index to identify a BinArea for one device.</param>
		/// <param name="start">Start address of data.</param>
		/// <param name="size">Length of data.</param>
		/// <param name="data">Data.</param>
		public void AddData(string devKey, byte index, int start, int size, byte[] data)
		{
			if (devBinArea.ContainsKey(devKey))
			{
				((cBinAreaList)devBinArea[devKey]).AddData(index, start, size, data);
			}
		}

		/// <summary>
		/// Get one BinArea from database.
		/// Only index, start and size will be filled in.
		/// </summary>
		/// <param name="devKey">Uniuque key for one device.</param>
		/// <param name="index">BinArea index to identify a BinArea for one device.</param>
		/// <param name="binAreaInfo">BinArea</param>
		/// <returns>Is found.</returns>
		public bool GetInfo(string devKey, byte index, ref cBinAreaInfo binAreaInfo)
		{
			bool result = false;
			cBinAreaInfo[] binAreaList = null;

			// The return value is ignored; a null list means the device is unknown.
			GetBinInfoList(devKey, ref binAreaList);

			if ((binAreaList != null)&&(devBinArea.ContainsKey(devKey)))
				foreach (cBinAreaInfo binArea in binAreaList)
					if (binArea.Index == index)
					{
						binAreaInfo = binArea;
						result = true;
						break;
					}

			return result;
		}

		/// <summary>
		/// Get data for one BinArea from database.
		/// </summary>
		/// <param name="devKey">Uniuque key for one device.</param>
		/// <param name="index">BinArea index to identify a BinArea for one device.</param>
		/// <returns>Data if available else null</returns>
		public cBinAreaData GetData(string devKey, byte index)
		{
			cBinAreaData binData = null;

			if (devBinArea.ContainsKey(devKey))
			{
				cBinAreaList binAreas = (cBinAreaList)devBinArea[devKey];
				
				if (binAreas != null)
				{
					binData = binAreas.GetData(index);
				}
			}

			return binData;
		}

		/// <summary>
		/// Get data for one BinArea from database.
		/// </summary>
		/// <param name="devKey">Uniuque key for one device.</param>
		/// <param name="index">BinArea index to identify a BinArea for one device.</param>
		/// <param name="start">Start address that binData bytes[0] represents</param>
		/// <param name="size">number of available bytes in binData</param>
		/// <param name="binData">Buffer that receives the data.</param>
		public bool GetBinData(string devKey, byte index, int start,ref int size, ref byte[] binData)
		{
			bool result = false;

			if (devBinArea.ContainsKey(devKey))
			{
				cBinAreaList binAreas = (cBinAreaList)devBinArea[devKey];
				cBinAreaInfo binInfo;
				binInfo = binAreas.GetInfo(index);
				if (binInfo != null)
				{
					cBinAreaData areaData = binAreas.GetData(index);
					if (areaData != null)
						//check requested data and available data
						if ((areaData.IsValid)&&(areaData.ValidStart <= start))
						{
							// start becomes an offset into the cached stream, relative to
							// ValidStart.
							start = start - areaData.ValidStart;
							// Size is capped by the area size measured from that offset.
							if ((int)binInfo.Size - start < size)
								size = (int)binInfo.Size - start;

							areaData.Data.Seek(start,SeekOrigin.Begin);
							int resultSize =areaData.Data.Read(binData,0,size);
							// Success needs a full read, at least the area size, or a read that
							// reaches the end of the valid part.
							if ((resultSize == size)||
								(resultSize >= (int)binInfo.Size)||
								(start+resultSize == areaData.ValidPart))
							{
								size = resultSize;
								result = true;
							}

						}
				}
			}

			return result;
		}

		#region Internal Implementation of BinArea database.

		/// <summary>
		/// Internal item of BinArea.
		/// </summary>
		public class cBinAreaInfo
		{
			/// <summary>
			/// Internal item of BinArea.
			/// </summary>
			public cBinAreaInfo(nRenmenoData.RenmenoData.cBinAreaInfo sdBinAreaInfo)
			{
				// Copies each field, so later changes on the device description do not reach this
				// entry.
				Index = sdBinAreaInfo.Index;
				Change = sdBinAreaInfo.Change;
				Name = sdBinAreaInfo.Name;
				Mode = sdBinAreaInfo.Mode;
				Start = sdBinAreaInfo.Start;
				Size = sdBinAreaInfo.Size;
			}
				
			/// <summary>
			/// Internal item of BinArea.
			/// </summary>
			private byte index;
			public byte Index
			{
				get { return index; }
				set { index = value; }
			}

			/// <summary>
			/// Internal item of BinArea.
			/// </summary>
			private byte change;
			public byte Change
			{
				get { return change; }
				set { change = value; }
			}

			/// <summary>
			/// Internal item of BinArea.
			/// </summary>
			private string name;
			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			/// <summary>
			/// Internal item of BinArea.
			/// </summary>
			private byte mode;
			public byte Mode
			{
				get { return mode; }
				set { mode = value; }
			}

			/// <summary>
			/// Internal item of BinArea.
			/// </summary>
			private uint start;
			public uint Start
			{
				get { return start; }
				set { start = value; }
			}

			/// <summary>
			/// Internal item of BinArea.
			/// </summary>
			private uint size;
			public uint Size
			{
				get { return size; }
				set { size = value; }
			}

			/// <summary>
			/// Mode values from the device: 0 read, 1 write, 2 read and write; any other value is
			/// neither readable nor writable.
			/// </summary>
			private enum access : byte {read = 0, write = 1, readwrite = 2};

			public bool IsReadable 
			{
				get{return ((Mode == (byte)access.read)||(Mode == (byte)access.readwrite));}
			}
			public bool IsWritable 
			{
				get{return ((Mode == (byte)access.write)||(Mode == (byte)access.readwrite));}
			}
		}
			
		/// <summary>
		/// Internal item of BinArea data.
		/// </summary>
		public class cBinAreaData
		{
			private MemoryStream _data = new MemoryStream();
			public MemoryStream Data 
			{
				get	{return _data;	}
				set	{_data = value;	}
			}

			public void Write(byte[] data, int offset, int size)
			{
				Data.Write(data,offset,size);
				// Every write refreshes the timestamp that IsValid ages against.
				LastAccess = DateTime.Now;
			}
			
			private int validStart;
			public int ValidStart 
			{
				get	{return validStart;	}
				set	{validStart = value;	}
			}
			
			private int validEnd;
			public int ValidPart 
			{
				get	{return validEnd;	}
				set	{validEnd = value;	}
			}
			
			private int validLength;
			public int ValidLength 
			{
				get	{return validLength;	}
				set	{validLength = value;	}
			}
			
			public void Clear()
			{
				LastAccess = DateTime.MinValue;
				Data = new MemoryStream();
				ValidStart = 0;
				ValidLength = 0;
				// -1 marks that no valid part exists.
				ValidPart = -1;
			}
			
			private DateTime lastAccess;
			public DateTime LastAccess
			{
				get {return lastAccess;}
				private set	{lastAccess = value;}
			}
			/// <summary>
			/// Data older than 15 minutes since the last write is invalid; reading this property
			/// also resets LastAccess, so once stale it stays stale until written again.
			/// </summary>
			public bool IsValid
			{
				get {
					bool returnValue = true;						
					if (LastAccess.AddMinutes(15) < DateTime.Now)
					{
						LastAccess = DateTime.MinValue;
						returnValue = false;
					}
					return returnValue;
				}
			}
		}

		/// <summary>
		/// Internal item of BinArea.
		/// </summary>
		public class cBinArea
		{
			public cBinAreaInfo binAreaInfo;
			public cBinAreaData binAreaData;

			public byte Index { get { return binAreaInfo.Index; } }
			public byte Mode { get { return binAreaInfo.Mode; } }
		}

		/// <summary>
		/// Internal item of BinArea list.
		/// </summary>
		public class cBinAreaList
		{
			private Hashtable binAreaList = new Hashtable();

			public cBinArea[] BinAreas
			{
				// Returns a copy, so callers may iterate while entries are added.
				get {	cBinArea[] returnValue = new cBinArea[binAreaList.Count];
						binAreaList.Values.CopyTo(returnValue, 0);
						return returnValue;
					}
			}
			public void AddInfo(cBinAreaInfo binAreaInfo)
			{
				if (binAreaList.ContainsKey(binAreaInfo.Index))
				{
					cBinArea binArea = (cBinArea)(binAreaList[binAreaInfo.Index]);
					//if the change counter has changed the value data areas are no longer valid.
					if ((binAreaInfo.Change != binArea.binAreaInfo.Change)&&(binArea.binAreaData != null))
					{
						binArea.binAreaData.Clear();
					}
					binArea.binAreaInfo = binAreaInfo;
				}
				else
				{
					cBinArea binArea = new cBinArea();
					binArea.binAreaInfo = binAreaInfo;
					binAreaList[binAreaInfo.Index] = binArea;
				}
			}

			public void AddData(byte index, int start, int size, byte[] data)
			{
				if (binAreaList.ContainsKey(index))
				{
   					cBinArea binArea = (cBinArea)(binAreaList[index]);
					// Empty data or no entry starts a fresh cache at start, discarding earlier
					// bytes.
					if ((binArea.binAreaData == null) || (data.Length == 0))
					{
						binArea.binAreaData = new cBinAreaData();
						binArea.binAreaData.ValidStart = start;
						binArea.binAreaData.ValidLength = 0;
					}
					else
					{
						// Offset is measured against the stream length; data is appended only when
						// it continues exactly where the stream ends, other chunks are dropped.
						int offset = start - binArea.binAreaData.ValidStart;
						if (offset == binArea.binAreaData.Data.Length) // append data
						{
							binArea.binAreaData.Write(data,0, size);
							binArea.binAreaData.ValidLength += size;
							// ValidPart follows ValidLength, the number of bytes held.
							binArea.binAreaData.ValidPart = binArea.binAreaData.ValidLength;
						}
					}

				}
			}

			public void Remove(byte index)
			{
				if (binAreaList.ContainsKey(index))
				{
					binAreaList.Remove(index);
				}
			}

			public cBinAreaInfo GetInfo(byte index)
			{
				cBinAreaInfo returnValue = null;
				if (binAreaList.ContainsKey(index))
				{
					returnValue = (((cBinArea)(binAreaList[index])).binAreaInfo);
				}
				return returnValue;
			}
			
			public cBinAreaData GetData(byte index)
			{
				cBinAreaData returnValue = null;
				if (binAreaList.ContainsKey(index))
				{
					returnValue = (((cBinArea)(binAreaList[index])).binAreaData);
				}
				return returnValue;
			}
		}

		#endregion
	}
}
