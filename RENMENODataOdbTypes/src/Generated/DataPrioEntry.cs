/*
 * Holds one fixed-layout record of two 16-bit and two 32-bit fields and copies it to and from a
 * byte buffer. Serialize and Deserialize walk the fields in the same order, each call advancing
 * the shared pos, so the declaration order is the byte layout. OdbObject sizes its write buffers
 * from Size.
 */
using System;
using System.Text;

// 4.2.1 (created 30-07-2008, UID 264148DB, VersionNo 11017929) 
//   Project - OdbCom SubObjects
//   SubObject 98 DataPrioEntry

namespace RENMENO.Data.Odb.Types.Generated
{
    public class DataPrioEntry : OdbRecord
    {
		public U16 Valid = new U16();
		public U16 ObjNum = new U16();
		public U32 LdxFirst = new U32();
		public U32 LdxLast = new U32();

		public DataPrioEntry()
		{
		}


		/// <summary>
		/// Summed from the field sizes, so it follows any change of field type; with U16 at 2
		/// bytes, Valid and ObjNum together take 4 bytes.
		/// </summary>
		public override Int32 Size()
		{
			Int32 size = 0;
			size +=  Valid.Size(); 
			size +=  ObjNum.Size(); 
			size +=  LdxFirst.Size(); 
			size +=  LdxLast.Size(); 
			return size;
		}

        public override int Serialize(byte[] buffer, ref int pos)
        {
			Valid.Serialize(buffer, ref pos); 
			ObjNum.Serialize(buffer, ref pos); 
			LdxFirst.Serialize(buffer, ref pos); 
			LdxLast.Serialize(buffer, ref pos); 
           return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
			Valid.Deserialize(buffer, ref pos); 
			ObjNum.Deserialize(buffer, ref pos); 
			LdxFirst.Deserialize(buffer, ref pos); 
			LdxLast.Deserialize(buffer, ref pos); 
           return pos;
        }

		
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(string.Format("Valid={0}; ", Valid.ToString()));
			sb.Append(string.Format("ObjNum={0}; ", ObjNum.ToString()));
			sb.Append(string.Format("LdxFirst={0}; ", LdxFirst.ToString()));
			sb.Append(string.Format("LdxLast={0}; ", LdxLast.ToString()));
            return sb.ToString();
		}

	}
}
