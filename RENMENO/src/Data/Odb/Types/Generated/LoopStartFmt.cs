/*
 * Holds the single Label field of a loop start module. Serialize and Deserialize move the shared
 * position past it and return the new offset, and Size gives the fixed 4 bytes that callers
 * allocate.
 */
namespace RENMENO.Data.Odb.Types.Generated
{
	using System;
	using System.Text;

	public class LoopStartFmt : OdbRecord
	{
		public U32 Label = new U32();

	  
		public override int Size()
		{
			return 4;
		}

		public override int Serialize(byte[] buffer, ref int pos)
		{
			Label.Serialize(buffer, ref pos); 
			return pos;
		}

		public override int Deserialize(byte[] buffer, ref int pos)
		{
			Label.Deserialize(buffer, ref pos); 
			return pos;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("Label={0}; ", Label.ToString()));
			return sb.ToString();
		}
	}
}
