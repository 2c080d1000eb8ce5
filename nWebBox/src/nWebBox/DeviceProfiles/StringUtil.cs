/*
 * Fills a string that is still string.Empty from a parent value.
 */
namespace nWebBox.DeviceProfiles
{
    internal class StringUtil
    {
        public static void Inherit(ref string own, string parent)
        {
            if (own == string.Empty)
                own = parent;
        }
    }
}
