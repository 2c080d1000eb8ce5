/*
 * Parses, prints, compares and packs four-part software versions, with the revision kept as an
 * SWRevision code.
 */
using System;

namespace nWbHardware.Configuration
{
    /// <summary>
    /// Software version "Major.Minor.Build.Revision", e.g. "1.50.0.F"; the revision may also be
    /// given as its number ("1.50.0.70", as in assembly versions). Missing parts count as 0; a
    /// version without revision is written without it.
    /// </summary>
    public class RENMENOVersion
    {
        public readonly int Major, Minor, Build;
        public readonly SWRevision Revision;

        public RENMENOVersion(int major, int minor, int build, SWRevision revision)
        {
            Major = major; Minor = minor; Build = build; Revision = revision;
        }

        /// <summary>
        /// System.Version reports a missing build or revision as -1; Math.Max turns both into 0.
        /// </summary>
        public RENMENOVersion(Version version) : this(version.Major, version.Minor, Math.Max(version.Build, 0), (SWRevision)Math.Max(version.Revision, 0)) { }

        public RENMENOVersion(string version)
        {
            // Split always yields at least one part, so parts[0] exists even for null or empty
            // input; a leading v, as in "v1.2", is dropped.
            string[] parts = (version ?? "").Trim().TrimStart('v', 'V').Split('.');
            int.TryParse(parts[0], out Major);
            if (parts.Length > 1) int.TryParse(parts[1], out Minor);
            if (parts.Length > 2) int.TryParse(parts[2], out Build);
            byte revision;
            if (parts.Length > 3 && parts[3].Length > 0)
                Revision = (SWRevision)(byte.TryParse(parts[3], out revision) ? revision : (byte)char.ToUpper(parts[3][0]));
        }

        /// <summary>
        /// Keeps only the last two decimal digits: 50 gives 0x50 and 123 gives 0x23.
        /// </summary>
        static byte Bcd(int value) { return (byte)(value / 10 % 10 << 4 | value % 10); }

        /// <summary>
        /// Major, minor and build as BCD bytes, then the revision letter: 1.50.0.F is 0x01500046.
        /// </summary>
        public uint ToBCD() { return (uint)(Bcd(Major) << 24 | Bcd(Minor) << 16 | Bcd(Build) << 8 | (byte)Revision); }

        /// <summary>
        /// Minor is padded to two digits: 1.5.0 prints as "1.05.0", and 1.50.0.F as "1.50.0.F".
        /// </summary>
        public override string ToString() { return String.Format("{0}.{1:00}.{2}", Major, Minor, Build) + (Revision != 0 ? "." + (char)Revision : ""); }

        int CompareTo(RENMENOVersion v)
        {
            // Compares field by field, so 1.9.0 is lower than 1.10.0.
            return Major != v.Major ? Major.CompareTo(v.Major) : Minor != v.Minor ? Minor.CompareTo(v.Minor) : Build != v.Build ? Build.CompareTo(v.Build) : Revision.CompareTo(v.Revision);
        }

        public override bool Equals(object other) { return other is RENMENOVersion && CompareTo((RENMENOVersion)other) == 0; }
        /// <summary>
        /// Versions that are equal under CompareTo have equal BCD forms, so equal objects get equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode() { return (int)ToBCD(); }
        public static bool operator ==(RENMENOVersion a, RENMENOVersion b) { return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b)); }
        public static bool operator !=(RENMENOVersion a, RENMENOVersion b) { return !(a == b); }
        public static bool operator <(RENMENOVersion a, RENMENOVersion b) { return a.CompareTo(b) < 0; }
        public static bool operator >(RENMENOVersion a, RENMENOVersion b) { return a.CompareTo(b) > 0; }
    }
}
