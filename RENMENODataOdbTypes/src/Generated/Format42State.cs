/*
 * Lays out one record as a 24-bit LRI, an access byte and eight tag entries, and copies it to and
 * from a byte buffer. The constructor fills all eight Tags slots, and Serialize, Deserialize and
 * ToString index slots 0 to 7 directly, so the array must keep eight non-null entries. Fields are
 * handled in one order, each advancing the shared pos.
 */
using System;
using System.Text;

// 4.2.1 (created 30-07-2008, UID 264148DB, VersionNo 11017929) 
//   Project - OdbCom SubObjects
//   SubObject 69 Format42State

namespace RENMENO.Data.Odb.Types.Generated
{
    public class Format42State : OdbRecord
    {
        public U24 LRI;
        public U08 AccCtrl;
        public C1TagEntry[] Tags;

        public Format42State()
        {
            LRI = new U24();
            AccCtrl = new U08();
            // Tags is a public field; assigning an array shorter than eight, or leaving a slot
            // null, makes Serialize and Deserialize throw.
            Tags = new C1TagEntry[8];

            Tags[0] = new C1TagEntry();
            Tags[1] = new C1TagEntry();
            Tags[2] = new C1TagEntry();
            Tags[3] = new C1TagEntry();

            Tags[4] = new C1TagEntry();
            Tags[5] = new C1TagEntry();
            Tags[6] = new C1TagEntry();
            Tags[7] = new C1TagEntry();
        }

        public override int Size()
        {
            // A fixed constant rather than a sum; it must equal the bytes written by LRI, AccCtrl
            // and the eight tag entries, since OdbObject sizes write buffers from it.
            return 36;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            LRI.Serialize(buffer, ref pos);
            AccCtrl.Serialize(buffer, ref pos);
            Tags[0].Serialize(buffer, ref pos);
            Tags[1].Serialize(buffer, ref pos);
            Tags[2].Serialize(buffer, ref pos);
            Tags[3].Serialize(buffer, ref pos);

            Tags[4].Serialize(buffer, ref pos);
            Tags[5].Serialize(buffer, ref pos);
            Tags[6].Serialize(buffer, ref pos);
            Tags[7].Serialize(buffer, ref pos);

            return pos;
        }

        /// <summary>
        /// Fills the existing field objects in place instead of creating new ones, so each Tags
        /// entry is overwritten from the buffer in slot order.
        /// </summary>
        public override int Deserialize(byte[] buffer, ref int pos)
        {
            LRI.Deserialize(buffer, ref pos);
            AccCtrl.Deserialize(buffer, ref pos);
            Tags[0].Deserialize(buffer, ref pos);
            Tags[1].Deserialize(buffer, ref pos);
            Tags[2].Deserialize(buffer, ref pos);
            Tags[3].Deserialize(buffer, ref pos);

            Tags[4].Deserialize(buffer, ref pos);
            Tags[5].Deserialize(buffer, ref pos);
            Tags[6].Deserialize(buffer, ref pos);
            Tags[7].Deserialize(buffer, ref pos);

            return pos;
        }

		
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("LRI={0}; ", LRI.ToString()));
            sb.Append(string.Format("AccCtrl={0}; ", AccCtrl.ToString()));

            sb.Append(string.Format("Tags[0]={0}; ", Tags[0].ToString()));
            sb.Append(string.Format("Tags[1]={0}; ", Tags[1].ToString()));
            sb.Append(string.Format("Tags[2]={0}; ", Tags[2].ToString()));
            sb.Append(string.Format("Tags[3]={0}; ", Tags[3].ToString()));
            sb.Append(string.Format("Tags[4]={0}; ", Tags[4].ToString()));
            sb.Append(string.Format("Tags[5]={0}; ", Tags[5].ToString()));
            sb.Append(string.Format("Tags[6]={0}; ", Tags[6].ToString()));
            sb.Append(string.Format("Tags[7]={0}; ", Tags[7].ToString()));

            return sb.ToString();
		}

	}
}
