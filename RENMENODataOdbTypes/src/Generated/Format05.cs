/*
 * Wraps a single fixed-length Str field as a record, copying it to and from a byte buffer at the
 * caller's position.
 */
using System;
using System.Text;

// 4.2.1 (created 30-07-2008, UID 264148DB, VersionNo 11017929) 
//   Project - OdbCom SubObjects
//   SubObject 5 Format05

namespace RENMENO.Data.Odb.Types.Generated
{
    public class Format05 : OdbRecord
    {
        public Str TAG;

        public Format05()
        {
            TAG = new Str(16);
        }

        public override int Size()
        {
            // A constant, not computed from TAG; it matches the 16 given to Str in the constructor
            // and must change with it, since write buffers are sized from Size.
            return 16;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            TAG.Serialize(buffer, ref pos);
            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            TAG.Deserialize(buffer, ref pos);
            return pos;
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("TAG={0}; ", TAG.ToString()));

            return sb.ToString();
        }
    }
}
