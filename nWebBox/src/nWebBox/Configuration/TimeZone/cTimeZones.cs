using System;
using nWebBox.Config;

namespace nWebBox.Configuration.TimeZone
{
    /// <summary>
    /// One time zone of the list, over the framework's TimeZoneInfo. The biases are in minutes, in
    /// the form "UTC = local + Bias" (plus DaylightBias in summer), e.g. Bias -60 and DaylightBias
    /// -60 for Berlin.
    /// </summary>
    public class cTimeZoneInformationEx
    {
        internal readonly TimeZoneInfo Info;

        internal cTimeZoneInformationEx(TimeZoneInfo info)
        {
            Info = info;
        }

        /// <summary>
        /// The zone's number as the settings store it (NativeSettings_TimezoneKey): a 32-bit FNV-1a
        /// hash of the zone id, the same on every start.
        /// </summary>
        public string Key
        {
            get
            {
                uint hash = 2166136261;
                foreach (char c in Info.Id)
                    hash = (hash ^ c) * 16777619;
                return ((int)hash).ToString();
            }
        }

        public string DisplayName { get { return Info.DisplayName; } }

        public int Bias { get { return -(int)Info.BaseUtcOffset.TotalMinutes; } }

        public int DaylightBias
        {
            get
            {
                foreach (TimeZoneInfo.AdjustmentRule rule in Info.GetAdjustmentRules())
                    if (rule.DateStart <= DateTime.Today && DateTime.Today <= rule.DateEnd)
                        return -(int)rule.DaylightDelta.TotalMinutes;
                return 0;
            }
        }

        public bool ObservesDaylightTime { get { return Info.SupportsDaylightSavingTime; } }
    }

    /// <summary>
    /// The time zones the device offers and the one it runs in. Until a known key is set, the local
    /// zone is the one of the machine.
    /// </summary>
    public class cTimeZones
    {
        private static cTimeZoneInformationEx[] _available = new cTimeZoneInformationEx[0];
        private static cTimeZoneInformationEx _local = new cTimeZoneInformationEx(TimeZoneInfo.Local);

        public static cTimeZoneInformationEx LocalTimeZone { get { return _local; } }

        public static cTimeZoneInformationEx[] AvailableTimeZones { get { return _available; } }

        /// <summary>
        /// The display names are the framework's, whatever the language. The machine's zone (the
        /// default) is listed too where the framework's list lacks it (Etc/UTC under Mono).
        /// </summary>
        public static void LoadTimezones(string language)
        {
            System.Collections.Generic.List<TimeZoneInfo> zones = new System.Collections.Generic.List<TimeZoneInfo>(TimeZoneInfo.GetSystemTimeZones());
            if (!zones.Exists(zone => zone.Id == TimeZoneInfo.Local.Id))
                zones.Add(TimeZoneInfo.Local);
            cTimeZoneInformationEx[] available = new cTimeZoneInformationEx[zones.Count];
            for (int i = 0; i < zones.Count; i++)
                available[i] = new cTimeZoneInformationEx(zones[i]);
            _available = available;
        }

        private static cTimeZoneInformationEx Find(string key)
        {
            foreach (cTimeZoneInformationEx zone in _available)
                if (zone.Key == key)
                    return zone;
            return null;
        }

        /// <summary>
        /// An unknown key leaves the local zone as it is.
        /// </summary>
        public static void SetLocalTimezone(string key)
        {
            cTimeZoneInformationEx zone = Find(key);
            if (zone != null)
                _local = zone;
        }

        public static string GetNameFromKey(string key)
        {
            cTimeZoneInformationEx zone = Find(key);
            return zone == null ? string.Empty : zone.DisplayName;
        }

        public static bool IsDaylightSavingTime(DateTime dt)
        {
            return _local.Info.IsDaylightSavingTime(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified));
        }

        /// <summary>
        /// The clock runs in local time; NativeSettings_IsDaylightSavingTime says whether it holds
        /// summer time. Returns the clock time dt moved by the daylight bias when summer time
        /// began or ended since, and stores the new state.
        /// </summary>
        public static DateTime CheckDaylightSaving(DateTime dt)
        {
            bool summer = _local.ObservesDaylightTime && IsDaylightSavingTime(dt);
            if (summer == MainClass.Config.GetBool(CfgKey.NativeSettings_IsDaylightSavingTime))
                return dt;
            MainClass.Config.Set(CfgKey.NativeSettings_IsDaylightSavingTime, summer);
            MainClass.Config.StoreConfig();
            return dt.AddMinutes(summer ? -_local.DaylightBias : _local.DaylightBias);
        }
    }
}
