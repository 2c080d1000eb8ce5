/*
 * Converts a record of job number, progress, an S16 status and a 32-length Str to and from bytes
 * in that order, and prints it as name=value pairs.
 */
using System;
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
	public class UpdateJobEntry : OdbRecord
	{
		public UpdateJobEntry()
		{
			JobNo = new U32();
			Progress = new U16();
			Status = new S16();
			// The 32 fixes STR32's length. Size's literal 40 is separate and must be kept in step
			// if this changes.
			STR32 = new Str(32);
		}
		
		public U32 JobNo;
		public U16 Progress;
		public S16 Status;
		public Str STR32;
		
		public override int Size()
		{
			return 40;
		}
		
		public override int Serialize(byte[] buffer, ref int pos)
		{
			JobNo.Serialize(buffer, ref pos);
			Progress.Serialize(buffer, ref pos);
			// Status uses S16, unlike the other numeric fields, so it is written through that
			// type's own Serialize.
			Status.Serialize(buffer, ref pos);
			STR32.Serialize(buffer, ref pos);

			return pos;
		}
		
		public override int Deserialize(byte[] buffer, ref int pos)
		{
			JobNo.Deserialize(buffer, ref pos);
			Progress.Deserialize(buffer, ref pos);
			Status.Deserialize(buffer, ref pos);
			STR32.Deserialize(buffer, ref pos);

			return pos;
		}
		
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			
			sb.Append(string.Format ("JobNo={0}; ", JobNo.ToString()));
			sb.Append(string.Format ("Progress={0}; ", Progress.ToString()));
			sb.Append(string.Format ("Status={0}; ", Status.ToString()));
			sb.Append(string.Format ("STR32={0}; ", STR32.ToString()));
		
			return sb.ToString();
		}
	}
}
