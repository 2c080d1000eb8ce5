/*
 * A record that pairs a TagIndex number with a TagName string of fixed length 16, read and written
 * in that order.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class Format46 : OdbRecord
   {
      public U32 TagIndex;
      public Str TagName;

      public Format46()
      {
        TagIndex = new U32();
        TagName = new Str(16);
      }

      /// <summary>
      /// 20 is the 16 given to TagName plus four bytes left for TagIndex. It is a constant and is
      /// not recomputed from the fields.
      /// </summary>
      public override int Size()
      {
        return 20;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
        TagIndex.Serialize(buffer, ref pos);
        TagName.Serialize(buffer, ref pos);

        return pos;
      }
      
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        TagIndex.Deserialize(buffer, ref pos);
        TagName.Deserialize(buffer, ref pos);

        return pos;
      }

      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("TagIndex={0}; ", TagIndex.ToString()));
        s.Append(String.Format("TagName={0}; ", TagName.ToString()));

        return s.ToString();
      }

   }
} //namespace
