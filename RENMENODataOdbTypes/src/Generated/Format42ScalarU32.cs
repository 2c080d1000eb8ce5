/*
 * Uses the same ten-field order as Format42Scalar, but every value after AccCtrl is a U32 instead
 * of a V32, so those bytes are read and written through U32. The constructor creates each field
 * object. Serialize and Deserialize pass one ref position through the fields in declaration order,
 * which defines the byte layout, and ToString lists them as name=value pairs.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class Format42ScalarU32 : OdbRecord
	{
		public Format42ScalarU32()
		{
			LRI = new U24();
			AccCtrl = new U08();
			MinLL = new U32();
			MaxLL = new U32();
			MinUL = new U32();
			MaxUL = new U32();
			MinActual = new U32();
			MaxActual = new U32();
			Res1 = new U32();
			Res2 = new U32();
		}
		
		public U24 LRI;
		public U08 AccCtrl;
		public U32 MinLL;
		public U32 MaxLL;
		public U32 MinUL;
		public U32 MaxUL;
		public U32 MinActual;
		public U32 MaxActual;
		public U32 Res1;
		public U32 Res2;
		
		public override int Size()
		{
			// Both variants return 36 for the same field list. Changing a field type here without
			// matching this constant would make buffer sizing disagree with what is written.
			return 36;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			LRI.Serialize(buffer, ref pos);
			AccCtrl.Serialize(buffer, ref pos);
			MinLL.Serialize(buffer, ref pos);
			MaxLL.Serialize(buffer, ref pos);
			MinUL.Serialize(buffer, ref pos);
			MaxUL.Serialize(buffer, ref pos);
			MinActual.Serialize(buffer, ref pos);
			MaxActual.Serialize(buffer, ref pos);
			Res1.Serialize(buffer, ref pos);
			Res2.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			// Reads into the instances the constructor created. A public field reassigned to null
			// would make its call throw NullReferenceException.
			LRI.Deserialize(buffer, ref pos);
			AccCtrl.Deserialize(buffer, ref pos);
			MinLL.Deserialize(buffer, ref pos);
			MaxLL.Deserialize(buffer, ref pos);
			MinUL.Deserialize(buffer, ref pos);
			MaxUL.Deserialize(buffer, ref pos);
			MinActual.Deserialize(buffer, ref pos);
			MaxActual.Deserialize(buffer, ref pos);
			Res1.Deserialize(buffer, ref pos);
			Res2.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			// Each pair ends with "; ", including the last, so the text carries a trailing
			// separator, e.g. "...Res2=<value>; ".
			sb.Append(string.Format ("LRI={0}; ", LRI.ToString()));
			sb.Append(string.Format ("AccCtrl={0}; ", AccCtrl.ToString()));
			sb.Append(string.Format ("MinLL={0}; ", MinLL.ToString()));
			sb.Append(string.Format ("MaxLL={0}; ", MaxLL.ToString()));
			sb.Append(string.Format ("MinUL={0}; ", MinUL.ToString()));
			sb.Append(string.Format ("MaxUL={0}; ", MaxUL.ToString()));
			sb.Append(string.Format ("MinActual={0}; ", MinActual.ToString()));
			sb.Append(string.Format ("MaxActual={0}; ", MaxActual.ToString()));
			sb.Append(string.Format ("Res1={0}; ", Res1.ToString()));
			sb.Append(string.Format ("Res2={0}; ", Res2.ToString()));
		
			return sb.ToString();
		}
	}
}
