using System.Collections.Generic;
using RENMENO.Net.RemoteOdb2;

namespace RENMENO.Data.Odb.AccessLayer
{
    public class Device
    {
        public Device(DeviceAddress deviceAddress)
        {
            DeviceAddress = deviceAddress;
        }

        public DeviceAddress DeviceAddress { get; private set; }
    }

    /// <summary>
    /// The devices of the plant, read once from the ODB's device list; the first entry of the list
    /// is the logger itself and is left out.
    /// </summary>
    public static class DeviceTree
    {
        private static List<Device> _devices;

        public static List<Device> Devices
        {
            get
            {
                if (_devices == null)
                {
                    ushort[] susyIds;
                    uint[] serialNumbers;
                    var devices = new List<Device>();
                    ODB2.Instance.GetDeviceList(Session.SessionID, out susyIds, out serialNumbers);
                    for (int i = 1; i < susyIds.Length; i++)
                        devices.Add(new Device(new DeviceAddress(susyIds[i], serialNumbers[i])));
                    _devices = devices;
                }
                return _devices;
            }
        }

        public static void ClearCache()
        {
            _devices = null;
        }
    }
}
