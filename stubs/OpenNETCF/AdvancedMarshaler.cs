// Stand-in for OpenNETCF.Runtime.InteropServices.AdvancedMarshaler and CustomMarshalAsAttribute:
// lays the public fields of a class out as the byte image of a native structure, in declaration
// order: uint, int and byte little endian, strings as UTF-16 of SizeConst characters (cut or
// padded with NUL), nested marshalers inline.
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace OpenNETCF.Runtime.InteropServices
{
    [AttributeUsage(AttributeTargets.Field)]
    public class CustomMarshalAsAttribute : Attribute
    {
        public int SizeConst;
    }

    public abstract class AdvancedMarshaler
    {
        protected byte[] data;

        public byte[] ByteArray { get { return data; } }

        FieldInfo[] Fields() { return GetType().GetFields(BindingFlags.Instance | BindingFlags.Public); }

        static int Chars(FieldInfo field) { return ((CustomMarshalAsAttribute)Attribute.GetCustomAttribute(field, typeof(CustomMarshalAsAttribute))).SizeConst; }

        public int GetSize()
        {
            int size = 0;
            foreach (FieldInfo field in Fields()) {
                if (field.FieldType == typeof(string))
                    size += 2 * Chars(field);
                else if (field.FieldType == typeof(byte))
                    size += 1;
                else if (typeof(AdvancedMarshaler).IsAssignableFrom(field.FieldType))
                    size += ((AdvancedMarshaler)field.GetValue(this)).GetSize();
                else
                    size += 4;
            }
            return size;
        }

        public void Serialize()
        {
            if (data == null || data.Length < GetSize())
                data = new byte[GetSize()];
            BinaryWriter writer = new BinaryWriter(new MemoryStream(data));
            foreach (FieldInfo field in Fields()) {
                object value = field.GetValue(this);
                if (field.FieldType == typeof(string)) {
                    char[] text = new char[Chars(field)];
                    if (value != null)
                        ((string)value).CopyTo(0, text, 0, Math.Min(text.Length, ((string)value).Length));
                    writer.Write(Encoding.Unicode.GetBytes(text));
                }
                else if (value is AdvancedMarshaler) {
                    ((AdvancedMarshaler)value).Serialize();
                    writer.Write(((AdvancedMarshaler)value).data);
                }
                else if (value is byte)
                    writer.Write((byte)value);
                else if (value is int)
                    writer.Write((int)value);
                else
                    writer.Write((uint)value);
            }
        }

        public void Deserialize()
        {
            Read(new BinaryReader(new MemoryStream(data)));
        }

        public void ReadFromStream(BinaryReader reader)
        {
            data = reader.ReadBytes(GetSize());
            Deserialize();
        }

        void Read(BinaryReader reader)
        {
            foreach (FieldInfo field in Fields()) {
                if (field.FieldType == typeof(string))
                    field.SetValue(this, Encoding.Unicode.GetString(reader.ReadBytes(2 * Chars(field))).TrimEnd('\0'));
                else if (typeof(AdvancedMarshaler).IsAssignableFrom(field.FieldType)) {
                    AdvancedMarshaler inner = (AdvancedMarshaler)field.GetValue(this);
                    inner.data = reader.ReadBytes(inner.GetSize());
                    inner.Deserialize();
                }
                else if (field.FieldType == typeof(byte))
                    field.SetValue(this, reader.ReadByte());
                else if (field.FieldType == typeof(int))
                    field.SetValue(this, reader.ReadInt32());
                else
                    field.SetValue(this, reader.ReadUInt32());
            }
        }
    }
}
