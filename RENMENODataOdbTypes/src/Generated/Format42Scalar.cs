/*
 * Holds one record made of an LRI and AccCtrl header, six V32 limit and actual values, and two
 * trailing U32 fields, and moves it between object and byte form. The constructor allocates each
 * field so Serialize and Deserialize can call straight into them. Both methods walk the ten fields
 * in declaration order and pass the same ref position along, so each field starts where the
 * previous one ended.
 */
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class Format42Scalar : OdbRecord
	{
		public Format42Scalar()
		{
			LRI = new U24();
			AccCtrl = new U08();
			MinLL = new V32();
			MaxLL = new V32();
			MinUL = new V32();
			MaxUL = new V32();
			MinActual = new V32();
			MaxActual = new V32();
			Res1 = new U32();
			Res2 = new U32();
		}
		
		public U24 LRI;
		public U08 AccCtrl;
		public V32 MinLL;
		public V32 MaxLL;
		public V32 MinUL;
		public V32 MaxUL;
		public V32 MinActual;
		public V32 MaxActual;
		public U32 Res1;
		public U32 Res2;
		
		public override int Size()
		{
			// The same constant is returned by Format42ScalarU32 and Format42Str. It is not
			// derived from the fields, so any layout change must update it by hand.
			return 36;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			// The order of these calls is the byte layout. It must match Deserialize exactly, or a
			// round trip would put each value into the wrong field.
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

			// Returns the same offset left in pos, just past Res2, so records can be read back to
			// back from one buffer.
			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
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
