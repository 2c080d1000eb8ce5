/*
 * Encodes a twelve-field record to bytes and back and renders it as text. The constructor creates
 * every field up front so the byte methods can call into them. Serialize and Deserialize carry one
 * ref position through the fields in declaration order, from JobNr to Spare1, and that order is
 * the byte layout. The record shares its JobNr, DevSN, DevSusyID, ObjNum opening with
 * ParameterJobEntry and its IdxFirst and IdxLast pair with AboPullEntry.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class SinglePullEntry : OdbRecord
	{
		public SinglePullEntry()
		{
			JobNr = new U32();
			DevSN = new U32();
			DevSusyID = new U16();
			ObjNum = new U16();
			IdxFirst = new U32();
			IdxLast = new U32();
			TransID = new U32();
			LastSendTimestamp = new U32();
			TimeRequest = new U08();
			Status = new U08();
			RetryCount = new U08();
			Spare1 = new U08();
		}
		
		public U32 JobNr;
		public U32 DevSN;
		public U16 DevSusyID;
		public U16 ObjNum;
		public U32 IdxFirst;
		public U32 IdxLast;
		public U32 TransID;
		public U32 LastSendTimestamp;
		public U08 TimeRequest;
		public U08 Status;
		public U08 RetryCount;
		public U08 Spare1;
		
		public override int Size()
		{
			// Literal 32 rather than a sum over the fields. A buffer for ten entries sized from it
			// is 320 bytes, so the constant must match what Serialize writes.
			return 32;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			JobNr.Serialize(buffer, ref pos);
			DevSN.Serialize(buffer, ref pos);
			DevSusyID.Serialize(buffer, ref pos);
			ObjNum.Serialize(buffer, ref pos);
			IdxFirst.Serialize(buffer, ref pos);
			IdxLast.Serialize(buffer, ref pos);
			TransID.Serialize(buffer, ref pos);
			LastSendTimestamp.Serialize(buffer, ref pos);
			// The four U08 fields close the record in this order; Deserialize must use the same
			// order.
			TimeRequest.Serialize(buffer, ref pos);
			Status.Serialize(buffer, ref pos);
			RetryCount.Serialize(buffer, ref pos);
			Spare1.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			JobNr.Deserialize(buffer, ref pos);
			DevSN.Deserialize(buffer, ref pos);
			DevSusyID.Deserialize(buffer, ref pos);
			ObjNum.Deserialize(buffer, ref pos);
			IdxFirst.Deserialize(buffer, ref pos);
			IdxLast.Deserialize(buffer, ref pos);
			TransID.Deserialize(buffer, ref pos);
			LastSendTimestamp.Deserialize(buffer, ref pos);
			TimeRequest.Deserialize(buffer, ref pos);
			Status.Deserialize(buffer, ref pos);
			RetryCount.Deserialize(buffer, ref pos);
			Spare1.Deserialize(buffer, ref pos);

			// pos now points just past Spare1; returning it lets the caller start the next entry
			// there.
			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("JobNr={0}; ", JobNr.ToString()));
			sb.Append(string.Format ("DevSN={0}; ", DevSN.ToString()));
			sb.Append(string.Format ("DevSusyID={0}; ", DevSusyID.ToString()));
			sb.Append(string.Format ("ObjNum={0}; ", ObjNum.ToString()));
			sb.Append(string.Format ("IdxFirst={0}; ", IdxFirst.ToString()));
			sb.Append(string.Format ("IdxLast={0}; ", IdxLast.ToString()));
			sb.Append(string.Format ("TransID={0}; ", TransID.ToString()));
			sb.Append(string.Format ("LastSendTimestamp={0}; ", LastSendTimestamp.ToString()));
			sb.Append(string.Format ("TimeRequest={0}; ", TimeRequest.ToString()));
			sb.Append(string.Format ("Status={0}; ", Status.ToString()));
			sb.Append(string.Format ("RetryCount={0}; ", RetryCount.ToString()));
			sb.Append(string.Format ("Spare1={0}; ", Spare1.ToString()));
		
			return sb.ToString();
		}
	}
}
