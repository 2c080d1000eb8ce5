/*
 * Holds fixed lookup data and two small checks for the RPC interface. ProcessDataAddresses maps
 * each process-data name to an OdbAddress built from one of the object type constants and a
 * numeric address. ProcessDataDescriptions maps the same fourteen names to translated text, so a
 * caller holding one name can fetch both where the value lives and how to label it.
 * ChannelsAreEqual compares a list of channel names with JsonChannel entries by position, and
 * OdbCanBeAccessed decides from a last-access time whether enough time has passed to touch the
 * object database again. Everything is static, so all callers share the same two dictionaries.
 */
using System;
using System.Collections.Generic;
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Globalization;
using RENMENO.Data.Xml.Transformation;

namespace RENMENO.Mlc.Interfaces.Rpc
{
    /// <summary>
    /// Static holder with no instance state; its dictionaries are built once during type
    /// initialization and then shared by every caller in the assembly.
    /// </summary>
    internal static class RpcUtils
    {
        /// <summary>
        /// Object type identifiers handed to OdbAddress as its first argument. The dictionaries
        /// below use InstantaneousStringGroupObject, InstantaneousValueObject and CounterObject
        /// directly, and derive two more identifiers by adding 2: InstantaneousValueObject + 2
        /// gives 20738 for "Riso" and CounterObject + 2 gives 21506 for "Netz-Ein". Those sums are
        /// cast back to ushort because adding two ushort values yields an int in C#, and the
        /// OdbAddress argument is a ushort.
        /// </summary>
        internal const ushort CounterObject = 21504;
        internal const ushort FiveMinuteValueObject = 20992;
        internal const ushort InstantaneousStringGroupObject = 21376;
        internal const ushort InstantaneousValueObject = 20736;
        internal const ushort ParameterObject = 22528;
        internal const ushort StatusObject = 20864;
        internal const ushort StringGroupObject = 21248;
        internal const ushort TagListObject = 23808;

