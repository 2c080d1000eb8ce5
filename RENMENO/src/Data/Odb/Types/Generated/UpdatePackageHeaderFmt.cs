/*
 * Lays out the 8-byte record at the front of an update package: a U32 HeaderId followed by the
 * one-byte version parts Major, Minor, Build and Rev. Serialize and Deserialize pass one ref
 * position through the five fields in that order. This lets a reader take Size() bytes from a file
 * and deserialize them from offset 0.
 */
#pragma warning disable 1591

using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
   public class UpdatePackageHeaderFmt : OdbRecord
   {
      public U32 HeaderId;
      public U08 Major;
      public U08 Minor;
      public U08 Build;
      public U08 Rev;

      public UpdatePackageHeaderFmt()
      {
         HeaderId = new U32();
         Major = new U08();
         Minor = new U08();
         Build = new U08();
         Rev = new U08();
      }

      // Length of binary representation of this record
      public override int Size()
      {
         // 4 plus four single bytes gives 8, so HeaderId sits at offsets 0 to 3 and Rev at offset
         // 7 from the start position.
         return( 4 + 1 + 1 + 1 + 1 );
      }

      public override int Serialize( byte[] buffer, ref int pos )
      {
         HeaderId.Serialize( buffer, ref pos );
         Major.Serialize( buffer, ref pos );
         Minor.Serialize( buffer, ref pos );
         Build.Serialize( buffer, ref pos );
         Rev.Serialize( buffer, ref pos );
         return( pos );
      }

      /// <summary>
      /// The order must mirror Serialize so that HeaderId is decoded from the first four bytes
      /// before any version byte.
      /// </summary>
      public override int Deserialize( byte[] buffer, ref int pos )
      {
         HeaderId.Deserialize( buffer, ref pos );
         Major.Deserialize( buffer, ref pos );
         Minor.Deserialize( buffer, ref pos );
         Build.Deserialize( buffer, ref pos );
         Rev.Deserialize( buffer, ref pos );
         return( pos );
      }

      // Text representation of this object
      public override string ToString()
      {
         StringBuilder sb = new StringBuilder();

         sb.Append( string.Format( "HeaderId={0}; ", HeaderId.ToString() ) );
         sb.Append( string.Format( "Major={0}; ", Major.ToString() ) );
         sb.Append( string.Format( "Minor={0}; ", Minor.ToString() ) );
         sb.Append( string.Format( "Build={0}; ", Build.ToString() ) );
         sb.Append( string.Format( "Rev={0}; ", Rev.ToString() ) );

         return( sb.ToString() );
      }
   }
}
