/*
 * Pairs a U32 flag with a 12-byte raw password block into a 16-byte record, serialized flag first
 * and then password, from one shared buffer position.
 */
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.Types.Generated
{
    public class LoginDefaultEntry : OdbRecord
    {
        public U32 Flag;
        public Bytes Password;

        public LoginDefaultEntry()
        {
            Flag = new U32();
            // Bytes(12) fixes the password width: if fewer than 12 bytes remain, the rest stays
            // zero on read but pos still advances by 12, and a big-endian record reverses all 12
            // bytes.
            Password = new Bytes(12);
        }

        public override int Size()
        {
            return 16;
        }

        public override int Serialize(byte[] buffer, ref int pos)
        {
            Flag.Serialize(buffer, ref pos);
            Password.Serialize(buffer, ref pos);
            return pos;
        }

        public override int Deserialize(byte[] buffer, ref int pos)
        {
            Flag.Deserialize(buffer, ref pos);
            Password.Deserialize(buffer, ref pos);
            return pos;
        }

        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append(string.Format("Flag={0}; ", Flag.ToString() ));
            s.Append(string.Format("Password={0}; ", Password.ToString() ));
            return s.ToString();
        }
    }
}
