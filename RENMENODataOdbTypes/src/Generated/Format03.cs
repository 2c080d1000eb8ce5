/*
 * Holds a single Password string field of fixed length 12 and converts it to and from a buffer
 * through that field's own methods.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;


namespace RENMENO.Data.Odb.Types.Generated
{
   public class Format03: OdbRecord
   {
      public Str Password;

      public Format03()
      {
         Password = new Str(12);
      }

      /// <summary>
      /// Returns 12, the same length passed to the Str constructor. The two numbers must change
      /// together.
      /// </summary>
      public override int Size()
      {
         return 12;
      }

      public override int Serialize(byte[] buffer, ref int pos)
      {
        Password.Serialize(buffer, ref pos);

        return pos;
      }
      
      public override int Deserialize(byte[] buffer, ref int pos)
      {
        Password.Deserialize(buffer, ref pos);

        return pos;
      }

      public override String ToString()
      {
        StringBuilder s = new StringBuilder();
        s.Append(String.Format("Password={0}; ", Password.ToString()));

        return s.ToString();
      }

   }
} //namespace
