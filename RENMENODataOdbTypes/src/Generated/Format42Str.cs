/*
 * Pairs the LRI and AccCtrl header used by the Format42 scalar records with a 32-length Str,
 * converts the record to and from bytes in field order, and formats it as text.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class Format42Str : OdbRecord
	{
		public Format42Str()
		{
			LRI = new U24();
			AccCtrl = new U08();
			// The 32 passed here fixes the string field's length. Changing it requires updating
			// Size, which is a separate literal.
			STR32 = new Str(32);
		}
		
		public U24 LRI;
		public U08 AccCtrl;
		public Str STR32;
		
		public override int Size()
		{
			return 36;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			LRI.Serialize(buffer, ref pos);
			AccCtrl.Serialize(buffer, ref pos);
			STR32.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			LRI.Deserialize(buffer, ref pos);
			AccCtrl.Deserialize(buffer, ref pos);
			STR32.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("LRI={0}; ", LRI.ToString()));
			sb.Append(string.Format ("AccCtrl={0}; ", AccCtrl.ToString()));
			sb.Append(string.Format ("STR32={0}; ", STR32.ToString()));
		
			return sb.ToString();
		}
	}
}
