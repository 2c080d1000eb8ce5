using System;
using System.Collections;

using static nRenmenoData.RenmenoData;
using nWbProtocolStack;

namespace nRenmenoData.Master
{
	/// <summary>
	/// Data managment
	/// </summary>
    public class DataBase
    {
        #region constants

        /// <summary>
        /// used to track online/offline status of a device
        /// </summary>
        private const int DEVICE_OFFLINETIME = 10; // minutes

        #endregion

        #region member variables

        /// <summary>
        /// Statistic information contain with other SUSy2.0 settings
        /// </summary>
        public cSettings Settings;

        /// <summary>
        /// Device type list
        /// </summary>
        public cDeviceTypes DevTypeList;
        /// <summary>
        /// Device list
        /// </summary>
        public cDeviceList DeviceList;
        #endregion

        public delegate void ListChanged();

        public DataBase()
        {
            DevTypeList = new cDeviceTypes();
            DeviceList = new cDeviceList();
            Settings = new cSettings();
        }

        #region Nested Type: cSettings

        /// <summary>
        /// Statistics used for communication
        /// </summary>
        public class cSettings
        {
            /// <summary>
            /// network address of the bus
            /// </summary>
            public byte bNetAdrBus;

            /// <summary>
            /// network address in the string
            /// </summary>
            public byte bNetAdrString;

            /// <summary>
            /// network address of the RENMENO device
            /// </summary>
            public byte bNetAdrMaster = 254;

            /// <summary>
            /// number of devices
            /// </summary>
            public byte bDevices;

            /// <summary>
            /// auto get session flag
            /// </summary>
            public bool boolAutoGetBin = false;

            public cSettings()
            {
            }

            private void NetAdrChanged()
            {
            }

            public byte NetAdrBus
            {
                get { return bNetAdrBus; }
                set
                {
                    bNetAdrBus = value;
                    NetAdrChanged();
                }
            }

            public byte NetAdrString
            {
                get { return bNetAdrString; }
                set
                {
                    bNetAdrString = value;
                    NetAdrChanged();
                }
            }

            public byte NetAdrMaster
            {
                get { return bNetAdrMaster; }
                set
                {
                    bNetAdrMaster = value;
                    NetAdrChanged();
                }
            }

            public byte Devices
            {
                get { return bDevices; }
                set { bDevices = value; }
            }

            public bool AutoGetBin
            {
                get { return boolAutoGetBin; }
                set { boolAutoGetBin = value; }
            }
        }

        #endregion

        #region Nested Type: cDeviceTypeInfo

        public class cDeviceTypeInfo
        {
            /// <summary>
            /// the name of the device type
            /// </summary>
            private string DeviceTypeName;

            /// <summary>
            /// array list of channel info
            /// </summary>
            private ArrayList alChList;

            /// <summary>
            /// name lookup table for channel info
            /// </summary>
            private Hashtable htChListNames;

            public cDeviceTypeInfo(string TypeName, cChInfo[] ChInfoList)
            {
                DeviceTypeName = TypeName;
                alChList = new ArrayList();
                htChListNames = new Hashtable();
                AddChannelList(ChInfoList);
            }

            public int ChannelCount
            {
                get { return alChList.Count; }
            }

            /// <summary>
            /// adds a channel to the collection object
            /// </summary>
            private bool AddChannel(cChInfo NewChInfo)
            {
                // Channel names are unique within a type; a duplicate name gives false and is not
                // stored.
                if (htChListNames.ContainsKey(NewChInfo.Name))
                {
                    return false;
                }
                else
                {
                    alChList.Add(NewChInfo);
                    // The name table stores each channel's position in the list, so both must only
                    // ever grow together.
                    htChListNames.Add(NewChInfo.Name, alChList.Count - 1);
                    return true;
                }
            }

