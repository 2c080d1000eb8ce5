/*
 * Holds a 40-byte record of recorder identifier, access byte, timestamp and a 32-character string
 * field. Serialize, Deserialize and ToString walk the fields in declaration order with one shared
 * buffer position.
 */
using System;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class FormatC1Str : OdbRecord
    {
        /// <summary>Who are we? 4.2.2 LRI (Logical Recorder Identifier)</summary>
        public U24 LRI;
        /// <summary>How do we deal with it? 4.2.4 ACC (Access Control)</summary>
        public U08 AccCtrl;
        /// <summary>When was it? 4.1.3 TmStmp (UTC Timestamp)</summary>
        public U32 Timestamp;
        /// <summary>String with max 32 characters</summary>
        public Str STR32;

        public FormatC1Str()
        {
            LRI = new U24();
            AccCtrl = new U08();
            Timestamp = new U32();
            // The 32 passed to Str sets the string field's fixed width, and Size assumes the
            // string field takes those 32 bytes.
            STR32 = new Str(32);
        }

        public override int Size()
        {
            // 40 = 3 + 1 + 4 + 32, taking U24 and U08 as three and one bytes; changing the Str
            // length means changing this constant too.
            return 40;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            LRI.Serialize(buffer, ref pos);
            AccCtrl.Serialize(buffer, ref pos);
            Timestamp.Serialize(buffer, ref pos);
            STR32.Serialize(buffer, ref pos);
            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            LRI.Deserialize(buffer, ref pos);
            AccCtrl.Deserialize(buffer, ref pos);
            Timestamp.Deserialize(buffer, ref pos);
            STR32.Deserialize(buffer, ref pos);
            return pos;
        }

        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("LRI={0}; ", LRI.ToString() ));
            s.Append(string.Format("AccCtrl={0}; ", AccCtrl.ToString() ));
            s.Append(string.Format("Timestamp={0}; ", Timestamp.ToString() ));
            s.Append(string.Format("STR32={0}; ", STR32.ToString() ));
            return s.ToString();
        }
    }
}
