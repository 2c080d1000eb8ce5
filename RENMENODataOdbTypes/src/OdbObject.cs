using System;
using System.Collections.Generic;

using RENMENO.Data.Odb.Types;
using RENMENO.Net.RemoteOdb2;
using RENMENO.Net.OdbCom;

// 4 Types 

namespace RENMENO.Data.Odb.Types
{
	/// <summary>
	/// class odbObject - base class of generic odb object classes like "GenericOdbObject".
	/// </summary>
	public abstract class OdbObject
	{
		/// <summary>
		/// class member for empty variable (in LE)
		/// </summary>
		public const UInt32 DWORD_NAN = 0xffffffff;

		/// <summary>
		/// enumeration type InitMode with values: NONE, CREATE, READ, READ_OR_CREATE
		/// </summary>
		public enum InitMode
		{
			NONE,			// initialize with ObjNum, ObjSize and ObjUnit (if a agregated object)
			CREATE,			// create (using info above) 
							// and read the new odbObject with two operations
			READ,			// just read the odbObject being read from the device
			READ_OR_CREATE	// try to read the odbObject, create it if not existing
		};

		/// <summary>
		/// enumeration type LockMode with values: NONE, READ, WRITE, READWRITE
		/// </summary>
		public enum LockMode
		{
			NONE,			// lock access to an object. Used within try_catch block
							// in order to avoid, that the lock remains when
							// an exception occurs. An exception in an constructor
							// needs to trigger the UnLock Operation in some way
			READ,
			WRITE,
			READWRITE,
		};

		// internal properties	

		private odb_ObjectStruct	_objectStruct;			// 4.1.p.77 odb_ObjectStruct
		private UInt16				_opHdl;					// to be fed by beginUpdate(), different from session handle
		private odb_Level			_userlevel;				// which session level does the caller have for this odbObject ?
		private LockMode			_lockMode = LockMode.NONE;
		private UInt16				_sessionId;				// the id / handle by which this odbObject is known to the RemoteOdb2
		private UInt16				_devSID;				// identifier (unique) denoting the remote inverter
		private UInt32				_devSN;					// serial number	
		private UInt32				_recStartIdx	= 0;  // startIndex to be fed by beginUpdate()
		private UInt32				_recEndIdx		= 0;	// endIndex to be fed by beginUpdate()

		// to be overwritten by _BeginOperation() method

		private UInt32				_recAbsStartIdx = 0;  // absolut startIndex OLD: fed back by beginUpdate()
		private UInt32				_recAbsEndIdx = 0;  // absolut endIndex    
		private UInt32				_recSize = 0;       // absolut record size

		private Boolean				_initialized = false;
		private Boolean				_sparseMode;

		private UInt32				_offsetFirst = DWORD_NAN;
		private UInt32				_offsetLast = DWORD_NAN;

		/// <summary>
		/// Keyed by absolute record index for single objects, or by list index when the object has
		/// a list index. Each value holds one or more records.
		/// </summary>
		private Dictionary<UInt32, OdbSibling> _sibling = new Dictionary<UInt32, OdbSibling>();

		/// <summary>
		/// Constructor to initializes the odb object by object Id
		/// </summary>
		/// <param name="sessionId">Unique ID for mapping. Identification of device.</param>
		/// <param name="userlevel">User level for this session.</param>
		/// <param name="susyId">Susy ID identifier for inverter.</param>
		/// <param name="serNum">Unique serial number identifier for inverter.</param>
		/// <param name="objectId">Unqiue object id that should be read.</param>
		/// <param name="initMode">Specifies whether to create and/or read.</param>
		/// <param name="sparseMode">Given object is within SparseList or not</param>
		public OdbObject(UInt16 sessionId, 
						odb_Level userlevel, 
						UInt16 susyId, 
						UInt32 serNum, 
						UInt16 objectId, 
						InitMode initMode, 
						bool sparseMode)
		{
			// initalize basic object 
			this._sessionId = sessionId;
			this._devSID = susyId;
			this._devSN = serNum;

			this._objectStruct = new odb_ObjectStruct();
			this._objectStruct.ObjNum = objectId;	// init id from construtor for GetObjectInfo()
			this._sparseMode = sparseMode;

			this._userlevel = userlevel;

			// read
			if (this._Init(initMode) == 0)
			{
				this._initialized = true;
			}
		}