            /// <summary>
            /// adds a list of channels to the collection object
            /// </summary>
            private bool AddChannelList(cChInfo[] NewChInfoList)
            {
                // Stops at the first duplicate name; the channels before it stay added and the
                // rest are dropped.
                foreach (cChInfo aChInfo in NewChInfoList)
                {
                    if (!AddChannel(aChInfo))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// gets a channel from the collection object
            /// </summary>
            /// <param name="ChName"></param>
            public bool GetChannel(string ChName, ref cChInfo ChInfo)
            {
                if (!htChListNames.ContainsKey(ChName))
                {
                    return false;
                }
                else
                {
                    int idx = (Int32) htChListNames[ChName];
                    ChInfo = (cChInfo) alChList[idx];
                    return true;
                }
            }

            /// <summary>
            /// gets a channel from the collection object
            /// </summary>
            /// <param name="idx"></param>
            public bool GetChannel(int idx, ref cChInfo ChInfo)
            {
                // Both sides are evaluated here since the non-short-circuit operator is used; that
                // is harmless for int comparisons.
                if ((idx < 0) | (idx >= alChList.Count))
                {
                    return false;
                }
                else
                {
                    ChInfo = (cChInfo) alChList[idx];
                    return true;
                }
            }

            /// <summary>
            /// gets all channel from the collection object
            /// </summary>
            public bool GetChannelList(out cChInfo[] aChInfos)
            {
                // An empty type still yields an empty array; false only signals that it has no
                // channels.
                aChInfos = (cChInfo[]) alChList.ToArray(typeof (cChInfo));
                if (aChInfos.Length == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        #endregion

        #region Nested Type: cDeviceTypes

        /// <summary>
        /// collection of device types supported
        /// </summary>
        public class cDeviceTypes
        {
            /// <summary>
            /// hash table for hold the device type
            /// </summary>
            private Hashtable htTypeList;

            /// <summary>
            /// update event for list changes
            /// </summary>
            public event ListChanged EvListChanged;

            public cDeviceTypes()
            {
                htTypeList = new Hashtable();
            }

            /// <summary>
            /// adds a device type to the collection object
            /// </summary>
            /// <param name="TypeName"></param>
            public bool AddDeviceType(string TypeName, RenmenoData.cChInfo[] ChInfoList)
            {
                lock (this)
                {
                    if (htTypeList.ContainsKey(TypeName))
                    {
                        return false;
                    }
                    else
                    {
                        // The change event runs inside the lock, so handlers run with the list
                        // locked.
                        htTypeList.Add(TypeName, new cDeviceTypeInfo(TypeName, ChInfoList));
                        if ((EvListChanged != null))
                        {
                            EvListChanged();
                        }
                        return true;
                    }
                }
            }

            /// <summary>
            /// gets the channel list of a device type
            /// </summary>
            /// <param name="TypeName"></param>
            public bool GetDeviceType(string TypeName, out cChInfo[] ChInfoList)
            {
                lock (this)
                {
                    if (!htTypeList.ContainsKey(TypeName))
                    {
                        ChInfoList = null;
                        return false;
                    }
                    ((cDeviceTypeInfo) htTypeList[TypeName]).
                        GetChannelList(out ChInfoList);
                    return true;
                }
            }

            /// <summary>
            /// gets a cInfo
            /// </summary>
            /// <param name="TypeName"></param>
            public bool GetChannelInfo(string TypeName, string ChName, out cChInfo ChInfo)
            {
                lock (this)
                {
                    // The out value is always set, even when the type is unknown.
                    ChInfo = new cChInfo();
                    if (!htTypeList.ContainsKey(TypeName))
                    {
                        return false;
                    }
                    return ((cDeviceTypeInfo) htTypeList[TypeName]).GetChannel(ChName, ref ChInfo);
                }
            }

            /// <summary>
            /// lists of device type names
            /// </summary>
            public string[] TypeNames
            {
                get
                {
                    lock (this)
                    {
                        string[] TypeNames = new string[htTypeList.Count];
                        htTypeList.Keys.CopyTo(TypeNames, 0);
                        return TypeNames;
                    }
                }
            }

            /// <summary>
            /// check if device type exists
            /// </summary>
            /// <param name="TypeName"></param>
            public bool Contains(string TypeName)
            {
                lock (this)
                {
                    return htTypeList.ContainsKey(TypeName);
                }
            }

            /// <summary>
            /// Clears the list
            /// </summary>
            public void Clear()
            {
                lock (this)
                {
                    htTypeList.Clear();
                    if ((EvListChanged != null))
                    {
                        EvListChanged();
                    }
                }
            }
        }

        #endregion

        #region Nested Type: cDeviceItem

        /// <summary>
        /// device item used for collecting devices along with
        /// status information about the Access
        /// </summary>
        public class cDeviceItem
        {
            /// <summary>
            /// device info
            /// </summary>
            private cDevInfo _DevInfo;

            /// <summary>
            /// last time the device responded with a success
            /// </summary>
            private DateTime _LastAccess;

            private DateTime _ParameterTime;

            private DateTime _SpotTime;

            private DateTime _TestTime;

            private bool _IsOnline = false;

            /// <param name="DevInfo">device info</param>
            public cDeviceItem(cDevInfo DevInfo)
            {
                // MinValue makes every poll time read as long overdue, so a new device is first
                // reported offline once its status is read.
                TestTime = DateTime.MinValue;
                SpotTime = DateTime.MinValue;
                ParameterTime = DateTime.MinValue;

                _DevInfo = DevInfo;
                _LastAccess = DateTime.MinValue;
            }

            public uint SerialNo
            {
                get { return _DevInfo.uiDevSn; }
            }

            public string DeviceType
            {
                get { return _DevInfo.DevType; }
            }

            public cDevInfo cDevInfo
            {
                get { return _DevInfo; }
            }

            /// <summary>
            /// is this device acceesable
            /// </summary>
            public bool IsAccessable
            {
                get
                {
                    // The online or offline message goes out only when the state flips, and it is
                    // judged from SpotTime, while the returned value is judged from the last
                    // successful access.
                    if (DateTime.Now > SpotTime.AddMinutes(DEVICE_OFFLINETIME))
                    {
                        if (_IsOnline)
                        {
                            Messages.UserMessage(msg.msgDEVICE_OFFLINE, DevKey);
                            _IsOnline = false;
                        }
                    }
                    else if (!_IsOnline)
                    {
                        Messages.UserMessage(msg.msgDEVICE_ONLINE, DevKey);
                        _IsOnline = true;
                    }
                    // True while the last success is at most DEVICE_OFFLINETIME minutes old; a
                    // device never reached stays at MinValue and reads false.
                    return !(DateTime.Now > (_LastAccess.AddMinutes(DEVICE_OFFLINETIME)));
                }
            }


            public bool IsAccessable4Bin
            {
                // Same test with a fixed two minute window.
                get { return !(DateTime.Now > (_LastAccess.AddMinutes(2))); }
            }


            /// <summary>
            /// updates the device sccess time
            /// </summary>
            public void UpdateAccessTime()
            {
                _LastAccess = DateTime.Now;
            }

            /// <summary>
            /// resets the device sccess time
            /// </summary>
            public void ResetAccessTime()
            {
                _LastAccess = DateTime.MinValue;
            }

            /// <summary>
            /// returns device key
            /// </summary>
            public string DevKey
            {
                // The key is type and serial number joined by a colon, for example type "WR" with
                // serial 123 gives "WR:123".
                get { return _DevInfo.DevType + ":" + _DevInfo.uiDevSn.ToString(); }
            }

            public void CommSucceeded()
            {
            }

            public void CommFailed()
            {
            }

            public DateTime ParameterTime
            {
                get { return _ParameterTime; }
                set { _ParameterTime = value; }
            }

            public DateTime SpotTime
            {
                get { return _SpotTime; }
                set { _SpotTime = value; }
            }

            public DateTime TestTime
            {
                get { return _TestTime; }
                set { _TestTime = value; }
            }
        }

        #endregion

        #region Nested Type: cDeviceList

        /// <summary>
        /// List of devices that are know, along with some status flags about the device
        /// </summary>
        public class cDeviceList
        {
            /// <summary>
            /// Hash table for hold the device list
            /// </summary>
            private Hashtable htDeviceList;

            /// <summary>
            /// update event for list changes
            /// </summary>
            public event ListChanged EvListChanged;

            /// <summary>
            /// time of the last update
            /// </summary>
            private DateTime TableTime = DateTime.MinValue;

            /// <summary>
            /// constructor
            /// </summary>
            public cDeviceList()
            {
                htDeviceList = new Hashtable();
            }

            /// <summary>
            /// try to find a network address assignment for the parent device
            /// </summary>
            /// <param name="DevInfo">child device info we want to know about</param>
            public void VerifyNetAdr(ref cDevInfo DevInfo)
            {
                // A child takes the bus and string part of its parent's address and keeps its own
                // device part; with no matching parent in the list the address stays as it is.
                if (DevInfo.HasParent)
                {
                    //get parents Devkey
                    foreach (cDevInfo ParentDevInfo in DeviceList)
                    {
                        if (ParentDevInfo.DevKey == DevInfo.ParentDevKey)
                        {
                            cNetAddress ParentAddr = new cNetAddress(ParentDevInfo.usNetAdr);
                            cNetAddress ChildAddr = new cNetAddress(DevInfo.usNetAdr);
                            ChildAddr.BusAndString = ParentAddr.BusAndString;
                            DevInfo.usNetAdr = ChildAddr.Address;
                            break;
                        }
                    }
                }
                else if (DevInfo.HasChildren)
                {
                    cNetAddress DevAddr = new cNetAddress(DevInfo.usNetAdr);
                    // Bus and string value 0 is never handed to a device with children; the search
                    // starts at 1.
                    if (DevAddr.BusAndString == 0)
                    {
                        DevAddr.BusAndString = 1;
                    }
                    cDevInfo[] CheckDevInfos = DeviceList;
                    // get a BusAndString address that is NOT being used by any other
                    // device which has children; recheck the list after each change
                    int i = 0;
                    // A device with children needs its own bus and string value; every clash adds
                    // one and rescans the whole list, so 1 and 2 taken gives 3.
                    while (i < CheckDevInfos.Length)
                    {
                        // exclude the device itself
                        if (CheckDevInfos[i].HasChildren && (CheckDevInfos[i].DevKey != DevInfo.DevKey))
                        {
                            cNetAddress CheckAddr = new cNetAddress(CheckDevInfos[i].usNetAdr);
                            if (CheckAddr.BusAndString == DevAddr.BusAndString)
                            {
                                DevAddr.BusAndString += 1;
                                i = 0;
                                continue;
                            }
                        }
                        i++;
                    }
                    // get a device number that is NOT being used by any device
                    // which has this device as a parent; recheck the list after each change
                    i = 0;
                    // Children of this device must not share its device number; a clash adds one
                    // and rescans the list.
                    while (i < CheckDevInfos.Length)
                    {
                        if (CheckDevInfos[i].HasParent && (CheckDevInfos[i].ParentDevKey == DevInfo.DevKey))
                        {
                            cNetAddress CheckAddr = new cNetAddress(CheckDevInfos[i].usNetAdr);
                            if (CheckAddr.Device == DevAddr.Device)
                            {
                                DevAddr.Device += 1;
                                i = 0;
                                continue;
                            }
                        }
                        i++;
                    }
                    DevInfo.usNetAdr = DevAddr.Address;
                }
                else
                {
                    cNetAddress DevAddr = new cNetAddress(DevInfo.usNetAdr);

                    // Device numbers 0 and 200 and above are out of range here, so the search
                    // starts again from 1.
                    if ((DevAddr.Device == 0) | (DevAddr.Device >= 200))
                    {
                        DevAddr.Device = 1;
                    }
                    // get an address that is NOT being used by any other device;
                    // recheck the list after each change
                    cDevInfo[] CheckDevInfos = DeviceList;
                    int i = 0;
                    // Every clash bumps the device number and restarts the scan from the start, so
                    // the result differs from all other devices' full addresses; if none is free
                    // this loop never ends.
                    while (i < CheckDevInfos.Length)
                    {
                        if ((CheckDevInfos[i].DevKey != DevInfo.DevKey) && (CheckDevInfos[i].usNetAdr == DevAddr.Address))
                        {
                            // Only the device part changes here; bus and string stay as they were
                            // on entry.
                            DevAddr.Device += 1;
                            i = 0;
                            // The device number wraps from 201 back to 1, so with a start of 199
                            // the tried numbers are 199, 200, then 1.
                            if (DevAddr.Device > 200)
                            {
                                DevAddr.Device = 1;
                            }
                            continue;
                        }
                        i++;
                    }
                    DevInfo.usNetAdr = DevAddr.Address;
                }
            }

            /// <summary>
            /// adds a device to the collection object
            /// </summary>
            /// <param name="DevInfo"></param>
            public bool AddDevice(cDevInfo DevInfo)
            {
                lock (this)
                {
                    cDevInfo NewDevInfo;

                    // Any stored device naming this key as its parent marks the new entry as
                    // having children before it is stored.
                    foreach (cDevInfo ChildDevInfo in DeviceList)
                    {
                        if (ChildDevInfo.ParentDevKey == DevInfo.DevKey)
                        {
                            DevInfo.HasChildren = true;
                            break;
                        }
                    }

                    // preserve certain things...
                    if (htDeviceList.ContainsKey(DevInfo.DevKey))
                    {
                        cDevInfo OldDevInfo = ((cDeviceItem) htDeviceList[DevInfo.DevKey]).cDevInfo;
                        if (DevInfo.ParentDevKey == string.Empty)
                        {
                            DevInfo.ParentDevKey = OldDevInfo.ParentDevKey;
                            DevInfo.CInfoType = OldDevInfo.CInfoType;
                        }
                        if (!DevInfo.GatewayFlag)
                        {
                            DevInfo.GatewayFlag = OldDevInfo.GatewayFlag;
                        }
                    }

                    // create and add new device item
                    cDeviceItem NewDevItem = new cDeviceItem(DevInfo);
                    // The indexer replaces any existing item, so a re-add also resets its access
                    // and poll times to MinValue.
                    htDeviceList[DevInfo.DevKey] = NewDevItem;

                    // update parents device info
                    if ((DevInfo.ParentDevKey != string.Empty) && Contains(DevInfo.ParentDevKey))
                    {
                        NewDevInfo = ((cDeviceItem) htDeviceList[DevInfo.ParentDevKey]).cDevInfo;
                        // A parent gets a fresh address only the first time it gains a child;
                        // after that its address is left alone.
                        if (!NewDevInfo.HasChildren)
                        {
                            NewDevInfo.HasChildren = true;
                            VerifyNetAdr(ref NewDevInfo);
                        }
                    }

                    // some change has hapenned to the table...
                    TableTime = DateTime.Now;

                    // event
                    if ((EvListChanged != null))
                    {
                        EvListChanged();
                    }
                    return true;
                }
            }


            public bool ChangeDevice(string DevKey, cDevInfo NewDevInfo)
            {
                lock (this)
                {
                    if (htDeviceList.Contains(DevKey))
                    {
                        // On a key change the old entry goes first and children are repointed to
                        // the new key, so AddDevice then finds them and sets HasChildren.
                        if (NewDevInfo.DevKey != DevKey)
                        {
                            htDeviceList.Remove(DevKey);
                            cDevInfo[] ChildDevInfos = DeviceList;
                            for (int i = 0; i < ChildDevInfos.Length; i++)
                            {
                                if (ChildDevInfos[i].ParentDevKey == DevKey)
                                {
                                    ChildDevInfos[i].ParentDevKey = NewDevInfo.DevKey;
                                }
                            }
                        }
                        // An unknown DevKey returns false and adds nothing.
                        return AddDevice(NewDevInfo);
                    }
                    return false;
                }
            }

            /// <summary>
            /// deletes a device from the collection object
            /// </summary>
            /// <param name="DevKey"></param>
            public bool DelDevice(string DevKey)
            {
                lock (this)
                {
                    if (htDeviceList.Contains(DevKey))
                    {
                        htDeviceList.Remove(DevKey);
                        // some change has happened to the table...
                        TableTime = DateTime.Now;
                        // event
                        if ((EvListChanged != null))
                        {
                            EvListChanged();
                        }

                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// gets a cInfo
            /// </summary>
            /// <param name="DevKey"></param>
            public bool GetDevice(string DevKey, out cDevInfo DevInfo)
            {
                lock (this)
                {
                    if (!htDeviceList.ContainsKey(DevKey))
                    {
                        // On a miss the caller gets a fresh empty cDevInfo rather than null.
                        DevInfo = new cDevInfo();
                        return false;
                    }
                    DevInfo = ((cDeviceItem) htDeviceList[DevKey]).cDevInfo;
                    return true;
                }
            }

            /// <summary>
            /// lists of device infos
            /// </summary>
            public cDevInfo[] DeviceList
            {
                get
                {
                    lock (this)
                    {
                        if (htDeviceList.Count == 0)
                        {
                            // Always returns a new array, empty rather than null, so callers may
                            // keep and walk it after the lock is released.
                            return new cDevInfo[0];
                        }
                        string[] DeviceKeys = new String[htDeviceList.Count];
                        htDeviceList.Keys.CopyTo(DeviceKeys, 0);
                        cDevInfo[] DevInfoArray = new cDevInfo[DeviceKeys.Length];
                        for (int i = 0; i < DeviceKeys.Length; i++)
                        {
                            DevInfoArray[i] = ((cDeviceItem) htDeviceList[DeviceKeys[i]]).cDevInfo;
                        }
                        return DevInfoArray;
                    }
                }
            }

            /// <summary>
            /// gets a device item
            /// </summary>
            /// <param name="DevKey"></param>
            public bool GetDeviceItem(string DevKey, ref cDeviceItem DevItem)
            {
                lock (this)
                {
                    if (!htDeviceList.ContainsKey(DevKey))
                    {
                        return false;
                    }
                    DevItem = (cDeviceItem) htDeviceList[DevKey];
                    return true;
                }
            }

            /// <summary>
            /// check if device exists
            /// </summary>
            /// <param name="DevKey"></param>
            public bool Contains(string DevKey)
            {
                lock (this)
                {
                    return htDeviceList.ContainsKey(DevKey);
                }
            }

            /// <summary>
            /// get the number of devices in the collection object
            /// </summary>
            public int DeviceCount
            {
                get
                {
                    lock (this)
                    {
                        return htDeviceList.Count;
                    }
                }
            }

            /// <summary>
            /// get the device keys in the collection object
            /// </summary>
            public string[] DeviceKeys
            {
                get
                {
                    lock (this)
                    {
                        string[] DeviceKeys = new String[htDeviceList.Count];
                        htDeviceList.Keys.CopyTo(DeviceKeys, 0);
                        return DeviceKeys;
                    }
                }
            }

            public DateTime TimeStamp
            {
                get { return TableTime; }
            }

            /// <summary>
            /// clears the list
            /// </summary>
            public void Clear()
            {
                lock (this)
                {
                    // Clearing does not update TableTime, unlike adds and deletes.
                    htDeviceList.Clear();
                    if ((EvListChanged != null))
                    {
                        EvListChanged();
                    }
                }
            }
        }

        #endregion
    }
}
