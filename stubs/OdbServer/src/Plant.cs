// Stands in for the object database of a plant (kept by the device's ODB2 server): a logger and two
// inverters. Each object holds records keyed by their LRI, the low 24 bits of the first dword. The
// logger's object id + 1 describes the LRIs of object id (LriType: 0 value, 1 counter, 2 text,
// 3 state; Desc1: scale factor); its object 0x5D00 is the tag list.
using System;
using System.Collections.Generic;
using System.Threading;
using RENMENO.Data.Odb.Types;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Net.OdbCom;

namespace OdbServer
{
    public class Plant
    {
        public static readonly ushort[] SusyIds = { 0x007D, 0x0080, 0x0080 };
        public static readonly uint[] SerialNumbers = { 150000001, 2000000001, 2000000002 };

        private readonly Dictionary<string, SortedDictionary<uint, OdbRecord>> _objects = new Dictionary<string, SortedDictionary<uint, OdbRecord>>();
        private readonly FormatC0S32[] _power = new FormatC0S32[3];
        private readonly FormatC2[] _dayYield = new FormatC2[3];
        private readonly FormatC2[] _totalYield = new FormatC2[3];
        private readonly double[] _energy = { 0, 1234000, 2345000 };
        private readonly double[] _energyToday = new double[3];

        public Plant()
        {
            Text(0, 0x5800, LriDef.NameplateLocation6800, "Plant logger");
            Text(0, 0x6800, LriDef.AcsPwdUsr6800, "0000");
            Text(0, 0x6802, LriDef.AcsPwdIstl6802, "1111");
            Text(0, 0x6804, LriDef.AcsPwdSvc6804, "2222");
            State(0, 0x5180, LriDef.OperationHealth6180, 307, 35, 455);
            Tag(307, "Ok");
            Tag(35, "Alm");
            Tag(455, "Wrn");
            Value(0, 0x5100, LriDef.EnvTotInsol6100, 1).Avg.Value = 650;
            Value(0, 0x5100, LriDef.EnvTmpVal6100, 0.1f).Avg.Value = 214;
            for (int i = 0; i < 3; i++)
            {
                _power[i] = Value(i, 0x5100, LriDef.GridMsTotW6100, 1);
                _dayYield[i] = Counter(i, 0x5400, LriDef.MeteringDyWhOut6400, 1);
                _totalYield[i] = Counter(i, 0x5400, LriDef.MeteringTotWhOut6400, 1);
                if (i == 0)
                    continue;
                Text(i, 0x5800, LriDef.NameplateLocation6800, "Inverter " + i);
                Value(i, 0x5100, LriDef.GridMsHz6100, 0.01f).Avg.Value = 5000 - i;
                Value(i, 0x5380, LriDef.DcMsVol6380, 0.1f).Avg.Value = 3800 + i;
                Counter(i, 0x5400, LriDef.MeteringTotOpTms6400, 1).Sum.Value = 36000000u * (uint)i;
            }
            Update();
        }

