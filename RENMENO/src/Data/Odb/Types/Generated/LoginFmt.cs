/*
 * Describes a fixed 56-byte binary record of nineteen fields: destination and source fields, Cmd,
 * PCnt, ObjNum, DatLen, four U32 parameters P0 to P3, a 12-byte Passwort block and a Mode word.
 * The constructor allocates every field wrapper, so Serialize, Deserialize and ToString can run
 * straight after construction. Serialize and Deserialize walk the fields in the same declared
 * order and share one ref position. Size reports the total width that callers use to size buffers
 * or to choose how many bytes to read.
 */
#pragma warning disable 1591

using System.Text;

namespace RENMENO.Data.Odb.Types.Generated
{
   public class LoginFmt : OdbRecord
   {
      public U16 Ctrl;
      public U16 DstSusy;
      public U32 DstSer;
      public U08 DstDev;
      public U08 DstFkt;
      public U16 SrcSusy;
      public U32 SrcSer;
      public U08 SrcDev;
      public U08 SrcFkt;
      public U08 Cmd;
      public U08 PCnt;
      public U16 ObjNum;
      public U16 DatLen;
      public U32 P0;
      public U32 P1;
      public U32 P2;
      public U32 P3;
      public Bytes Passwort;
      public U32 Mode;

      public LoginFmt()
      {
         Ctrl = new U16();
         DstSusy = new U16();
         DstSer = new U32();
         DstDev = new U08();
         DstFkt = new U08();
         SrcSusy = new U16();
         SrcSer = new U32();
         SrcDev = new U08();
         SrcFkt = new U08();
         Cmd = new U08();
         PCnt = new U08();
         ObjNum = new U16();
         DatLen = new U16();
         P0 = new U32();
         P1 = new U32();
         P2 = new U32();
         P3 = new U32();
         // The 12 passed here must equal the 12 counted in Size; otherwise Size no longer matches
         // the bytes Serialize writes.
         Passwort = new Bytes( 12 );
         Mode = new U32();
      }

      // Length of binary representation of this record
      public override int Size()
      {
         // Sums the field widths in declaration order: 2+2+4+1+1+2+4+1+1+1+1+2+2+4+4+4+4+12+4 =
         // 56. The value is hard-coded, so adding, removing or resizing a field means changing
         // this sum along with Serialize, Deserialize and ToString.
         return( 2 + 2 + 4 + 1 + 1 + 2 + 4 + 1 + 1 + 1 + 1 + 2 + 2 + 4 + 4 + 4 + 4 + 12 + 4 );
      }

      /// <summary>
      /// Nothing here checks bounds, so the buffer must hold at least Size() bytes from pos. The
      /// advanced position is returned, so a start at pos 0 gives 56.
      /// </summary>
      public override int Serialize( byte[] buffer, ref int pos )
      {
         Ctrl.Serialize( buffer, ref pos );
         DstSusy.Serialize( buffer, ref pos );
         DstSer.Serialize( buffer, ref pos );
         DstDev.Serialize( buffer, ref pos );
         DstFkt.Serialize( buffer, ref pos );
         SrcSusy.Serialize( buffer, ref pos );
         SrcSer.Serialize( buffer, ref pos );
         SrcDev.Serialize( buffer, ref pos );
         SrcFkt.Serialize( buffer, ref pos );
         Cmd.Serialize( buffer, ref pos );
         PCnt.Serialize( buffer, ref pos );
         ObjNum.Serialize( buffer, ref pos );
         DatLen.Serialize( buffer, ref pos );
         P0.Serialize( buffer, ref pos );
         P1.Serialize( buffer, ref pos );
         P2.Serialize( buffer, ref pos );
         P3.Serialize( buffer, ref pos );
         // The fields before Passwort take 40 bytes, so relative to the starting pos Passwort
         // fills offsets 40 to 51 and Mode fills 52 to 55.
         Passwort.Serialize( buffer, ref pos );
         Mode.Serialize( buffer, ref pos );
         return( pos );
      }

      /// <summary>
      /// Must read in exactly the order Serialize writes, or every later value shifts. It fills the
      /// existing field objects, so each call overwrites this instance's values.
      /// </summary>
      public override int Deserialize( byte[] buffer, ref int pos )
      {
         Ctrl.Deserialize( buffer, ref pos );
         DstSusy.Deserialize( buffer, ref pos );
         DstSer.Deserialize( buffer, ref pos );
         DstDev.Deserialize( buffer, ref pos );
         DstFkt.Deserialize( buffer, ref pos );
         SrcSusy.Deserialize( buffer, ref pos );
         SrcSer.Deserialize( buffer, ref pos );
         SrcDev.Deserialize( buffer, ref pos );
         SrcFkt.Deserialize( buffer, ref pos );
         Cmd.Deserialize( buffer, ref pos );
         PCnt.Deserialize( buffer, ref pos );
         ObjNum.Deserialize( buffer, ref pos );
         DatLen.Deserialize( buffer, ref pos );
         P0.Deserialize( buffer, ref pos );
         P1.Deserialize( buffer, ref pos );
         P2.Deserialize( buffer, ref pos );
         P3.Deserialize( buffer, ref pos );
         Passwort.Deserialize( buffer, ref pos );
         Mode.Deserialize( buffer, ref pos );
         return( pos );
      }

      // Text representation of this object
      public override string ToString()
      {
         // Each field adds "Name=value; ", so the text ends with a trailing "; ".
         StringBuilder sb = new StringBuilder();

         sb.Append( string.Format( "Ctrl={0}; ", Ctrl.ToString() ) );
         sb.Append( string.Format( "DstSusy={0}; ", DstSusy.ToString() ) );
         sb.Append( string.Format( "DstSer={0}; ", DstSer.ToString() ) );
         sb.Append( string.Format( "DstDev={0}; ", DstDev.ToString() ) );
         sb.Append( string.Format( "DstFkt={0}; ", DstFkt.ToString() ) );
         sb.Append( string.Format( "SrcSusy={0}; ", SrcSusy.ToString() ) );
         sb.Append( string.Format( "SrcSer={0}; ", SrcSer.ToString() ) );
         sb.Append( string.Format( "SrcDev={0}; ", SrcDev.ToString() ) );
         sb.Append( string.Format( "SrcFkt={0}; ", SrcFkt.ToString() ) );
         sb.Append( string.Format( "Cmd={0}; ", Cmd.ToString() ) );
         sb.Append( string.Format( "PCnt={0}; ", PCnt.ToString() ) );
         sb.Append( string.Format( "ObjNum={0}; ", ObjNum.ToString() ) );
         sb.Append( string.Format( "DatLen={0}; ", DatLen.ToString() ) );
         sb.Append( string.Format( "P0={0}; ", P0.ToString() ) );
         sb.Append( string.Format( "P1={0}; ", P1.ToString() ) );
         sb.Append( string.Format( "P2={0}; ", P2.ToString() ) );
         sb.Append( string.Format( "P3={0}; ", P3.ToString() ) );
         sb.Append( string.Format( "Passwort={0}; ", Passwort.ToString() ) );
         sb.Append( string.Format( "Mode={0}; ", Mode.ToString() ) );

         return( sb.ToString() );
      }
   }
}
