/*
 * Holds a record whose middle part is a fixed array of five U32 LRI values, and converts it to and
 * from bytes and text. The constructor sizes the array at five and fills each slot, because
 * Serialize, Deserialize and ToString address LRI[0] through LRI[4] directly instead of looping.
 * Both byte methods thread one ref position through the fields in declaration order, so the array
 * lies between ObjNum and StartTimestamp.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class ParameterJobEntry : OdbRecord
	{
		public ParameterJobEntry()
		{
			JobNr = new U32();
			DevSN = new U32();
			DevSusyID = new U16();
			ObjNum = new U16();
			// Each slot must be filled here. A new array holds null references, and the unrolled
			// calls below would throw NullReferenceException on any empty slot.
			LRI = new U32[5];
			LRI[0] = new U32();
			LRI[1] = new U32();
			LRI[2] = new U32();
			LRI[3] = new U32();
			LRI[4] = new U32();
			StartTimestamp = new U32();
			LastSendTimestamp = new U32();
			PJS = new U08();
			MasterState = new U08();
			Spare1 = new U08();
			Spare2 = new U08();
		}
		
		public U32 JobNr;
		public U32 DevSN;
		public U16 DevSusyID;
		public U16 ObjNum;
		/// <summary>
		/// Public and replaceable. An assigned array shorter than five makes Serialize throw
		/// IndexOutOfRangeException, and a longer one has its extra entries ignored everywhere.
		/// </summary>
		public U32[] LRI;
		public U32 StartTimestamp;
		public U32 LastSendTimestamp;
		public U08 PJS;
		public U08 MasterState;
		public U08 Spare1;
		public U08 Spare2;
		
		public override int Size()
		{
			// Literal 44. If the LRI count changes, this value, the constructor and all three
			// unrolled blocks must change together.
			return 44;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			JobNr.Serialize(buffer, ref pos);
			DevSN.Serialize(buffer, ref pos);
			DevSusyID.Serialize(buffer, ref pos);
			ObjNum.Serialize(buffer, ref pos);
			// Indices 0 to 4 in order; Deserialize reads them back in the same order.
			LRI[0].Serialize(buffer, ref pos);
			LRI[1].Serialize(buffer, ref pos);
			LRI[2].Serialize(buffer, ref pos);
			LRI[3].Serialize(buffer, ref pos);
			LRI[4].Serialize(buffer, ref pos);
			StartTimestamp.Serialize(buffer, ref pos);
			LastSendTimestamp.Serialize(buffer, ref pos);
			PJS.Serialize(buffer, ref pos);
			MasterState.Serialize(buffer, ref pos);
			Spare1.Serialize(buffer, ref pos);
			Spare2.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			JobNr.Deserialize(buffer, ref pos);
			DevSN.Deserialize(buffer, ref pos);
			DevSusyID.Deserialize(buffer, ref pos);
			ObjNum.Deserialize(buffer, ref pos);
			LRI[0].Deserialize(buffer, ref pos);
			LRI[1].Deserialize(buffer, ref pos);
			LRI[2].Deserialize(buffer, ref pos);
			LRI[3].Deserialize(buffer, ref pos);
			LRI[4].Deserialize(buffer, ref pos);
			StartTimestamp.Deserialize(buffer, ref pos);
			LastSendTimestamp.Deserialize(buffer, ref pos);
			PJS.Deserialize(buffer, ref pos);
			MasterState.Deserialize(buffer, ref pos);
			Spare1.Deserialize(buffer, ref pos);
			Spare2.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("JobNr={0}; ", JobNr.ToString()));
			sb.Append(string.Format ("DevSN={0}; ", DevSN.ToString()));
			sb.Append(string.Format ("DevSusyID={0}; ", DevSusyID.ToString()));
			sb.Append(string.Format ("ObjNum={0}; ", ObjNum.ToString()));
			// Array entries print with their index, e.g. "LRI[2]=<value>; ".
			sb.Append(string.Format ("LRI[0]={0}; ", LRI[0].ToString()));
			sb.Append(string.Format ("LRI[1]={0}; ", LRI[1].ToString()));
			sb.Append(string.Format ("LRI[2]={0}; ", LRI[2].ToString()));
			sb.Append(string.Format ("LRI[3]={0}; ", LRI[3].ToString()));
			sb.Append(string.Format ("LRI[4]={0}; ", LRI[4].ToString()));
			sb.Append(string.Format ("StartTimestamp={0}; ", StartTimestamp.ToString()));
			sb.Append(string.Format ("LastSendTimestamp={0}; ", LastSendTimestamp.ToString()));
			sb.Append(string.Format ("PJS={0}; ", PJS.ToString()));
			sb.Append(string.Format ("MasterState={0}; ", MasterState.ToString()));
			sb.Append(string.Format ("Spare1={0}; ", Spare1.ToString()));
			sb.Append(string.Format ("Spare2={0}; ", Spare2.ToString()));
		
			return sb.ToString();
		}
	}
}
