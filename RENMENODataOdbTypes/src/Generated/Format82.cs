/*
 * Converts a timestamp plus a U64 total to and from bytes, in that order, at a shared ref
 * position, and prints both as name=value pairs.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class Format82 : OdbRecord
	{
		public Format82()
		{
			Timestamp = new U32();
			TotWhOut = new U64();
		}
		
		public U32 Timestamp;
		public U64 TotWhOut;
		
		public override int Size()
		{
			// Fixed at 12 and not derived from the two fields; update it with any layout change.
			return 12;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			Timestamp.Serialize(buffer, ref pos);
			TotWhOut.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			Timestamp.Deserialize(buffer, ref pos);
			TotWhOut.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("Timestamp={0}; ", Timestamp.ToString()));
			sb.Append(string.Format ("TotWhOut={0}; ", TotWhOut.ToString()));
		
			return sb.ToString();
		}
	}
}
