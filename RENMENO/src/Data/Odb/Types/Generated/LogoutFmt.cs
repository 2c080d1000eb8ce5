/*
 * Defines the fixed record behind the logout module, made of fourteen typed fields. Serialize
 * writes the fields and Deserialize reads them in declaration order through one shared, advancing
 * position, so that call order is the byte layout. LogoutModule fills the fields, sizes its buffer
 * with Size and serializes from offset 0. Its static ToString deserializes a stored payload back
 * into this record for display.
 */
namespace RENMENO.Data.Odb.Types.Generated
{
    using System;
    using System.Text;


    public class LogoutFmt : OdbRecord
    {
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
      /// The value is fixed rather than summed from the fields, and callers allocate exactly this
      /// many bytes. Adding or removing a field means changing it by hand.
      /// </summary>
      public override int Size()
      { 
         return 28; 
      }

      /// <summary>
      /// Each field moves pos past itself. The returned value is pos after P0, so a caller starting
      /// at offset 0 gets the number of bytes written.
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
			P0.Serialize(buffer, ref pos); 
         return pos;
      }

      /// <summary>
      /// This must read the fields in the same order Serialize writes them, or every later field
      /// comes from the wrong offset. It returns the position just past P0.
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
         return pos;
		}
		/// <summary>
		/// Each field is rendered as "Name=value; ", so the text ends with a trailing separator.
		/// </summary>
		public override string ToString()
		{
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
			return sb.ToString();
        }
    }
}
