/*
 * Maps a fixed 16-byte configuration record to six numeric fields and back. Serialize and
 * Deserialize visit the fields in declaration order. Each field reads or writes its bytes at pos
 * and moves pos past them, so the call sequence defines the byte layout, and both methods must
 * list the fields the same way. Multi-byte values follow the process-wide OdbRecord.endianness
 * setting at the moment of the call.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class ComMasterConfigEntry : OdbRecord
   {
        public U16 PullInterval;
        public U16 PrioPullInterval;
        public U32 PrioDevSN;
        public U16 PrioDevSusyID;
        public U16 Spare;
        public U32 LoginConTime;

      public ComMasterConfigEntry()
      {
        PullInterval = new U16();
        PrioPullInterval = new U16();
        PrioDevSN = new U32();
        PrioDevSusyID = new U16();
        Spare = new U16();
        LoginConTime = new U32();
      }

      /// <summary>
      /// This is a constant and is not computed from the fields. Adding, removing or resizing a
      /// field means updating it by hand.
      /// </summary>
      public override int Size()
      {
        return 16;
      }

      /// <summary>
      /// The caller supplies a buffer with at least Size() bytes free from pos. On return, pos has
      /// moved past the bytes written, and the same value is returned.
      /// </summary>
      public override int Serialize(byte[] buffer, ref int pos)
      {
        PullInterval.Serialize(buffer, ref pos);
        PrioPullInterval.Serialize(buffer, ref pos);
        PrioDevSN.Serialize(buffer, ref pos);
        PrioDevSusyID.Serialize(buffer, ref pos);
        Spare.Serialize(buffer, ref pos);
        LoginConTime.Serialize(buffer, ref pos);

        return pos;
      }
      
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        PullInterval.Deserialize(buffer, ref pos);
        PrioPullInterval.Deserialize(buffer, ref pos);
        PrioDevSN.Deserialize(buffer, ref pos);
        PrioDevSusyID.Deserialize(buffer, ref pos);
        Spare.Deserialize(buffer, ref pos);
        LoginConTime.Deserialize(buffer, ref pos);

        return pos;
      }

      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("PullInterval={0}; ", PullInterval.ToString()));
        s.Append(String.Format("PrioPullInterval={0}; ", PrioPullInterval.ToString()));
        s.Append(String.Format("PrioDevSN={0}; ", PrioDevSN.ToString()));
        s.Append(String.Format("PrioDevSusyID={0}; ", PrioDevSusyID.ToString()));
        s.Append(String.Format("Spare={0}; ", Spare.ToString()));
        s.Append(String.Format("LoginConTime={0}; ", LoginConTime.ToString()));

        return s.ToString();
      }
   }
} //namespace
