// Stand-in for the inverters of a plant (a device stand-in): runs the tree's own RenmenoDataSlave
// over the tree's UdpSock (RENMENO-NET over UDP, port 24272) as one inverter of type SIMINV01 per
// serial number given. Channels: Pac and E-Total, which grow with time, the status text Status and
// the parameter Plimit (0..5000 W), which keeps the value written to it. The inverters (SUSy id 128)
// keep the firmware of broadcast updates in bu_<serial>.bin (BroadcastUpdate.cs) and answer the bin
// data requests with their error log, event log and a writable memory area (BinData.cs).
//   mono Inverters.exe 2001 2002
// They broadcast: run them only inside a network namespace of their own.
using System;
using System.Collections.Generic;
using System.IO;
using nRenmenoData.Slave;
using nWbProtocolStack;
using nWebBox.Communication;
using static nRenmenoData.RenmenoData;

static class Inverters
{
    static readonly DateTime start = DateTime.Now;
    static readonly Dictionary<uint, ushort> plimit = new Dictionary<uint, ushort>();
    static RenmenoDataSlave slave;
    static BinData binData;

    static void Main(string[] args)
    {
        UdpSock adapter = new UdpSock("RENMENO-NEToUDP", 24272);
        slave = new RenmenoNetStack(adapter).NewSlave().StartRenmenoDataSlave();
        adapter.Open();
        cChInfo[] channels = {
            new cChInfo { bNo = 0, usType = 0x0901, usFormat = 0x0101, usLevel = 15, Name = "Pac", Unit = "W", fGain = 1 },
            new cChInfo { bNo = 1, usType = 0x0904, usFormat = 0x0102, usLevel = 15, Name = "E-Total", Unit = "kWh", fGain = 0.001f },
            new cChInfo { bNo = 2, usType = 0x0908, usFormat = 0x0100, usLevel = 15, Name = "Status", StatTxt = "Mpp|Stop|Error" },
            new cChInfo { bNo = 3, usType = 0x0401, usFormat = 0x0101, usLevel = 0x01, Name = "Plimit", Unit = "W", fParaLo = 0, fParaHi = 5000 }, Fault.Channel };
        slave.GetChannelList += (s, e) => slave.AddChannelList(e.DevInfo, channels);
        slave.GetChannelData += GetChannelData;
        slave.SetChannelData += (s, e) => {
            uint serial = e.DevInfo.uiDevSn;
            plimit[serial] = ushort.Parse(e.ChValue);
            binData.Event(serial, 402, plimit[serial]);
            if (plimit[serial] < Pac)
                binData.Error(serial, 501, plimit[serial]);
            slave.AddAcknowledge(e.DevInfo);
        };
        foreach (string serialNumber in args) {
            cDevInfo device = new cDevInfo { DevType = "SIMINV01", CInfoType = "SIMINV01", uiDevSn = uint.Parse(serialNumber) };
            plimit[device.uiDevSn] = 5000;
            slave.AddDevice(device);
        }
        new BroadcastUpdateReceiver(adapter, Array.ConvertAll(args, uint.Parse));
        binData = new BinData(adapter, slave, Array.ConvertAll(args, uint.Parse));
        slave.SlaveStart();
    }

    static void GetChannelData(object sender, SlaveEventArgs e)
    {
        MemoryStream data = new MemoryStream();
        BinaryWriter values = new BinaryWriter(data);
        int seconds = (int)(DateTime.Now - start).TotalSeconds;
        if (e.ChType == RenmenoDataSlave.ChType.ParaData)
            values.Write(plimit[e.DevInfo.uiDevSn]);
        else {
            values.Write(Pac);                                 // Pac in W
            values.Write((uint)(5000000 + 300 * seconds));     // E-Total in Wh
            values.Write((byte)(Fault.Of(e.DevInfo.uiDevSn) ? 2 : 0));  // Status Mpp or Error
            values.Write((byte)(Fault.Of(e.DevInfo.uiDevSn) ? 1 : 0));  // Error --- or Riso
        }
        slave.AddChannelData(e.DevInfo, data);
    }

    static ushort Pac
    {
        get { return (ushort)(1000 + (int)(DateTime.Now - start).TotalSeconds); }
    }
}
