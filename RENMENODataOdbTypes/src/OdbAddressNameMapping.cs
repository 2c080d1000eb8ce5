using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENMENO.Net.OdbCom;
using RENMENO.Net.RemoteOdb2;
using RENMENO.Data.Odb.Types;
using RENMENO.Data.Odb.Types.Generated;

namespace RENMENO.Data.Odb.Types
{
    /// <summary>
    /// Process-wide table between object-offset/LRI pairs and dot-joined register names built from
    /// format descriptions.
    /// </summary>
    public sealed class OdbAddressNameMapping
    {
        /// <summary>
        /// Filter applied to object offsets.
        /// </summary>
        private const ushort _objectOffsetFilter = 4094;

        /// <summary>
        /// First record to read.
        /// </summary>
        private const uint _startReadRecord = 1u;

        /// <summary>
        /// Last record to read.
        /// </summary>
        private const uint _endReadRecord = uint.MaxValue;

        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static volatile OdbAddressNameMapping _instance;

        /// <summary>
        /// Lock object.
        /// </summary>
        private static object _syncRoot = new Object();

        /// <summary>
        /// Result of LRI mapping calls (Add/Get).
        /// </summary>
        public enum LriMapResult
        {
            /// <summary>
            /// OK. No error.
            /// </summary>
            OK = 0,
            
            /// <summary>
            /// Error.
            /// </summary>
            Error = -1,

            /// <summary>
            /// Name is not available for specified LRI.
            /// </summary>
            LRI_NAME_NOT_FOUND = -100,

            /// <summary>
            /// Name is not available.
            /// </summary>
            NotFound = -101,

            /// <summary>
            /// Name is mapped only for specified object offset, but not per LRI.
            /// </summary>
            LRI_OBJ_OFFSET = -200

        };
             
        /// <summary>
        /// Used to Map a LRI from XPD on the CLIENT side to a register-name known on the server-side.
        /// </summary>
        struct OdbAddress
        {
            /// <summary>
            /// 4-byte LRI
            /// </summary>
            private uint _lri;

            /// <summary>
            /// Objekt ID
            /// </summary>
            private ushort _objectId;

            /// <summary>
            /// 4-byte LRI
            /// </summary>
            public uint LRI
            {
                get { return _lri; }
                set { _lri = value; }
            }

            /// <summary>
            /// Objekt ID.
            /// </summary>
            public ushort ObjectId
            {
                get { return _objectId; }
                set { _objectId = value; }
            }

            public OdbAddress(ushort objectId, uint lri)
            {
                _objectId = objectId;
                _lri = lri;
            }

            public override bool Equals(object obj)
            {
                return ((obj is OdbAddress) && Equals((OdbAddress)obj));
            }

            public bool Equals(OdbAddress odbAddress)
            {
                return odbAddress.ObjectId == this.ObjectId && odbAddress.LRI == this.LRI;
            }

            public static bool operator ==(OdbAddress odbAddA, OdbAddress odbAddB)
            {
                return odbAddA.Equals(odbAddB);
            }

            public static bool operator !=(OdbAddress odbAddA, OdbAddress odbAddB)
            {
                return !odbAddA.Equals(odbAddB);
            }

            /// <summary>
            /// Equal addresses give equal hashes; unequal ones may collide, which only affects
            /// dictionary speed.
            /// </summary>
            public override int GetHashCode()
            {
                return (int)_lri ^ (int)_objectId;
            }
        };
  
        /// <summary>
        /// lookup for (XPD) LRI > MapName
        /// </summary>
        private Dictionary<OdbAddress, string> _lriMapTable = new Dictionary<OdbAddress, string>();

        /// <summary>
        /// lookup for (XPD) MapName > LRI
        /// </summary>
        private Dictionary<string, OdbAddress> _nameMapTable = new Dictionary<string, OdbAddress>();

        /// <summary>
        /// Constructor, no parameters.
        /// </summary>
        private OdbAddressNameMapping()
        {
        }

