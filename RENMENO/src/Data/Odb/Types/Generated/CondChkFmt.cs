// This file is generated. Do not change!
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated {

  /// <summary>
  /// Fixed-layout record whose fields are written and read back to back in declaration order. The
  /// field order here, in Serialize, in Deserialize and in ToString is the same, and a change to
  /// one list must be made in the others or the bytes no longer round-trip.
  /// </summary>
  public class CondChkFmt : OdbRecord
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
    public U16 ObjNr;
    public U16 RecDwFirst;
    public U32 IdxFirst;
    public U32 BitMask;
    public U32 LoBound;
    public U32 HiBound;
    public U08 NoObj;
    public U08 DatValid;
    public U08 Res1;
    public U08 Res2;
    /// <summary>
    /// Gives every field its own instance, so Serialize, Deserialize and ToString can call into
    /// each field without a null check. Deserialize fills these objects in place.
    /// </summary>
    public CondChkFmt()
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
      ObjNr = new U16();
      RecDwFirst = new U16();
      IdxFirst = new U32();
      BitMask = new U32();
      LoBound = new U32();
      HiBound = new U32();
      NoObj = new U08();
      DatValid = new U08();
      Res1 = new U08();
      Res2 = new U08();
    }
    /// <summary>
    /// Returns a constant rather than summing the fields. If U08, U16 and U32 take 1, 2 and 4
    /// bytes, the ten 1-byte, seven 2-byte and seven 4-byte fields give 10 + 14 + 28 = 52. Adding
    /// or removing a field therefore means changing this number too.
    /// </summary>
    public override int Size()
    {
      int size = 0;
      size += 52; // Size + Padding
      return size;
    }
    /// <summary>
    /// Each field writes at pos and moves pos past itself, so the fields land back to back. The
    /// caller must pass a buffer with room for Size() bytes from pos. The returned value equals the
    /// updated pos, the offset just after Res2.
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
      ObjNr.Serialize(buffer, ref pos);
      RecDwFirst.Serialize(buffer, ref pos);
      IdxFirst.Serialize(buffer, ref pos);
      BitMask.Serialize(buffer, ref pos);
      LoBound.Serialize(buffer, ref pos);
      HiBound.Serialize(buffer, ref pos);
      NoObj.Serialize(buffer, ref pos);
      DatValid.Serialize(buffer, ref pos);
      Res1.Serialize(buffer, ref pos);
      Res2.Serialize(buffer, ref pos);
      return pos;
    }

    /// <summary>
    /// Reads the fields in the same order Serialize wrote them, starting at pos and leaving pos
    /// just after Res2. The bytes from pos on must hold a record written in this layout.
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
      ObjNr.Deserialize(buffer, ref pos);
      RecDwFirst.Deserialize(buffer, ref pos);
      IdxFirst.Deserialize(buffer, ref pos);
      BitMask.Deserialize(buffer, ref pos);
      LoBound.Deserialize(buffer, ref pos);
      HiBound.Deserialize(buffer, ref pos);
      NoObj.Deserialize(buffer, ref pos);
      DatValid.Deserialize(buffer, ref pos);
      Res1.Deserialize(buffer, ref pos);
      Res2.Deserialize(buffer, ref pos);
      return pos;
    }
    /// <summary>
    /// Builds one "Name=value; " pair per field in layout order. The space after each semicolon
    /// lets callers that split the text on spaces log one field per token, as long as no value
    /// itself contains a space.
    /// </summary>
    public override string ToString()
    {
      StringBuilder str = new StringBuilder();
      str.Append(string.Format("Ctrl={0}; ", Ctrl.ToString()));
      str.Append(string.Format("DstSusy={0}; ", DstSusy.ToString()));
      str.Append(string.Format("DstSer={0}; ", DstSer.ToString()));
      str.Append(string.Format("DstDev={0}; ", DstDev.ToString()));
      str.Append(string.Format("DstFkt={0}; ", DstFkt.ToString()));
      str.Append(string.Format("SrcSusy={0}; ", SrcSusy.ToString()));
      str.Append(string.Format("SrcSer={0}; ", SrcSer.ToString()));
      str.Append(string.Format("SrcDev={0}; ", SrcDev.ToString()));
      str.Append(string.Format("SrcFkt={0}; ", SrcFkt.ToString()));
      str.Append(string.Format("Cmd={0}; ", Cmd.ToString()));
      str.Append(string.Format("PCnt={0}; ", PCnt.ToString()));
      str.Append(string.Format("ObjNum={0}; ", ObjNum.ToString()));
      str.Append(string.Format("DatLen={0}; ", DatLen.ToString()));
      str.Append(string.Format("P0={0}; ", P0.ToString()));
      str.Append(string.Format("ObjNr={0}; ", ObjNr.ToString()));
      str.Append(string.Format("RecDwFirst={0}; ", RecDwFirst.ToString()));
      str.Append(string.Format("IdxFirst={0}; ", IdxFirst.ToString()));
      str.Append(string.Format("BitMask={0}; ", BitMask.ToString()));
      str.Append(string.Format("LoBound={0}; ", LoBound.ToString()));
      str.Append(string.Format("HiBound={0}; ", HiBound.ToString()));
      str.Append(string.Format("NoObj={0}; ", NoObj.ToString()));
      str.Append(string.Format("DatValid={0}; ", DatValid.ToString()));
      str.Append(string.Format("Res1={0}; ", Res1.ToString()));
      str.Append(string.Format("Res2={0}; ", Res2.ToString()));
      return str.ToString();
    }
  } // class
} // namespace
