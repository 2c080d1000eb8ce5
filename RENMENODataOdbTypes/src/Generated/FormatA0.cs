/*
 * Converts a fixed 48-byte record of fifteen fields, ending in a 16-byte ExData block, between an
 * object and a byte buffer. The constructor allocates every field, including ExData with length
 * 16, so Deserialize can fill them without further setup. Serialize and Deserialize visit the
 * fields in the same order, and each step advances the shared pos, which makes that order the byte
 * layout. Multi-byte fields use the static OdbRecord.endianness.
 */
using System;
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
   public class FormatA0 : OdbRecord
   {
      public U32 Timestamp;
      public U16 EntryID;
      public U16 DevSID;
      public U32 DevSN;
      public U16 EventCode;
      public U08 TypeEventPrio;
      public U08 EscalationCategory;
      public U08 PrioGroup;
      public U08 DevClssID;
      public U16 DevCnt;
      public U32 ErrLoss;
      public U24 Tag;
      public U08 EvtRpt;
      public U32 LocalEvtCnt;
      /// <summary>
      /// An opaque block of fixed length. The 16 passed in the constructor is part of the 48 that
      /// Size reports.
      /// </summary>
      public Bytes ExData;

      public FormatA0()
      {
        Timestamp = new U32();
        EntryID = new U16();
        DevSID = new U16();
        DevSN = new U32();
        EventCode = new U16();
        TypeEventPrio = new U08();
        EscalationCategory = new U08();
        PrioGroup = new U08();
        DevClssID = new U08();
        DevCnt = new U16();
        ErrLoss = new U32();
        Tag = new U24();
        EvtRpt = new U08();
        LocalEvtCnt = new U32();
        ExData = new Bytes(16);
      }

      /// <summary>
      /// A constant byte count. Update it by hand if any field, or the ExData length, changes.
      /// </summary>
      public override int Size()
      {
        return 48;
      }

      /// <summary>
      /// The buffer must hold at least Size() bytes from pos. The returned value equals pos after
      /// the call, that is, the start position plus the record length.
      /// </summary>
      public override int Serialize(byte[] buffer, ref int pos)
      {
        Timestamp.Serialize(buffer, ref pos);
        EntryID.Serialize(buffer, ref pos);
        DevSID.Serialize(buffer, ref pos);
        DevSN.Serialize(buffer, ref pos);
        EventCode.Serialize(buffer, ref pos);
        TypeEventPrio.Serialize(buffer, ref pos);
        EscalationCategory.Serialize(buffer, ref pos);
        PrioGroup.Serialize(buffer, ref pos);
        DevClssID.Serialize(buffer, ref pos);
        DevCnt.Serialize(buffer, ref pos);
        ErrLoss.Serialize(buffer, ref pos);
        // Tag writes exactly three bytes and keeps only the low 24 bits of its Value.
        Tag.Serialize(buffer, ref pos);
        EvtRpt.Serialize(buffer, ref pos);
        LocalEvtCnt.Serialize(buffer, ref pos);
        ExData.Serialize(buffer, ref pos);

        return pos;
      }
      
      /// <summary>
      /// Must mirror Serialize field for field. Reads overwrite the values of the existing field
      /// objects rather than creating new ones.
      /// </summary>
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        Timestamp.Deserialize(buffer, ref pos);
        EntryID.Deserialize(buffer, ref pos);
        DevSID.Deserialize(buffer, ref pos);
        DevSN.Deserialize(buffer, ref pos);
        EventCode.Deserialize(buffer, ref pos);
        TypeEventPrio.Deserialize(buffer, ref pos);
        EscalationCategory.Deserialize(buffer, ref pos);
        PrioGroup.Deserialize(buffer, ref pos);
        DevClssID.Deserialize(buffer, ref pos);
        DevCnt.Deserialize(buffer, ref pos);
        ErrLoss.Deserialize(buffer, ref pos);
        Tag.Deserialize(buffer, ref pos);
        EvtRpt.Deserialize(buffer, ref pos);
        LocalEvtCnt.Deserialize(buffer, ref pos);
        ExData.Deserialize(buffer, ref pos);

        return pos;
      }

      /// <summary>
      /// Writes one "Name=value; " segment per field in layout order. Tag shows as decimal plus
      /// six-digit hex, for example "Tag=4660\t[0x001234]; ".
      /// </summary>
      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("Timestamp={0}; ", Timestamp.ToString()));
        s.Append(String.Format("EntryID={0}; ", EntryID.ToString()));
        s.Append(String.Format("DevSID={0}; ", DevSID.ToString()));
        s.Append(String.Format("DevSN={0}; ", DevSN.ToString()));
        s.Append(String.Format("EventCode={0}; ", EventCode.ToString()));
        s.Append(String.Format("TypeEventPrio={0}; ", TypeEventPrio.ToString()));
        s.Append(String.Format("EscalationCategory={0}; ", EscalationCategory.ToString()));
        s.Append(String.Format("PrioGroup={0}; ", PrioGroup.ToString()));
        s.Append(String.Format("DevClssID={0}; ", DevClssID.ToString()));
        s.Append(String.Format("DevCnt={0}; ", DevCnt.ToString()));
        s.Append(String.Format("ErrLoss={0}; ", ErrLoss.ToString()));
        s.Append(String.Format("Tag={0}; ", Tag.ToString()));
        s.Append(String.Format("EvtRpt={0}; ", EvtRpt.ToString()));
        s.Append(String.Format("LocalEvtCnt={0}; ", LocalEvtCnt.ToString()));
        s.Append(String.Format("ExData={0}; ", ExData.ToString()));

        return s.ToString();
      }
   }
} //namespace
