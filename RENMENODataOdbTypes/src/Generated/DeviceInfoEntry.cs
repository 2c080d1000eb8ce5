/*
 * Converts a two-field record to and from bytes at a caller-held position and renders it as text;
 * Serialize and Deserialize walk the fields in the same order, and that order is the byte layout.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class DeviceInfoEntry : OdbRecord
	{
		public DeviceInfoEntry()
		{
			Flag = new U32();
			Timestamp = new U32();
		}
		
		public U32 Flag;
		public U32 Timestamp;
		
		public override int Size()
		{
			// Hard-coded rather than derived; keep it equal to what the two fields actually write.
			return 8;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			Flag.Serialize(buffer, ref pos);
			Timestamp.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			Flag.Deserialize(buffer, ref pos);
			Timestamp.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("Flag={0}; ", Flag.ToString()));
			sb.Append(string.Format ("Timestamp={0}; ", Timestamp.ToString()));
		
			return sb.ToString();
		}
	}
}
