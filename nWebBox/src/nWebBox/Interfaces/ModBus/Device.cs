using System.Xml.Serialization;

namespace nWebBox.Interfaces.ModBus
{
    /// <summary>
    /// One device served by the Modbus gateway: its key in the plant, its Modbus profile file (in
    /// the profiles\modbus folder), SUSy id, serial number, unit id and its slot in the gateway's
    /// device list (registers 42109 + 4 * registeroffset).
    /// </summary>
    public class Device
    {
        [XmlAttribute] public string key;
        [XmlAttribute] public string file = string.Empty;
        [XmlAttribute] public ushort susyid;
        [XmlAttribute] public uint serial;
        [XmlAttribute] public byte unitid;
        [XmlAttribute] public ushort registeroffset;

        public Device()
        {
        }

        public Device(string key, ushort susyid, uint serial, byte unitid)
        {
            this.key = key;
            this.susyid = susyid;
            this.serial = serial;
            this.unitid = unitid;
        }

        /// <summary> For the serial number as the hardware reports it (decimal digits). </summary>
        public Device(string key, ushort susyid, string serial, byte unitid)
            : this(key, susyid, uint.Parse(serial), unitid)
        {
        }
    }
}
