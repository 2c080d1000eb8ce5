/*
 * Describes one event subscription: the device, object and record range to match, the event types
 * as odb_EventMask bits, and the callback, passed by ref to IOdbDriver.AddEventHandler. The
 * factories leave EventHdlID at zero and CbEventHandle null for the caller to set.
 */
namespace RENMENO.Net.OdbCom
{
    public struct odb_EventHandleStruct
    {
        public ushort EventHdlID;
        public ushort DevSID;
        public uint DevSN;
        public ushort ObjectID;
        public uint StartRec;
        public uint EndRec;
        public byte EventMask; // of odb_EventMask
        public odb_EventCallbackHandler CbEventHandle;

        /// <summary>
        /// Widens every filter to its full range, with device and object fields at their type
        /// maximum and records from 0 to uint.MaxValue, and mask 0xff takes all event bits.
        /// </summary>
        public static odb_EventHandleStruct AnyEvent()
        {
            return new odb_EventHandleStruct()
            {
                DevSID = ushort.MaxValue,
                DevSN = uint.MaxValue,
                ObjectID = ushort.MaxValue,
                StartRec = 0,
                EndRec = uint.MaxValue,
                EventMask = 0xff,
            };
        }

        /// <summary>
        /// 0x45 is 0x01 | 0x04 | 0x40, so read and error events are left out.
        /// </summary>
        public static odb_EventHandleStruct AnyWriteClearMessageEvent()
        {
            return new odb_EventHandleStruct()
            {
                DevSID = ushort.MaxValue,
                DevSN = uint.MaxValue,
                ObjectID = ushort.MaxValue,
                StartRec = 0,
                EndRec = uint.MaxValue,
                EventMask = 0x45, // odb2_EVT_REC_WRITE | odb2_EVT_REC_CLEARED | odb2_EVT_MESSAGE
            };
        }

        public static odb_EventHandleStruct AnyReadEvent()
        {
            return new odb_EventHandleStruct()
            {
                DevSID = ushort.MaxValue,
                DevSN = uint.MaxValue,
                ObjectID = ushort.MaxValue,
                StartRec = 0,
                EndRec = uint.MaxValue,
                EventMask = 0x02, // odb2_EVT_REC_READ
            };
        }
    }
}
