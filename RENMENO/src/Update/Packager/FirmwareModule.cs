using System;
using System.Text;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Update;

namespace RENMENO.Update.Packager
{
  /// <summary>
  /// Firmware data module with object number 0xFFFE. It holds a 32-byte header followed by blocks
  /// of 4-byte block number plus 128 data bytes.
  /// </summary>
  public class FirmwareModule : UpdatePackageModule
  {
    public const int BlockDataSize = 128;
    public const int BlockIdSize = 4;
    public const byte FillByte = 0xFF;

    public FirmwareModule(
      UInt16 ctrl,
      UInt16 dstSusy,
      UInt32 dstSer,
      Byte dstDev,
      UInt32 delay,
      Byte[] firmwareBinary,
      UInt32 blkFirst,
      UInt32 blkLast)
    : base(RENMENO.Update.Packager.ModuleType.FirmwareMt, dstSusy)
    {
      //-------------------------------
      // Serialize and build the package
      //-------------------------------
      FirmwareFmt data = new FirmwareFmt();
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
      data.PCnt.Value = 0x01; // Pkt ID
      data.ObjNum.Value = 0xFFFE; // global id
      // 0x84 = 132 = BlockIdSize + BlockDataSize. This value is also used below as the size of
      // each block.
      data.DatLen.Value = 0x84; // 4 octets for blkId and 128 for data
      data.P0.Value = 0x0;
      data.Delay.Value = delay;
      // Firmware binaries
      double length = (double)firmwareBinary.GetLength(0);
      double blocks = length / BlockDataSize;
      // The last partial block is counted as a full block. Example: 300 bytes give 3 blocks, and
      // the length is 32 + 3·132 = 428.
      int numBlocks = (int)Math.Ceiling(blocks);
      // build the head first
      _length = (UInt32)(data.Size());
      _length += (UInt32)(numBlocks * data.DatLen.Value); // each block has 4 octets for block id and 128 octets for userdata
      _data = new byte[_length];
      
      int pos = 0;
      data.Serialize(_data, ref pos);
      // append the data block
      int fileArrayIter = 0;
      
      // Block numbers start at blkFirst and count up. blkLast is not used to limit them.
      for (UInt32 iter = blkFirst; iter < (numBlocks + blkFirst); iter++)
      {
        // The byte order of the block number follows BitConverter, which is the machine's byte
        // order.
        byte[] byteBlockId = BitConverter.GetBytes(iter);
        byteBlockId.CopyTo(_data, pos);
        pos += byteBlockId.GetLength(0);
        for (int arrIter = 0; arrIter < FirmwareModule.BlockDataSize; arrIter++)
        {
          // Bytes past the end of the binary are filled with 0xFF, the same value FwChk uses for
          // padding.
          if (fileArrayIter < firmwareBinary.GetLength(0))
            _data[pos++] = firmwareBinary[fileArrayIter++];
          else
            _data[pos++] = FirmwareModule.FillByte;
        }
      }
    }

    // this is some sort of a utility function to make the print output more readable
    public static string ToString(ref byte[] byteArrary, ref int pos)
    {
      FirmwareFmt data = new FirmwareFmt();
      data.Deserialize(byteArrary, ref pos);
      return data.ToString();
    }
  }
}
