using System;

namespace RENMENO.Net.OdbCom
{
    /// <summary>
    /// ODB Object with all attributes
    /// </summary>
    public struct odb_ObjectStruct
    {
        /* object selector */
        public byte ObjClass;
        public byte MemDev;

        /* XRI / RecForm field */
        public byte RecForm;

        /* data format */
        public byte DatForm;

        /* access rights */
        public byte RdAcc;
        public byte WrAcc;
        public byte SrWrite;
        public byte Sema;

        /* parent conditions */
        public UInt32 Expert;

        /* flags */
        public UInt16 Flags;

        /* object selector */
        public UInt16 DevSID;
        public UInt32 DevSN;
        public UInt16 ObjNum;

        /* LRI: size of an record, ARI RecLen*/
        public ushort RecSizeDWords;

        /* record count attribute, for ARIs important! */
        public UInt32 RecCnt;

        /* mapping to memory space */
        public UInt16 Pred;

        /* visible object name */
        public UInt16 NameTag;

        public UInt32 MemAdr;

        /* Clamp Mask */
        public byte IarClp;
        public byte Res1, Res2, Res3;

        /// <summary>
        /// Returns the type of the object (LRI or ARI)
        /// </summary>
        public odb_ObjectTypes ObjectType
        {
            get
            {
                // Either of the two top RecForm bits marks a list object, so ObjectType and
                // HasLRIs always agree.
                return (RecForm & 0xC0) > 0
                    ? odb_ObjectTypes.odb_OBJTYPE_LRI
                    : odb_ObjectTypes.odb_OBJTYPE_ARI;
            }
        }

        /// <summary>
        /// Indicates if there are LRI record inside the record
        /// </summary>
        public bool HasLRIs { get { return (RecForm & 0xC0) > 0; } }

        /// <summary>
        /// Indicates if the record layout uses a 24 or 32 bit offset describing the LRI instance
        /// </summary>
        public byte ListIdxSize
        {
            get
            {
                // Bit 0x40 selects the 3 byte index, which then starts at byte 1 (see ListIdxPos);
                // otherwise the index uses all 4 bytes from byte 0.
                return (RecForm & 0x40) > 0 ? (byte)3 : (byte)4;
            }
        }

        /// <summary>
        /// byte position inside of an LRI record where the offset of the LRI instance begins
        /// </summary>
        public byte ListIdxPos
        {
            get
            {
                return (RecForm & 0x40) > 0 ? (byte)1 : (byte)0;
            }
        }

        /// <summary>
        /// Byte size of the record.
        /// </summary>
        public UInt16 RecSize
        {
            // Stored in dwords, so a RecSizeDWords of 5 reads as 20 bytes; the result is truncated
            // to 16 bits above 16383 dwords.
            get { return (UInt16)OdbComUtils.ToByteOffset(RecSizeDWords); }
            // Throws for byte sizes that are not multiples of 4, such as 10.
            set { RecSizeDWords = (UInt16)OdbComUtils.ToDwordOffset(value); }
        }
    }
}