        /// <summary>
        /// Gets an instance of LRImap class.
        /// </summary>
        public static OdbAddressNameMapping Instance
        {
            // Double-checked locking; the volatile field keeps a second thread from seeing a
            // half-built instance.
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new OdbAddressNameMapping();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Gets the object address filter (4094=0x0ffe).
        /// </summary>
        public static ushort ObjectOffsetFilter
        {
            get { return _objectOffsetFilter; }
        }

        /// <summary>
        /// Add a name for objectOffset and LRI.
        /// </summary>
        /// <param name="name">Human-readable name for LRI.</param>
        /// <param name="objectOffset">Object offset.</param>
        /// <param name="lri">Logical register identifier (LRI).</param>
        /// <returns>LriMapResult.OK</returns>
        public LriMapResult AddMapping(string name, ushort objectOffset, uint lri)
        {
            // The offset is masked before it becomes a key, so lookups must mask the same way or
            // they miss.
            OdbAddress odbAddress = new OdbAddress((ushort)(objectOffset & OdbAddressNameMapping.ObjectOffsetFilter), lri);
            // First mapping wins in both directions: a repeated address keeps its old name and a
            // repeated name keeps its old address.
            lock (_syncRoot)
            {
                if (!_lriMapTable.ContainsKey(odbAddress))
                {
                    _lriMapTable.Add(odbAddress, name);
                }
                // A null name throws here, from the Dictionary key check.
                if (!_nameMapTable.ContainsKey(name))
                {
                    _nameMapTable.Add(name, odbAddress);
                }
            }

            // Always returns OK, even when both entries already existed.
            return LriMapResult.OK;

        }

        
        /// <summary>
        /// Create LRI and name map.
        /// </summary>
        /// <param name="devSID">Device susyID.</param>
        /// <param name="devSN">Device serial number.</param>
        /// <param name="descObjectId">Object ID of the 0x900b object.</param>
        /// <param name="tagObjectId">Object ID of the 0x900d object.</param>
        /// <returns>OK on success, Error if the object database is not available.</returns>
        public LriMapResult CreateMapping(ushort devSID, uint devSN, ushort descObjectId, ushort tagObjectId)
        {
            LriMapResult result = LriMapResult.OK;
            odb_ObjectStruct objDesc=new odb_ObjectStruct();
            objDesc.ObjNum = descObjectId;
            odb_ObjectStruct objTag=new odb_ObjectStruct();
            objTag.ObjNum = tagObjectId;

            StringBuilder lriName = new StringBuilder();
            result = LriMapResult.OK;

            // object database not available
            if (ODB2.Instance == null)
            {
                result = LriMapResult.Error;
            }

            if (result == LriMapResult.OK)
            {
               // read format objects
                GenericOdbObject<FormatDesc> formatDesc = new GenericOdbObject<FormatDesc>(Session.SessionID,  odb_Level.ADMIN_ALL, devSID, devSN, objDesc, OdbObject.InitMode.READ, false);
                GenericOdbObject<Format46> formatTag = new GenericOdbObject<Format46>(Session.SessionID, odb_Level.ADMIN_ALL, devSID, devSN, objTag, OdbObject.InitMode.READ, false);

                // Reads all records; if the object fails to initialize, the result is still OK
                // with no mappings added.
                formatDesc.Read(_startReadRecord, _endReadRecord);
                if (formatDesc.Initialized)
                {
                    Dictionary<uint, OdbSibling> sibllings = formatDesc.SiblingList;
                    foreach (KeyValuePair<uint, OdbSibling> templ in sibllings)
                    {
                        // Only the first value of each sibling is used.
                        FormatDesc val = (FormatDesc)templ.Value.Get(0);
                        lriName = new StringBuilder();
                        // Tag index 0 means no tag. Later parts are prefixed with a dot even when
                        // the first part is empty, which can give names like ".b".
                        if (val.TagIndex0.Value != 0)
                            lriName.Append(formatTag.Siblings(val.TagIndex0.Value)[0].TagName.ToString());
                        if (val.TagIndex1.Value != 0)
                        {
                            lriName.Append(".");
                            lriName.Append(formatTag.Siblings(val.TagIndex1.Value)[0].TagName.ToString());
                        }
                        if (val.TagIndex2.Value != 0)
                        {
                            lriName.Append(".");
                            lriName.Append(formatTag.Siblings(val.TagIndex2.Value)[0].TagName.ToString());
                        }
                        if (val.TagIndex3.Value != 0)
                        {
                            lriName.Append(".");
                            lriName.Append(formatTag.Siblings(val.TagIndex3.Value)[0].TagName.ToString());
                        }
                        if (val.TagIndex4.Value != 0)
                        {
                            lriName.Append(".");
                            lriName.Append(formatTag.Siblings(val.TagIndex4.Value)[0].TagName.ToString());
                        }
                        string lname=lriName.ToString();
                        // The key is the description object's number, so lookups must pass that
                        // number (masked), not the tag object's.
                        AddMapping(lname, objDesc.ObjNum, templ.Key);
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Checks if the name is in our lookup table.
        /// </summary>
        /// <param name="name">name to look for</param>
        /// <returns>true if name is stored</returns>
        public bool ExistsName(string name)
        {
            lock (_syncRoot)
            {
                return this._nameMapTable.ContainsKey(name);
            }

        }

        /// <summary>
        /// Check if name odbAddress(LRI&ObjectId) is stored.
        /// </summary>
        /// <param name="objectOffset">Object address (object type).</param>
        /// <param name="lri">Logical Register Identifier.</param>
        /// <returns>true if odbAddress is stored</returns>
        public bool ExistsOdbAddress(ushort objectOffset, uint lri)
        {
            OdbAddress odbAddrress = new OdbAddress((ushort)(objectOffset & OdbAddressNameMapping.ObjectOffsetFilter), lri);
            lock (_syncRoot)
            {
                return this._lriMapTable.ContainsKey(odbAddrress);
            }
        }

        /// <summary>
        /// Get name for a specific LRI and Object Address.
        /// </summary>
        /// <param name="objectOffset">Object offset.</param>
        /// <param name="lri">Logical Register Identifier.</param>
        /// <param name="name">Returns null if LRI is not in our lookup table.</param>
        /// <returns>OK on success.</returns>
        public LriMapResult GetName(ushort objectOffset, uint lri, out string name)
        {
            LriMapResult result;
            // Masked the same way as in AddMapping so both calls produce equal keys.
            OdbAddress odbAddr = new OdbAddress((ushort)(objectOffset & OdbAddressNameMapping.ObjectOffsetFilter), lri);
            result = LriMapResult.Error;

            bool found;
            lock (_syncRoot)
            {
                found = this._lriMapTable.TryGetValue(odbAddr, out name);
            }
            if (found)
            {
                result = LriMapResult.OK;
            }
            else
            {
                // LRI_NAME_NOT_FOUND and LRI_OBJ_OFFSET are never returned here; a miss is always
                // NotFound with name set to null.
                result = LriMapResult.NotFound;
            }
            return result;
        }

        /// <summary>
        /// Get objectOffset and Lri for name.
        /// </summary>
        /// <param name="name">name</param>
        /// <param name="objectOffset">objectOffset</param>
        /// <param name="lri">logical register identifier</param>
        /// <returns>OK on success, NotFound if the name is not stored.</returns>
        public LriMapResult GetOdbAddress(string name, out ushort objectOffset, out uint lri)
        {
            LriMapResult result = LriMapResult.Error;
            OdbAddress odbAddr;
            
            bool found;
            lock (_syncRoot)
            {
                found = this._nameMapTable.TryGetValue(name, out odbAddr);
            }
            if (found)
            {
                // Returns the masked offset that was stored, which can differ from the one passed
                // to AddMapping.
                objectOffset = odbAddr.ObjectId;
                lri = odbAddr.LRI;
                result = LriMapResult.OK;
            }
            else
            {
                objectOffset = 0;
                lri = 0;
                result = LriMapResult.NotFound;
            }

            return result;
        }
    }
}
