/*
 * Lays out one record as a 24-bit LRI, an access byte, six signed 32-bit limit and actual values
 * and two unsigned 32-bit words, and copies it to and from a byte buffer. Serialize and
 * Deserialize handle the ten fields in one fixed order, each advancing the shared pos, so that
 * order is the byte layout. OdbObject creates these through NewRecord, deserializes one per record
 * in a read buffer and sizes write buffers from Size.
 */
using System;
using System.Text;

// 4.2.1 (created 30-07-2008, UID 264148DB, VersionNo 11017929) 
//   Project - OdbCom SubObjects
//   SubObject 69 Format42ScalarS32

namespace RENMENO.Data.Odb.Types.Generated
{
    public class Format42ScalarS32 : OdbRecord
    {
        /// <summary>
        /// The bytes that OdbObject._Read takes as the list index come from the start of each
        /// record, which here is LRI followed by AccCtrl, so moving fields changes that index.
        /// </summary>
        public U24 LRI;
        public U08 AccCtrl;
        public S32 MinLL;
        public S32 MaxLL;
        public S32 MinUL;
        public S32 MaxUL;
        public S32 MinActual;
        public S32 MaxActual;
        public U32 Res1;
        public U32 Res2;

        public Format42ScalarS32()
        {
            LRI = new U24();
            AccCtrl = new U08();
            MinLL = new S32();
            MaxLL = new S32();
            MinUL = new S32();
            MaxUL = new S32();
            MinActual = new S32();
            MaxActual = new S32();
            Res1 = new U32();
            Res2 = new U32();

        }

        public override int Size()
        {
            // A constant, not summed from the fields, so adding, removing or retyping a field
            // needs this updated by hand to match what Serialize writes.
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

		
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("LRI={0}; ", LRI.ToString()));
            sb.Append(string.Format("AccCtrl={0}; ", AccCtrl.ToString()));
            sb.Append(string.Format("MinLL={0}; ", MinLL.ToString()));
            sb.Append(string.Format("MaxLL={0}; ", MaxLL.ToString()));
            sb.Append(string.Format("MinUL={0}; ", MinUL.ToString()));
            sb.Append(string.Format("MaxUL={0}; ", MaxUL.ToString()));
            sb.Append(string.Format("MinActual={0}; ", MinActual.ToString()));
            sb.Append(string.Format("MaxActual={0}; ", MaxActual.ToString()));
            sb.Append(string.Format("Res1={0}; ", Res1.ToString()));
            sb.Append(string.Format("Res2={0}; ", Res2.ToString()));

            return sb.ToString();
		}

	}
}
