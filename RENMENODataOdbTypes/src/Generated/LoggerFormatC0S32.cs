/*
 * Holds a 40-byte logged statistics entry: a load timestamp, the recorder identifier, access byte
 * and record timestamp, five S32 statistics, then the object id, SuSy-ID and serial number.
 * Compared with FormatC0, the statistics are fixed as S32 instead of raw V32 slots, a load
 * timestamp comes first, and object and device identifiers close the record. Serialize,
 * Deserialize and ToString walk the fields in declaration order with one shared buffer position.
 */
using System;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class LoggerFormatC0S32 : OdbRecord
    {
        /// <summary>Get Timestamp in UTC when record was loaded from logger to this buffer</summary>
        public U32 LogTimestamp;
        /// <summary>Who are we? 4.2.2 LRI (Logical Recorder Identifier)</summary>
        public U24 LRI;
        /// <summary>How do we deal with it? 4.2.4 ACC (Access Control)</summary>
        public U08 AccCtrl;
        /// <summary>When was it? 4.1.3 TmStmp (UTC Timestamp)</summary>
        public U32 Timestamp;
        /// <summary>
        /// Min and Max, like Sum, Avg and Weight, are read and written only as S32, with no
        /// alternative view of the bytes.
        /// </summary>
        public S32 Min;
        public S32 Max;
        /// <summary>Sum of all values in this period</summary>
        public S32 Sum;
        /// <summary>Averaged value for the period</summary>
        public S32 Avg;
        /// <summary>Nr. of values</summary>
        public S32 Weight;
        /// <summary>Object Id (Arch.c 0)</summary>
        public U16 ObjectId;
        /// <summary>parameter SUSyID (Arch.c 0)</summary>
        public U16 SusyID;
        /// <summary>parameter SerNum (Arch.c 0)</summary>
        public U32 SerNum;

        public LoggerFormatC0S32()
        {
            LogTimestamp = new U32();
            LRI = new U24();
            AccCtrl = new U08();
            Timestamp = new U32();
            Min = new S32();
            Max = new S32();
            Sum = new S32();
            Avg = new S32();
            Weight = new S32();
            ObjectId = new U16();
            SusyID = new U16();
            SerNum = new U32();
        }

        public override int Size()
        {
            // 40 = 4 + 3 + 1 + 4 + 5 × 4 + 2 + 2 + 4, taking U24, U08, U16 and S32 as three, one,
            // two and four bytes.
            return 40;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            // LogTimestamp is written first, so the LRI starts four bytes into this record,
            // whereas FormatC0 begins with the LRI.
            LogTimestamp.Serialize(buffer, ref pos);
            LRI.Serialize(buffer, ref pos);
            AccCtrl.Serialize(buffer, ref pos);
            Timestamp.Serialize(buffer, ref pos);
            Min.Serialize(buffer, ref pos);
            Max.Serialize(buffer, ref pos);
            Sum.Serialize(buffer, ref pos);
            Avg.Serialize(buffer, ref pos);
            Weight.Serialize(buffer, ref pos);
            // The object and device identifiers follow the statistics, taking the last eight bytes
            // of the record when U16 is two bytes wide.
            ObjectId.Serialize(buffer, ref pos);
            SusyID.Serialize(buffer, ref pos);
            SerNum.Serialize(buffer, ref pos);
            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            LogTimestamp.Deserialize(buffer, ref pos);
            LRI.Deserialize(buffer, ref pos);
            AccCtrl.Deserialize(buffer, ref pos);
            Timestamp.Deserialize(buffer, ref pos);
            Min.Deserialize(buffer, ref pos);
            Max.Deserialize(buffer, ref pos);
            Sum.Deserialize(buffer, ref pos);
            Avg.Deserialize(buffer, ref pos);
            Weight.Deserialize(buffer, ref pos);
            ObjectId.Deserialize(buffer, ref pos);
            SusyID.Deserialize(buffer, ref pos);
            SerNum.Deserialize(buffer, ref pos);
            return pos;
        }

        /// <summary>
        /// Fields appear in layout order, starting with LogTimestamp.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("LogTimestamp={0}; ", LogTimestamp.ToString() ));
            s.Append(string.Format("LRI={0}; ", LRI.ToString() ));
            s.Append(string.Format("AccCtrl={0}; ", AccCtrl.ToString() ));
            s.Append(string.Format("Timestamp={0}; ", Timestamp.ToString() ));
            s.Append(string.Format("Min={0}; ", Min.ToString() ));
            s.Append(string.Format("Max={0}; ", Max.ToString() ));
            s.Append(string.Format("Sum={0}; ", Sum.ToString() ));
            s.Append(string.Format("Avg={0}; ", Avg.ToString() ));
            s.Append(string.Format("Weight={0}; ", Weight.ToString() ));
            s.Append(string.Format("ObjectId={0}; ", ObjectId.ToString() ));
            s.Append(string.Format("SusyID={0}; ", SusyID.ToString() ));
            s.Append(string.Format("SerNum={0}; ", SerNum.ToString() ));
            return s.ToString();
        }
    }
}