		/// <summary>
		/// Constructor to initializes the odb object by object Id
		/// </summary>
		/// <param name="sessionId">Unique ID for mapping. Identification of device.</param>
		/// <param name="userlevel">User level for this session.</param>
		/// <param name="susyId">Susy ID identifier for inverter.</param>
		/// <param name="serNum">Unique serial number identifier for inverter.</param>
		/// <param name="objectStruct">Specifies the object structure to access.</param>
		/// <param name="initMode">Specifies whether to create and/or read.</param>
		/// <param name="sparseMode">Given object is within SparseList or not</param>
		public OdbObject(UInt16 sessionId, 
						odb_Level userlevel, 
						UInt16 susyId, 
						UInt32 serNum, 
						odb_ObjectStruct objectStruct, 
						InitMode initMode, 
						bool sparseMode)
		{
			// initalize basic object 
			this._sessionId = sessionId;
			this._devSID = susyId;
			this._devSN = serNum;
			this._objectStruct = objectStruct;
			this._sparseMode = sparseMode;

			this._userlevel = userlevel;
			// read
			if (this._Init(initMode) == 0)
			{
				this._initialized = true;
			}
		}

		/// <summary>
		/// Gets or sets a dictionary, where the index of the object represents the key
		/// and the sibling is its value
		/// </summary>
		public Dictionary<UInt32, OdbSibling> SiblingList
		{
			get
			{
				return _sibling;
			}
			set
			{
				this._sibling = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether or not the specified element has been initialized and is responsive
		/// </summary>
		public Boolean Initialized
		{
			get
			{
				return this._initialized;
			}
		}
		
		/// <summary>
		/// Adds a sibling in IPL
		/// </summary>
		/// <param name="index">The index of the device object.</param>
		/// <param name="sibling">The sibling of the device object.</param>
		/// <returns>True if a record can be added, False if not</returns>
		public Boolean AddSibbling(UInt32 index, OdbSibling sibling)
		{
			if (this._sibling.ContainsKey(index)) return false;

			this._sibling.Add(index, sibling);

			return true;
		}
		
		/// <summary>
		/// Sets the read/write lock mode and selects the whole record range for the update.
		/// </summary>
		/// <returns>0 if success, less than 0 otherwise</returns>
		public Int16 BeginUpdate()
		{
			this._lockMode = LockMode.READWRITE;
			this._recStartIdx = 0;
			// RecCnt of zero wraps this unsigned subtraction to 0xffffffff, which selects every
			// index.
			this._recEndIdx = this._objectStruct.RecCnt - 1;

			return 0;
		}
		
		/// <summary>
		/// Acquires a writer lock, extracts current record values if any have been added to W structure.
		/// </summary>
		/// <param name="startIndex">start index of record to read.</param>
		/// <param name="endIndex">end index of record to read.</param>
		/// <param name="lockMode">lock mode.</param>
		/// <returns>0 if success, less than 0 otherwise</returns>
		public Int16 BeginUpdate(UInt32 startIndex, UInt32 endIndex, LockMode lockMode)
		{
			this._recStartIdx = startIndex;
			this._recEndIdx = endIndex;
			this._lockMode = lockMode ;

			// Unlike the parameterless overload, this one reads the range from the device at once.
			return this._Read(this._recStartIdx, this._recEndIdx);
		}

		/// <summary>
		/// Releases the writer lock, updates the odb object with W structure records.
		/// </summary>
		/// <returns>0 if success, less than 0 otherwise</returns>
		public Int16 EndUpdate()
		{
			Int16 ret = this._Write(this._recStartIdx, this._recEndIdx);
			this._lockMode = LockMode.NONE;

			return ret;
		}

		/// <summary>
		/// Method udpates a single record of an object.
		/// </summary>
		/// <param name="index">The index of the single record.</param>
		/// <returns>0 if success, less than 0 otherwise</returns>
		public Int16 Read(UInt32 index)
		{
			return this._Read(index, index);
		}

		/// <summary>
		/// Method updates a range of records of an object (name A) W structure.
		/// </summary>
		/// <param name="startIndex">Identifies the start index to be updated.</param>
		/// <param name="endIndex">Identifies the end index to be updated.</param>
		/// <returns>0 if success, less than 0 otherwise</returns>
		public Int16 Read(UInt32 startIndex, UInt32 endIndex)
		{
			return this._Read(startIndex, endIndex);
		}

		/// <summary>
		/// Always writes one single record ( 1st record of Record subclass array)
		/// </summary>
		/// <param name="index">Identifies the index to be written.</param>
		/// <returns>0 if success, less than 0 otherwise</returns>
		public Int16 Write(UInt32 index)
		{
			return this._Write(index, index);
		}
		
		/// <summary>
		/// Method writes the object with the record range.
		/// </summary>
		/// <param name="startIndex">Identifies the index object.</param>
		/// <param name="endIndex">Identifies the end index object.</param>
		/// <returns>0 if success, less than 0 otherwise</returns>
		public Int16 Write(UInt32 startIndex, UInt32 endIndex)
		{
			return this._Write(startIndex, endIndex);
		}
		
		/// <summary>
		/// Returns the record specified by the index.
		/// </summary>
		/// <param name="index">The index of the record</param>
		/// <returns>The record at the index</returns>
		protected OdbRecord Record(UInt32 index)
		{
			// Sibling() creates the entry with one record at slot 0 if needed, so Get(0) here does
			// not throw for an unknown index.
			return this.Sibling(index).Get((UInt32)0);
		}

		/// <summary>
		/// Returns the siblings within that specified index
		/// </summary>
		/// <param name="index">The index of the sibling</param>
		/// <returns>The sibling</returns>
		protected OdbSibling Sibling(UInt32 index)
		{
			if (!this._sibling.ContainsKey(index))
			{
				this._sibling.Add(index, new OdbSibling());

				// only insert one record
				this._sibling[index].Set((UInt32)0, this.NewRecord());
			}

			return this._sibling[index];
		}

		/// <summary>
		/// Returns the records from the specified range (inside the sibling specified by the index).
		/// </summary>
		/// <param name="index">The index of the sibling</param>
		/// <returns>The records of the sibling</returns>
		protected OdbRecord[] Siblings(UInt32 index)
		{
			if (!this._sibling.ContainsKey(index))
			{
				this.Sibling(index);
			}

			return this._sibling[index].Get();
		}

		/// <summary>
		/// Creates  a new record. Must be overriden.
		/// </summary>
		/// <returns>The new object</returns>
		protected abstract OdbRecord NewRecord();
		
		/// <summary>
		/// Optionally begins an operation
		/// </summary>
		/// <returns>0 if success, less than 0 otherwise</returns>
		private Int16 _BeginOperation()
		{
			return ODB2.Instance.BeginOperation(this._sessionId
												, this._devSID
												, this._devSN
												, this._objectStruct.ObjNum
												, (byte)this._userlevel
												, (byte)this._lockMode
												, this._recStartIdx
												, this._recEndIdx
												, ref _opHdl
												, ref _recAbsStartIdx				// the odbObject instance may be aggregated
												, ref _recAbsEndIdx
												, ref _recSize
												);
		}

		/// <summary>
		/// Creates the odb object remote and sets the offsetFirst and offsetLast members.
		/// </summary>
		/// <returns>0 if success, less than 0 otherwise</returns>
		private Int16 _Create()
		{
			// Refuses only when all four values are zero together. A partly empty struct is still
			// sent on to CreateObject.
			if (this._sessionId == 0 
				&& this._objectStruct.ObjNum == 0
				&& this._objectStruct.RecSize == 0
				&& this._objectStruct.RecCnt == 0)
			{
				return -1;
			}

            this._objectStruct.DevSID = this._devSID;
            this._objectStruct.DevSN = this._devSN;

			return ODB2.Instance.CreateObject(this._sessionId
											, this._objectStruct
											);
		}

		/// <summary>
		/// Optionally ends an operation
		/// </summary>
		/// <returns>0 if success, less than 0 otherwise</returns>
		private Int16 _EndOperation()
		{
			return ODB2.Instance.EndOperation(this._sessionId
												, this._opHdl
												);
		}

		/// <summary>
		/// Gets the information regarding the odb object from svc
		/// </summary>
		/// <returns>0 if success, less than 0 otherwise</returns>
		private Int16 _GetObjectInfo()
		{
			odb_ObjectStruct os;
			Int16 ret = ODB2.Instance.GetObjectInfo(this._sessionId
													, this._devSID
													, this._devSN
													, this._objectStruct.ObjNum
													, out os);

			if (ret == 0)
			{
				this._objectStruct = os;
			}

			return ret;
		}

		/// <summary>
		/// Initializes a specific odb object via svc
		/// </summary>
		/// <param name="initMode">Undocumented</param>
		/// <returns>Undocumented</returns>
		private Int16 _Init(InitMode initMode)
		{
			Int16 ret = -1;
			// Passed as the end index to mean the whole object. _Read then uses the absolute range
			// returned by BeginOperation, not this value, to size and walk the buffer.
			UInt32 UINT32_LE_INDEX_ALL = OdbObject.DWORD_NAN;

			switch (initMode)
			{

				case InitMode.CREATE:
				{
					ret = this._Create();
					if (ret!= 0) break;

					ret = this._GetObjectInfo();
					if (ret!= 0) break;

					// initialize the odbObject 
					ret = this._Read(0, UINT32_LE_INDEX_ALL);
					break;
				}

				case InitMode.READ:
				{
					ret = this._GetObjectInfo();
					if (ret!= 0) break;

					// initialize the odbObject
					ret = this._Read(0, UINT32_LE_INDEX_ALL);
					break;
				}

				// Any unlisted mode value also falls here. A successful create is not followed by
				// a read, so the records stay empty until Read is called.
				case InitMode.READ_OR_CREATE:
				default:
				{
					ret = this._GetObjectInfo();
					if (ret != 0)
					{
						ret = this._Create();
					}
					else
					{
						ret = this._Read(0, UINT32_LE_INDEX_ALL);
					}
					break;
				}

				case InitMode.NONE:
				{
					//nothing to do
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Undocumented
		/// </summary>
		/// <param name="startIndex">Undocumented</param>
		/// <param name="endIndex">Undocumented</param>
		/// <returns>Undocumented</returns>
		private Int16 _Read(UInt32 startIndex, UInt32 endIndex)
		{
			Int16 ret = 0;

			// A single field cannot equal two different values at once, so this test is never true
			// and the -302 return is never reached.
			if (this._lockMode == LockMode.READ
				&& this._lockMode == LockMode.READWRITE)
			{
				return -302;
			}

			// check if object is empty
			if (this._objectStruct.RecCnt == 0)
			{
				return -500;
			}

			// Is the object within a sparse list
			endIndex = this._sparseMode ? startIndex : endIndex;

			_recStartIdx = startIndex;
			_recEndIdx = endIndex;

			ret = this._BeginOperation();
			if (ret != 0)
			{
				return ret;
			}

			// If the absolute range covers every index, the count wraps to 0 and is forced to 1.
			// Example: start 5, end 7, record size 36 gives 3 * 36 = 108 bytes.
			UInt32 buffSize = (((this._recAbsEndIdx - this._recAbsStartIdx + 1) == 0 ? 1 : this._recAbsEndIdx - this._recAbsStartIdx + 1) * this._recSize);
			byte[] recBuff = new byte[buffSize];
			
			UInt32 bytesRead = 0;

			ret = ODB2.Instance.ReadRec( this._sessionId
										, this._opHdl
										, this._recAbsStartIdx
										, this._recAbsEndIdx
										, this._offsetFirst
										, this._offsetLast
										, ref recBuff
										, buffSize
										, ref bytesRead
										);

			if (ret != 0)
			{
				// Closes the operation on failure so the handle is not left open. The read error
				// is returned instead of any close error.
				this._EndOperation();
				return ret;
			}
			
			ret = this._EndOperation();

			// deserialize the stream into single children
			Int32 pos = 0;		// position of internal indexer within stream
			UInt32 mask = 0;	// in order to extract the listindex
			UInt32 due = 0;		// in order to extract the listindex
			UInt32 ldx = 0;		// contains the extracted ldx
			UInt32 prev = 0;
			Int32 count = 0;

			switch (this._objectStruct.ListIdxSize)
			{
			case 1: // One byte ListIndex
				mask = 0x000000ff;
				break;
			case 2: // Two byte ListIndex
				mask = 0x0000ffff;
				break;
			case 3: // Three byte ListIndex
				mask = 0x00ffffff;
				break;
			default:
			// A ListIdxSize of 0 also lands here, but that value takes the single-record branch
			// below and never uses the mask.
			case 4: // Four byte ListIndex
				mask = 0xffffffff;
				break;
			}
			
			for (UInt32 i = this._recAbsStartIdx; i <= this._recAbsEndIdx && pos < recBuff.Length; i++)
			{
				// Saves the record's start offset so the list index can be taken from its first
				// bytes after Deserialize has moved pos forward.
				count = pos;
				OdbRecord record = this.NewRecord();

				record.Deserialize(recBuff, ref pos);

				if (this._objectStruct.ListIdxSize == 0)
				{
					// single object => only one record

					if (!this._sibling.ContainsKey(i))
					{
						this._sibling.Add(i, new OdbSibling());
					}

					this._sibling[i].Set((UInt32)0, record);
				}
				else
				{
					// object contains siblings 

					ldx = mask & (      // MASK depending on ListIndex
						(UInt32)recBuff[count++]			// item 1
						| ((UInt32)recBuff[count++] << 8)	// item 2
						| ((UInt32)recBuff[count++] << 16)	// item 3
						| ((UInt32)recBuff[count++] << 24)	// item 4
					);

					// due counts records seen for the same list index in a row and restarts when
					// the index changes.
					if (prev != ldx)
					{
						due = 0;
					}

					prev = ldx;

					if (!this._sibling.ContainsKey(ldx))
					{
						this._sibling.Add(ldx, new OdbSibling());
						this._sibling[ldx].Add(record);
					}
					else
					{
						// Records of an index already present go to slot due onward. An index
						// that comes back after another index restarts at slot 0 and overwrites
						// earlier entries.
						this._sibling[ldx].Set(due, record);
					}
					due++;
				}
			}

			return ret;
		}

		/// <summary>
		/// Undocumented
		/// </summary>
		/// <param name="startIndex">Undocumented</param>
		/// <param name="endIndex">Undocumented</param>
		/// <returns>Undocumented</returns>
		private Int16 _Write(UInt32 startIndex, UInt32 endIndex)
		{
			Int16 ret = 0;

			if (this._lockMode == LockMode.WRITE
				&& this._lockMode == LockMode.READWRITE)
			{
				return unchecked((Int16)(-302));
			}

			_recStartIdx = startIndex;
			_recEndIdx = endIndex;

			// Is the object within a sparse list
			endIndex = this._sparseMode ? startIndex : endIndex;

			ret = this._BeginOperation();
			if (ret != 0)
			{
				// writing new values is not possible
				return ret;
			}

			// serialize objects into single children
			UInt32 len = 0;
			for (UInt32 i = startIndex; i <= endIndex; i++)
			{
				if (this._sibling.ContainsKey(i))
				{
					OdbRecord[] records = this._sibling[i].Get();
					// Assumes every record in a sibling has the size of its first.
					len = len + (UInt32)(records.Length * records[0].Size());
				}
				else
				{
					// The records go to one contiguous span, so an index with no entry would move
					// the later records onto wrong indices: nothing is written.
					this._EndOperation();
					return -1;
				}
				if (i == endIndex) break;
			}

			byte[] recbuff = new byte[len];
			int pos = 0;
			UInt32 asubIdx = 0;

			for (UInt32 i = startIndex; i <= endIndex; i++)
			{
				if (this._sibling.ContainsKey(i))
				{
					foreach (OdbRecord record in this._sibling[i].Get())
					{
						record.Serialize(recbuff, ref pos);
					}
					asubIdx = asubIdx + 1;
				}
				if (i == endIndex) break;
			}

			// adjust endIndex
			asubIdx = asubIdx + this._recAbsStartIdx - 1;

			ret = ODB2.Instance.WriteRec(this._sessionId
										, this._opHdl
										, this._recAbsStartIdx
										, asubIdx
										, this._offsetFirst
										, this._offsetLast
										, recbuff
										, len
										);

			if (ret != 0)
			{
				this._EndOperation();

				// writing new values is not possible
				return ret;
			}

			ret = this._EndOperation();

			return ret;
		}

	}
}
