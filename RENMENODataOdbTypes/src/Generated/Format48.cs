/*
 * Holds three unsigned 32-bit fields, EventIdx, EventCnt and Tag, as one record and copies them to
 * and from a byte buffer in that order, each call advancing the shared pos.
 */
using System;
using System.Text;

// 4.2.1 (created 30-07-2008, UID 264148DB, VersionNo 11017929) 
//   Project - OdbCom SubObjects
//   SubObject 17 Format48

namespace RENMENO.Data.Odb.Types.Generated
{
    public class Format48 : OdbRecord
    {
        public U32 EventIdx;
        public U32 EventCnt;
        public U32 Tag;

        public Format48()
        {
            EventIdx = new U32();
            EventCnt = new U32();
            Tag = new U32();
        }

        public override int Size()
        {
            // A constant, not summed from the fields; a field added to Serialize without raising
            // this value leaves OdbObject's write buffer too short.
            return 12;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            EventIdx.Serialize(buffer, ref pos);
            EventCnt.Serialize(buffer, ref pos);
            Tag.Serialize(buffer, ref pos);

            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            EventIdx.Deserialize(buffer, ref pos);
            EventCnt.Deserialize(buffer, ref pos);
            Tag.Deserialize(buffer, ref pos);

            return pos;
        }


        /// <summary>
        /// Produces Name=value pairs, each ending in "; ", including after the last one.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("EventIdx={0}; ", EventIdx.ToString()));
            sb.Append(string.Format("EventCnt={0}; ", EventCnt.ToString()));
            sb.Append(string.Format("Tag={0}; ", Tag.ToString()));

            return sb.ToString();
        }

    }
}
