/*
 * Parses a hardware revision into a letter and a number, and orders revisions by letter, then by
 * number: " b12 " becomes 'B' and 12 and prints as "B12".
 */
namespace nWbHardware.Configuration
{
    /// <summary>
    /// Hardware revision: a letter and a number ("A1", "B12"); ordered by letter, then number.
    /// </summary>
    public class HwVersion
    {
        readonly char letter;
        readonly int number;

        public HwVersion(string revision)
        {
            revision = (revision ?? "").Trim().ToUpper();
            letter = revision.Length > 0 ? revision[0] : ' ';
            // A missing or non-numeric remainder leaves number at 0, so "" gives ' ' and 0, and
            // "C" gives 'C' and 0.
            int.TryParse(revision.Substring(revision.Length > 0 ? 1 : 0), out number);
        }

        /// <summary>
        /// Letters compare by character code before numbers are looked at, so "A99" is lower than
        /// "B1".
        /// </summary>
        static int Compare(HwVersion a, HwVersion b) { return a.letter != b.letter ? a.letter - b.letter : a.number - b.number; }

        public override string ToString() { return letter.ToString() + number; }
        public static bool operator <(HwVersion a, HwVersion b) { return Compare(a, b) < 0; }
        public static bool operator >(HwVersion a, HwVersion b) { return Compare(a, b) > 0; }
    }
}
