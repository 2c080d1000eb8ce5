/*
 * Pairs a 40-length Str with a U32 as one record, written and read back text first, then Next,
 * with pos carried from one field to the next.
 */
using System;
using System.Text;

// 4.2.1 (created 30-07-2008, UID 264148DB, VersionNo 11017929) 
//   Project - OdbCom SubObjects
//   SubObject 6 Format06

namespace RENMENO.Data.Odb.Types.Generated
{
    public class Format06 : OdbRecord
    {
        public Str Text;
        public U32 Next;

        public Format06()
        {
            Text = new Str(40);
            Next = new U32();
        }

        public override int Size()
        {
            // Fixed at 44 rather than summed, so it must be kept in step by hand with the Str
            // length and the field list; a mismatch with what Serialize writes breaks the buffer
            // length OdbObject computes for writes.
            return 44;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            Text.Serialize(buffer, ref pos);
            Next.Serialize(buffer, ref pos);

            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            Text.Deserialize(buffer, ref pos);
            Next.Deserialize(buffer, ref pos);

            return pos;
        }


        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("Text={0}; ", Text.ToString()));
            sb.Append(string.Format("Next={0}; ", Next.ToString()));

            return sb.ToString();
        }

    }
}
