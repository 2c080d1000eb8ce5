/*
 * Holds an 8-byte record of two U32 fields, Label and Loops. The constructor allocates both
 * wrappers, and Serialize and Deserialize move a shared ref position through Label and then Loops,
 * returning where it ends.
 */
#pragma warning disable 1591

using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
   public class LoopEndFmt : OdbRecord
   {
      // Counter label
      public U32 Label;
      // # of loops between LOOP_START and LOOP_END
      public U32 Loops;

      public LoopEndFmt()
      {
         Label = new U32();
         Loops = new U32();
      }

      // Length of binary representation of this record
      public override int Size()
      {
         // Two U32 fields at four bytes each, so Serialize and Deserialize move pos from n to n+8.
         return( 4 + 4 );
      }

      public override int Serialize( byte[] buffer, ref int pos )
      {
         Label.Serialize( buffer, ref pos );
         Loops.Serialize( buffer, ref pos );
         return( pos );
      }

      public override int Deserialize( byte[] buffer, ref int pos )
      {
         Label.Deserialize( buffer, ref pos );
         Loops.Deserialize( buffer, ref pos );
         return( pos );
      }

      // Text representation of this object
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();

         sb.Append( string.Format( "Label={0}; ", Label.ToString() ) );
         sb.Append( string.Format( "Loops={0}; ", Loops.ToString() ) );

         return( sb.ToString() );
      }
   }
}
