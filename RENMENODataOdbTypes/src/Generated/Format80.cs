/*
 * Carries one fifteen-field record ending in a 16-length Bytes block and moves it between object
 * and byte form. The constructor builds every field, including ExData with its fixed length, and
 * must run before Serialize or Deserialize. Both methods pass one ref position through all fifteen
 * fields in declaration order. That order defines the byte layout and must stay identical in the
 * two methods. ToString lists each field as name=value.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class Format80 : OdbRecord
	{
		public Format80()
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
			// The 16 fixes ExData's length, and Size's literal 48 has to cover it.
			ExData = new Bytes(16);
		}
		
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
		public Bytes ExData;
		
		public override int Size()
		{
			// Not computed from the fields. A buffer for three such records, 3 × 48 = 144 bytes,
			// is right only while this constant matches what the fields write.
			return 48;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			// Timestamp is written first and ExData last; Deserialize reads in this identical
			// order.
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
			Tag.Serialize(buffer, ref pos);
			EvtRpt.Serialize(buffer, ref pos);
			LocalEvtCnt.Serialize(buffer, ref pos);
			ExData.Serialize(buffer, ref pos);

			// The return value equals the advanced pos, so a caller can start the next record at
			// that offset.
			return pos;
		}
		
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
			// ExData is read last. A change to its length moves no earlier field but shifts where
			// the next record in the buffer begins.
			ExData.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("Timestamp={0}; ", Timestamp.ToString()));
			sb.Append(string.Format ("EntryID={0}; ", EntryID.ToString()));
			sb.Append(string.Format ("DevSID={0}; ", DevSID.ToString()));
			sb.Append(string.Format ("DevSN={0}; ", DevSN.ToString()));
			sb.Append(string.Format ("EventCode={0}; ", EventCode.ToString()));
			sb.Append(string.Format ("TypeEventPrio={0}; ", TypeEventPrio.ToString()));
			sb.Append(string.Format ("EscalationCategory={0}; ", EscalationCategory.ToString()));
			sb.Append(string.Format ("PrioGroup={0}; ", PrioGroup.ToString()));
			sb.Append(string.Format ("DevClssID={0}; ", DevClssID.ToString()));
			sb.Append(string.Format ("DevCnt={0}; ", DevCnt.ToString()));
			sb.Append(string.Format ("ErrLoss={0}; ", ErrLoss.ToString()));
			sb.Append(string.Format ("Tag={0}; ", Tag.ToString()));
			sb.Append(string.Format ("EvtRpt={0}; ", EvtRpt.ToString()));
			sb.Append(string.Format ("LocalEvtCnt={0}; ", LocalEvtCnt.ToString()));
			// ExData's text comes from Bytes.ToString, so its format is whatever that type
			// produces.
			sb.Append(string.Format ("ExData={0}; ", ExData.ToString()));
		
			return sb.ToString();
		}
	}
}
