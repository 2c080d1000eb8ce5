using System.Collections.Generic;
using System.Globalization;
using RENMENO.Data.Odb.Types;

namespace RENMENO.Data.Odb.AccessLayer
{
    /// <summary>
    /// Address of an ODB entry: object id and LRI. ToString gives the key that names the entry in
    /// form fields, e.g. "5800_00821E00", and the string constructor reads that key back.
    /// </summary>
    public class OdbAddress
    {
        public OdbAddress(ushort objectId, uint lri)
        {
            ObjectId = new ObjectId { ID = objectId };
            LRI = new U32 { Value = lri };
        }

        public OdbAddress(string key)
            : this(ushort.Parse(key.Split('_')[0], NumberStyles.HexNumber), uint.Parse(key.Split('_')[1], NumberStyles.HexNumber))
        {
        }

        public ObjectId ObjectId { get; private set; }

        public U32 LRI { get; private set; }

        public override string ToString()
        {
            return string.Format("{0:X4}_{1:X8}", ObjectId.ID, LRI.Value);
        }
    }

    public class ObjectId
    {
        public ushort ID;
    }

    /// <summary>
    /// Address of a device: SUSy id and serial number. The key "0:0:p" names the logger itself
    /// (0, 0); other devices are "ssss:nnnnnnnn" in hex, as the RPC interface writes them.
    /// </summary>
    public class DeviceAddress
    {
        public DeviceAddress(ushort susyId, uint serialNumber)
        {
            SusyId = susyId;
            SerialNumber = serialNumber;
        }

        public DeviceAddress(string deviceKey)
            : this(ushort.Parse(deviceKey.Split(':')[0], NumberStyles.HexNumber), uint.Parse(deviceKey.Split(':')[1], NumberStyles.HexNumber))
        {
        }

        public ushort SusyId { get; private set; }

        public uint SerialNumber { get; private set; }

        public override string ToString()
        {
            return SusyId == 0 && SerialNumber == 0 ? "0:0:p" : string.Format("{0:x4}:{1:x8}", SusyId, SerialNumber);
        }
    }

    /// <summary>
    /// Records of one object from the LRI First to Last (both included).
    /// </summary>
    public class OdbAddressRange
    {
        public OdbAddressRange(ushort objectId, uint first, uint last)
        {
            ObjectId = objectId;
            First = first;
            Last = last;
        }

        public ushort ObjectId { get; private set; }

        public uint First { get; private set; }

        public uint Last { get; private set; }
    }

    /// <summary>
    /// The ranges one request reads. The ODB is read with the full right, so a range added for all
    /// user levels is simply read.
    /// </summary>
    public class OdbAddressRangeCollection : List<OdbAddressRange>
    {
        public OdbAddressRangeCollection(UserLevel userLevel, ObjectGroup objectGroup)
        {
        }

        public void AddAtAllUserLevels(OdbAddressRange range)
        {
            Add(range);
        }
    }

    /// <summary>
    /// Levels of the web login; each has its own password parameter in the logger.
    /// </summary>
    public enum UserLevel
    {
        Guest,
        Ist,
        Service
    }

    public enum LoginType
    {
        Web,
        Grid
    }

    public enum ObjectGroup
    {
        Inverter
    }

    public enum SubValueType
    {
        Value,
        Status
    }
}
