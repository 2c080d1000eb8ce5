/*
 * Describes the fixed header of a firmware transfer packet as fifteen fixed-width numeric fields
 * and converts it to and from bytes. Serialize and Deserialize step through the fields in one
 * fixed order, each field moving the shared pos cursor forward, so that order is the byte layout
 * and both methods must list the fields the same way. Size gives the header length that
 * FirmwareModule uses to allocate its buffer before appending the data blocks that follow the
 * header.
 */
using System;
using System.Text;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
  /// <summary>
  /// generic fmt description for firmware as sent for update via the bus network
  /// </summary>
  public class FirmwareFmt : OdbRecord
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

    /// <summary>
    /// Length of each data block that follows this header; FirmwareModule sets 0x84 and multiplies
    /// it by the block count when sizing its buffer.
    /// </summary>
    public U16 DatLen;

    public U32 P0;

    public U32 Delay;

    /// <summary> Constructor </summary>
    public FirmwareFmt()
    {
      // Every field is created here, so the later methods can call into each one without a null
      // check.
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
      Delay = new U32();
    }

    /// <summary> Get the size of this record when serialized </summary>
    public override int Size()
    {
      // Fixed value that must equal the bytes written by Serialize: taking U08, U16 and U32 as 1,
      // 2 and 4 bytes, the fields add up as 2+2+4+1+1+2+4+1+1+1+1+2+2+4+4 = 32, so adding or
      // resizing a field means changing this number.
      return 32;
    }

    /// <summary> Serialize a byte array from the content for this record </summary>
    public override int Serialize(byte[] buffer, ref int pos)
    {
      // Writes the fields starting at pos and returns the advanced position; the buffer needs at
      // least Size() bytes free from pos, and the field order here must match Deserialize.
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
      Delay.Serialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Populate the record content from the given byte array </summary>
    public override int Deserialize(byte[] buffer, ref int pos)
    {
      // Reads the fields back in the same order as Serialize, leaving pos just past the header so
      // a caller can go on reading the data that follows.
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
      Delay.Deserialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Convert the record to a string </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(string.Format("{0}={1}; ", "Ctrl", Ctrl.ToString()));
      sb.Append(string.Format("{0}={1}; ", "DstSusy", DstSusy.ToString()));
      sb.Append(string.Format("{0}={1}; ", "DstSer", DstSer.ToString()));
      sb.Append(string.Format("{0}={1}; ", "DstDev", DstDev.ToString()));
      sb.Append(string.Format("{0}={1}; ", "DstFkt", DstFkt.ToString()));
      sb.Append(string.Format("{0}={1}; ", "SrcSusy", SrcSusy.ToString()));
      sb.Append(string.Format("{0}={1}; ", "SrcSer", SrcSer.ToString()));
      sb.Append(string.Format("{0}={1}; ", "SrcDev", SrcDev.ToString()));
      sb.Append(string.Format("{0}={1}; ", "SrcFkt", SrcFkt.ToString()));
      sb.Append(string.Format("{0}={1}; ", "Cmd", Cmd.ToString()));
      sb.Append(string.Format("{0}={1}; ", "PCnt", PCnt.ToString()));
      sb.Append(string.Format("{0}={1}; ", "ObjNum", ObjNum.ToString()));
      sb.Append(string.Format("{0}={1}; ", "DatLen", DatLen.ToString()));
      sb.Append(string.Format("{0}={1}; ", "P0", P0.ToString()));
      sb.Append(string.Format("{0}={1}; ", "Delay", Delay.ToString()));
      return sb.ToString();
    }
  }

}
