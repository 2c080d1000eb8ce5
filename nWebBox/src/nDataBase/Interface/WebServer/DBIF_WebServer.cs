using System;
using System.Data;
using System.Collections;
using nSecurity;
using nDataBase.Interface.WebServer;
using nWebExchange;

namespace nDataBase.Interface.WebServer
{
    public class DBIF_WebServer
    {

        #region some public read methods
        public static string[] DeviceKeys()
        {
            return cDataBase.DeviceKeys();
        }

        /// <summary>
        /// AccessFlags holds read/write pairs per level: index 0/1 for user, 2/3 for installer, 4/5
        /// for service. The string needs at least six characters for the service checks. DEVELOPER
        /// may always read; any other level never may.
        /// </summary>
        public static bool HasChannelReadAccess(AccessLevels AccessLevel, string AccessFlags)
        {
            switch (AccessLevel)
            {
                case AccessLevels.USER: return AccessFlags[0] == 'r';
                case AccessLevels.INSTALLER: return AccessFlags[2] == 'r';
                case AccessLevels.SERVICE: return AccessFlags[4] == 'r';
                case AccessLevels.DEVELOPER: return true;
                default: return false;
            }
        }

        public static bool HasChannelWriteAccess(AccessLevels AccessLevel, string AccessFlags)
        {
            switch (AccessLevel)
            {
                case AccessLevels.USER: return AccessFlags[1] == 'w';
                case AccessLevels.INSTALLER: return AccessFlags[3] == 'w';
                case AccessLevels.SERVICE: return AccessFlags[5] == 'w';
                // Unlike reading, developer write access follows the service write flag.
                case AccessLevels.DEVELOPER: return AccessFlags[5] == 'w';

                default: return false;
            }
        }





        private static bool IsBetween(DateTime TimeStamp, DateTime Min, DateTime Max)
        {
            // Both bounds are inclusive; a stamp equal to Min or Max counts as between.
            if ((TimeStamp < Min | TimeStamp > Max))
                return false;
            return true;
        }

        #endregion

        #region some public read methods

        /// <summary>
        /// Check for availibility of spot data for specific device. These spot-data, 
        /// especially the AC-, DC- and plant-power, are necessary for the dashboard (cDashboard.cs)
        /// They are written to the database by portal function.cs after contact with power inverter.
        /// or deleted if the device is "OFFLINE"
        /// </summary>
        /// <param name="DevKey">device key</param>
        /// <param name="DataTime">Returns time of last spot datas</param>
        /// <returns>true or false</returns>
        public static bool HasSpotValues(string DevKey, ref DateTime DataTime)
        {
            bool stat = cDataBase.HasSpotValues(DevKey, ref DataTime);
            // Spot values count only while the device is online. Otherwise DataTime is reset to
            // MinValue, so a caller never gets the time of stale data.
            if (stat & cDataBase.IsDeviceOnline(DevKey)) return true;
            DataTime = DateTime.MinValue;
            return false;
        }

        public static bool HasTestValues(string DevKey, ref DateTime DataTime)
        {
            return cDataBase.HasTestValues(DevKey, ref DataTime);
        }
        public static bool HasParameterValues(string DevKey, ref DateTime DataTime)
        {
            return cDataBase.HasParameterValues(DevKey, ref DataTime);
        }


        /// <summary>
        /// Returns the names of channels of the given data type that the level may read, in the
        /// order GetChannels yields them.
        /// </summary>
        public static string[] ChannelNames(string DevKey, DatType datType, AccessLevels accLevel)
        {
            ArrayList alChName = new ArrayList();
            cDataBase.GetChannels(DevKey, ref alChName);

            ArrayList alNames = new ArrayList();

            foreach (DevicesDB.ChannelItem item in alChName)
            {
                if (item.DatType == datType && HasChannelReadAccess(accLevel, item.Access))
                    alNames.Add(item.Name);
            }
           return (string[])alNames.ToArray(typeof(string));
        }

        #endregion

        #region Some special normed read methods

