/*
 * Converts a fixed four-byte record, a Tag and a TagCnt, to and from a byte buffer. Both
 * conversion methods visit the two fields in the same order, and each step advances the shared
 * pos, so that order is the byte layout.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class C1TagEntry: OdbRecord
   {
        public U24 Tag;
        public U08 TagCnt;

      public C1TagEntry()
      {
        Tag = new U24();
        TagCnt = new U08();
      }

      /// <summary>
      /// The value is hard-coded and not added up from the fields. Tag's U24 uses three of the four
      /// bytes, and the value must be changed by hand if the fields change.
      /// </summary>
      public override int Size()
      {
        return 4;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
        Tag.Serialize(buffer, ref pos);
        TagCnt.Serialize(buffer, ref pos);

        return pos;
      }
      
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        Tag.Deserialize(buffer, ref pos);
        TagCnt.Deserialize(buffer, ref pos);

        return pos;
      }

      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("Tag={0}; ", Tag.ToString()));
        s.Append(String.Format("TagCnt={0}; ", TagCnt.ToString()));

        return s.ToString();
      }

   }
} //namespace
