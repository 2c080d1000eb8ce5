/*
 * Converts a fixed 20-byte record of fourteen numeric fields between an object and a byte buffer.
 * The constructor creates every field, so Deserialize can fill them in place. Serialize and
 * Deserialize then visit the fields in one fixed order; each call reads or writes its bytes at pos
 * and advances it. That shared order is the layout: moving a line in one method but not the other
 * makes a round trip misread every later field. Byte order for multi-byte fields comes from the
 * static OdbRecord.endianness.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class Format02: OdbRecord
   {
      public U08 Status;
      public U08 Pred;
      public U08 Rights;
      public U08 RxBufSize;
      public U16 TimOut;
      public U16 TimCon;
      public U08 RxCnt;
      public U08 TxCnt;
      public U16 SusyID;
      public U32 SerNum;
      public U08 Dev;
      public U08 Fct;
      public U08 Res1;
      public U08 Res2;

      public Format02()
      {
         Status = new U08();
         Pred = new U08();
         Rights = new U08();
         RxBufSize = new U08();
         TimOut = new U16();
         TimCon = new U16();
         RxCnt = new U08();
         TxCnt = new U08();
         SusyID = new U16();
         SerNum = new U32();
         Dev = new U08();
         Fct = new U08();
         Res1 = new U08();
         Res2 = new U08();
      }

      /// <summary>
      /// This fixed constant must equal the sum of the field widths. It is not derived from them,
      /// so any edit to the field list needs a matching change here.
      /// </summary>
      public override int Size()
      {
         return 20;
      }

      /// <summary>
      /// Writes the fields starting at pos, so the buffer must have Size() bytes free there.
      /// Returns the position just past the record, which is the same value left in pos.
      /// </summary>
      public override int Serialize(byte[] buffer, ref int pos)
      {
        Status.Serialize(buffer, ref pos);
        Pred.Serialize(buffer, ref pos);
        Rights.Serialize(buffer, ref pos);
        RxBufSize.Serialize(buffer, ref pos);
        TimOut.Serialize(buffer, ref pos);
        TimCon.Serialize(buffer, ref pos);
        RxCnt.Serialize(buffer, ref pos);
        TxCnt.Serialize(buffer, ref pos);
        SusyID.Serialize(buffer, ref pos);
        SerNum.Serialize(buffer, ref pos);
        Dev.Serialize(buffer, ref pos);
        Fct.Serialize(buffer, ref pos);
        Res1.Serialize(buffer, ref pos);
        Res2.Serialize(buffer, ref pos);

        return pos;
      }
      
      /// <summary>
      /// Reads back the same sequence that Serialize writes and overwrites each field's Value. If
      /// endianness was set differently when the bytes were written, multi-byte fields come back
      /// byte-swapped.
      /// </summary>
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        Status.Deserialize(buffer, ref pos);
        Pred.Deserialize(buffer, ref pos);
        Rights.Deserialize(buffer, ref pos);
        RxBufSize.Deserialize(buffer, ref pos);
        TimOut.Deserialize(buffer, ref pos);
        TimCon.Deserialize(buffer, ref pos);
        RxCnt.Deserialize(buffer, ref pos);
        TxCnt.Deserialize(buffer, ref pos);
        SusyID.Deserialize(buffer, ref pos);
        SerNum.Deserialize(buffer, ref pos);
        Dev.Deserialize(buffer, ref pos);
        Fct.Deserialize(buffer, ref pos);
        Res1.Deserialize(buffer, ref pos);
        Res2.Deserialize(buffer, ref pos);

        return pos;
      }

      /// <summary>
      /// Produces "Name=value; " pairs in field order, including a trailing separator, using each
      /// field's own ToString.
      /// </summary>
      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("Status={0}; ", Status.ToString()));
        s.Append(String.Format("Pred={0}; ", Pred.ToString()));
        s.Append(String.Format("Rights={0}; ", Rights.ToString()));
        s.Append(String.Format("RxBufSize={0}; ", RxBufSize.ToString()));
        s.Append(String.Format("TimOut={0}; ", TimOut.ToString()));
        s.Append(String.Format("TimCon={0}; ", TimCon.ToString()));
        s.Append(String.Format("RxCnt={0}; ", RxCnt.ToString()));
        s.Append(String.Format("TxCnt={0}; ", TxCnt.ToString()));
        s.Append(String.Format("SusyID={0}; ", SusyID.ToString()));
        s.Append(String.Format("SerNum={0}; ", SerNum.ToString()));
        s.Append(String.Format("Dev={0}; ", Dev.ToString()));
        s.Append(String.Format("Fct={0}; ", Fct.ToString()));
        s.Append(String.Format("Res1={0}; ", Res1.ToString()));
        s.Append(String.Format("Res2={0}; ", Res2.ToString()));

        return s.ToString();
      }
   }
} //namespace
