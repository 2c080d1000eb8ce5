using System;
using System.Text;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
  /// <summary>
  /// generic fmt description for level as sent for update via the bus network
  /// </summary>
  public class LevelFmt : OdbRecord
  {
    /// <summary>
    /// A single 32-bit label. Its serialized size is fixed at 4 bytes.
    /// </summary>
    public U32 Label;

    /// <summary> Constructor </summary>
    public LevelFmt()
    {
      Label = new U32();
    }

    /// <summary> Get the size of this record when serialized </summary>
    public override int Size()
    {
      // Must equal the size of Label, which is 4 bytes.
      return 4;
    }

    /// <summary> Serialize a byte array from the content for this record </summary>
    public override int Serialize(byte[] buffer, ref int pos)
    {
      // Writes the label at pos and advances pos by 4.
      Label.Serialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Populate the record content from the given byte array </summary>
    public override int Deserialize(byte[] buffer, ref int pos)
    {
      // Reads the label back from the same position layout that Serialize uses.
      Label.Deserialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Convert the record to a string </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(string.Format("{0}={1}; ", "Label", Label.ToString()));
      return sb.ToString();
    }
  }

}
