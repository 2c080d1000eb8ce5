/*
 * Wraps a single U32 Delay as a 4-byte record. Serialize and Deserialize move the ref position by
 * that width and return it, and ToString gives "Delay=value; ".
 */
#pragma warning disable 1591

using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
   public class PauseFmt : OdbRecord
   {

      // pause time in milliseconds
      public U32 Delay;

      public PauseFmt()
      {
         Delay = new U32();
      }

      // Length of binary representation of this record
      public override int Size()
      {
         // Must stay equal to Delay's width, because callers allocate Size() bytes before
         // serializing into them.
         return( 4);
      }

      public override int Serialize( byte[] buffer, ref int pos )
      {
         Delay.Serialize( buffer, ref pos );
         return( pos );
      }

      public override int Deserialize( byte[] buffer, ref int pos )
      {
         Delay.Deserialize( buffer, ref pos );
         return( pos );
      }

      // Text representation of this object
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();
         
         sb.Append( string.Format( "Delay={0}; ", Delay.ToString() ) );
         
         return( sb.ToString() );
      }
   }
}
