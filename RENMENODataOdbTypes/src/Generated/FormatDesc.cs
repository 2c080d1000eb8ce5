/*
 * Holds a 36-byte description record made of seven three-byte/one-byte pairs and two four-byte
 * event descriptions. The pairs are: the recorder identifier with its access byte, five tag
 * indexes each followed by a one-byte setting, and a global tag with the identifier's data type.
 * Serialize, Deserialize and ToString visit the fields in declaration order with one shared buffer
 * position, so moving a field shifts every later one.
 */
using System;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class FormatDesc : OdbRecord
    {
        /// <summary>Who are we? 4.2.2 LRI (Logical Recorder Identifier)</summary>
        public U24 LRI;
        /// <summary>How do we deal with it? 4.2.4 ACC (Access Control)</summary>
        public U08 AccCtrl;
        /// <summary>4.2.3 Tag Index (The TAGIDX for a LRI field with LRI index i=0 is in TagIndex0)</summary>
        public U24 TagIndex0;
        /// <summary>Representation settings</summary>
        public U08 Represent;
        /// <summary>
        /// TagIndex1 to TagIndex4 are numbered like TagIndex0, and each is interleaved with a
        /// one-byte setting rather than grouped with the other tag indexes.
        /// </summary>
        public U24 TagIndex1;
        /// <summary>Bit counter flag</summary>
        public U08 DevCntr;
        public U24 TagIndex2;
        /// <summary>Write access required</summary>
        public U08 WrAcc;
        public U24 TagIndex3;
        /// <summary>Internal number format</summary>
        public U08 NumFmt;
        public U24 TagIndex4;
        /// <summary>Control byte according to 5.2.2 Detailed Format of Object Properties</summary>
        public U08 CtrlByte;
        /// <summary>Global tag (in case there are individual tags for each of the LRIs, this is empty)</summary>
        public U24 GblTag;
        /// <summary>Data type of LRI</summary>
        public U08 LriType;
        /// <summary>Event description, Must be interpreted only if LOG_CTRL =/= 0.</summary>
        public V32 Desc1;
        /// <summary>Event description, Must be interpreted only if LOG_CTRL =/= 0.</summary>
        public V32 Desc2;

        public FormatDesc()
        {
            LRI = new U24();
            AccCtrl = new U08();
            TagIndex0 = new U24();
            Represent = new U08();
            TagIndex1 = new U24();
            DevCntr = new U08();
            TagIndex2 = new U24();
            WrAcc = new U08();
            TagIndex3 = new U24();
            NumFmt = new U08();
            TagIndex4 = new U24();
            CtrlByte = new U08();
            GblTag = new U24();
            LriType = new U08();
            Desc1 = new V32();
            Desc2 = new V32();
        }

        /// <summary>
        /// 36 = 7 pairs × (3 + 1) + 2 × 4 for Desc1 and Desc2, taking U24 and U08 as three and one
        /// bytes.
        /// </summary>
        public override int Size()
        {
            return 36;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            LRI.Serialize(buffer, ref pos);
            AccCtrl.Serialize(buffer, ref pos);
            TagIndex0.Serialize(buffer, ref pos);
            Represent.Serialize(buffer, ref pos);
            TagIndex1.Serialize(buffer, ref pos);
            DevCntr.Serialize(buffer, ref pos);
            TagIndex2.Serialize(buffer, ref pos);
            WrAcc.Serialize(buffer, ref pos);
            TagIndex3.Serialize(buffer, ref pos);
            NumFmt.Serialize(buffer, ref pos);
            TagIndex4.Serialize(buffer, ref pos);
            CtrlByte.Serialize(buffer, ref pos);
            GblTag.Serialize(buffer, ref pos);
            LriType.Serialize(buffer, ref pos);
            Desc1.Serialize(buffer, ref pos);
            Desc2.Serialize(buffer, ref pos);
            return pos;
        }

        /// <summary>
        /// Reads in exactly the order Serialize writes, so the two must change together; otherwise
        /// every field after the first difference is read from the wrong bytes.
        /// </summary>
        public override int Deserialize(byte[] buffer, ref int pos)
        {
            LRI.Deserialize(buffer, ref pos);
            AccCtrl.Deserialize(buffer, ref pos);
            TagIndex0.Deserialize(buffer, ref pos);
            Represent.Deserialize(buffer, ref pos);
            TagIndex1.Deserialize(buffer, ref pos);
            DevCntr.Deserialize(buffer, ref pos);
            TagIndex2.Deserialize(buffer, ref pos);
            WrAcc.Deserialize(buffer, ref pos);
            TagIndex3.Deserialize(buffer, ref pos);
            NumFmt.Deserialize(buffer, ref pos);
            TagIndex4.Deserialize(buffer, ref pos);
            CtrlByte.Deserialize(buffer, ref pos);
            GblTag.Deserialize(buffer, ref pos);
            LriType.Deserialize(buffer, ref pos);
            // Desc1 and Desc2 are read whatever LOG_CTRL holds, and deciding whether to interpret
            // them is left to the caller.
            Desc1.Deserialize(buffer, ref pos);
            Desc2.Deserialize(buffer, ref pos);
            return pos;
        }

        /// <summary>
        /// Fields print in layout order, with the two descriptions in V32's "U:... S:... F:..."
        /// form.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("LRI={0}; ", LRI.ToString() ));
            s.Append(string.Format("AccCtrl={0}; ", AccCtrl.ToString() ));
            s.Append(string.Format("TagIndex0={0}; ", TagIndex0.ToString() ));
            s.Append(string.Format("Represent={0}; ", Represent.ToString() ));
            s.Append(string.Format("TagIndex1={0}; ", TagIndex1.ToString() ));
            s.Append(string.Format("DevCntr={0}; ", DevCntr.ToString() ));
            s.Append(string.Format("TagIndex2={0}; ", TagIndex2.ToString() ));
            s.Append(string.Format("WrAcc={0}; ", WrAcc.ToString() ));
            s.Append(string.Format("TagIndex3={0}; ", TagIndex3.ToString() ));
            s.Append(string.Format("NumFmt={0}; ", NumFmt.ToString() ));
            s.Append(string.Format("TagIndex4={0}; ", TagIndex4.ToString() ));
            s.Append(string.Format("CtrlByte={0}; ", CtrlByte.ToString() ));
            s.Append(string.Format("GblTag={0}; ", GblTag.ToString() ));
            s.Append(string.Format("LriType={0}; ", LriType.ToString() ));
            s.Append(string.Format("Desc1={0}; ", Desc1.ToString() ));
            s.Append(string.Format("Desc2={0}; ", Desc2.ToString() ));
            return s.ToString();
        }
    }
}
