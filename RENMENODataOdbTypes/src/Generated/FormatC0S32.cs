/*
 * Converts a fixed 28-byte record to and from a buffer. The record holds an LRI, one AccCtrl byte,
 * a Timestamp and five S32 values: Min, Max, Sum, Avg and Weight. Serialize and Deserialize visit
 * the fields in one fixed order, each advancing the shared pos. Multi-byte values follow
 * OdbRecord.endianness. The only difference from FormatC0U32 is the type of those five fields.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class FormatC0S32 : OdbRecord
   {
      /// <summary>
      /// Written as exactly three bytes; any bits of Value above bit 23 are dropped on Serialize.
      /// </summary>
      public U24 LRI;
      public U08 AccCtrl;
      public U32 Timestamp;
      public S32 Min;
      public S32 Max;
      public S32 Sum;
      public S32 Avg;
      public S32 Weight;

      public FormatC0S32()
      {
        LRI = new U24();
        AccCtrl = new U08();
        Timestamp = new U32();
        Min = new S32();
        Max = new S32();
        Sum = new S32();
        Avg = new S32();
        Weight = new S32();
      }

      /// <summary>
      /// A fixed constant that matches the field widths. It is not recomputed, so keep it in step
      /// with the field list.
      /// </summary>
      public override int Size()
      {
        return 28;
      }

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
      
      /// <summary>
      /// Reads the fields in the same order that Serialize writes them, so pos must point at the
      /// first byte of LRI.
      /// </summary>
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