        /// <summary>
        /// Returns true only when both arrays are non-null, have the same length and every a[i]
        /// equals b[i].meta at the same position. The match is order-sensitive and uses ordinal
        /// string equality: names {"x","y"} against metas "y","x" give false, while two empty
        /// arrays give true.
        /// </summary>
        internal static bool ChannelsAreEqual(string[] a, JsonChannel[] b)
        {
            // A null on either side counts as a mismatch, so even two null arrays compare as not
            // equal.
            if (a == null || b == null)
                return false;
            // A length difference ends the comparison at once, before any element is read.
            if (a.Length == b.Length)
            {
                // Walks a and b in step; both have the same length here, so b[i] stays within
                // range.
                for (int i = 0; i < a.Length; i++)
                {
                    // The first differing position returns false; case differences count, so "Pac"
                    // and "pac" do not match.
                    if (a[i] != b[i].meta)
                        return false;
                }
                // Reached only after every position matched, including the empty case where the
                // loop body never runs.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throttle check: returns true once strictly more than odbAccessTimeSpan has passed since
        /// lastAccess. Because it measures against DateTime.Now, lastAccess must be a local time; a
        /// UTC value would shift the result by the local offset.
        /// </summary>
        internal static bool OdbCanBeAccessed(DateTime lastAccess, TimeSpan odbAccessTimeSpan)
        {
            // A lastAccess in the future gives a negative elapsed span, which never exceeds a
            // non-negative limit, so access is refused until the clock catches up.
            TimeSpan elapsed = DateTime.Now.Subtract(lastAccess);
            // The comparison is strictly greater. With lastAccess at 10:00:00 and a 5 second span,
            // a call at exactly 10:00:05 returns false and one at 10:00:06 returns true. A zero
            // span lets through any call whose lastAccess lies in the past.
            if (elapsed.CompareTo(odbAccessTimeSpan) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Maps each process-data name to the address of its value in the object database, pairing
        /// one of the object type constants with a fixed numeric address. The dictionary uses the
        /// default case-sensitive comparer, so callers must use the names exactly, and an indexer
        /// lookup with any other name throws KeyNotFoundException. The field is a mutable static
        /// dictionary, so entries added or removed at run time are seen by every caller. Its
        /// fourteen keys match those of ProcessDataDescriptions one for one, and an entry added
        /// here needs a matching description there.
        /// </summary>
        internal static Dictionary<string, OdbAddress> ProcessDataAddresses = new Dictionary<string, OdbAddress>
                                                                                  {
                                                                                      {
                                                                                          "Ipv",
                                                                                          new OdbAddress(
                                                                                          InstantaneousStringGroupObject,
                                                                                          0x452100)
                                                                                          },
                                                                                      {
                                                                                          "Upv-Ist",
                                                                                          new OdbAddress(
                                                                                          InstantaneousStringGroupObject,
                                                                                          0x451F00)
                                                                                          },
                                                                                      {
                                                                                          "WindVel m/s",
                                                                                          new OdbAddress(
                                                                                          InstantaneousValueObject,
                                                                                          0x2F7A00)
                                                                                          },
                                                                                      {
                                                                                          "TmpAmb C",
                                                                                          new OdbAddress(
                                                                                          InstantaneousValueObject,
                                                                                          0x2F1E00)
                                                                                          },
                                                                                      {
                                                                                          "IntSolIrr",
                                                                                          new OdbAddress(
                                                                                          InstantaneousValueObject,
                                                                                          0x2F4B00)
                                                                                          },
                                                                                      {
                                                                                          "Fac",
                                                                                          new OdbAddress(
                                                                                          InstantaneousValueObject,
                                                                                          0x465700)
                                                                                          },
                                                                                      {
                                                                                          "Iac-Ist",
                                                                                          new OdbAddress(
                                                                                          InstantaneousValueObject,
                                                                                          0x664F00)
                                                                                          },
                                                                                      {
                                                                                          "Pac",
                                                                                          new OdbAddress(
                                                                                          InstantaneousValueObject,
                                                                                          0x263F00)
                                                                                          },
                                                                                      {
                                                                                          "Riso",
                                                                                          new OdbAddress(
                                                                                          (ushort) (InstantaneousValueObject + 2),
                                                                                          0x254F00)
                                                                                          },
                                                                                      {
                                                                                          "TmpMdul C",
                                                                                          new OdbAddress(
                                                                                          InstantaneousValueObject,
                                                                                          0x2F2000)
                                                                                          },
                                                                                      {
                                                                                          "h-On",
                                                                                          new OdbAddress(
                                                                                          CounterObject,
                                                                                          0x462F00)
                                                                                          },
                                                                                      {
                                                                                          "h-Total",
                                                                                          new OdbAddress(
                                                                                          CounterObject,
                                                                                          0x462E00)
                                                                                          },
                                                                                      {
                                                                                          "E-Total",
                                                                                          new OdbAddress(
                                                                                          CounterObject,
                                                                                          0x260100)
                                                                                          },
                                                                                      {
                                                                                          "Netz-Ein",
                                                                                          new OdbAddress((ushort) (CounterObject + 2),
                                                                                          0x666F00)
                                                                                          },
                                                                                  };

        /// <summary>
        /// Gives each process-data name its display text, looked up through
        /// ContentGenerator.TagListTranslation with a tag-list key. The Translate calls run only
        /// once, during type initialization, so the text reflects whichever translation is
        /// installed at that moment. ResourceManager's constructor is one place that installs it,
        /// and changing the translation later does not update these strings. The keys are the same
        /// fourteen names as in ProcessDataAddresses, so one name fetches both the address and its
        /// description.
        /// </summary>
        internal static Dictionary<string, string> ProcessDataDescriptions = new Dictionary<string, string>
                                                                                 {
                                                                                     {
                                                                                         "Ipv",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "DcMs.Amp")
                                                                                         },
                                                                                     {
                                                                                         "Upv-Ist",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "DcMs.Vol")
                                                                                         },
                                                                                     {
                                                                                         "WindVel m/s",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Env.HorWSpd")
                                                                                         },
                                                                                     {
                                                                                         "TmpAmb C",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Env.TmpVal")
                                                                                         },
                                                                                     {
                                                                                         "IntSolIrr",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Env.TotInsol")
                                                                                         },
                                                                                     {
                                                                                         "Fac",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "GridMs.Hz")
                                                                                         },
                                                                                     {
                                                                                         "Iac-Ist",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "GridMs.TotA")
                                                                                         },
                                                                                     {
                                                                                         "Pac",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "GridMs.TotW")
                                                                                         },
                                                                                     {
                                                                                         "Riso",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Isolation.LeakRis")
                                                                                         },
                                                                                     {
                                                                                         "TmpMdul C",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Mdul.TmpVal")
                                                                                         },
                                                                                     {
                                                                                         "h-On",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Metering.TotFeedTms")
                                                                                         },
                                                                                     {
                                                                                         "h-Total",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Metering.TotOpTms")
                                                                                         },
                                                                                     {
                                                                                         "E-Total",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Metering.TotWhOut")
                                                                                         },
                                                                                     {
                                                                                         "Netz-Ein",
                                                                                         ContentGenerator.TagListTranslation.Translate(
                                                                                         "Operation.GriSwCnt")
                                                                                         },
                                                                                 };
    }
}
