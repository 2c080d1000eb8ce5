/*
 * Maps one fixed-layout record of six numeric fields to and from a byte buffer. The constructor
 * creates every field object. Serialize writes the fields in declaration order at a shared
 * position, and Deserialize reads them back in that same order. ToString joins name=value pairs
 * for display.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class AboPullEntry : OdbRecord
	{
		public AboPullEntry()
		{
			JobNr = new U32();
			ObjNum = new U16();
			TimeRequest = new U08();
			Spare = new U08();
			IdxFirst = new U32();
			IdxLast = new U32();
		}
		
		public U32 JobNr;
		public U16 ObjNum;
		public U08 TimeRequest;
		public U08 Spare;
		public U32 IdxFirst;
		public U32 IdxLast;
		
		public override int Size()
		{
			// A fixed constant, not summed from the fields. Adding or resizing a field means
			// changing it by hand, since a buffer sized as record count times 16 relies on it.
			return 16;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			JobNr.Serialize(buffer, ref pos);
			ObjNum.Serialize(buffer, ref pos);
			TimeRequest.Serialize(buffer, ref pos);
			Spare.Serialize(buffer, ref pos);
			IdxFirst.Serialize(buffer, ref pos);
			IdxLast.Serialize(buffer, ref pos);

			// pos has already been advanced through the ref argument; returning it as well lets a
			// caller place the next record at the returned offset.
			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			JobNr.Deserialize(buffer, ref pos);
			ObjNum.Deserialize(buffer, ref pos);
			TimeRequest.Deserialize(buffer, ref pos);
			Spare.Deserialize(buffer, ref pos);
			IdxFirst.Deserialize(buffer, ref pos);
			IdxLast.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("JobNr={0}; ", JobNr.ToString()));
			sb.Append(string.Format ("ObjNum={0}; ", ObjNum.ToString()));
			sb.Append(string.Format ("TimeRequest={0}; ", TimeRequest.ToString()));
			sb.Append(string.Format ("Spare={0}; ", Spare.ToString()));
			sb.Append(string.Format ("IdxFirst={0}; ", IdxFirst.ToString()));
			sb.Append(string.Format ("IdxLast={0}; ", IdxLast.ToString()));
		
			return sb.ToString();
		}
	}
}
