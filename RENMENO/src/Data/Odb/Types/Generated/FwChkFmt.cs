/*
 * Defines a fixed 60-byte binary record. Each field object is created with the instance, and
 * Serialize and Deserialize walk them in declaration order through a shared pos cursor.
 * Deserialize fills the existing field objects in place, and Size reports the byte count that this
 * walk covers. ToString renders the same fields as text.
 */
namespace RENMENO.Data.Odb.Types.Generated
{
    using System;
    using System.Text;

    /// <summary>
    /// Payload of a firmware check module. It shares the first 28 bytes of its layout with
    /// LogoutFmt, then adds block range, counts and checksums.
    /// </summary>
    public class FwChkFmt : OdbRecord 
    {
		/// <summary>
		/// Ctrl through P0 form the 28-byte header, at offsets Ctrl 0, DstSusy 2, DstSer 4, DstDev
		/// 8, DstFkt 9, SrcSusy 10, SrcSer 12, SrcDev 16, SrcFkt 17, Cmd 18, PCnt 19, ObjNum 20,
		/// DatLen 22 and P0 24.
		/// </summary>
		public U16 Ctrl = new U16();
		public U16 DstSusy = new U16();
		public U32 DstSer = new U32();
		public U08 DstDev = new U08();
		public U08 DstFkt = new U08();
		public U16 SrcSusy = new U16();
		public U32 SrcSer = new U32();
		public U08 SrcDev = new U08();
		public U08 SrcFkt = new U08();
		public U08 Cmd = new U08();
		public U08 PCnt = new U08();
		public U16 ObjNum = new U16();
		public U16 DatLen = new U16();
		public U32 P0 = new U32();
		/// <summary>
		/// The block fields follow the header, with BlkFirst at offset 28 and BlkLast at offset 32.
		/// </summary>
		public U32 BlkFirst = new U32();
		public U32 BlkLast = new U32();
		/// <summary>
		/// CondCnt sits at offset 36 and CRC at 38, each taking 2 bytes.
		/// </summary>
		public U16 CondCnt = new U16();
		public U16 CRC = new U16();
		/// <summary>
		/// ADLER32 takes 4 bytes at offset 40, just before the MD4 block.
		/// </summary>
		public U32 ADLER32 = new U32();
		/// <summary>
		/// The 16 is the fixed MD4 length, at offsets 44 to 59, which is why the record ends at 60.
		/// Changing it means changing Size too.
		/// </summary>
		public Bytes MD4 = new Bytes(16);
      

      /// <summary>
      /// 28 header bytes plus 4+4+2+2+4 and 16 for MD4 = 60. This must match Serialize.
      /// </summary>
      public override int Size() 
      { 
         return 60; 
      }

      /// <summary>
      /// The field order is the binary layout. MD4 is written last as 16 raw bytes.
      /// </summary>
      public override int Serialize(byte[] buffer, ref int pos)
      {
			Ctrl.Serialize(buffer, ref pos); 
			DstSusy.Serialize(buffer, ref pos); 
			DstSer.Serialize(buffer, ref pos); 
			DstDev.Serialize(buffer, ref pos);
			DstFkt.Serialize(buffer, ref pos);
			SrcSusy.Serialize(buffer, ref pos);
			SrcSer.Serialize(buffer, ref pos);
			SrcDev.Serialize(buffer, ref pos);
			SrcFkt.Serialize(buffer, ref pos);
			Cmd.Serialize(buffer, ref pos); 
			PCnt.Serialize(buffer, ref pos); 
			ObjNum.Serialize(buffer, ref pos); 
			DatLen.Serialize(buffer, ref pos); 
			// After P0 the cursor is 28 bytes past its start, the end of the part shared with
			// LogoutFmt.
			P0.Serialize(buffer, ref pos);
			BlkFirst.Serialize(buffer, ref pos);
			BlkLast.Serialize(buffer, ref pos);
			CondCnt.Serialize(buffer, ref pos);
			CRC.Serialize(buffer, ref pos);
			ADLER32.Serialize(buffer, ref pos);
			MD4.Serialize(buffer, ref pos); 
          // The returned value is the same cursor as the ref pos, so a caller can go on writing
          // the next record from it.
          return pos;
      }

      /// <summary>
      /// Mirrors Serialize field by field, so pos moves 60 bytes.
      /// </summary>
      public override int Deserialize(byte[] buffer, ref int pos)
      {
			Ctrl.Deserialize(buffer, ref pos); 
			DstSusy.Deserialize(buffer, ref pos); 
			DstSer.Deserialize(buffer, ref pos); 
			DstDev.Deserialize(buffer, ref pos);
			DstFkt.Deserialize(buffer, ref pos);
			SrcSusy.Deserialize(buffer, ref pos);
			SrcSer.Deserialize(buffer, ref pos);
			SrcDev.Deserialize(buffer, ref pos);
			SrcFkt.Deserialize(buffer, ref pos);
			Cmd.Deserialize(buffer, ref pos); 
			PCnt.Deserialize(buffer, ref pos); 
			ObjNum.Deserialize(buffer, ref pos); 
			DatLen.Deserialize(buffer, ref pos); 
			P0.Deserialize(buffer, ref pos);
			BlkFirst.Deserialize(buffer, ref pos);
			BlkLast.Deserialize(buffer, ref pos);
			CondCnt.Deserialize(buffer, ref pos);
			CRC.Deserialize(buffer, ref pos);
			ADLER32.Deserialize(buffer, ref pos);
			// Reading MD4 last consumes offsets 44 to 59, which leaves pos at start plus 60.
			MD4.Deserialize(buffer, ref pos);
			return pos;
      }
      /// <summary>
      /// Lists the fields in layout order as "Name=value; " pairs.
      /// </summary>
      public override string ToString() 
      {
        // Each field's own ToString decides how its value looks, and the text keeps a trailing ";
        // " after the last pair.
        StringBuilder sb = new StringBuilder();
        sb.Append(String.Format("Ctrl={0}; ", Ctrl.ToString()));
        sb.Append(String.Format("DstSusy={0}; ", DstSusy.ToString()));
        sb.Append(String.Format("DstSer={0}; ", DstSer.ToString()));
        sb.Append(String.Format("DstDev={0}; ", DstDev.ToString()));
        sb.Append(String.Format("DstFkt={0}; ", DstFkt.ToString()));
        sb.Append(String.Format("SrcSusy={0}; ", SrcSusy.ToString()));
        sb.Append(String.Format("SrcSer={0}; ", SrcSer.ToString()));
        sb.Append(String.Format("SrcDev={0}; ", SrcDev.ToString()));
        sb.Append(String.Format("SrcFkt={0}; ", SrcFkt.ToString()));
        sb.Append(String.Format("Cmd={0}; ", Cmd.ToString()));
        sb.Append(String.Format("PCnt={0}; ", PCnt.ToString()));
        sb.Append(String.Format("ObjNum={0}; ", ObjNum.ToString()));
        sb.Append(String.Format("DatLen={0}; ", DatLen.ToString()));
        sb.Append(String.Format("P0={0}; ", P0.ToString()));
        sb.Append(String.Format("BlkFirst={0}; ", BlkFirst.ToString()));
        sb.Append(String.Format("BlkLast={0}; ", BlkLast.ToString()));
        sb.Append(String.Format("CondCnt={0}; ", CondCnt.ToString()));
        sb.Append(String.Format("CRC={0}; ", CRC.ToString()));
        sb.Append(String.Format("ADLER32={0}; ", ADLER32.ToString()));
        sb.Append(String.Format("MD4={0}; ", MD4.ToString()));
        return sb.ToString(); 
      }
   };
};
