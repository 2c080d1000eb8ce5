using System;
using System.Collections;
using nWbLogging;
using nWebBox.Configuration.TimeZone;
using nWebExchange;
using OpenNETCF.Win32;

namespace nWebBox.Configuration
{
    public class cTime
    {
        private static DateTime utc = new DateTime(0);

        public static string LocalTimezoneName
        {
            get
            {
                return cTimeZones.LocalTimeZone.DisplayName;
            }
        }

        // Publich Property: Set WebBox time
        public static DateTime LocalTime
        {
            get
            {
                return DateTime.Now;
            }
            set
            {
                DateTime nextUpdateTime = value;

                // When daylight saving is observed, the requested time is first adjusted with
                // CheckDaylightSaving before it is set.
                if (cWebExchange.ObserveDaylightSaving)
                {
                    nextUpdateTime = cTimeZones.CheckDaylightSaving(nextUpdateTime);
                }

                DateTime oldDateTime = DateTime.Now;

                DateTimeEx.SetLocalTime(nextUpdateTime);
                cEventLog.Service.Information("WebBox", "TIMEZONE", "TIME", evt.SetTime,
                    String.Format("Set Time from {0} to {1}", oldDateTime.ToString("s"), nextUpdateTime.ToString("s")));
            }
        }

        public static DateTime Utc
        {
            get { return utc; }
            set { utc = value; }

        }

        public static void SetLocalTimeFromUTC(DateTime dt)
        {
            // We make a Systemcall here but i see no else way. After this call the Localtime is changed.
            DateTime oldDateTime = DateTime.Now;
            // The logged target time is the UTC input, not the local time that was actually set.
            DateTimeEx.SetLocalTime(GetLocalTimeFromUTC(dt));
            cEventLog.Service.Information("WebBox", "TIMEZONE", "TIME", evt.SetTime,
                    String.Format("Set Time from {0} to {1}", oldDateTime.ToString("s"), dt.ToString("s")));
        }

        /// <summary>
        /// Convert UTC to local time (takes into account local timezone and daylight saving time). Throws exception if failed or timezone missing.
        /// </summary>
        /// <param name="dt">UTC date / time</param>
        /// <returns>Local date / time </returns>
        public static DateTime GetLocalTimeFromUTC(DateTime dt)
        {
            // Bias is in minutes, in the form "UTC = local + Bias", so it is subtracted here. For
            // example, a Bias of -60 with a DaylightBias of -60 in summer turns 10:00 UTC into
            // 12:00 local.
            if (cTimeZones.LocalTimeZone.ObservesDaylightTime && cTimeZones.IsDaylightSavingTime(dt))
            {
                dt = dt.AddMinutes(cTimeZones.LocalTimeZone.DaylightBias * -1);
            }

            dt = dt.AddMinutes(cTimeZones.LocalTimeZone.Bias * -1);

            return dt;
        }

        /// <summary>
        /// Convert local time to UTC (takes into account local timezone and daylight saving time). Throws exception if failed or timezone missing.
        /// </summary>
        /// <param name="dt">Local date / time</param>
        /// <returns>UTC date / time </returns>
        public static DateTime GetUTCFromLocalTime(DateTime dt)
        {
            // This is the inverse of GetLocalTimeFromUTC. The daylight check is applied to the
            // local value, so times near a switchover may not round-trip.
            if (cTimeZones.LocalTimeZone.ObservesDaylightTime && cTimeZones.IsDaylightSavingTime(dt))
            {
                dt = dt.AddMinutes(cTimeZones.LocalTimeZone.DaylightBias);
            }

            dt = dt.AddMinutes(cTimeZones.LocalTimeZone.Bias);

            return dt;
        }

        public static void CheckDaylightSavingChanged(DateTime dt, Hashtable execTimes)
        {
            // The tick count is taken before the early return, but the time is recorded only when
            // the check runs.
            int tc1 = System.Environment.TickCount;

            if (!cWebExchange.ObserveDaylightSaving)
            {
                return;
            }

            //Calculate the current Locale Time
            DateTime nextUpdateTime = cTimeZones.CheckDaylightSaving(dt);

            // Change the time if necessary
            if (nextUpdateTime != dt)
            {
                LocalTime = nextUpdateTime;
            }

            if (execTimes != null)
            {
                execTimes["CheckDaylightSavingChanged"] = Environment.TickCount - tc1;
            }
        }
    }
}
