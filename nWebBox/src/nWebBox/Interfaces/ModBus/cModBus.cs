/*
 * Publishes a fixed block of plant measurements over a Modbus-style UDP or TCP endpoint. Producers
 * push values through the static setters, which scale and range-limit them into one static
 * cMatrixData shared by every instance. Each received request is answered by a builder that
 * serialises that block into the reusable nbReply buffer while holding a lock on the instance. The
 * constructor chooses the transport and, for UDP, the response layout by consumer; TCP always uses
 * one layout.
 */
using System;

using System.Net.Sockets;


using nWebBox.Communication;
using nWebBox.Interfaces.TcpServer;
using nWbProtocolStack;
using nWbLogging;

namespace nWebBox.Interfaces.ModBus
{
    public class cModBus
    {
        private UdpSock udpSock;
        private cTcpServer tcpSock;
        /// <summary>
        /// 502 is the standard Modbus TCP port; the UDP handler filters requests only when
        /// listening on it.
        /// </summary>
        private int port = 502;

        delegate byte[] udpBuildResponseMethod(byte[] Request);

        /// <summary>
        /// Chosen once in the constructor and used only on the UDP path.
        /// </summary>
        private udpBuildResponseMethod udpBuildResponse;

        public cModBus(PROTOCOLS Protocol, int Port, COMSUMERS Consumer)
        {
            port = Port;

            switch (Protocol)
            {
                case PROTOCOLS.UDP:
                    udpSock = new UdpSock("MODBUS", port);
                    udpSock.ReceiveEvent += udpPacketReceived;
                    udpSock.Open();
                    break;
                case PROTOCOLS.TCP:
                    tcpSock = new cTcpServer("MODBUS", port, 260, 1);
                    tcpSock.OnReceiveData += tcpDataReceived;
                    break;
            }

            switch (Consumer)
            {
                case COMSUMERS.PUBLIC:
                    udpBuildResponse = udpBuildResponsePublic;
                    break;
                case COMSUMERS.RENMENO_1_2_01_38:
                // Any consumer other than PUBLIC gets the RENMENO layout.
                default:
                    udpBuildResponse = udpBuildResponseRENMENO;
                    break;
            }

            // One reply buffer per instance, reused for every response. The lock in each builder
            // keeps concurrent requests from interleaving their writes into it.
            nbReply = new NetBuf(40);
            nbReply.Name = "ModBus";


            // Reset all values:
            MatrixData.S0_Cnt = 0;
            // MatrixData is static, so constructing another instance also clears the values that
            // were set for existing instances.
            MatrixData.SBOX_GIint = 0;
            MatrixData.SBOX_GIext = 0;
            MatrixData.SBOX_TmpMdul = 0;
            MatrixData.SBOX_TmpAmb = 0;
            MatrixData.SBOX_Vwind = 0;
            MatrixData.SI_Soc = 0;
            MatrixData.CurrentPower = 0;
            MatrixData.DailyYield = 0;
            MatrixData.TotalYield = 0;
        }

        static private cMatrixData MatrixData = new cMatrixData();

        public static decimal  CurrentPower 
        { 
            set 
            { 
                MatrixData.CurrentPower = DecimalToInt32(value); 
            } 
        }

        public static decimal DailyYield
        {
            set
            {
                // Stored in thousandths, e.g. 12.345 becomes 12345; negative input stores 0.
                if (value < 0)
                    MatrixData.DailyYield = 0;
                else
                    MatrixData.DailyYield = DecimalToUInt32(value * 1000);
            }
        }
  
        public static decimal TotalYield
        { 
            set
            {
                // Below one million the value is stored in thousandths. From one million up it is
                // stored unscaled with bit 31 set as a marker, e.g. 1500000 gives 0x80000000 +
                // 1500000.
                if (value < 0)
                    MatrixData.TotalYield = 0;
                else if (value >= 1000000)
                    MatrixData.TotalYield = 0x80000000 + DecimalToUInt32(value);
                else
                    MatrixData.TotalYield = DecimalToUInt32(value * 1000);
            }
        }

