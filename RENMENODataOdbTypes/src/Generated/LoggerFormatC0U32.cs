/*
 * Converts a fixed 40-byte record between an object and a buffer. It repeats the FormatC0U32 field
 * sequence, placed between a leading LogTimestamp and a trailing ObjectId, SusyID and SerNum. The
 * class does not reuse FormatC0U32 but declares those fields itself, so a change to one layout is
 * not picked up by the other. Serialize and Deserialize walk all twelve fields in declaration
 * order, each advancing the caller's pos. Multi-byte fields follow OdbRecord.endianness.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class LoggerFormatC0U32 : OdbRecord
   {
        /// <summary>
        /// This field comes first on the wire, before LRI, so every later offset is shifted by its
        /// width compared with FormatC0U32.
        /// </summary>
        public U32 LogTimestamp;
        public U24 LRI;
        public U08 AccCtrl;
        public U32 Timestamp;
        public U32 Min;
        public U32 Max;
        public U32 Sum;
        public U32 Avg;
        public U32 Weight;
        public U16 ObjectId;
        public U16 SusyID;
        public U32 SerNum;

      public LoggerFormatC0U32()
      {
        LogTimestamp = new U32();
        LRI = new U24();
        AccCtrl = new U08();
        Timestamp = new U32();
        Min = new U32();
        Max = new U32();
        Sum = new U32();
        Avg = new U32();
        Weight = new U32();
        ObjectId = new U16();
        SusyID = new U16();
        SerNum = new U32();
      }

      /// <summary>
      /// A constant byte count, not added up from the fields. It must be edited whenever the field
      /// list changes.
      /// </summary>
      public override int Size()
      {
        return 40;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
        LogTimestamp.Serialize(buffer, ref pos);
        LRI.Serialize(buffer, ref pos);
        AccCtrl.Serialize(buffer, ref pos);
        Timestamp.Serialize(buffer, ref pos);
        Min.Serialize(buffer, ref pos);
        Max.Serialize(buffer, ref pos);
        Sum.Serialize(buffer, ref pos);
        Avg.Serialize(buffer, ref pos);
        Weight.Serialize(buffer, ref pos);
        ObjectId.Serialize(buffer, ref pos);
        SusyID.Serialize(buffer, ref pos);
        SerNum.Serialize(buffer, ref pos);

        return pos;
      }
      
      /// <summary>
      /// Mirrors Serialize exactly. pos must point at LogTimestamp and ends just past SerNum, which
      /// is also the return value.
      /// </summary>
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
      /// Writes twelve "Name=value; " segments in layout order. LRI shows as decimal followed by
      /// six-digit hex.
      /// </summary>
      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("LogTimestamp={0}; ", LogTimestamp.ToString()));
        s.Append(String.Format("LRI={0}; ", LRI.ToString()));
        s.Append(String.Format("AccCtrl={0}; ", AccCtrl.ToString()));
        s.Append(String.Format("Timestamp={0}; ", Timestamp.ToString()));
        s.Append(String.Format("Min={0}; ", Min.ToString()));
        s.Append(String.Format("Max={0}; ", Max.ToString()));
        s.Append(String.Format("Sum={0}; ", Sum.ToString()));
        s.Append(String.Format("Avg={0}; ", Avg.ToString()));
        s.Append(String.Format("Weight={0}; ", Weight.ToString()));
        s.Append(String.Format("ObjectId={0}; ", ObjectId.ToString()));
        s.Append(String.Format("SusyID={0}; ", SusyID.ToString()));
        s.Append(String.Format("SerNum={0}; ", SerNum.ToString()));

        return s.ToString();
      }
   }
} //namespace
