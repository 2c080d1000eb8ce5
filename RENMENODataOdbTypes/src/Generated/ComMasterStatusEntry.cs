/*
 * Pairs two U32 values, a status word then a timestamp, into an 8-byte record. Serialize and
 * Deserialize pass one buffer position through both fields in that order, and ToString lists them
 * as name=value pairs.
 */
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class ComMasterStatusEntry : OdbRecord
    {
        public U32 Status;
        public U32 Timestamp;

        public ComMasterStatusEntry()
        {
            Status = new U32();
            Timestamp = new U32();
        }

        public override int Size()
        {
            return 8;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            // Each field writes with its own endianness setting; this record's setting is not
            // passed down to the fields.
            Status.Serialize(buffer, ref pos);
            Timestamp.Serialize(buffer, ref pos);
            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            Status.Deserialize(buffer, ref pos);
            Timestamp.Deserialize(buffer, ref pos);
            return pos;
        }

        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("Status={0}; ", Status.ToString() ));
            s.Append(string.Format("Timestamp={0}; ", Timestamp.ToString() ));
            return s.ToString();
        }
    }
}
