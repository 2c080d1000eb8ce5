// This file is generated. Do not change!
using System.Text;

namespace RENMENO.Data.Odb.Types.Generated {

  /// <summary>
  /// Record of two string fields, Lang then Text, which Serialize and Deserialize handle in that
  /// order.
  /// </summary>
  public class TextFmt : OdbRecord
  {
    public Str Lang;
    public Str Text;
    public TextFmt()
    {
      // The arguments 4 and 64 add up to the 68 that Size returns, so a change to either length
      // has to be matched there.
      Lang = new Str(4);
      Text = new Str(64);
    }
    public override int Size()
    {
      int size = 0;
      size += 68; // Size + Padding
      return size;
    }
    public override int Serialize(byte[] buffer, ref int pos)
    {
      Lang.Serialize(buffer, ref pos);
      Text.Serialize(buffer, ref pos);
      return pos;
    }

    public override int Deserialize(byte[] buffer, ref int pos)
    {
      Lang.Deserialize(buffer, ref pos);
      Text.Deserialize(buffer, ref pos);
      return pos;
    }
    public override string ToString()
    {
      StringBuilder str = new StringBuilder();
      str.Append(string.Format("Lang={0}; ", Lang.ToString()));
      str.Append(string.Format("Text={0}; ", Text.ToString()));
      return str.ToString();
    }
  } // class
} // namespace
