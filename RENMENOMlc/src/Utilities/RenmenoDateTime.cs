/*
 * Routes clock reads through one class and converts times to whole seconds since the Unix epoch.
 */
using System;

namespace RENMENO
{
    /// <summary>
    /// The plant's clock.
    /// </summary>
    public static class RenmenoDateTime
    {
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }

        public static DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }
    }

    public static class UnixTime
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static uint UnixTimeFromDateTime(DateTime dateTime)
        {
            // Converts to UTC first; the cast drops fractional seconds, so a time 1.9 s after the
            // epoch gives 1.
            return (uint)(dateTime.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
