// Stand-in for the PC update tool (the program that commands the device over the LAN): the master
// side of SSP (find the device, open its secure port of SUSy with the installer password) and of
// SUSy 2.0 (INFO_SYS, download of an update packet in blocks, reset), over RENMENO-NET on UDP 24272,
// built on 014's own stack (UdpSock, RenmenoNetStack) and protocol classes (SecPort, nSUSy2.Cmd,
// cSib's layout), and 016's UpdateFileHeader for the packet.
//   mono UpdateTool.exe <device address> <installer password> [<packet.upd>]
// The device address is the device's IP address or a broadcast address (255.255.255.255 finds any
// device of the LAN; a device bound to its own address hears only its address). Without a packet it
// opens the secure port (the WebBox then switches to update mode); with one it opens the port,
// downloads the packet (the .upd without its header: length and name of the packet, zip) into the
// first binary area of the device and sends the reset. Exit code 0 when all went well. It
// broadcasts: run it only inside a network namespace of its own.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using nSSP;
using nSUSy2;
using nWbHardware.Tools;
using nWbProtocolStack;
using nWbSUSy;
using nWebBox.Communication;

static class UpdateTool
{
    const ushort SSP_GET_DEVICE = 0x0010, SSP_SECPORT_INFO = 0x0020, SSP_SOCKET_OPEN = 0x0030;   // 014 SspSlave.Cmd
    static Master master;
    static MacAddress device;
    static IPAddress deviceIP;

    static int Main(string[] args)
    {
        UdpSock adapter = new UdpSock("UpdateTool", SUSyUpdate.UDP_PORT);
        master = new Master(new RenmenoNetStack(adapter).StartMaster().SubLayer(), Own());
        adapter.Open();
        int result = Run(IPAddress.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null);
        adapter.Abort();
        adapter.Close();
        return result;
    }

    static int Run(IPAddress address, string password, string packet)
    {
        // Find the device: GET_DEVICE to the broadcast MAC at the address, the first answer (up to a
        // minute: the device may be starting).
        byte[] answer = null;
        for (int i = 0; i < 60 && answer == null; i++)
            answer = Ssp(MacAddress.BROADCAST, address, SSP_GET_DEVICE, null, 1000);
        if (answer == null) {
            Console.WriteLine("no device");
            return 1;
        }
        NetBuf nb = Buf(answer, 18);
        uint susyId = nb.FwdReadDword();
        string name = Encoding.ASCII.GetString(answer, 22, 16).TrimEnd('\0');
        nb.AdvancePos(16);
        Console.WriteLine("device {0} {1} SUSy id {2} serial {3} version {4:X8}", device, name, susyId, nb.FwdReadDword(), nb.FwdReadDword());

        // Its secure ports (protocol, access level, reserve, algorithm); open the one of SUSy with
        // the password (the algorithm the port names).
        answer = Ssp(device, deviceIP, SSP_SECPORT_INFO, null, 5000);
        SspSlave.SecPort susyPort = null;
        for (int at = 18; answer != null && at + SspSlave.SecPort.Size() <= answer.Length; at += SspSlave.SecPort.Size()) {
            SspSlave.SecPort port = new SspSlave.SecPort(Word(answer, at), answer[at + 2], (SspSlave.SecPort.EncryAlg)Word(answer, at + 4), null, 0, null);
            Console.WriteLine("secure port {0:X4} level {1} {2}", port.ProtocolId, port.AccesLevel, port.EncAlg);
            if (port.ProtocolId == SUSySlave.PROTOCOL_ID)
                susyPort = port;
        }
        if (susyPort == null) {
            Console.WriteLine("no secure port for SUSy");
            return 1;
        }
        byte[] pwd = Encoding.ASCII.GetBytes(password);
        byte[] open = new SspSlave.SecPort(susyPort.ProtocolId, susyPort.AccesLevel, susyPort.EncAlg, password, 0, null).ToByteArray()
            .Concat(new[] { (byte)(pwd.Length >> 8), (byte)pwd.Length }).Concat(pwd).ToArray();
        answer = Ssp(device, deviceIP, SSP_SOCKET_OPEN, open, 5000);
        if (answer == null || (answer[13] & 0x40) == 0) {
            Console.WriteLine("refused " + (answer == null ? "(no answer)" : ((SspSlave.NotAcknowlegedInfo.NACKINFO)((answer[18] << 8) | answer[19])).ToString()));
            return 2;
        }
        Console.WriteLine("open");
        if (packet == null)
            return 0;

        // SUSy: the binary areas of the device, the download into the first one, the reset.
        answer = Susy(Cmd.INFO_SYS, null);
        if (answer == null)
            return Fail("INFO_SYS");
        int area = 14 + 48;   // SIB: key, byte order, version, length, offset, sender, delay, reserve, misc
        ushort fwId = (ushort)((answer[area + 16] << 8) | answer[area + 17]);
        nb = Buf(answer, area + 18);
        uint start = nb.FwdReadDword(), length = nb.FwdReadDword();
        Console.WriteLine("area {0} id {1:X4} start {2} length {3}", Encoding.ASCII.GetString(answer, area, 16).TrimEnd('\0'), fwId, start, length);

        UpdateFileHeader header = new UpdateFileHeader(0);
        if (header.Read(packet) != 0)
            return Fail("packet header");
        byte[] data = File.ReadAllBytes(packet).Skip(header.Length).ToArray();
        ushort crc = 0xFFFF;
        foreach (byte b in data)
            crc = cCrc.Update(crc, b);

        answer = Susy(Cmd.PROGRAM_FLASH, Block(start, (uint)data.Length, fwId));
        while (answer != null && Word(answer, 12) == (ushort)Cmd.PROGRAM_DATA_REPLY) {
            nb = Buf(answer, 14);
            uint offset = nb.FwdReadDword(), size = Math.Min(nb.FwdReadDword(), (uint)data.Length - offset);
            answer = Susy(Cmd.PROGRAM_DATA, Block(offset, size, fwId).Concat(data.Skip((int)offset).Take((int)size)).ToArray());
        }
        if (answer == null || Word(answer, 12) != (ushort)Cmd.PROGRAM_FLASH_REPLY || Word(answer, 14) != crc)
            return Fail("download");
        Console.WriteLine("downloaded {0} bytes, CRC {1:X4}", data.Length, crc);

        answer = Susy(Cmd.RESET, null);
        if (answer == null || Word(answer, 12) != (ushort)Cmd.RESET_REPLY)
            return Fail("RESET");
        Console.WriteLine("reset");
        return 0;
    }