        public static DevicesDB.ChannelItem GetChannelItem(string DevKey, string ChName)
        {
            DevicesDB.ChannelItem chItem = new DevicesDB.ChannelItem();
            
            // An unknown channel throws ApplicationException instead of returning an empty item.
            if (!cDataBase.GetChannelItem(DevKey, ChName, ref chItem))
                throw new System.ApplicationException("unknown Channel: " + DevKey + ":" + ChName);
            return chItem;
          
        }

        public static NormedItem[] GetNormedItems(string DevKey, string[] ChNames, AccessLevels accLevel)
        {
            ArrayList alNormItem = new ArrayList();
            // Reused for every name; GetChannelItem refills it by ref. Names that are unknown or
            // unreadable are skipped, so the result can be shorter than ChNames.
            DevicesDB.ChannelItem chItem = new DevicesDB.ChannelItem();
            NormedItem nItem;
            string textVal;
            decimal numericVal;
            string[] stati;
            int index;
            decimal dateTimevalue;
            DateTime dt,dt2;

            foreach (string chName in ChNames)
            {
                if (cDataBase.GetChannelItem(DevKey, chName, ref chItem) && HasChannelReadAccess(accLevel, chItem.Access))
                {
                    nItem = new NormedItem();

                    nItem.Name = chName;
                    nItem.Unit = chItem.Unit;

                    // For an offline device the item still carries Name and Unit, but Value stays
                    // null, so HasValue is false.
                    if (cDataBase.IsDeviceOnline(DevKey))
                    {
                        if (chItem.ValType == ValType.TEXT)
                        {
                            nItem.ValueType = NormedItem.DatType.TEXT;
                            textVal = string.Empty;
                            if (cDataBase.GetValue(chItem.DatType, DevKey, chItem.Name, ref textVal))
                                nItem.Value = textVal;
                        }
                        else if (chItem.Stati.Length > 0)
                        {
                            nItem.ValueType = NormedItem.DatType.ENUM;
                            numericVal = 0;
                            if (cDataBase.GetValue(chItem.DatType, DevKey, chItem.Name, ref numericVal))
                            {
                                // Stati is a '|' separated list indexed by the stored number. For
                                // example, "Off|On" with value 1 gives "On", and value 2 gives
                                // "???".
                                stati = chItem.Stati.Split('|');
                                // The cast truncates toward zero, so 1.7 selects index 1.
                                index = (int)numericVal;
                                if ((index + 1) <= stati.Length)
                                    nItem.Value = stati[index];
                                else
                                    nItem.Value = "???";
                            }
                        }
                        else
                        {
                            nItem.ValueType = NormedItem.DatType.NUMERIC;
                            dateTimevalue = 0;
                            if (cDataBase.GetValue(chItem.DatType, DevKey, chItem.Name, ref dateTimevalue))
                                nItem.Value = dateTimevalue;

                            switch (chItem.Unit)
                            {
                                case "UTC":
                                case "LOC":
                                    nItem.ValueType = NormedItem.DatType.DATETIME;
                                    // The value is seconds since 1970-01-01; for example, 86400
                                    // gives 1970-01-02 00:00. "UTC" and "LOC" both get this
                                    // conversion with no time zone shift.
                                    dt = new DateTime(1970, 1, 1);
                                    dt = dt.AddSeconds((double)dateTimevalue);
                                    nItem.Value = dt;
                                    break;

                                case "UTC2LOC":

                                    nItem.ValueType = NormedItem.DatType.DATETIME;
                                    dt2 = new DateTime(1970, 1, 1);
                                    dt2 = dt2.AddSeconds((double)dateTimevalue);
                                    // Converted to local time and reported as "LOC" from here on.
                                    nItem.Value = nWebBox.Configuration.cTime.GetLocalTimeFromUTC(dt2);
                                    nItem.Unit = "LOC";
                                    break;

                            }
                        }
                    }


                    // Also runs for offline devices, so callers never see the unit "UTC2LOC".
                    switch (chItem.Unit)
                    {
                        case "UTC2LOC":
                            nItem.Unit = "LOC";
                            break;

                    }


                    alNormItem.Add(nItem);
                }
            }
            return (NormedItem[])alNormItem.ToArray(typeof(NormedItem));
        }


