/*
 * Lays out a 16-byte record that pairs a logical recorder identifier and access byte with an
 * index, a bus address made of SuSy-ID and device serial number, and a four-byte raw value. The
 * constructor creates the fields, and Serialize, Deserialize and ToString walk them in declaration
 * order with one shared buffer position.
 */
using System;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class Format44 : OdbRecord
    {
        /// <summary>Who are we? 4.2.2 LRI (Logical Recorder Identifier)</summary>
        public U24 LRI;
        /// <summary>How do we deal with it? 4.2.4 ACC (Access Control)</summary>
        public U08 AccCtrl;
        /// <summary>index</summary>
        public U16 Index;
        /// <summary>Bus ID (SuSy-ID)</summary>
        public U16 SusySID;
        /// <summary>Bus ID (Device Serial Number)</summary>
        public U32 DevSN;
        /// <summary>Value</summary>
        public V32 Value;

        public Format44()
        {
            LRI = new U24();
            AccCtrl = new U08();
            Index = new U16();
            SusySID = new U16();
            DevSN = new U32();
            Value = new V32();
        }

        /// <summary>
        /// 16 is the sum of the field widths, 3 + 1 + 2 + 2 + 4 + 4, taking U24, U08 and U16 as
        /// three, one and two bytes.
        /// </summary>
        public override int Size()
        {
            return 16;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            LRI.Serialize(buffer, ref pos);
            AccCtrl.Serialize(buffer, ref pos);
            Index.Serialize(buffer, ref pos);
            SusySID.Serialize(buffer, ref pos);
            DevSN.Serialize(buffer, ref pos);
            // Value is a V32 holding four raw bytes, so the same slot can be read back as U32, S32
            // or F32 through its conversion properties; ToString shows all three.
            Value.Serialize(buffer, ref pos);
            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            LRI.Deserialize(buffer, ref pos);
            AccCtrl.Deserialize(buffer, ref pos);
            Index.Deserialize(buffer, ref pos);
            SusySID.Deserialize(buffer, ref pos);
            DevSN.Deserialize(buffer, ref pos);
            Value.Deserialize(buffer, ref pos);
            return pos;
        }

        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("LRI={0}; ", LRI.ToString() ));
            s.Append(string.Format("AccCtrl={0}; ", AccCtrl.ToString() ));
            s.Append(string.Format("Index={0}; ", Index.ToString() ));
            s.Append(string.Format("SusySID={0}; ", SusySID.ToString() ));
            s.Append(string.Format("DevSN={0}; ", DevSN.ToString() ));
            s.Append(string.Format("Value={0}; ", Value.ToString() ));
            return s.ToString();
        }
    }
}
