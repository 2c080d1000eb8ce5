// Stand-in for OpenNETCF.Runtime.InteropServices.MarshalEx (native memory helpers): hands on to
// System.Runtime.InteropServices.Marshal.
using System;
using System.Runtime.InteropServices;

namespace OpenNETCF.Runtime.InteropServices
{
    public static class MarshalEx
    {
        public static IntPtr AllocHLocal(uint size) { return Marshal.AllocHGlobal((int)size); }
        public static void FreeHLocal(IntPtr ptr) { Marshal.FreeHGlobal(ptr); }
        public static void Copy(byte[] source, int startIndex, IntPtr destination, int length) { Marshal.Copy(source, startIndex, destination, length); }
        public static int ReadInt32(IntPtr ptr, int offset) { return Marshal.ReadInt32(ptr, offset); }
        public static uint ReadUInt32(IntPtr ptr, int offset) { return (uint)Marshal.ReadInt32(ptr, offset); }

        public static byte[] ReadByteArray(IntPtr ptr, int offset, int length)
        {
            byte[] data = new byte[length];
            Marshal.Copy(new IntPtr(ptr.ToInt64() + offset), data, 0, length);
            return data;
        }
    }
}