        public static DateTime TimestampUTC
        {
            set
            {
                // Seconds since 1970-01-01, with fractions truncated by the cast. The value is
                // treated as UTC whatever its DateTime Kind.
                TimeSpan ts = value - new DateTime(1970, 1, 1);
                MatrixData.TimestampUTC = (uint)ts.TotalSeconds;
            } 
        }
        public static decimal SBOX_GIint 
        { 
            set 
            {
                MatrixData.SBOX_GIint = DecimalToUInt16(value);
            } 
        }
        public static decimal SBOX_GIext 
        { 
            set 
            {
                MatrixData.SBOX_GIext = DecimalToUInt16(value);
            } 
        }
        public static decimal SI_Soc 
        { 
            set 
            {
                MatrixData.SI_Soc = DecimalToUInt16(value);
            } 
        }
        public static decimal SBOX_TmpMdul 
        { 
            set 
            {
                // Tenths of a degree in a signed word, e.g. -5.5 becomes -55; results outside the
                // Int16 range become 0.
                MatrixData.SBOX_TmpMdul = DecimalToInt16(value * 10);
            } 
        }
        public static decimal SBOX_TmpAmb 
        { 
            set 
            {
                MatrixData.SBOX_TmpAmb = DecimalToInt16(value * 10);
            } 
        }
        public static decimal SBOX_Vwind 
        { 
            set 
            {
                MatrixData.SBOX_Vwind = DecimalToUInt16(value * 10);
            } 
        }
        public static decimal S0_Cnt 
        { 
            set 
            {
                // Counter kept in tenths, e.g. 12.3 becomes 123.
                MatrixData.S0_Cnt = DecimalToUInt32(value * 10);
            } 
        }

        /// <summary>
        /// Replaces the reference, so later setter calls write into the caller's object.
        /// </summary>
        public static cMatrixData Values { set { MatrixData = value; } }

        /// <summary>
        /// The four converters truncate toward zero and turn an out-of-range value into 0 instead
        /// of wrapping. For example, 70000 converted to UInt16 gives 0.
        /// </summary>
        private static int DecimalToInt32(decimal decVal)
        {
            int iRetval = 0;
            try
            {
                iRetval = (int)decVal;
            }
            catch
            {
                iRetval = 0;
                // Log silently
            }
            return iRetval;
        }

        private static UInt32 DecimalToUInt32(decimal decVal)
        {
            UInt32 iRetval = 0;
            try
            {
                iRetval = (UInt32)decVal;
            }
            catch
            {
                iRetval = 0;
                // Log silently
            }
            return iRetval;
        }

         private static Int16 DecimalToInt16(decimal decVal)
        {
            Int16 iRetval = 0;
            try
            {
                iRetval = (Int16)decVal;
            }
            catch
            {
                iRetval = 0;
                // Log silently
            }
            return iRetval;
        }

        private static UInt16 DecimalToUInt16(decimal decVal)
        {
            UInt16 iRetval = 0;
            try
            {
                iRetval = (UInt16)decVal;
            }
            catch
            {
                iRetval = 0;
                // Log silently
            }
            return iRetval;
        }

