/*
 * Same layout as FormatC0S32 except that the five statistics are typed as U32. LRI, AccCtrl and
 * Timestamp come first, then Min, Max, Sum, Avg and Weight, for 28 bytes in all. Both conversion
 * methods walk the fields in that order and move the caller's pos past each one, so the order is
 * the wire format and the two methods must stay aligned.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class FormatC0U32 : OdbRecord
   {
        /// <summary>
        /// Takes three bytes. With little-endian order the least significant byte is written first,
        /// so 0x123456 becomes 56 34 12.
        /// </summary>
        public U24 LRI;
        public U08 AccCtrl;
        public U32 Timestamp;
        public U32 Min;
        public U32 Max;
        public U32 Sum;
        public U32 Avg;
        public U32 Weight;

      public FormatC0U32()
      {
        LRI = new U24();
        AccCtrl = new U08();
        Timestamp = new U32();
        Min = new U32();
        Max = new U32();
        Sum = new U32();
        Avg = new U32();
        Weight = new U32();
      }

      /// <summary>
      /// A hand-maintained byte count, returned without consulting the fields.
      /// </summary>
      public override int Size()
      {
        return 28;
      }

      /// <summary>
      /// Returns the position just past the Weight field, which is the same as the updated pos.
      /// </summary>
      public override int Serialize(byte[] buffer, ref int pos)
      {
        LRI.Serialize(buffer, ref pos);
        AccCtrl.Serialize(buffer, ref pos);
        Timestamp.Serialize(buffer, ref pos);
        Min.Serialize(buffer, ref pos);
        Max.Serialize(buffer, ref pos);
        Sum.Serialize(buffer, ref pos);
        Avg.Serialize(buffer, ref pos);
        Weight.Serialize(buffer, ref pos);

        return pos;
      }
      
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        LRI.Deserialize(buffer, ref pos);
        AccCtrl.Deserialize(buffer, ref pos);
        Timestamp.Deserialize(buffer, ref pos);
        Min.Deserialize(buffer, ref pos);
        Max.Deserialize(buffer, ref pos);
        Sum.Deserialize(buffer, ref pos);
        Avg.Deserialize(buffer, ref pos);
        Weight.Deserialize(buffer, ref pos);

        return pos;
      }

      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("LRI={0}; ", LRI.ToString()));
        s.Append(String.Format("AccCtrl={0}; ", AccCtrl.ToString()));
        s.Append(String.Format("Timestamp={0}; ", Timestamp.ToString()));
        s.Append(String.Format("Min={0}; ", Min.ToString()));
        s.Append(String.Format("Max={0}; ", Max.ToString()));
        s.Append(String.Format("Sum={0}; ", Sum.ToString()));
        s.Append(String.Format("Avg={0}; ", Avg.ToString()));
        s.Append(String.Format("Weight={0}; ", Weight.ToString()));

        return s.ToString();
      }
   }
} //namespace
