/*
 * Builds the serialized bytes of one condition-check packet: the constructor fills a CondChkFmt
 * header and its check fields from the caller's values and serializes it into _data, and the
 * static ToString decodes such bytes for display.
 */
using System;
using RENMENO.Data.Odb.Types.Generated;

namespace RENMENO.Update.Packager
{
  /// <summary>
  /// Encapsulation of CondChkModule creation features.
  /// </summary>
  public class CondChkModule : UpdatePackageModule
  {
    public CondChkModule(
      UInt16 ctrl,
      UInt16 dstSusy,
      UInt32 dstSer,
      Byte dstDev,
      UInt16 objNr,
      UInt32 p0,
      UInt16 recDewFirst,
      UInt32 idxFirst,
      UInt32 bitMask,
      UInt32 loBount,
      UInt32 hiBount,
      Byte noObj,
      Byte datValid)
    : base(RENMENO.Update.Packager.ModuleType.CondChkMt, dstSusy)
    {
      //-------------------------------
      // Serialize and build the package
      //-------------------------------
      CondChkFmt data = new CondChkFmt();
      // The caller passes its routing value as ctrl; the source address is zeroed and both
      // function fields are set to 1.
      data.Ctrl.Value = ctrl;
      data.DstSusy.Value = dstSusy;
      data.DstSer.Value = dstSer;
      data.DstDev.Value = dstDev;
      data.DstFkt.Value = 1;
      data.SrcSusy.Value = 0;
      data.SrcSer.Value = 0;
      data.SrcDev.Value = 0;
      data.SrcFkt.Value = 1;
      data.Cmd.Value = 0xE; // SetParameter service
      // In compatibility mode the packet id and P0 are forced to 0, dropping the caller's p0,
      // which FwChk numbers from 0 for each check.
      if (UpdatePackageModule.EnableCompMode == true)
      {
        data.PCnt.Value = 0x00; // Pkt ID
        data.P0.Value = 0x00;
      }
      else
      {
        data.PCnt.Value = 0x01; // Pkt ID
        data.P0.Value = p0;
      }
      data.ObjNum.Value = 0xFFFA; // global id
      data.DatLen.Value = 0x20; // 32 octets of data
      data.ObjNr.Value = objNr;
      data.RecDwFirst.Value = recDewFirst;
      data.IdxFirst.Value = idxFirst;
      data.BitMask.Value = bitMask;
      data.LoBound.Value = loBount;
      data.HiBound.Value = hiBount;
      data.NoObj.Value = noObj;
      data.DatValid.Value = datValid;
      int pos = 0;
      // The buffer is sized by CondChkFmt.Size() and filled from position 0.
      _length = (UInt32)(data.Size());
      _data = new byte[_length];
      data.Serialize(_data, ref pos);
    }

    // this is some sort of a utility function to make the print output more readable
    public static string ToString(ref byte[] byteArrary, ref int pos)
    {
      // Decodes one packet at pos and advances pos past it, so a caller can walk a buffer of
      // consecutive modules.
      CondChkFmt data = new CondChkFmt();
      data.Deserialize(byteArrary, ref pos);
      return data.ToString();
    }
  }
}
