namespace nRenmenoData
{
    public partial class RenmenoData : nWbProtocolStack.CommLayer
    {
        /// <summary>
        /// The numeric values are read from the low 7 bits of usFormat. A 3 (Double) is only named
        /// by 017's plant database; any code here that switches on this type treats 3 as unknown.
        /// </summary>
        public enum DataType : byte
        {
            BYTE = 0,
            WORD = 1,
            DWORD = 2,
            FLOAT = 4,
            Double = 3, // name 017's plant database tests (channel gain scaled by 1e-5); no device code handles it
        }
        /// <summary>
        /// The low byte holds the data group (analog, digital, counter, status). The high byte
        /// holds the direction, parameter, spot, mean and test bits.
        /// </summary>
        public enum ChTypeFlags : ushort
        {
            ANALOG = 0x0001,
            DIGITAL = 0x0002,
            COUNTER = 0x0004,
            STATUS = 0x0008,
            INPUT = 0x0100,
            OUTPUT = 0x0200,
            PARAMETER = 0x0400,
            SPOT = 0x0800,
            MEAN = 0x1000,
            TEST = 0x2000,
        };
        public enum DataGroup : ushort
        {
            ANALOG = 0x0001,
            DIGITAL = 0x0002,
            COUNTER = 0x0004,
            STATUS = 0x0008,
        };
        /// <summary>
        /// Channel description as it is read from a device's channel info (see DeserializeCInfo).
        /// </summary>
        public class cChInfo
        {
            public byte bNo;
            public ushort usType;
            public ushort usFormat;
            public ushort usLevel;
            public string Name;
            public string Unit;
            public float fGain;
            public float fOffset;
            public float fParaLo;
            public float fParaHi;
            public string StatTxt;

            public bool IsAnalog
            {
                get
                {
                    return ((usType & (ushort)ChTypeFlags.ANALOG) != 0);
                }
            }
            public bool IsDigital
            {
                get
                {
                    return ((usType & (ushort)ChTypeFlags.DIGITAL) != 0);
                }
            }
            public bool IsStatus
            {
                get
                {
                    return ((usType & (ushort)ChTypeFlags.STATUS) != 0);
                }
            }
            public bool IsCounter
            {
                get
                {
                    return ((usType & (ushort)ChTypeFlags.COUNTER) != 0);
                }
            }
            public bool IsParameter
            {
                get
                {
                    return ((usType & (ushort)ChTypeFlags.PARAMETER) != 0);
                }
            }
            public bool IsSpot
            {
                get
                {
                    return ((usType & (ushort)ChTypeFlags.SPOT) != 0);
                }
            }
            public bool IsTestChannel
            {
                get
                {
                    return ((usType & (ushort)ChTypeFlags.TEST) != 0);
                }
            }

            public string ChName
            {
                get
                {
                    return Name;
                }
            }
            public ChTypeFlags ChTypeFlags
            {
                get
                {
                    // The mask keeps only PARAMETER, SPOT and TEST, 0x2C00. The bits stay in
                    // place, so the result compares equal to the
                    // ChTypeFlags members, which sit at 0x0400 and above.
                    return (ChTypeFlags)(usType & 0x2C00); //0010 1100 0000 0000
                }
            }
            public DataGroup DataGroup
            {
                get
                {
                    // The group is the low nibble of usType. It can hold combinations such as
                    // 0x03, which has no named member.
                    return (DataGroup)(usType & 0x0F);
                }
            }
            public DataType DataType
            {
                get
                {
                    // Bit 7 of usFormat is masked off. The array size sits in the high byte.
                    return (DataType)(usFormat & 0x7F);
                }
            }
            public byte DataArrSize
            {
                get
                {
                    // A high byte of 0 still means one element, so scalar channels never report a
                    // size of 0.
                    if ((usFormat & 0xFF00) == 0)
                        return 1;
                    return (byte)(usFormat >> 8);
                }
            }
        }
    }
}