    static int Fail(string step)
    {
        Console.WriteLine("failed: " + step);
        return 3;
    }

    /// <summary>
    /// An SSP request (header: target, source, version 16, control, command, data length); the
    /// reply, whose sender becomes the device.
    /// </summary>
    static byte[] Ssp(MacAddress target, IPAddress ip, ushort cmd, byte[] data, int timeout)
    {
        data = data ?? new byte[0];
        byte[] request = target.Address.Concat(master.Mac.Address).Concat(new byte[] { SspSlave.PROTOCOL_VERSION, 0,
            (byte)(cmd >> 8), (byte)cmd, (byte)(data.Length >> 8), (byte)data.Length }).Concat(data).ToArray();
        byte[] reply = master.Request(SspSlave.PROTOCOL_ID, ip, request, r => (r[13] & 0x80) != 0 && Word(r, 14) == cmd, timeout);
        if (reply != null && device == null) {
            device = new MacAddress(reply.Skip(6).Take(6).ToArray());
            deviceIP = master.From;
        }
        return reply;
    }

    /// <summary>
    /// A SUSy 2.0 command (header: sender, receiver, command) to the device; its reply, or null
    /// after three tries of 5 s or a NAK.
    /// </summary>
    static byte[] Susy(Cmd cmd, byte[] data)
    {
        byte[] request = master.Mac.Address.Concat(device.Address).Concat(new[] { (byte)((ushort)cmd >> 8), (byte)cmd }).Concat(data ?? new byte[0]).ToArray();
        for (int i = 0; i < 3; i++) {
            byte[] reply = master.Request(SUSySlave.PROTOCOL_ID, deviceIP, request, r => new MacAddress(r.Skip(6).Take(6).ToArray()) == master.Mac, 5000);
            if (reply != null)
                return Word(reply, 12) == (ushort)Cmd.NAK ? null : reply;
        }
        return null;
    }

    static byte[] Block(uint addr, uint size, ushort fwId)
    {
        return new[] { (byte)(addr >> 24), (byte)(addr >> 16), (byte)(addr >> 8), (byte)addr,
            (byte)(size >> 24), (byte)(size >> 16), (byte)(size >> 8), (byte)size, (byte)(fwId >> 8), (byte)fwId };
    }

    static ushort Word(byte[] b, int at)
    {
        return (ushort)((b[at] << 8) | b[at + 1]);
    }

    static NetBuf Buf(byte[] data, int pos)
    {
        NetBuf nb = new NetBuf((ushort)data.Length);
        nb.InsertCollection(data);
        nb.SetPosToStart();
        nb.AdvancePos((ushort)pos);
        return nb;
    }

    /// <summary>
    /// The MAC address of the first network interface other than loopback.
    /// </summary>
    static MacAddress Own()
    {
        return new MacAddress(NetworkInterface.GetAllNetworkInterfaces().First(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .GetPhysicalAddress().GetAddressBytes());
    }

    /// <summary>
    /// The master on top of the stack: sends a request and waits for the first reply of the
    /// protocol that matches.
    /// </summary>
    sealed class Master : CommLayer
    {
        public readonly MacAddress Mac;
        public IPAddress From;
        readonly object sync = new object();
        ushort protocol;
        Func<byte[], bool> match;
        byte[] reply;

        public Master(CommLayer subLayer, MacAddress mac) : base(0, "UpdateTool", 0, subLayer)
        {
            Mac = mac;
        }

        public byte[] Request(ushort protocolId, IPAddress ip, byte[] request, Func<byte[], bool> replyMatch, int timeout)
        {
            lock (sync) {
                protocol = protocolId;
                match = replyMatch;
                reply = null;
                CommArgs args = new CommArgs(ip, SUSyUpdate.UDP_PORT);
                args.ProtocolID = protocolId;
                args.ProtocolAppearance = CommArgs.Appearance.MASTER;
                TxDataToSubLayer(request, args);
                if (reply == null)
                    Monitor.Wait(sync, timeout);
                return reply;
            }
        }

        public override void RxDataFromSubLayer(byte[] data, CommArgs args)
        {
            lock (sync) {
                if (reply == null && match != null && args.ProtocolID == protocol && data.Length >= 14 && match(data)) {
                    reply = data;
                    From = args.IP;
                    Monitor.Pulse(sync);
                }
            }
        }
    }
}