        /// <summary>
        /// Returns special datas for "virtual" channels like "TodayYield", etc. Those are hidden from user.
        /// </summary>
        /// <param name="profile"></param>
        /// <param name="DevKey"></param>
        /// <param name="NChName"></param>
        /// <param name="alNormItem"></param>
        /// <returns></returns>
        private static bool NormedCalculatedChannel(nWebBox.DeviceProfiles.DeviceProfile profile, string DevKey, string NChName, ref ArrayList alNormItem)
        {
            NormedItem nItem = new NormedItem();
            // For the WebBox profile itself the figures are plant-wide. For other devices only the
            // energy values exist, so their EnergyOutput falls through to the alias lookup.
            if (nWebBox.DeviceProfiles.ProfileManager.WebBox.Equals(profile))
            {
                if (NChName == profile.VirtualChannel.EnergyOutput)
                {
                    nItem.Name = NChName;
                    nItem.Unit = "W";
                    nItem.Value = cDataBase.PlantPower;
                    nItem.ValueType = NormedItem.DatType.NUMERIC;
                    alNormItem.Add(nItem);
                    return true;
                }

                if (NChName == profile.VirtualChannel.EnergyToday)
                {
                    nItem.Name = NChName;
                    nItem.Unit = "kWh";
                    nItem.Value = cDataBase.PlantEnergyToday;
                    nItem.ValueType = NormedItem.DatType.NUMERIC;
                    alNormItem.Add(nItem);
                    return true;
                }

                if (NChName == profile.VirtualChannel.EnergyTotal)
                {
                    nItem.Name = NChName;
                    nItem.Unit = "kWh";
                    nItem.Value = cDataBase.PlantEnergyTotal;
                    nItem.ValueType = NormedItem.DatType.NUMERIC;
                    alNormItem.Add(nItem);
                    return true;
                }
            }
            else
            {
                if (NChName == profile.VirtualChannel.EnergyToday)
                {
                    nItem.Name = NChName;
                    nItem.Unit = "kWh";
                    nItem.Value = new cDataBase.cDeviceInfo(DevKey).EnergyToday;
                    nItem.ValueType = NormedItem.DatType.NUMERIC;
                    alNormItem.Add(nItem);
                    return true;
                }

                if (NChName == profile.VirtualChannel.EnergyTotal)
                {
                    nItem.Name = NChName;
                    nItem.Unit = "kWh";
                    nItem.Value = new cDataBase.cDeviceInfo(DevKey).EnergyTotal;
                    nItem.ValueType = NormedItem.DatType.NUMERIC;
                    alNormItem.Add(nItem);
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        /// Uses the current session's access level. Each normed name is resolved through its
        /// aliases, and the first readable alias is kept under the normed name. Names with no
        /// readable alias are left out, so the result can be shorter than NChNames.
        /// </summary>
        public static NormedItem[] GetNormedItems(string DevKey, string[] NChNames)
        {
            ArrayList alNormItem = new ArrayList();
            nWebBox.DeviceProfiles.DeviceProfile profile = nWebBox.DeviceProfiles.ProfileManager.GetProfile(DevKey);
            string[] alChName;
            NormedItem[] nChannels;

            foreach (string NChName in NChNames)
            {
                if (!NormedCalculatedChannel(profile, DevKey, NChName, ref alNormItem))
                {
                    alChName = profile.GetChannelAliases(NChName);
                    nChannels = GetNormedItems(DevKey, alChName, nWebExchange.cWebExchange.AccessLevel);

                    if (nChannels.Length > 0)
                    {
                        //allways work with normed names
                        nChannels[0].Name = NChName.ToString();
                        alNormItem.Add(nChannels[0]);
                    }
                }
            }

            return (NormedItem[])alNormItem.ToArray(typeof(NormedItem));
        }
        #endregion

    }


    #region NormedItem
    public class NormedItem
    {
        public enum DatType { TEXT, ENUM, NUMERIC, DATETIME }
        public string Name;
        public string Unit;
        public DatType ValueType;
        public object Value;
        public bool HasValue
        {
            get
            {
                // False when no value was stored, for example when the device was offline or
                // GetValue failed.
                if (Value != null) return true;
                return false;
            }
        }
    }
    #endregion
}
