/*
 * Describes a fixed 40-byte object-properties record of twenty-two numeric fields. The constructor
 * creates every field, Serialize and Deserialize pass one shared buffer position through the
 * fields in declaration order, and ToString prints them in that same order. The field order is the
 * wire layout: reordering, adding or removing a field moves every later field, so Serialize,
 * Deserialize, ToString and Size must change together.
 */
using System;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class Format00 : OdbRecord
    {
        /// <summary>OD object class</summary>
        public U08 ObjClass;
        /// <summary>Memory device indicator for character objects</summary>
        public U08 MemDev;
        /// <summary>See 5.2 Object Properties for explanation</summary>
        public U08 RecFormat;
        /// <summary>See 5.2 Object Properties for explanation</summary>
        public U08 DatFormat;
        /// <summary>Read Access OTL for object. See 5.2 Object Properties for explanation</summary>
        public U08 RdAcc;
        /// <summary>Write Access OTL for object. See 5.2 Object Properties for explanation</summary>
        public U08 WrAcc;
        /// <summary>Semaphore</summary>
        public U08 Semaphore;
        /// <summary>Override flag for SemWrite</summary>
        public U08 SrWrite;
        /// <summary>
        /// Expert follows the eight single-byte fields and is the first four-byte field; like all
        /// fields it uses its own endianness setting, not this record's.
        /// </summary>
        public U32 Expert;
        /// <summary>Special function indicator for object</summary>
        public U16 Functions;
        /// <summary>0xFFFF means Identical to device</summary>
        public U16 SusyID;
        public U32 SerNum;
        public U16 ObjNum;
        public U16 RecSize;
        public U32 RecCnt;
        public U16 Pred;
        public U16 TAG;
        public U32 MemAdr;
        public U08 AdrRd;
        public U08 AdrWr;
        /// <summary>Reserved</summary>
        public U08 Res1;
        /// <summary>Reserved</summary>
        public U08 Res2;

        /// <summary>
        /// Every field must be created here, since a field left null makes Serialize, Deserialize
        /// and ToString throw a NullReferenceException.
        /// </summary>
        public Format00()
        {
            ObjClass = new U08();
            MemDev = new U08();
            RecFormat = new U08();
            DatFormat = new U08();
            RdAcc = new U08();
            WrAcc = new U08();
            Semaphore = new U08();
            SrWrite = new U08();
            Expert = new U32();
            Functions = new U16();
            SusyID = new U16();
            SerNum = new U32();
            ObjNum = new U16();
            RecSize = new U16();
            RecCnt = new U32();
            Pred = new U16();
            TAG = new U16();
            MemAdr = new U32();
            AdrRd = new U08();
            AdrWr = new U08();
            Res1 = new U08();
            Res2 = new U08();
        }

        /// <summary>
        /// Returns a constant instead of summing the fields' Size() results, so it has to be kept
        /// in step by hand: twelve U08, six U16 and four U32 give 12 + 12 + 16 = 40, taking U08 and
        /// U16 as one and two bytes.
        /// </summary>
        public override int Size()
        {
            return 40;
        }

        /// <summary>
        /// Each field advances pos by its own width and the return values are not used. The method
        /// returns pos after the last field, so a start of 0 ends at 40 when the widths add up. The
        /// caller must leave room for the whole record from pos.
        /// </summary>
        public override int Serialize(byte[] buffer, ref int pos)
        {
            ObjClass.Serialize(buffer, ref pos);
            MemDev.Serialize(buffer, ref pos);
            RecFormat.Serialize(buffer, ref pos);
            DatFormat.Serialize(buffer, ref pos);
            RdAcc.Serialize(buffer, ref pos);
            WrAcc.Serialize(buffer, ref pos);
            Semaphore.Serialize(buffer, ref pos);
            SrWrite.Serialize(buffer, ref pos);
            Expert.Serialize(buffer, ref pos);
            Functions.Serialize(buffer, ref pos);
            SusyID.Serialize(buffer, ref pos);
            SerNum.Serialize(buffer, ref pos);
            ObjNum.Serialize(buffer, ref pos);
            RecSize.Serialize(buffer, ref pos);
            RecCnt.Serialize(buffer, ref pos);
            Pred.Serialize(buffer, ref pos);
            TAG.Serialize(buffer, ref pos);
            MemAdr.Serialize(buffer, ref pos);
            AdrRd.Serialize(buffer, ref pos);
            AdrWr.Serialize(buffer, ref pos);
            Res1.Serialize(buffer, ref pos);
            Res2.Serialize(buffer, ref pos);
            return pos;
        }

        /// <summary>
        /// Reads in exactly the order Serialize writes, so a buffer filled by Serialize reads back
        /// the same values. The existing field objects are overwritten, not recreated.
        /// </summary>
        public override int Deserialize(byte[] buffer, ref int pos)
        {
            ObjClass.Deserialize(buffer, ref pos);
            MemDev.Deserialize(buffer, ref pos);
            RecFormat.Deserialize(buffer, ref pos);
            DatFormat.Deserialize(buffer, ref pos);
            RdAcc.Deserialize(buffer, ref pos);
            WrAcc.Deserialize(buffer, ref pos);
            Semaphore.Deserialize(buffer, ref pos);
            SrWrite.Deserialize(buffer, ref pos);
            Expert.Deserialize(buffer, ref pos);
            Functions.Deserialize(buffer, ref pos);
            SusyID.Deserialize(buffer, ref pos);
            SerNum.Deserialize(buffer, ref pos);
            ObjNum.Deserialize(buffer, ref pos);
            RecSize.Deserialize(buffer, ref pos);
            RecCnt.Deserialize(buffer, ref pos);
            Pred.Deserialize(buffer, ref pos);
            TAG.Deserialize(buffer, ref pos);
            MemAdr.Deserialize(buffer, ref pos);
            AdrRd.Deserialize(buffer, ref pos);
            AdrWr.Deserialize(buffer, ref pos);
            Res1.Deserialize(buffer, ref pos);
            Res2.Deserialize(buffer, ref pos);
            return pos;
        }

        /// <summary>
        /// Produces one line of "Name=value; " pairs in layout order, each value formatted by its
        /// own field type; a U32, for example, shows as "5\t[0x00000005]".
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("ObjClass={0}; ", ObjClass.ToString() ));
            s.Append(string.Format("MemDev={0}; ", MemDev.ToString() ));
            s.Append(string.Format("RecFormat={0}; ", RecFormat.ToString() ));
            s.Append(string.Format("DatFormat={0}; ", DatFormat.ToString() ));
            s.Append(string.Format("RdAcc={0}; ", RdAcc.ToString() ));
            s.Append(string.Format("WrAcc={0}; ", WrAcc.ToString() ));
            s.Append(string.Format("Semaphore={0}; ", Semaphore.ToString() ));
            s.Append(string.Format("SrWrite={0}; ", SrWrite.ToString() ));
            s.Append(string.Format("Expert={0}; ", Expert.ToString() ));
            s.Append(string.Format("Functions={0}; ", Functions.ToString() ));
            s.Append(string.Format("SusyID={0}; ", SusyID.ToString() ));
            s.Append(string.Format("SerNum={0}; ", SerNum.ToString() ));
            s.Append(string.Format("ObjNum={0}; ", ObjNum.ToString() ));
            s.Append(string.Format("RecSize={0}; ", RecSize.ToString() ));
            s.Append(string.Format("RecCnt={0}; ", RecCnt.ToString() ));
            s.Append(string.Format("Pred={0}; ", Pred.ToString() ));
            s.Append(string.Format("TAG={0}; ", TAG.ToString() ));
            s.Append(string.Format("MemAdr={0}; ", MemAdr.ToString() ));
            s.Append(string.Format("AdrRd={0}; ", AdrRd.ToString() ));
            s.Append(string.Format("AdrWr={0}; ", AdrWr.ToString() ));
            s.Append(string.Format("Res1={0}; ", Res1.ToString() ));
            s.Append(string.Format("Res2={0}; ", Res2.ToString() ));
            return s.ToString();
        }
    }
}
