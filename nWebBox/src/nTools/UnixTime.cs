/*
 * Converts in both directions between a DateTime and an unsigned count of seconds measured from
 * the Epoch field.
 */
using System;

namespace nTools
{
    /// <summary>
    /// Seconds since 1970-01-01 00:00, without any time zone shift.
    /// </summary>
    public class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static uint UnixTimeFromDateTime(DateTime dateTime)
        {
            // The DateTime Kind is not checked, and the cast drops the fractional part, so Epoch
            // plus 90.7 seconds gives 90.
            return (uint)(dateTime - Epoch).TotalSeconds;
        }

        public static DateTime DateTimeFromUnixTime(uint seconds)
        {
            return Epoch.AddSeconds(seconds);
        }
    }
}
