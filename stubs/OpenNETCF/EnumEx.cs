// Stand-in for OpenNETCF.EnumEx (enum helpers missing from the Compact Framework): hands on to System.Enum.
using System;
using System.Linq;

namespace OpenNETCF
{
    public static class EnumEx
    {
        public static string[] GetNames(Type enumType) { return Enum.GetNames(enumType); }
        public static Enum[] GetValues(Type enumType) { return Enum.GetValues(enumType).Cast<Enum>().ToArray(); }
        public static object Parse(Type enumType, string value) { return Enum.Parse(enumType, value); }
    }
}
