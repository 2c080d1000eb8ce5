using System;
using System.Text;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
  /// <summary>
  /// generic fmt description for firmwareversion as sent for update via the bus network
  /// </summary>
  public class FirmwareversionFmt : OdbRecord
  {
    /// <summary>
    /// Four single version bytes, serialized in the order Major, Minor, Build, Revision.
    /// </summary>
    public U08 Major;

    public U08 Minor;

    public U08 Build;

    public U08 Revision;

    /// <summary> Constructor </summary>
    public FirmwareversionFmt()
    {
      Major = new U08();
      Minor = new U08();
      Build = new U08();
      Revision = new U08();
    }

    /// <summary> Get the size of this record when serialized </summary>
    public override int Size()
    {
      // Four one-byte fields give 4 bytes. This must change if a field is added.
      return 4;
    }

    /// <summary> Serialize a byte array from the content for this record </summary>
    public override int Serialize(byte[] buffer, ref int pos)
    {
      // The byte order on the wire is the order of these calls, and Deserialize must match it.
      Major.Serialize(buffer, ref pos);
      Minor.Serialize(buffer, ref pos);
      Build.Serialize(buffer, ref pos);
      Revision.Serialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Populate the record content from the given byte array </summary>
    public override int Deserialize(byte[] buffer, ref int pos)
    {
      // Reads exactly 4 bytes and advances pos by 4.
      Major.Deserialize(buffer, ref pos);
      Minor.Deserialize(buffer, ref pos);
      Build.Deserialize(buffer, ref pos);
      Revision.Deserialize(buffer, ref pos);
      return pos;
    }

    /// <summary> Convert the record to a string </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(string.Format("{0}={1}; ", "Major", Major.ToString()));
      sb.Append(string.Format("{0}={1}; ", "Minor", Minor.ToString()));
      sb.Append(string.Format("{0}={1}; ", "Build", Build.ToString()));
      sb.Append(string.Format("{0}={1}; ", "Revision", Revision.ToString()));
      return sb.ToString();
    }
  }

}
