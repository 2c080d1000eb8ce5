using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using nFileManager;
using nRenmenoData;

namespace nWebBox.Interfaces.ModBus
{
    /// <summary>
    /// The devices of the Modbus gateway, kept as ModbusPlantConfig.xml beside the plant file
    /// (\data on the flash disk). It is made from the devices the bus master found: a device
    /// already in it keeps its unit id and slot, a new one gets the lowest free unit id from 3 and
    /// the lowest free slot, and its profile file is named after its device type. RENMENO-NET does
    /// not report a SUSy id, so it is 0 unless set in the file.
    /// </summary>
    [XmlRoot("modbusplantconfig")]
    public class ModbusPlantConfig
    {
        /// <summary> The plant's configuration; the object stays the same, callers lock it. </summary>
        public static readonly ModbusPlantConfig modbusPlantConfig = new ModbusPlantConfig();

        private const Drive StoreDrive = Drive.FlashDisk;
        private const string StorePath = @"\data\";
        private const string StoreFile = "ModbusPlantConfig.xml";

        [XmlElement("device")]
        public Device[] Devices = new Device[0];

        public bool DeviceExists(string key, ref int index)
        {
            for (int i = 0; i < Devices.Length; i++)
            {
                if (Devices[i].key == key)
                {
                    index = i;
                    return true;
                }
            }
            return false;
        }

        public static bool ImportModbusPlantConfig()
        {
            byte[] data;
            if (!cFileManager.cFile.Exists(StoreDrive, StorePath, StoreFile) || cFileManager.cFile.Read(StoreDrive, StorePath, StoreFile, out data) < 0)
                return false;
            try
            {
                ModbusPlantConfig read = (ModbusPlantConfig)new XmlSerializer(typeof(ModbusPlantConfig)).Deserialize(new MemoryStream(data));
                lock (modbusPlantConfig)
                    modbusPlantConfig.Devices = read.Devices;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void ExportModbusPlantConfig()
        {
            MemoryStream ms = new MemoryStream();
            lock (modbusPlantConfig)
                new XmlSerializer(typeof(ModbusPlantConfig)).Serialize(ms, modbusPlantConfig);
            cFileManager.cFile.Write(StoreDrive, StorePath, StoreFile, ms.ToArray());
        }

        public static void CreateModbusPlantConfig(ref RenmenoData.cDevInfo[] devList)
        {
            lock (modbusPlantConfig)
            {
                List<Device> devices = new List<Device>();
                List<RenmenoData.cDevInfo> added = new List<RenmenoData.cDevInfo>();
                foreach (RenmenoData.cDevInfo di in devList)
                {
                    int index = -1;
                    if (modbusPlantConfig.DeviceExists(di.DevKey, ref index))
                        devices.Add(modbusPlantConfig.Devices[index]);
                    else
                        added.Add(di);
                }
                foreach (RenmenoData.cDevInfo di in added)
                {
                    Device device = new Device(di.DevKey, 0, di.uiDevSn, 0);
                    device.file = di.DevType + ".xml";
                    for (device.unitid = 3; devices.Exists(d => d.unitid == device.unitid); device.unitid++) ;
                    for (device.registeroffset = 0; devices.Exists(d => d.registeroffset == device.registeroffset); device.registeroffset++) ;
                    devices.Add(device);
                }
                modbusPlantConfig.Devices = devices.ToArray();
            }
            ExportModbusPlantConfig();
        }
    }
}