        /// <summary>
        /// Once a second the inverters' power moves and their yields grow; the logger sums them.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                Thread.Sleep(1000);
                lock (this)
                {
                    for (int i = 1; i < 3; i++)
                    {
                        _energy[i] += _power[i].Avg.Value / 3600.0;
                        _energyToday[i] += _power[i].Avg.Value / 3600.0;
                    }
                    Update();
                }
            }
        }

        private void Update()
        {
            _energy[0] = _energy[1] + _energy[2];
            _energyToday[0] = _energyToday[1] + _energyToday[2];
            for (int i = 2; i >= 0; i--)
            {
                int power = i == 0 ? _power[1].Avg.Value + _power[2].Avg.Value : 1000 * i + 10 * DateTime.Now.Second;
                _power[i].Min.Value = _power[i].Max.Value = _power[i].Sum.Value = _power[i].Avg.Value = power;
                _power[i].Weight.Value = 1;
                _totalYield[i].Sum.Value = (ulong)_energy[i];
                _dayYield[i].Sum.Value = (ulong)_energyToday[i];
            }
        }

        public short Read(ushort susyId, uint serialNumber, ushort objectId, uint first, uint last, uint offsetFirst, uint offsetLast,
                          out byte[] data, out uint recordSize)
        {
            var result = new List<byte>();
            data = new byte[0];
            recordSize = 0;
            SortedDictionary<uint, OdbRecord> records;
            short error = Find(susyId, serialNumber, objectId, out records);
            if (error != 0)
                return error;
            lock (this)
            {
                foreach (KeyValuePair<uint, OdbRecord> record in records)
                {
                    if (record.Key < first || record.Key > last)
                        continue;
                    var bytes = new byte[record.Value.Size()];
                    int pos = 0;
                    record.Value.Serialize(bytes, ref pos);
                    uint end = Math.Min(offsetLast, (uint)bytes.Length / 4 - 1);
                    if (offsetFirst > end)
                        return (short)ErrorCodes.odb_ERR_REC_OFFSET;
                    recordSize = end - offsetFirst + 1;
                    result.AddRange(new ArraySegment<byte>(bytes, (int)offsetFirst * 4, (int)recordSize * 4));
                }
            }
            data = result.ToArray();
            return (short)(data.Length > 0 ? ErrorCodes.odb_OK : ErrorCodes.odb_ERR_REC_UNKNOWN);
        }

        /// <summary>
        /// Writes whole records, the records of the range in order from the data.
        /// </summary>
        public short Write(ushort susyId, uint serialNumber, ushort objectId, uint first, uint last, uint offsetFirst, uint offsetLast, byte[] data)
        {
            SortedDictionary<uint, OdbRecord> records;
            short error = Find(susyId, serialNumber, objectId, out records);
            if (error != 0)
                return error;
            if (offsetFirst != 0 || offsetLast != uint.MaxValue)
                return (short)ErrorCodes.odb_ERR_REC_OFFSET;
            int pos = 0;
            lock (this)
            {
                foreach (KeyValuePair<uint, OdbRecord> record in records)
                {
                    if (record.Key < first || record.Key > last)
                        continue;
                    if (pos + record.Value.Size() > data.Length)
                        return (short)ErrorCodes.odb_ERR_DAT_SIZE;
                    record.Value.Deserialize(data, ref pos);
                }
            }
            return (short)(pos > 0 ? ErrorCodes.odb_OK : ErrorCodes.odb_ERR_REC_UNKNOWN);
        }

        /// <summary>
        /// Device (0, 0) is the logger.
        /// </summary>
        private short Find(ushort susyId, uint serialNumber, ushort objectId, out SortedDictionary<uint, OdbRecord> records)
        {
            records = null;
            int device = susyId == 0 && serialNumber == 0 ? 0 : Array.IndexOf(SerialNumbers, serialNumber);
            if (device < 0 || SusyIds[device] != susyId && susyId != 0)
                return (short)ErrorCodes.odb_ERR_DEV_UNKNOWN;
            return (short)(_objects.TryGetValue(device + ":" + objectId, out records) ? ErrorCodes.odb_OK : ErrorCodes.odb_ERR_OBJ_UNKNOWN);
        }

        private void Put(int device, ushort objectId, uint lri, OdbRecord record, byte lriType, float scale)
        {
            string key = device + ":" + objectId;
            if (!_objects.ContainsKey(key))
                _objects[key] = new SortedDictionary<uint, OdbRecord>();
            _objects[key][lri] = record;
            if (lriType == 0xFF)
                return;
            var description = new FormatDesc();
            description.LRI.Value = lri;
            description.LriType.Value = lriType;
            description.Desc1.SetF32(new F32 { Value = scale });
            Put(0, (ushort)(objectId + 1), lri, description, 0xFF, 0);
        }

        private FormatC0S32 Value(int device, ushort objectId, uint lri, float scale)
        {
            var record = new FormatC0S32();
            record.LRI.Value = lri;
            Put(device, objectId, lri, record, 0, scale);
            return record;
        }

        private FormatC2 Counter(int device, ushort objectId, uint lri, float scale)
        {
            var record = new FormatC2();
            record.LRI.Value = lri;
            Put(device, objectId, lri, record, 1, scale);
            return record;
        }

        private void Text(int device, ushort objectId, uint lri, string text)
        {
            var record = new FormatC1Str();
            record.LRI.Value = lri;
            record.STR32.Value = text;
            Put(device, objectId, lri, record, 2, 1);
        }

        /// <summary>
        /// A state with its possible tags; the first is set.
        /// </summary>
        private void State(int device, ushort objectId, uint lri, params uint[] tags)
        {
            var record = new FormatC1State();
            record.LRI.Value = lri;
            for (int i = 0; i < tags.Length; i++)
                record.Tags[i].Tag.Value = tags[i];
            record.Tags[0].TagCnt.Value = 1;
            Put(device, objectId, lri, record, 3, 1);
        }

        private void Tag(uint index, string name)
        {
            var record = new Format46();
            record.TagIndex.Value = index;
            record.TagName.Value = name;
            Put(0, 0x5D00, index, record, 0xFF, 0);
        }
    }
}
