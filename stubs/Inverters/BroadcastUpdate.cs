// Stand-in for the firmware receiver of the inverters (a device stand-in): the broadcast update
// telegrams as the inverters of Inverters.cs (SUSy id 128) receive them over RENMENO-NET.
//   BU  (protocol 16459): SUSy id, version, 6 bytes address, 4 bytes storage address, data; the
//       data is kept at the storage address.
//   BU2 (protocol 0x6065): 28 bytes header (destination SUSy id at 2, serial number at 4, object
//       number at 26); object 0xFFFE carries firmware blocks of 4 bytes block number and 128 data
//       bytes; each block is kept at block number x 128.
// A telegram is for an inverter when its SUSy id is 128 or 0xFFFF (and for BU2 its serial number
// the inverter's or 0xFFFFFFFF). Each inverter keeps what it gets in bu_<serial>.bin in the current
// folder, so that the firmware the inverters hold can be checked.
using System;
using System.IO;
using nWbProtocolStack;
using nWbProtocolStack.Protocols.BroadcastUpdate;

class BroadcastUpdateReceiver : CommLayer
{
    public const ushort SusyId = 128;
    readonly uint[] serials;

    public BroadcastUpdateReceiver(ICommAdapter adapter, uint[] serials)
        : base(BU.PROTOCOL_ID, "Broadcast update receiver", 0, new Frames(new AdapterInterface(adapter)))
    {
        this.serials = serials;
    }

    public override void RxDataFromSubLayer(byte[] data, CommArgs args)
    {
        if (args.ProtocolID == BU.PROTOCOL_ID && data.Length > 14 && IsMine(BitConverter.ToUInt16(data, 0)))
            foreach (uint serial in serials)
                Keep(serial, BitConverter.ToInt32(data, 10), data, 14, data.Length - 14);
        if (args.ProtocolID == BU2.PROTOCOL_ID && data.Length > 28 && IsMine(BitConverter.ToUInt16(data, 2)) && BitConverter.ToUInt16(data, 26) == 0xFFFE)
            foreach (uint serial in serials)
                if (BitConverter.ToUInt32(data, 4) == serial || BitConverter.ToUInt32(data, 4) == 0xFFFFFFFF)
                    for (int block = 28; block + 132 <= data.Length; block += 132)
                        Keep(serial, (int)BitConverter.ToUInt32(data, block) * 128, data, block + 4, 128);
    }

    static bool IsMine(ushort susyId)
    {
        return susyId == SusyId || susyId == 0xFFFF;
    }

    static void Keep(uint serial, int address, byte[] data, int offset, int count)
    {
        lock (typeof(BroadcastUpdateReceiver))
            using (FileStream file = new FileStream("bu_" + serial + ".bin", FileMode.OpenOrCreate)) {
                file.Position = address;
                file.Write(data, offset, count);
            }
    }
}
