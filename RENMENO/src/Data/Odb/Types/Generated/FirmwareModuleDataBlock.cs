using System;
using System.Text;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
  /// <summary>
  /// generic fmt description for datablock as sent for update via the bus network
  /// </summary>
  public class FirmwareModuleDataBlock : OdbRecord
  {
    /// <summary>
    /// Block number, 4 bytes, in front of each 128-byte data block.
    /// </summary>
    public U32 P0;

    public Bytes DataBlock;

    /// <summary> Constructor </summary>
    public FirmwareModuleDataBlock()
    {
      P0 = new U32();
      DataBlock = new Bytes(128);
    }

    /// <summary> Get the size of this record when serialized </summary>
    public override int Size()
    {
      // Fixed size: 4 bytes for P0 plus 128 data bytes. This must stay equal to the fields
      // serialized below.
      return 132;
    }

    /// <summary> Serialize a byte array from the content for this record </summary>
    public override int Serialize(byte[] buffer, ref int pos)
    {
      // The serialized order is P0 and then the data, and Deserialize must read them in the same
      // order.
      P0.Serialize(buffer, ref pos);
      DataBlock.Serialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Populate the record content from the given byte array </summary>
    public override int Deserialize(byte[] buffer, ref int pos)
    {
      P0.Deserialize(buffer, ref pos);
      DataBlock.Deserialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Convert the record to a string </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(string.Format("{0}={1}; ", "P0", P0.ToString()));
      sb.Append(string.Format("{0}={1}; ", "DataBlock", DataBlock.ToString()));
      return sb.ToString();
    }
  }

}
