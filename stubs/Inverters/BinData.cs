// Stand-in for the bin data of the inverters (a device stand-in): what the inverters of Inverters.cs
// answer to the master's GET_BINFO, GET_BIN and SET_BIN over RENMENO-NET (014's RenmenoDataSlave
// answers none of them), read beside the slave on the same adapter as BroadcastUpdate.cs does.
//   GET_BINFO: 27 bytes per area: index, change counter, name (16 bytes), start, size, mode (0 read,
//     2 read and write). Area 1 "ErrLog", the error log: records of 22 bytes (number, external
//     number, time, state, group, user data, activation count, history id, event id). Area 2
//     "EvtLog", the event log: records of 16 bytes (number, time, user data, activation count,
//     history id, event id). Times are UTC seconds since 1970; both logs start at 0, are as long as
//     their records and are read-only. Area 4 "UserMem": 64 bytes of memory, zero at start, read and
//     write; each write counts its change counter up.
//   GET_BIN (index, start, size): index, start, count and the area's bytes from start, at most 248
//     (one packet).
//   SET_BIN (index, start, size, bytes): writes the bytes into area 4 from start, as many as fit;
//     answers index, start and the count written (0 for a read-only area).
// Each inverter logs the event 401 when it starts and the event 402 with the new value when Plimit
// is written; a Plimit below its present Pac limits its power: error 501 with the limit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using nRenmenoData;
using nRenmenoData.Slave;
using nWbProtocolStack;

class BinData : CommLayer
{
    class Log
    {
        public ushort Numbers;
        public byte ErrorChanges, EventChanges, MemoryChanges;
        public readonly MemoryStream Errors = new MemoryStream(), Events = new MemoryStream(), Memory = new MemoryStream(new byte[64]);
    }

    readonly RenmenoDataSlave slave;
    readonly Dictionary<uint, Log> logs = new Dictionary<uint, Log>();

    public BinData(ICommAdapter adapter, RenmenoDataSlave slave, uint[] serials)
        : base(RenmenoData.PROTOCOL_ID, "Bin data of the inverters", 0, new Frames(new AdapterInterface(adapter)))
    {
        this.slave = slave;
        foreach (uint serial in serials) {
            logs[serial] = new Log();
            Event(serial, 401, 0);
        }
    }

    public void Event(uint serial, ushort id, uint data)
    {
        lock (logs) {
            Log log = logs[serial];
            BinaryWriter record = new BinaryWriter(log.Events);
            record.Write(++log.Numbers);
            record.Write(Now);
            record.Write(data);
            record.Write((ushort)1);
            record.Write((ushort)0);
            record.Write(id);
            log.EventChanges++;
        }
    }

    public void Error(uint serial, ushort id, uint data)
    {
        lock (logs) {
            Log log = logs[serial];
            BinaryWriter record = new BinaryWriter(log.Errors);
            record.Write(++log.Numbers);
            record.Write(log.Numbers);
            record.Write(Now);
            record.Write((ushort)1);
            record.Write((ushort)0);
            record.Write(data);
            record.Write((ushort)1);
            record.Write((ushort)0);
            record.Write(id);
            log.ErrorChanges++;
        }
    }

    static uint Now
    {
        get { return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }
    }

    public override void RxDataFromSubLayer(byte[] data, CommArgs args)
    {
        if (args.ProtocolID != RenmenoData.PROTOCOL_ID || data.Length < 7 || (data[4] & 0x40) != 0)
            return;
        RenmenoData.Cmds cmd = (RenmenoData.Cmds)data[6];
        if (cmd != RenmenoData.Cmds.GET_BINFO && (cmd != RenmenoData.Cmds.GET_BIN && cmd != RenmenoData.Cmds.SET_BIN || data.Length < 14))
            return;
        ushort address = BitConverter.ToUInt16(data, 2);
        for (int i = 0; i < logs.Count; i++) {
            RenmenoData.cDevInfo device = slave.GetDevInfo(i);
            if (device.usNetAdr == address && device.uiDevSn != 0)
                Answer(logs[device.uiDevSn], cmd, data, args.Clone());
        }
    }

    void Answer(Log log, RenmenoData.Cmds cmd, byte[] request, CommArgs args)
    {
        MemoryStream frame = new MemoryStream();
        BinaryWriter reply = new BinaryWriter(frame);
        reply.Write(request, 2, 2);         // from the device
        reply.Write(request, 0, 2);         // to the master
        reply.Write((byte)0x40);            // response
        reply.Write((byte)0);               // last packet
        reply.Write((byte)cmd);
        lock (logs) {
            if (cmd == RenmenoData.Cmds.GET_BINFO) {
                Area(reply, 1, log.ErrorChanges, "ErrLog", log.Errors, 0);
                Area(reply, 2, log.EventChanges, "EvtLog", log.Events, 0);
                Area(reply, 4, log.MemoryChanges, "UserMem", log.Memory, 2);
            }
            else {
                byte index = request[7];
                byte[] area = index == 1 ? log.Errors.ToArray() : index == 2 ? log.Events.ToArray() : index == 4 ? log.Memory.ToArray() : new byte[0];
                int start = (int)Math.Min(BitConverter.ToUInt32(request, 8), (uint)area.Length);
                int count = Math.Min(Math.Min((int)BitConverter.ToUInt16(request, 12), 248), area.Length - start);
                if (cmd == RenmenoData.Cmds.SET_BIN) {
                    count = index == 4 ? Math.Min(count, request.Length - 14) : 0;
                    if (count > 0) {
                        log.Memory.Position = start;
                        log.Memory.Write(request, 14, count);
                        log.MemoryChanges++;
                    }
                }
                reply.Write(index);
                reply.Write((uint)start);
                reply.Write((ushort)count);
                if (cmd == RenmenoData.Cmds.GET_BIN)
                    reply.Write(area, start, count);
            }
        }
        args.ProtocolID = RenmenoData.PROTOCOL_ID;
        TxDataToSubLayer(frame.ToArray(), args);
    }

    static void Area(BinaryWriter info, byte index, byte change, string name, MemoryStream records, byte mode)
    {
        info.Write(index);
        info.Write(change);
        info.Write(Encoding.ASCII.GetBytes(name.PadRight(16, '\0')));
        info.Write((uint)0);
        info.Write((uint)records.Length);
        info.Write(mode);
    }
}
