/*
 * Describes a four-field record (Adler, Type, SusyId, Len). Serialize writes it and Deserialize
 * reads it in that order through a shared, advancing position, and both return the offset after
 * Len.
 */
namespace RENMENO.Data.Odb.Types.Generated
{
    using System;
    using System.Text;

	public class UpdatePackageModuleFmt : OdbRecord
	{
		public U32 Adler = new U32();
		public U32 Type = new U32();
		public U32 SusyId = new U32();
		public U32 Len = new U32();

	  
		/// <summary>
		/// This is a fixed count that callers use as the buffer size. It is not derived from the
		/// fields, so it must be kept in step with them by hand.
		/// </summary>
		public override int Size()
		{
			return 16;
		}

		public override int Serialize(byte[] buffer, ref int pos)
		{
			Adler.Serialize(buffer, ref pos); 
			Type.Serialize(buffer, ref pos); 
			SusyId.Serialize(buffer, ref pos); 
			Len.Serialize(buffer, ref pos); 
			return pos;
		}

		public override int Deserialize(byte[] buffer, ref int pos)
		{
			Adler.Deserialize(buffer, ref pos); 
			Type.Deserialize(buffer, ref pos); 
			SusyId.Deserialize(buffer, ref pos); 
			Len.Deserialize(buffer, ref pos); 
			return pos;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(String.Format("Adler={0}; ", Adler.ToString()));
			sb.Append(String.Format("Type={0}; ", Type.ToString()));
			sb.Append(String.Format("SusyId={0}; ", SusyId.ToString()));
			sb.Append(String.Format("Len={0}; ", Len.ToString()));
			return sb.ToString();
		}
	}
}
