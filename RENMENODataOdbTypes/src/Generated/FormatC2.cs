/*
 * Converts a fixed 16-byte record to and from a buffer: an LRI, an AccCtrl byte, a Timestamp and a
 * U64 Sum. Both directions visit the fields in that order, so the order is the byte layout, and
 * the shared pos advances past each field.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class FormatC2 : OdbRecord
   {
        public U24 LRI;
        public U08 AccCtrl;
        public U32 Timestamp;
        public U64 Sum;

      public FormatC2()
      {
        LRI = new U24();
        AccCtrl = new U08();
        Timestamp = new U32();
        Sum = new U64();
      }

      /// <summary>
      /// A hand-set constant that is not recomputed from the four fields. Keep it in step with
      /// them.
      /// </summary>
      public override int Size()
      {
        return 16;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
        // LRI always takes three bytes; bits of Value above bit 23 are not written.
        LRI.Serialize(buffer, ref pos);
        AccCtrl.Serialize(buffer, ref pos);
        Timestamp.Serialize(buffer, ref pos);
        Sum.Serialize(buffer, ref pos);

        return pos;
      }
      
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        LRI.Deserialize(buffer, ref pos);
        AccCtrl.Deserialize(buffer, ref pos);
        Timestamp.Deserialize(buffer, ref pos);
        Sum.Deserialize(buffer, ref pos);

        return pos;
      }

      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("LRI={0}; ", LRI.ToString()));
        s.Append(String.Format("AccCtrl={0}; ", AccCtrl.ToString()));
        s.Append(String.Format("Timestamp={0}; ", Timestamp.ToString()));
        s.Append(String.Format("Sum={0}; ", Sum.ToString()));

        return s.ToString();
      }
   }
} //namespace
