/*
 * Treats a 4-byte raw block as one of three numeric views. Each read decodes a fresh S32, F32 or
 * U32 from offset 0, and each set writes through that type's Serialize into the same array. The
 * conversions use the new object's own endianness setting, not this V32's.
 */
using System;
using System.Linq;

namespace RENMENO.Data.Odb.Types
{
    public class V32 : Bytes
    {
        /// <summary>
        /// This constant is separate from the private size field in Bytes and only supplies the
        /// width to the base constructor.
        /// </summary>
        private const int _size = 4;

        public V32():base(_size)
        { }      

        public S32 toS32
        {
            get {
                Int32 auxPos = 0;
                S32 aux = new S32();
                aux.Deserialize(this.Value, ref auxPos);
                return aux;
            }
        }

        /// <summary>
        /// SetS32, SetF32 and SetU32 overwrite Value in place from offset 0 and leave it holding
        /// that type's encoding.
        /// </summary>
        public void SetS32(S32 value)
        {
            int aux = 0;
            value.Serialize(this.Value, ref aux);
        }

        public F32 toF32
        {
            get
            {
                Int32 auxPos = 0;
                F32 aux = new F32();
                aux.Deserialize(this.Value, ref auxPos);
                return aux;
            }
        }

        public void SetF32(F32 value)
        {
            int aux = 0;
            value.Serialize(this.Value, ref aux);
        }

        public U32 toU32
        {
            get
            {
                Int32 auxPos = 0;
                U32 aux = new U32();
                aux.Deserialize(this.Value, ref auxPos);
                return aux;
            }
        }

        public void SetU32(U32 value)
        {
            int aux = 0;
            value.Serialize(this.Value, ref aux);
        }

        public override string ToString()
        {
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            s.Append("U:");
            s.Append(string.Format("{0}", this.toU32.Value));
            s.Append(" S:");
            s.Append(this.toS32.ToString());
            s.Append(" F:");
            s.Append(this.toF32.ToString());
            return s.ToString();
        }
   }
}