        /// <summary>
        /// Process-wide counters for ReqCount; the first interval starts when the class is
        /// initialised.
        /// </summary>
        static int iReqCnt = 0;
        static int iLastOut = Environment.TickCount;
        /// <summary>
        /// UDP call back
        /// </summary>
        private void udpPacketReceived(byte[] Request, CommArgs Args)
        {
            try
            {
                lock (this)
                {
                    // On port 502, only an 8-byte request with 0x64 in byte 7, the function-code
                    // position of the Modbus TCP header, gets a reply; on any other port every
                    // packet is answered. Every request is counted either way. Exceptions, such as
                    // those from a short packet, are swallowed, so a bad packet simply gets no
                    // reply.
                    if (port != 502 || (Request.Length == 8 && Request[7] == 0x64))
                    {
                        udpSock.SendData(udpBuildResponse(Request), Args);
                    }

                    ReqCount();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// TCP Call back
        /// </summary>
        /// <param name="cs"></param>
        private void tcpDataReceived(cClientState cs)
        {
            try
            {
                // Any error while building or sending drops the request silently, and that request
                // is not counted.
                tcpSock.Send(tcpBuildResponse(cs.RecvBuffer), cs);
                ReqCount();
            }
            catch (Exception)
            {
            }
        }

        private NetBuf nbReply;

        /// <summary>
        /// Echoes the transaction id and writes protocol id 0, unit id 0 and function 0x64. The
        /// length word 0x22 = 34 covers the unit id, the function code, four dwords and eight
        /// words, which gives a 40-byte frame that fits nbReply. The last six words are always zero
        /// on TCP.
        /// </summary>
        private byte[] tcpBuildResponse(byte[] Request)
        {
            lock (this)
            {
                nbReply.Reset();

                nbReply.FwdWriteByte(Request[0]);
                nbReply.FwdWriteByte(Request[1]);

                nbReply.FwdWriteWord((UInt16)(0));
                nbReply.FwdWriteWord((UInt16)(0x22));
                nbReply.FwdWriteByte(0);
                nbReply.FwdWriteByte(0x64);
                nbReply.FwdWriteDword((uint)MatrixData.CurrentPower);
                nbReply.FwdWriteDword(MatrixData.DailyYield);
                nbReply.FwdWriteDword(MatrixData.TotalYield);
                nbReply.FwdWriteDword(MatrixData.TimestampUTC);

                nbReply.FwdWriteWord(MatrixData.SBOX_GIint);
                nbReply.FwdWriteWord(MatrixData.SI_Soc);
                nbReply.FwdWriteWord(0);
                nbReply.FwdWriteWord(0);

                nbReply.FwdWriteWord(0);
                nbReply.FwdWriteWord(0);

                nbReply.FwdWriteWord(0); 
                nbReply.FwdWriteWord(0);

                return nbReply.ToArray();
            }
        }

        /// <summary>
        /// Echoes the transaction id, protocol id and unit id and uses the same 34-byte body as
        /// TCP. The timestamp here comes from the current local clock instead of TimestampUTC, and
        /// the last six words carry the constants 2 to 7.
        /// </summary>
        private byte[] udpBuildResponsePublic(byte[] Request)
        {
            lock (this)
            {
                nbReply.Reset();

                nbReply.FwdWriteByte(Request[0]);
                nbReply.FwdWriteByte(Request[1]);
                nbReply.FwdWriteByte(Request[2]);
                nbReply.FwdWriteByte(Request[3]);

                nbReply.FwdWriteWord((UInt16)(0x22));
                nbReply.FwdWriteByte(Request[6]);
                nbReply.FwdWriteByte(0x64);
                nbReply.FwdWriteDword((uint)MatrixData.CurrentPower);
                nbReply.FwdWriteDword(MatrixData.DailyYield);
                nbReply.FwdWriteDword(MatrixData.TotalYield);
                nbReply.FwdWriteDword(nTools.UnixTime.UnixTimeFromDateTime(DateTime.Now));

                nbReply.FwdWriteWord(MatrixData.SBOX_GIint);
                nbReply.FwdWriteWord(MatrixData.SI_Soc);
                nbReply.FwdWriteWord(2);
                nbReply.FwdWriteWord(3);

                nbReply.FwdWriteWord(4);
                nbReply.FwdWriteWord(5);

                nbReply.FwdWriteWord(6);
                nbReply.FwdWriteWord(7);

                return nbReply.ToArray();
            }
        }

        #region udpBuildResponseRENMENO

        /// <summary>
        /// Extended layout. The length 0x29 = 41 counts the unit id and function code (2), four
        /// dwords (16), six words (12), S0_Cnt (4), hour, minute, second, day and month (5), and
        /// the year word (2).
        /// </summary>
        private byte[] udpBuildResponseRENMENO(byte[] Request)
        {
            lock (this)
            {
                    { 
                    nbReply.Reset();

                    nbReply.FwdWriteByte(Request[0]);
                    nbReply.FwdWriteByte(Request[1]);
                    nbReply.FwdWriteByte(Request[2]);
                    nbReply.FwdWriteByte(Request[3]);

                    nbReply.FwdWriteWord((ushort)(0x29));
                    nbReply.FwdWriteByte(Request[6]);
                    nbReply.FwdWriteByte(0x64);

                    nbReply.FwdWriteDword((uint)(MatrixData.CurrentPower));
                    nbReply.FwdWriteDword(MatrixData.DailyYield);
                    nbReply.FwdWriteDword(MatrixData.TotalYield);
                    nbReply.FwdWriteDword(MatrixData.TimestampUTC);

                    nbReply.FwdWriteWord(MatrixData.SBOX_GIint);
                    nbReply.FwdWriteWord(MatrixData.SI_Soc);
                    nbReply.FwdWriteWord(MatrixData.SBOX_GIext);
                    nbReply.FwdWriteWord(MatrixData.SBOX_Vwind);

                    // The signed temperatures are sent as their two's-complement bits, e.g. -55
                    // goes out as 0xFFC9.
                    nbReply.FwdWriteWord((ushort)MatrixData.SBOX_TmpMdul);
                    nbReply.FwdWriteWord((ushort)MatrixData.SBOX_TmpAmb);

                    nbReply.FwdWriteDword(MatrixData.S0_Cnt);

                    // Read once so that every date and time field comes from the same local-time
                    // instant.
                    DateTime dt = DateTime.Now;

                    nbReply.FwdWriteByte((byte)dt.Hour);
                    nbReply.FwdWriteByte((byte)dt.Minute);
                    nbReply.FwdWriteByte((byte)dt.Second);

                    nbReply.FwdWriteByte((byte)dt.Day);
                    nbReply.FwdWriteByte((byte)dt.Month);

                    nbReply.FwdWriteWord((ushort)dt.Year);

                    return nbReply.ToArray();
                }
            }
        }
        #endregion
        /// <summary>
        /// Logs once on the very first request and then after every 1000th, reporting whole minutes
        /// since the previous report (TickCount milliseconds / 1000 / 60).
        /// </summary>
        private void ReqCount()
        {
            if (iReqCnt == 0)
                cEventLog.Add(cEventLog.EvType.INFO, cEventLog.AccessLevel.Expert, "Matrix", "WebBox", "ModBus", evt.MODBUS, "ModBus Tracker Go!");

            if ((++iReqCnt % 1000 ) == 0)
            {
                cEventLog.Add(cEventLog.EvType.INFO, cEventLog.AccessLevel.Expert, "Matrix", "WebBox", "ModBus", evt.MODBUS, 
                    "Got 1000 requests via ModBus in {0}min", (Environment.TickCount - iLastOut) / 1000 / 60);

                iLastOut = Environment.TickCount;
            }
        }

        /// <summary>
        /// Closes whichever transport the constructor created; the other one stays null.
        /// </summary>
        public void Abort()
        {
            if (udpSock != null)
                udpSock.Close();

            if (tcpSock != null)
                tcpSock.Close();
        }
    }

    /// <summary>
    /// The field widths define the wire encoding used by the response builders; the scaling is done
    /// by the cModBus setters.
    /// </summary>
    public class cMatrixData
    {
        public int CurrentPower;
        public UInt32 DailyYield;
        public UInt32 TotalYield;
        public UInt32 TimestampUTC;
        public UInt16 SBOX_GIint;
        public UInt16 SBOX_GIext;
        public UInt16 SI_Soc;
        public UInt16 SBOX_Vwind;
        public Int16 SBOX_TmpMdul;
        public Int16 SBOX_TmpAmb;
        public UInt32 S0_Cnt;
    }

}
