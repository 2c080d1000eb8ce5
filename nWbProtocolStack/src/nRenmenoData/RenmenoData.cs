/*
 * Implements a master/slave packet protocol on top of a lower CommLayer. Outgoing packets get a
 * seven-byte header (little-endian source and destination, control byte, packet counter, command)
 * and up to 255 data bytes. Incoming frames are parsed into the shared RxCmdIn and routed by the
 * response bit in the control byte: replies go to cRequest, whose request methods send a command
 * and poll until ReceiveData flags an arrival, and requests from other masters go to cResponse,
 * which raises ReceiveEvent and can answer with multi-packet data. Tick-count stamps feed a
 * collision check, and helper methods convert channel-info, bin-area and channel-value byte
 * layouts to and from objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Runtime.CompilerServices;
using nWbProtocolStack;

namespace nRenmenoData
{
    public partial class RenmenoData : CommLayer
    {
        /// <summary>
        /// Command byte carried at header offset 6. It is cast straight from the received byte, so
        /// an unknown byte gives an unnamed Cmds value rather than an error. The numeric order
        /// matters, because RxDataFromSubLayer counts every request with a value below PDE_LIMIT as
        /// activity of another master.
        /// </summary>
        public enum Cmds : byte
        {
            GET_NET = 0x01,
            SEARCH_DEV = 0x02,
            CFG_NETADR = 0x03,
            SET_GRPADR = 0x04,
            DEL_GRPADR = 0x05,
            GET_NET_START = 0x06,
            GET_CINFO = 0x09,
            SYN_ONLINE = 0x0A,
            GET_DATA = 0x0B,
            SET_DATA = 0x0C,
            GET_SINFO = 0x0D,
            SET_MPARA = 0x0F,
            GET_MTIME = 0x14,
            SET_MTIME = 0x15,
            GET_BINFO = 0x1E,
            GET_BIN = 0x1F,
            SET_BIN = 0x20,
            PDE_LIMIT = 0x28,
            TEAM_FUNCTION = 0x3C,
        }

        /// <summary>
        /// Zero is success and failures are negative; these codes travel in RenmenoDataException
        /// and are returned by cResponse.SendData.
        /// </summary>
        public enum Result : short
        {
            OK          =   0,
            ERROR       = 1*-1,
            TIMEOUT     = 2*-1,
            ABORT       = 3*-1,
            COLLISION   = 4*-1,
        }

        /// <summary>
        /// One protocol packet. Instances are reused for every send and receive, so fields keep the
        /// previous packet's values until overwritten. bDataLen, not the stream length, decides how
        /// many Data bytes are written, copied or sent.
        /// </summary>
        public class cRenmenoDataPacket
        {
            internal ushort usSrc;
            internal ushort usDst;
            internal byte bCtrl;
            internal byte bPktCnt;
            internal Cmds bCmd;
            internal byte bDataLen;
            internal Tools.oDataStream Data;
            /// <summary>
            /// Tick count at which the packet was sent or received; zero means not stamped, which
            /// is the state cResponse.SendData waits to see change.
            /// </summary>
            internal int iTimestamp;

            public cRenmenoDataPacket()
            {
                Data = new Tools.oDataStream();
            }
            /// <summary>
            /// Bit 0x80 of the control byte; SendRequest sets it whenever the destination is
            /// BROADCAST, and VerifyRxCmd rejects replies that carry it.
            /// </summary>
            public bool IsBroadcast
            {
                get
                {
                    if ((bCtrl & 0x80) != 0)
                        return true;
                    return false;
                }
            }
            /// <summary>
            /// Bit 0x40 of the control byte; cResponse.Send sets it on every answer, and
            /// RxDataFromSubLayer uses it to route a frame to cRequest or cResponse.
            /// </summary>
            public bool IsResponse
            {
                get
                {
                    if ((bCtrl & 0x40) != 0)
                        return true;
                    return false;
                }
            }
            /// <summary>
            /// Bit 0x10 of the control byte; SendRequest sets it when cRequest.UseProxy is true.
            /// </summary>
            public bool IsProxyUsed
            {
                get
                {
                    if ((bCtrl & 0x10) != 0)
                        return true;
                    return false;
                }
            }
        }

        /// <summary>
        /// bDataLen is a byte, so 255 is the most one packet carries; cResponse.SendData splits
        /// longer payloads into chunks of this size.
        /// </summary>
        internal const ushort MAX_DATA_SIZE = 255;
        /// <summary>
        /// Two source bytes, two destination bytes, control, counter and command; a frame of
        /// exactly 7 bytes has no data.
        /// </summary>
        private const ushort HDR_LEN = 7;
        /// <summary>
        /// 262 bytes; nbTx is sized to this, and incoming frames longer than this are dropped.
        /// </summary>
        private const ushort MAX_PACKET_SIZE = 7 + MAX_DATA_SIZE;

        /// <summary>
        /// Values are milliseconds, except ReqRetry, which counts extra attempts after the first;
        /// with 2, a block or write is tried three times in total.
        /// </summary>
        internal class cTiming
        {
            internal ushort TxPktTimeout = 2000;
            /// <summary>
            /// Per-reply wait for RxPkt. With the 100 ms poll step RxPkt gives up after 51 sleeps,
            /// when the summed wait of 5100 first exceeds 5000.
            /// </summary>
            internal ushort RxPktTimeout = 5000;

            /// <summary>
            /// Added by GetData for devices with a parent, giving 7000 ms per reply for them.
            /// </summary>
            internal ushort RxChildAddTimeout = 2000;

            /// <summary>
            /// Poll step of RxPkt and of SendData's wait loop, and also the pause
            /// RxDataFromSubLayer makes after every accepted frame.
            /// </summary>
            internal ushort RxPktSleep = 100;

            internal ushort ReqRetry = 2;
            internal ushort GetNetTimeout = 6000;

            /// <summary>
            /// Pause after a SYN_ONLINE broadcast, for which no reply is awaited.
            /// </summary>
            internal ushort SyncOnlineDelay = 1000;
            /// <summary>
            /// Pause after a PDE_LIMIT broadcast, for which no reply is awaited.
            /// </summary>
            internal ushort SetLimitDelay = 1000;
        }

        //----------------------------------------------------------------------------------------------------
        // Public
        public const ushort PROTOCOL_ID = 0x4041;
        public const string PROTOCOL_NAME = "RENMENO-DATA";
        /// <summary>
        /// Destination 0 means broadcast: SendRequest sets the 0x80 control bit and, over Ethernet,
        /// sends to IPAddress.Broadcast, or for SYN_ONLINE to each known IP.
        /// </summary>
        public const ushort BROADCAST = 0x0000;

        /// <summary>
        /// Separates state texts inside cChInfo.StatTxt; StatusFromDecimal picks a part by value.
        /// </summary>
        public const char StatusSeparator = '|';

        /// <summary>
        /// For IsChInMask: MASK_SPOTVAL selects channels with both INPUT and SPOT set and TEST
        /// clear, MASK_TESTCHAN the same with TEST set, and MASK_PARAMETER channels with PARAMETER
        /// set and TEST clear. The four group bits in each mask only allow those groups; they do
        /// not require them.
        /// </summary>
        public const ushort MASK_SPOTVAL = (ushort)(ChTypeFlags.INPUT | ChTypeFlags.STATUS | ChTypeFlags.COUNTER | ChTypeFlags.ANALOG | ChTypeFlags.DIGITAL | ChTypeFlags.SPOT);
        public const ushort MASK_PARAMETER = (ushort)(ChTypeFlags.STATUS | ChTypeFlags.COUNTER | ChTypeFlags.ANALOG | ChTypeFlags.DIGITAL | ChTypeFlags.PARAMETER);
        public const ushort MASK_TESTCHAN = (ushort)(ChTypeFlags.INPUT | ChTypeFlags.STATUS | ChTypeFlags.COUNTER | ChTypeFlags.ANALOG | ChTypeFlags.DIGITAL | ChTypeFlags.SPOT | ChTypeFlags.TEST);

        /// <summary>
        /// Thrown to unwind a running request: ERROR when sending while stopped, ABORT after
        /// BreakActivity, COLLISION from CollisionMessages.
        /// </summary>
        public class RenmenoDataException : Exception
        {
            private Result RenmenoDataRes;

            public RenmenoDataException(Result res) { RenmenoDataRes = res; }

            public Result Res { get { return RenmenoDataRes; } }
        }

        /// <summary>
        /// Raised without arguments after a request is handed to the sub-layer (Tx) and after each
        /// verified reply (Rx). The synchronized accessors lock the RenmenoData instance, the same
        /// lock TxDataToSubLayer holds while encoding.
        /// </summary>
        private nWbProtocolStack.RenmenoNetStack.Signal evMasterRxPacket;
        private nWbProtocolStack.RenmenoNetStack.Signal evMasterTxPacket;

        public event nWbProtocolStack.RenmenoNetStack.Signal EvMasterRxPacket
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { evMasterRxPacket += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { evMasterRxPacket -= value; }
        }
        public event nWbProtocolStack.RenmenoNetStack.Signal EvMasterTxPacket
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { evMasterTxPacket += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { evMasterTxPacket -= value; }
        }

        /// <summary>
        /// When false, incoming frames are dropped, and TxDataToSubLayer throws ERROR on entry or
        /// returns false just before sending.
        /// </summary>
        private bool bRunning;
        /// <summary>
        /// Source address that cRequest writes into every request header.
        /// </summary>
        private ushort usMasterNetAdr = 0xFF;
        /// <summary>
        /// In seconds; zero turns collision detection off in CheckCollision.
        /// </summary>
        private int iMasterCollisionTimeout = 0;

        /// <summary>
        /// Shared transmit buffer, reset and refilled under lock(this) for each packet.
        /// </summary>
        private NetBuf nbTx = new NetBuf(MAX_PACKET_SIZE);

        private cTiming Timing;

        /// <summary>
        /// Parse target for every incoming frame, and also the lock that serialises parsing with
        /// the timestamp reset in TxDataToSubLayer.
        /// </summary>
        private cRenmenoDataPacket RxCmdIn;
        private Tools.oDataStream RxResDat;

        /// <summary>
        /// Environment.TickCount stamps of the last master receive, master send, slave receive and
        /// slave send. Zero means not stamped; CheckCollision reads Master_Tx and Slave_Rx.
        /// </summary>
        private int Master_Rx;
        private int Master_Tx;
        private int Slave_Rx;
        private int Slave_Tx;

        /// <summary>
        /// Reading this property raises a RenmenoDataException(COLLISION) when a competing master is
        /// active, so it never returns false.
        /// </summary>
        public bool IsActive
        {
            get
            {
                // A collision means this node has sent as master and another master's request
                // arrived within the timeout. CollisionMessages reports it and throws.
                if (CheckCollision() == true)
                {
                    CollisionMessages(true);
                    return false;
                }
                else
                {
                    CollisionMessages(false);
                    return true;
                }
            }
        }

        /// <summary>
        /// Accepts a frame only while running, with this protocol's ID and a length of 7 to 262
        /// bytes. It parses the frame into the shared RxCmdIn and hands it to cRequest for replies
        /// or to cResponse for requests. The caller is then held for RxPktSleep.
        /// </summary>
        public override void RxDataFromSubLayer(byte[] data, CommArgs args)
        {
            if (bRunning == false)
                return;

            if (args.ProtocolID != PROTOCOL_ID)
                return;

            if (data == null || data.Length < HDR_LEN || data.Length > MAX_PACKET_SIZE)
                return;

            NetBuf nb = new NetBuf((ushort)data.Length);
            nb.InsertCollection(data);
            nb.SetPosToStart();
            int i;

            // Holding RxCmdIn keeps TxDataToSubLayer from zeroing its timestamp while a frame is
            // being parsed.
            lock (RxCmdIn)
            {
                RxCmdIn.iTimestamp = 0;
                nb.SetPosToStart();
                // Addresses arrive low byte first: bytes 0x34 then 0x12 give 0x1234.
                RxCmdIn.usSrc = nb.FwdReadByte();
                RxCmdIn.usSrc += (ushort)(nb.FwdReadByte() << 8);
                RxCmdIn.usDst = nb.FwdReadByte();
                RxCmdIn.usDst += (ushort)(nb.FwdReadByte() << 8);
                RxCmdIn.bCtrl = nb.FwdReadByte();
                RxCmdIn.bPktCnt = nb.FwdReadByte();
                RxCmdIn.bCmd = (Cmds)nb.FwdReadByte();
                // The data length comes from the frame size, not from a header field. A 20-byte
                // frame gives 13 data bytes, and the result always fits a byte because frames over
                // 262 bytes were rejected.
                RxCmdIn.bDataLen = (byte)(nb.usCount - 7);
                RxCmdIn.Data.DataPos = 0;
                for (i = 0; i < RxCmdIn.bDataLen; i++)
                {
                    RxCmdIn.Data.DataWrite.Write(nb.FwdReadByte());
                }
                nb.SetPosToStart();

                // A set response bit means the frame answers a request this node sent as master.
                if (RxCmdIn.IsResponse == true)
                {
                    Master_Rx = Environment.TickCount;
                    RxCmdIn.iTimestamp = Environment.TickCount;
                    Request.ReceiveData(RxCmdIn, args); //Triggers blocking RxPkt
                }
                else
                {
                    if (RxCmdIn.bCmd < Cmds.PDE_LIMIT) //Ignore PDE_LIMIT and TEAM_FUNCTION for activity monitor
                    { //Is Slave
                        // A request from another node stamps Slave_Rx, which CheckCollision
                        // measures the timeout from. The adapter name and either the IP or the
                        // bus/string/device text are kept for the collision message.
                        Slave_Rx = Environment.TickCount;
                        this.Slave_RxAdapter = args.AdapterName;
                        if ((CommArgs.AdapterList)args.Adapter == CommArgs.AdapterList.ETHERNET)
                        {
                            Slave_RxAdapterDetails = " (" + args.IP + ")";
                        }
                        else
                        {
                            // Non-Ethernet senders are shown as bus/string/device; source 0x1203
                            // gives "1/2/3".
                            cNetAddress NetworkAdr = new cNetAddress(RxCmdIn.usSrc);
                            Slave_RxAdapterDetails = NetworkAdr.ToString();
                        }
                    }
                    // Every request, including PDE_LIMIT and TEAM_FUNCTION, still reaches
                    // cResponse; the check above only skips the activity stamp.
                    Response.ReceiveData(RxCmdIn, args);
                }
            }

            //Wait some time to let the protocol settle down
            Thread.Sleep(Timing.RxPktSleep);
        }

        /// <summary>
        /// Creates Request and Response bound to this instance and starts in the running state, so
        /// frames are accepted as soon as the sub-layer delivers them.
        /// </summary>
        public RenmenoData(CommLayer subLayer)
            : base(PROTOCOL_ID, PROTOCOL_NAME, 0, subLayer)
        {
            // Collision detection stays off until a caller sets a positive timeout.
            MasterCollisionTimeout = 0;

            Request = new cRequest(this);
            Response = new cResponse(this);

            Timing = new cTiming();

            RxCmdIn = new cRenmenoDataPacket();
            RxResDat = new Tools.oDataStream();

            bRunning = true;

            this.UsedSubLayer = subLayer;
        }
        public cRequest Request { get; private set; }

        public cResponse Response { get; private set; }

        private static void UserMessage(msg msgIdx, params object[] args)
        {
            Messages.UserMessage(msgIdx, args);
        }


        #region Activity control

        /// <summary>
        /// These four methods only set bRunning, and Pause and Abort do the same thing. A request
        /// that is already running is not cancelled; it ends when its next send throws ERROR or
        /// when RxPkt times out because replies are dropped.
        /// </summary>
        public void Start()
        {
            bRunning = true;
        }
        public void Pause()
        {
            bRunning = false;
        }
        public void Continue()
        {
            bRunning = true;
        }
        public void Abort()
        {
            bRunning = false;
        }

        public ushort MasterNetAdr
        {
            get
            {
                return usMasterNetAdr;
            }
            set
            {
                usMasterNetAdr = value;
            }
        }

        /// <summary>
        /// Seconds; CheckCollision and CollisionMessages multiply it by 1000 to compare with tick
        /// counts.
        /// </summary>
        public int MasterCollisionTimeout
        {
            get
            {
                return iMasterCollisionTimeout;
            }
            set
            {
                iMasterCollisionTimeout = value;
            }
        }

        private string CollisionAdapter = String.Empty;
        /// <summary>
        /// Adapter name and detail text of the last foreign request, filled by RxDataFromSubLayer
        /// and shown by CollisionMessages.
        /// </summary>
        private string Slave_RxAdapter = String.Empty;
        private string Slave_RxAdapterDetails = String.Empty;

        /// <summary>
        /// Reports a collision while Slave_Rx lies less than MasterCollisionTimeout seconds in the
        /// past, once both stamps are set. Example: with a timeout of 60 and Slave_Rx at tick
        /// 100000, it returns true until tick 160000.
        /// </summary>
        private bool CheckCollision()
        {
            //Reset if Counter overflow
            if (Environment.TickCount < Slave_Rx || Environment.TickCount < Master_Tx)
            {
                // After the reset, Master_Tx is zero, so checks return false until this node sends
                // again and a foreign request arrives.
                Slave_Rx = 0;
                Slave_Tx = 0;

                Master_Rx = 0;
                Master_Tx = 0;
                return false;
            }
            // No collision is possible before this node has sent a request and heard a foreign
            // one.
            if (Master_Tx == 0)
                return false;

            if (Slave_Rx == 0)
                return false;

            if (MasterCollisionTimeout > 0 && Environment.TickCount < Slave_Rx + (MasterCollisionTimeout * 1000))
                return true;

            return false;
        }

        /// <summary>
        /// Pending is true from the first collision message until CollisionFinished is reported;
        /// the time field holds the tick of the last timeout message.
        /// </summary>
        private bool bCollisionPending = false;
        private int bCollisionMessageTime = 0;

        /// <summary>
        /// On collision, announces it once and repeats the timeout message at most once per timeout
        /// period, then always throws COLLISION. Without a collision, it reports the end of a
        /// pending collision once and clears the state.
        /// </summary>
        private void CollisionMessages(bool collState)
        {
            if (collState == true)
            {
                if (bCollisionPending == false)
                {
                    Messages.UserMessage(msg.CollisionDetection,
                         Slave_RxAdapter, Slave_RxAdapterDetails);
                    Messages.UserMessage(msg.MasterCollisionTimeout, Slave_RxAdapter, MasterCollisionTimeout / 60);
                    bCollisionPending = true;
                    bCollisionMessageTime = Environment.TickCount;
                }
                else
                {
                    // Example: with a timeout of 60 s and the last message at tick 10000, the next
                    // reminder goes out on the first collision call after tick 70000.
                    if (bCollisionMessageTime + (MasterCollisionTimeout * 1000) < Environment.TickCount)
                    {
                        Messages.UserMessage(msg.MasterCollisionTimeout, Slave_RxAdapter, MasterCollisionTimeout / 60);
                        bCollisionMessageTime = Environment.TickCount;
                    }
                }
                throw new RenmenoDataException(Result.COLLISION);
            }

            if (bCollisionPending == true)
            {
                Messages.UserMessage(msg.CollisionFinished, Slave_RxAdapter);
                bCollisionPending = false;
                bCollisionMessageTime = 0;
            }
        }

        #endregion Activity control

        #region General encodings

        /// <summary>
        /// Matches the channel number first (0 matches all), then three rules on usType. The
        /// channel's low-byte group bits must lie within the mask's low byte, every mask bit in
        /// 0x1F00 must be set in the channel, and bits 0xE000 must be equal. Example: MASK_SPOTVAL
        /// (0x090F) accepts type 0x0901 but rejects 0x2901 because of the TEST bit.
        /// </summary>
        public bool IsChInMask(cChInfo channelInfo, ushort mask, byte maskChNo)
        {
            if (maskChNo != 0 && channelInfo.bNo != maskChNo) //0 means all channels
                return false;

            byte maskLo = Tools.LoByte(mask);
            byte maskHi = Tools.HiByte(mask);

            ushort uiSrcType = channelInfo.usType;
            byte uiSrcTypeLo = Tools.LoByte(channelInfo.usType);
            byte uiSrcTypeHi = Tools.HiByte(channelInfo.usType);

            if ((maskLo & uiSrcTypeLo) != uiSrcTypeLo)
                return false;
            if ((mask & 0x1F00 & uiSrcType) != (mask & 0x1F00)) //0001 1111 0000 0000
                return false;
            if ((maskHi & 0xE0) != (uiSrcTypeHi & 0xE0)) //1110 0000
                return false;

            return true;
        }

        /// <summary>
        /// Splits the list at StatusSeparator and returns the part at the value's integer index,
        /// truncated toward zero: 1.7 with "Off|On" gives "On". Anything that throws, such as a
        /// null list or an index outside the parts, returns "???".
        /// </summary>
        public string StatusFromDecimal(decimal decValue, string StatusList)
        {
            string txtRes = "???";
            try
            {
                string[] specialDataTypes = StatusList.Split(StatusSeparator);
                if ((int)decValue <= specialDataTypes.Length)
                {
                    txtRes = specialDataTypes[(int)decValue];
                }
            }
            catch { }
            return txtRes;
        }

        /// <summary>
        /// Decodes a fixed-width field as code page 1252, stopping at the first zero byte and
        /// trimming whitespace, so both "AB\0\0" and "AB  " give "AB".
        /// </summary>
        private string DeserializeToString(byte[] bytes, int index, int count)
        {
            Encoding ENC = Encoding.GetEncoding(1252);
            int newCount = count;
            for (int i = 0; i < count; i++)
            {
                if (bytes[index + i] == 0)
                {
                    newCount = i;
                    break;
                }
            }
            string res = ENC.GetString(bytes, index, newCount);
            return res.Trim();
        }
        /// <summary>
        /// Encodes into exactly count bytes: longer text is cut at the byte level and shorter text
        /// is zero-padded, so no terminator remains when the text fills the field.
        /// </summary>
        private byte[] SerializeString(string strIn, int count)
        {
            byte[] binRes = new byte[count];
            Encoding ENC = Encoding.GetEncoding(1252);
            byte[] binStr = ENC.GetBytes(strIn);
            for (int i = 0; i < count; i++)
            {
                if (i < binStr.Length)
                    binRes[i] = binStr[i];
                else
                    binRes[i] = 0;
            }
            return binRes;
        }

        /// <summary>
        /// Reads DataArrSize values of the channel's DataType from the reader's current position,
        /// then applies gain and offset for ANALOG and COUNTER. Example: WORD 1000 with gain 0.1
        /// and offset -5 gives 95. Returns false, with a partly filled array, when too few bytes
        /// remain or the type is not one of the four handled.
        /// </summary>
        public bool DeserializeChData(cChInfo channelInfo, BinaryReader binRead, out decimal[] decArray)
        {
            try
            {
                decArray = new decimal[channelInfo.DataArrSize];
                for (int i = 0; i < channelInfo.DataArrSize; i++)
                {
                    // Checked before each value, so a short buffer ends the read with false
                    // instead of an end-of-stream exception.
                    int left = (int)binRead.BaseStream.Length - (int)binRead.BaseStream.Position;
                    switch (channelInfo.DataType)
                    {
                        case DataType.BYTE:
                            if (left < 1) return false;
                            decArray[i] = (decimal)binRead.ReadByte();
                            break;
                        case DataType.WORD:
                            if (left < 2) return false;
                            decArray[i] = (decimal)binRead.ReadUInt16();
                            break;
                        case DataType.DWORD:
                            if (left < 4) return false;
                            decArray[i] = (decimal)binRead.ReadUInt32();
                            break;
                        case DataType.FLOAT:
                            if (left < 4) return false;

                            // A float that decimal cannot hold, such as NaN or infinity, reads as
                            // 0.
                            try
                            {
                                decArray[i] = (decimal)binRead.ReadSingle();
                            }
                            catch
                            {
                                decArray[i] = new decimal(0);
                            }
                            break;
                        default:
                            return false;
                    }

                    // Groups other than ANALOG and COUNTER keep the raw value.
                    switch (channelInfo.DataGroup)
                    {
                        case DataGroup.DIGITAL:
                        case (DataGroup)0x03:
                        case DataGroup.STATUS:
                            break;
                        case DataGroup.ANALOG:
                        case DataGroup.COUNTER:
                            try
                            {
                                decArray[i] *= (decimal)channelInfo.fGain;
                                decArray[i] += (decimal)channelInfo.fOffset;
                            }
                            catch
                            {
                                decArray[i] = new decimal(0);
                            }
                            break;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Messages.Exception("RenmenoData:DeserializeChData", ex.Message);
                decArray = new decimal[0];
                return false;
            }
        }
        /// <summary>
        /// Inverse of DeserializeChData: missing values become 0, ANALOG and COUNTER values have
        /// the offset removed and are divided by the gain, and values are written little-endian.
        /// Example: 95 with gain 0.1 and offset -5 writes WORD 1000. Returns false with an empty
        /// array on any failure.
        /// </summary>
        public bool SerializeChData(cChInfo channelInfo, decimal[] decArrVal, out byte[] binData)
        {
            binData = new byte[0];
            try
            {
                Tools.oDataStream Dat = new Tools.oDataStream();
                for (int i = 0; i < channelInfo.DataArrSize; i++)
                {
                    decimal dec;
                    if (i >= decArrVal.Length)
                        dec = new decimal(0);
                    else
                        dec = decArrVal[i];

                    switch (channelInfo.DataGroup)
                    {
                        case DataGroup.ANALOG:
                        case DataGroup.COUNTER:
                            // A zero gain makes the division throw, and the value becomes 0.
                            try
                            {
                                dec -= (decimal)channelInfo.fOffset;
                                dec /= (decimal)channelInfo.fGain;
                            }
                            catch
                            {
                                dec = new decimal(0);
                            }
                            break;
                    }

                    switch (channelInfo.DataType)
                    {
                        case DataType.BYTE:
                            // A value outside the target type's range makes the explicit decimal
                            // cast throw, so the outer catch logs it and the method returns false.
                            byte b1 = (byte)dec;
                            Dat.DataWrite.Write(b1);
                            break;
                        case DataType.WORD:
                            ushort s1 = (ushort)dec;
                            Dat.DataWrite.Write(s1);
                            break;
                        case DataType.DWORD:
                            uint u1 = (uint)dec;
                            Dat.DataWrite.Write(u1);
                            break;
                        case DataType.FLOAT:
                            float f1 = (float)dec;
                            Dat.DataWrite.Write(f1);
                            break;
                        default:
                            return false;
                    }
                }
                binData = Dat.ToArray();
                return true;
            }
            catch (System.Exception ex)
            {
                Messages.Exception("RenmenoData:SerializeChData", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads consecutive 27-byte records (index, change, 16-byte name, start, size, mode). It
        /// returns the count of trailing bytes too few for another record, or -1 with a null list
        /// on error. Example: 60 bytes give two records and return 6.
        /// </summary>
        public int DeserializeBInfo(byte[] binBInfo, out ArrayList binAreaList)
        {
            try
            {
                MemoryStream Mem = new MemoryStream(binBInfo);
                BinaryReader binBR = new BinaryReader(Mem);
                binAreaList = new ArrayList();

                binAreaList.Clear();
                binBR.BaseStream.Position = 0;

                while ((binBR.BaseStream.Length - binBR.BaseStream.Position) >= 27)
                {
                    cBinAreaInfo Chn = new cBinAreaInfo();
                    Chn.Index = binBR.ReadByte();
                    Chn.Change = binBR.ReadByte();
                    Chn.Name = DeserializeToString(binBR.ReadBytes(16), 0, 16);
                    Chn.Start = binBR.ReadUInt32();
                    Chn.Size = binBR.ReadUInt32();
                    Chn.Mode = binBR.ReadByte();
                    binAreaList.Add(Chn);
                }
                return (int)(binBR.BaseStream.Length - binBR.BaseStream.Position);
            }
            catch (System.Exception ex)
            {
                Messages.Exception("RenmenoData:DeserializeBInfo", ex.Message);
                binAreaList = null;
                return -1;
            }
        }


        /// <summary>
        /// Parses records until the stream ends. Each has a fixed 23-byte part (number, type,
        /// format, level, 15-byte name plus a skipped byte) followed by a tail chosen by data
        /// group. The limits fParaLo and fParaHi start at the raw type range and are then scaled,
        /// and StatTxt collects state texts. An unknown type or a truncated stream logs the error
        /// and returns false with a null list.
        /// </summary>
        public bool DeserializeCInfo(byte[] binCInfo, out cChInfo[] ChInfoList)
        {
            try
            {
                MemoryStream itemStream = new MemoryStream(binCInfo);
                BinaryReader itemBR = new BinaryReader(itemStream);
                List<cChInfo> Res = new List<cChInfo>();
                int rno = 1;
                int sindex = 0;
                StringBuilder txtList = new StringBuilder();
                itemBR.BaseStream.Position = 0;
                while (itemBR.BaseStream.Position < itemBR.BaseStream.Length)
                {
                    txtList = new StringBuilder();
                    cChInfo chn = new cChInfo();
                    sindex = 0;

                    chn.bNo = itemBR.ReadByte();
                    chn.usType = itemBR.ReadUInt16();
                    chn.usFormat = itemBR.ReadUInt16();
                    chn.usLevel = itemBR.ReadUInt16();
                    chn.Name = DeserializeToString(itemBR.ReadBytes(15), 0, 15);
                    itemBR.ReadBytes(1);
                    chn.Unit = string.Empty;
                    chn.fGain = 1.0F;
                    chn.fOffset = 0.0F;

                    // Raw limits per type; WORD gives 0 to 65535. Double and any unlisted type
                    // throw, which fails the whole parse.
                    switch (chn.DataType)
                    {
                        case DataType.BYTE:
                            chn.fParaLo = 0.0F;
                            chn.fParaHi = 255.0F;
                            break;
                        case DataType.WORD:
                            chn.fParaLo = 0.0F;
                            chn.fParaHi = 65535.0F;
                            break;
                        case DataType.DWORD:
                            chn.fParaLo = 0.0F;
                            chn.fParaHi = 4.2949673E+9F;
                            break;
                        case DataType.FLOAT:
                            chn.fParaLo = float.MinValue;
                            chn.fParaHi = float.MaxValue;
                            break;
                        default:
                            throw new System.Exception("Unknown ChInfo.DataType");
                    }

                    switch (chn.DataGroup)
                    {
                        // Analog tail: a 7-byte unit and a pad byte, then two floats. They are
                        // read as gain and offset unless the PARAMETER bit 0x0400 is set, in which
                        // case they are taken directly as limits. Example: a BYTE channel with
                        // gain 0.5 and offset 10 gets limits 10 to 137.5.
                        case DataGroup.ANALOG:
                            chn.Unit = DeserializeToString(itemBR.ReadBytes(7), 0, 7);
                            chn.Unit = chn.Unit.Trim();
                            itemBR.ReadBytes(1);

                            if ((chn.usType & 0x0400) == 0)
                            {
                                chn.fGain = itemBR.ReadSingle();
                                chn.fOffset = itemBR.ReadSingle();
                                chn.fParaLo = (chn.fParaLo * chn.fGain) + chn.fOffset;
                                chn.fParaHi = (chn.fParaHi * chn.fGain) + chn.fOffset;
                            }
                            else
                            {
                                chn.fParaLo = itemBR.ReadSingle();
                                chn.fParaHi = itemBR.ReadSingle();
                                chn.fGain = 1.0F;
                                chn.fOffset = 0.0F;
                            }
                            break;
                        // Digital tail: two 15-byte texts, each followed by a pad byte, joined
                        // with StatusSeparator. The sindex count of 2 makes the text stick in
                        // StatTxt.
                        case DataGroup.DIGITAL:
                            txtList.Append(DeserializeToString(itemBR.ReadBytes(15), 0, 15));
                            txtList.Append(StatusSeparator);
                            sindex++;
                            itemBR.ReadBytes(1);
                            txtList.Append(DeserializeToString(itemBR.ReadBytes(15), 0, 15));
                            sindex++;
                            itemBR.ReadBytes(1);
                            chn.fParaLo = 0.0F;
                            chn.fParaHi = 1.0F;
                            break;
                        // Counter tail: the unit as for analog, then a gain only; the limits are
                        // scaled without an offset.
                        case DataGroup.COUNTER:
                            chn.Unit = DeserializeToString(itemBR.ReadBytes(7), 0, 7);
                            chn.Unit = chn.Unit.Trim();
                            itemBR.ReadBytes(1);
                            chn.fGain = itemBR.ReadSingle();
                            chn.fParaLo = chn.fParaLo * chn.fGain;
                            chn.fParaHi = chn.fParaHi * chn.fGain;
                            break;
                        // Status tail: a 16-bit length and that many bytes of zero-terminated
                        // texts. Each zero ends one text, an empty text becomes a space, and bytes
                        // after the last zero are ignored. Example: "Off\0On\0" gives "Off|On"
                        // with limits 0 to 1.
                        case DataGroup.STATUS:
                            ushort length = itemBR.ReadUInt16();
                            byte[] bin = itemBR.ReadBytes(length);
                            ushort startindex = 0;
                            for (ushort i = 0; i < bin.Length; i++)
                            {
                                if (bin[i] == 0)
                                {
                                    if (sindex > 0) txtList.Append(StatusSeparator);
                                    string ss = DeserializeToString(bin, startindex, i - startindex);
                                    if (ss == string.Empty) ss = " ";
                                    txtList.Append(ss);
                                    sindex++;
                                    startindex = (ushort)(i + 1);
                                }
                            }
                            chn.fParaLo = 0.0F;
                            chn.fParaHi = sindex - 1;
                            break;
                        // Group 3 and unlisted groups read no tail, so the next record starts
                        // right after the fixed part.
                        case (DataGroup)0x03:
                            break;
                    }

                    if (sindex > 0)
                    {
                        chn.StatTxt = txtList.ToString();
                    }
                    else
                    {
                        chn.StatTxt = string.Empty;
                    }

                    // A name equal to an earlier channel's, or an empty name once any channel
                    // precedes it, becomes "Replaced n", with n counting from 1 across the whole
                    // list.
                    foreach (cChInfo exChn in Res)
                    {
                        if (exChn.Name == chn.Name || chn.Name == string.Empty)
                        {
                            chn.Name = "Replaced " + rno;
                            rno++;
                            break;
                        }
                    }
                    Res.Add(chn);
                }
                ChInfoList = Res.ToArray();
                return true;
            }
            catch (System.Exception ex)
            {
                Messages.Exception("RenmenoData:DeserializeCInfo", ex.Message);
                ChInfoList = null;
                return false;
            }
        }
        /// <summary>
        /// Writes records in the layout DeserializeCInfo reads; the 16-byte name covers the 15-byte
        /// field and its pad byte. A DIGITAL channel needs at least two StatTxt parts, or the
        /// method returns false. STATUS writes a length of 16 per part, then each part in a 16-byte
        /// slot with zero bytes 0 to 14 turned into spaces, so "Off|On" writes 32 and two slots
        /// that read back as "Off" and "On".
        /// </summary>
        public bool SerializeCInfo(cChInfo[] channelInfoList, out byte[] binCInfo)
        {
            try
            {
                MemoryStream binStoreStream = new MemoryStream();
                BinaryWriter binStoreWriter = new BinaryWriter(binStoreStream);

                foreach (cChInfo chInfo in channelInfoList)
                {
                    binStoreWriter.Write(chInfo.bNo);
                    binStoreWriter.Write(chInfo.usType);
                    binStoreWriter.Write(chInfo.usFormat);
                    binStoreWriter.Write(chInfo.usLevel);
                    binStoreWriter.Write(SerializeString(chInfo.Name, 16));

                    switch (chInfo.DataGroup)
                    {
                        case DataGroup.ANALOG:
                            binStoreWriter.Write(SerializeString(chInfo.Unit, 8));
                            if ((chInfo.usType & 0x0400) == 0)
                            {
                                binStoreWriter.Write(chInfo.fGain);
                                binStoreWriter.Write(chInfo.fOffset);
                            }
                            else
                            {
                                binStoreWriter.Write(chInfo.fParaLo);
                                binStoreWriter.Write(chInfo.fParaHi);
                            }
                            break;
                        case DataGroup.DIGITAL:
                            string[] ss1 = chInfo.StatTxt.Split(StatusSeparator);
                            binStoreWriter.Write(SerializeString(ss1[0], 16));
                            binStoreWriter.Write(SerializeString(ss1[1], 16));
                            break;
                        case DataGroup.COUNTER:
                            binStoreWriter.Write(SerializeString(chInfo.Unit, 8));
                            binStoreWriter.Write(chInfo.fGain);
                            break;
                        case DataGroup.STATUS:
                            byte[] bb;
                            byte jj;
                            string[] ss2 = chInfo.StatTxt.Split(StatusSeparator);
                            binStoreWriter.Write((UInt16)(ss2.Length * 16));

                            foreach (string ss3 in ss2)
                            {
                                bb = SerializeString(ss3, 16);
                                for (jj = 0; jj < 15; jj++) if (bb[jj] == 0) bb[jj] = (byte)' ';
                                binStoreWriter.Write(bb);
                            }
                            break;
                    }
                }

                binStoreWriter.Flush();
                binCInfo = binStoreStream.ToArray();
                return true;
            }
            catch (System.Exception ex)
            {
                Messages.Exception("RenmenoData:DeserializeCInfo", ex.Message);
                binCInfo = new byte[0];
                return false;
            }

        }

        /// <summary>
        /// BreakActivity makes the next abort check inside a running request throw ABORT once;
        /// NewActivity clears that flag before a new sequence of requests.
        /// </summary>
        public void NewActivity()
        {
            Request.NewActivity();
        }
        public void BreakActivity()
        {
            Request.BreakActivity();
        }

        #endregion General encodings

        /// <summary>
        /// Encodes the packet into nbTx under lock(this) and passes the bytes to the base-class
        /// overload. Afterwards it stamps Slave_Tx or Master_Tx by the response bit, stamps the
        /// packet, and zeroes the shared receive timestamp.
        /// </summary>
        private bool TxDataToSubLayer(cRenmenoDataPacket TxCmd, CommArgs TxArgs)
        {
            if (bRunning == false)
                throw new RenmenoDataException(Result.ERROR);

            int i;

            lock (this) //Serialize TX calls
            {
                nbTx.Reset();
                nbTx.FwdWriteByte(Tools.LoByte(TxCmd.usSrc)); //Addr LoByte
                nbTx.FwdWriteByte(Tools.HiByte(TxCmd.usSrc)); //Addr HiByte
                nbTx.FwdWriteByte(Tools.LoByte(TxCmd.usDst)); //Addr LoByte
                nbTx.FwdWriteByte(Tools.HiByte(TxCmd.usDst)); //Addr HiByte
                nbTx.FwdWriteByte(TxCmd.bCtrl);
                nbTx.FwdWriteByte(TxCmd.bPktCnt);
                nbTx.FwdWriteByte((byte)TxCmd.bCmd);
                // bDataLen bytes are read from the start of Data, so callers must set the length
                // to match what they wrote.
                TxCmd.Data.DataPos = 0;
                for (i = 0; i < TxCmd.bDataLen; i++)
                {
                    nbTx.FwdWriteByte(TxCmd.Data.DataRead.ReadByte());
                }
                nbTx.SetPosToStart();

                // A pause that happens during encoding makes the call return false here instead of
                // throwing.
                if (bRunning == false) //Just before Sending...
                    return false;

                TxArgs.ProtocolID = PROTOCOL_ID;
                TxArgs.Protocol = CommArgs.ProtocolList.RENMENO_DATA;
                TxDataToSubLayer(nbTx.ToArray(), TxArgs); //Call Base - Call

                if (TxCmd.IsResponse)
                    Slave_Tx = Environment.TickCount;
                else
                    Master_Tx = Environment.TickCount;

                TxCmd.iTimestamp = Environment.TickCount;
                lock (RxCmdIn)
                {
                    RxCmdIn.iTimestamp = 0;
                    RxResDat.Clear();
                }
            }
            return true;
        }

        #region Request

        /// <summary>
        /// Master side. Each public request fills the shared TxCmd, sends it through SendRequest
        /// and waits in RxPkt until ReceiveData delivers a verified reply into RxCmd. Every request
        /// method locks typeof(SecuritySwitch), so requests from all instances run one at a time.
        /// Multi-packet reads echo the reply's counter back until a reply carries counter 0.
        /// </summary>
        public class cRequest
        {
            private RenmenoData pSD;
            private cRenmenoDataPacket TxCmd;
            private cRenmenoDataPacket RxCmd;
            private CommArgs RxCmdArgs;
            /// <summary>
            /// Handshake flag: RxPkt clears it before each wait and ReceiveData sets it. While it
            /// is still set, ReceiveData waits in 10 ms steps and drops the new reply after 21
            /// tries, about 210 ms.
            /// </summary>
            private bool RxCmdArrived = false;
            /// <summary>
            /// Maps network addresses to IPv4 addresses, stored as long, learned from verified
            /// Ethernet replies so that later requests can go to one IP instead of a broadcast.
            /// </summary>
            private Hashtable htNetAdr2Ip = new Hashtable();

            private bool bAbortRequest = false;
            private bool bUseProxy = false;

            public cRequest(RenmenoData renmenoData)
            {
                pSD = renmenoData;
                TxCmd = new cRenmenoDataPacket();
                RxCmd = new cRenmenoDataPacket();
                RxCmdArgs = new CommArgs();
            }

            public void NewActivity()
            {
                bAbortRequest = false;
            }
            public void BreakActivity()
            {
                bAbortRequest = true;
            }

            /// <summary>
            /// Throws ABORT once per BreakActivity, clearing the flag first, and otherwise calls
            /// the collision check.
            /// </summary>
            private void ShallAbortCmd()
            {
                if (bAbortRequest)
                {
                    bAbortRequest = false;
                    throw new RenmenoDataException(Result.ABORT);
                }
                this.pSD.CheckCollision();
            }

            /// <summary>
            /// Builds the control byte, checks for abort, chooses the target, sends, raises the Tx
            /// event and checks for abort again. The control byte, destination and command are
            /// taken from the TxCmd field, which is what every caller passes as TxOut.
            /// </summary>
            private void SendRequest(cRenmenoDataPacket TxOut)
            {
                // Requests never carry the response bit 0x40.
                TxCmd.bCtrl = 0;

                if (TxCmd.usDst == BROADCAST)
                    TxCmd.bCtrl += 0x80;

                if (bUseProxy == true)
                    TxCmd.bCtrl += 0x10;

                ShallAbortCmd();

                #region TxCmdArgs

                CommArgs TxCmdArgs = new CommArgs();
                TxCmdArgs.ProtocolID = PROTOCOL_ID;
                TxCmdArgs.Protocol = CommArgs.ProtocolList.RENMENO_DATA;
                TxCmdArgs.ProtocolAppearance = CommArgs.Appearance.MASTER;

                // RxCmdArgs describes the last reply received. IP routing is used when that reply
                // came over Ethernet; otherwise the args go down without an IP.
                if (RxCmdArgs.Adapter == CommArgs.AdapterList.ETHERNET)
                {
                    // A network scan or an address change can move devices, so the address-to-IP
                    // table is cleared first.
                    if (TxCmd.bCmd == RenmenoData.Cmds.GET_NET_START || TxCmd.bCmd == RenmenoData.Cmds.CFG_NETADR)
                        htNetAdr2Ip.Clear();

                    if (TxCmd.usDst == BROADCAST)
                    {
                        // SYN_ONLINE goes once to each distinct known IP instead of a network
                        // broadcast; with an empty table nothing is sent.
                        if (TxCmd.bCmd == RenmenoData.Cmds.SYN_ONLINE)
                        {
                            List<long> IPs = new List<long>();
                            foreach (DictionaryEntry di in htNetAdr2Ip)
                            {
                                if (!IPs.Contains((long)di.Value))
                                    IPs.Add((long)di.Value);
                            }
                            foreach (long ip in IPs)
                            {
                                TxCmdArgs.IP = new IPAddress((long)ip);
                                this.pSD.TxDataToSubLayer(TxOut, TxCmdArgs);
                            }
                        }
                        else
                        {
                            TxCmdArgs.IP = IPAddress.Broadcast;
                            this.pSD.TxDataToSubLayer(TxOut, TxCmdArgs);
                        }
                    }
                    else
                    {
                        // Destinations with no known IP fall back to the broadcast address.
                        if (htNetAdr2Ip.Contains(TxCmd.usDst))
                            TxCmdArgs.IP = new IPAddress((long)htNetAdr2Ip[TxCmd.usDst]);
                        else
                            TxCmdArgs.IP = IPAddress.Broadcast;
                        this.pSD.TxDataToSubLayer(TxOut, TxCmdArgs); //Call Base
                    }
                }
                else
                {
                    this.pSD.TxDataToSubLayer(TxOut, TxCmdArgs); //Call Base
                }

                if (this.pSD.evMasterTxPacket != null)
                    this.pSD.evMasterTxPacket();

                #endregion TxCmdArgs

                ShallAbortCmd();
            }
            /// <summary>
            /// Accepts only a non-broadcast response to the same command. When both counters are
            /// non-zero, the reply's counter must be one below the sent one: a sent 5 accepts only
            /// 4, or a reply with 0. The reply must also come from the addressed device, unless the
            /// request was a broadcast or a network scan. An accepted Ethernet reply records the
            /// sender's IP; any other adapter clears the table.
            /// </summary>
            private bool VerifyRxCmd()
            {
                if (RxCmd.IsBroadcast == true) return false;

                if (RxCmd.IsResponse == false) return false;

                if (RxCmd.bCmd != TxCmd.bCmd) return false;

                if (RxCmd.bPktCnt != 0x00 && TxCmd.bPktCnt != 0x00)
                    if (RxCmd.bPktCnt != TxCmd.bPktCnt - 1) return false;

                if (!TxCmd.IsBroadcast && !((RxCmd.bCmd == Cmds.GET_NET_START) || (RxCmd.bCmd == Cmds.GET_NET)))
                    if (RxCmd.usSrc != TxCmd.usDst) return false;

                if (RxCmdArgs.Adapter == CommArgs.AdapterList.ETHERNET)
                {
                    htNetAdr2Ip[RxCmd.usSrc] = RxCmdArgs.IP.Address;
                }
                else
                {
                    htNetAdr2Ip.Clear();
                }

                return true;
            }

            /// <summary>
            /// Polls for ReceiveData in RxPktSleep steps, checking abort and collision at each
            /// step. It returns false once the summed sleep exceeds usRxTimeout. On success it
            /// rewinds RxCmd's data and raises the Rx event.
            /// </summary>
            private bool RxPkt(ushort usRxTimeout)
            {
                int iWaitTime = 0;
                while (true)
                {
                    RxCmdArrived = false;
                    while (!RxCmdArrived)
                    {
                        ShallAbortCmd();
                        Thread.Sleep(this.pSD.Timing.RxPktSleep);
                        iWaitTime += this.pSD.Timing.RxPktSleep;
                        if (iWaitTime > usRxTimeout)
                        {
                            return false;
                        }
                    }
                    ShallAbortCmd();
                    if (VerifyRxCmd()) break;
                    // A rejected reply does not restart the timeout; waiting continues from the
                    // time already spent.
                    this.pSD.PacketError++;
                }
                RxCmd.Data.DataPos = 0;

                if (this.pSD.evMasterRxPacket != null)
                    this.pSD.evMasterRxPacket();

                return true;
            }

            /// <summary>
            /// Copies the shared RxCmdIn into this request's own RxCmd and args, then sets
            /// RxCmdArrived. It runs while RxDataFromSubLayer holds the RxCmdIn lock.
            /// </summary>
            internal void ReceiveData(cRenmenoDataPacket RxCmdIn, CommArgs args)
            {
                int i = 0;

                while (RxCmdArrived)
                {
                    Thread.Sleep(10);
                    i++;
                    if (i > 20)
                        return;
                }
                RxCmdArgs = args.Clone();

                RxCmd.iTimestamp = RxCmdIn.iTimestamp;
                RxCmd.usSrc = RxCmdIn.usSrc;
                RxCmd.usDst = RxCmdIn.usDst;
                RxCmd.bCtrl = RxCmdIn.bCtrl;
                RxCmd.bPktCnt = RxCmdIn.bPktCnt;
                RxCmd.bCmd = RxCmdIn.bCmd;
                RxCmd.bDataLen = RxCmdIn.bDataLen;
                RxCmd.Data.DataPos = 0;
                RxCmdIn.Data.DataPos = 0;
                for (int i1 = 0; i1 < RxCmdIn.bDataLen; i1++)
                {
                    RxCmd.Data.DataWrite.Write(RxCmdIn.Data.DataRead.ReadByte());
                }

                RxCmd.Data.DataPos = 0;
                RxCmdArrived = true;
            }

            public bool UseProxy
            {
                get { return bUseProxy; }
                set { bUseProxy = value; }
            }
            /// <summary>
            /// GetNetStart and GetNet differ only in the command byte. Both broadcast and collect
            /// every reply until one full RxPktTimeout passes without one, so they last at least
            /// that long and always return true.
            /// </summary>
            public bool GetNetStart(out cDevInfo[] ResDevInfo)
            {
                return GetNetInternal(true, BROADCAST, out ResDevInfo);
            }
            public bool GetNet(out cDevInfo[] ResDevInfo)
            {
                return GetNetInternal(false, BROADCAST, out ResDevInfo);
            }

            /// <summary>
            /// Scans below the parent's address; children that report a sub-device have
            /// ParentDevKey replaced by the parent's own key.
            /// </summary>
            public bool GetNetChilds(cDevInfo ParentDevInfo, out cDevInfo[] ChildDevInfos)
            {
                if (GetNetInternal(false, ParentDevInfo.usNetAdr, out ChildDevInfos))
                {
                    for (int i = 0; i < ChildDevInfos.Length; i++)
                    {
                        if (ChildDevInfos[i].ParentDevKey != string.Empty)
                            ChildDevInfos[i].ParentDevKey = ParentDevInfo.DevKey;
                    }
                    return true;
                }
                return false;
            }
            private bool GetNetInternal(bool bStart, ushort usNetAdr, out cDevInfo[] ResDevInfo)
            {
                // Shared by all request methods, so TxCmd, RxCmd and RxCmdArrived serve one
                // request at a time.
                lock (typeof(SecuritySwitch))
                {
                    TxCmd.usSrc = pSD.usMasterNetAdr;
                    TxCmd.usDst = usNetAdr;
                    TxCmd.bCmd = bStart ? Cmds.GET_NET_START : Cmds.GET_NET;
                    TxCmd.bDataLen = 0;
                    TxCmd.bPktCnt = 0;
                    SendRequest(TxCmd);

                    RenmenoData.UserMessage(msg.Detection_Continue);
                    ArrayList DevList = new ArrayList();
                    // Each RxPkt call starts its timer anew, so the scan ends only after a quiet
                    // period of RxPktTimeout.
                    while (RxPkt(pSD.Timing.RxPktTimeout))
                    {
                        cDevInfo DevInfo = new cDevInfo();
                        // Reply layout: a 4-byte serial and an 8-byte type. A 26-byte reply adds
                        // two skipped bytes and a second serial and type; their key becomes
                        // ParentDevKey, and that type is appended to CInfoType after "@".
                        DevInfo.uiDevSn = RxCmd.Data.DataRead.ReadUInt32();
                        DevInfo.DevType = pSD.DeserializeToString(RxCmd.Data.DataRead.ReadBytes(8), 0, 8);
                        DevInfo.usNetAdr = RxCmd.usSrc;
                        DevInfo.CInfoType = DevInfo.DevType;
                        // Taken from the proxy bit of the sent request, not of the reply.
                        DevInfo.GatewayFlag = TxCmd.IsProxyUsed;

                        if (RxCmd.bDataLen == 26)
                        {
                            cDevInfo SubDevInfo = new cDevInfo();
                            RxCmd.Data.DataRead.ReadUInt16();
                            SubDevInfo.uiDevSn = RxCmd.Data.DataRead.ReadUInt32();
                            SubDevInfo.DevType = pSD.DeserializeToString(RxCmd.Data.DataRead.ReadBytes(8), 0, 8);
                            DevInfo.CInfoType += "@" + SubDevInfo.DevType;
                            DevInfo.ParentDevKey = SubDevInfo.DevKey;
                        }
                        else
                        {
                            DevInfo.ParentDevKey = string.Empty;
                        }

                        DevList.Add(DevInfo);
                        RenmenoData.UserMessage(msg.Detection_Device, DevInfo.DevKey);
                    }

                    ResDevInfo = (cDevInfo[])DevList.ToArray(typeof(cDevInfo));
                    return true;
                }
            }

            /// <summary>
            /// Broadcasts binData, waits for no reply and pauses SetLimitDelay; it returns true
            /// whenever no exception is thrown.
            /// </summary>
            public bool PdeLimit(byte[] binData)
            {
                lock (typeof(SecuritySwitch))
                {
                    TxCmd.usSrc = pSD.usMasterNetAdr;
                    TxCmd.usDst = BROADCAST;
                    TxCmd.bCmd = Cmds.PDE_LIMIT;
                    TxCmd.bPktCnt = 0;
                    TxCmd.bDataLen = (byte)binData.Length;
                    TxCmd.Data.DataPos = 0;
                    TxCmd.Data.DataWrite.Write(binData);
                    SendRequest(TxCmd);
                    Thread.Sleep(this.pSD.Timing.SetLimitDelay);
                }
                return true;
            }

            /// <summary>
            /// Broadcasts a serial and a new address, and succeeds only if the reply carries the
            /// same serial from that address. A reply from another address writes that address back
            /// into DevInfo and returns false; no reply returns false.
            /// </summary>
            public bool CfgNetAdr(cDevInfo DevInfo)
            {
                lock (typeof(SecuritySwitch))
                {
                    TxCmd.usSrc = pSD.usMasterNetAdr;
                    TxCmd.usDst = BROADCAST;
                    TxCmd.bCmd = Cmds.CFG_NETADR;
                    TxCmd.bDataLen = 6;
                    TxCmd.bPktCnt = 0;
                    TxCmd.Data.DataPos = 0;
                    TxCmd.Data.DataWrite.Write(DevInfo.uiDevSn);
                    TxCmd.Data.DataWrite.Write(DevInfo.usNetAdr);
                    SendRequest(TxCmd);
                    if (RxPkt(pSD.Timing.RxPktTimeout))
                    {
                        uint uiDevSn = RxCmd.Data.DataRead.ReadUInt32();
                        ushort usNetAdr = RxCmd.usSrc;
                        if (DevInfo.uiDevSn != uiDevSn)
                            return false;
                        if (DevInfo.usNetAdr != usNetAdr)
                        {
                            DevInfo.usNetAdr = usNetAdr;
                            return false;
                        }
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Broadcasts a serial and fills ResDevInfo with the serial, type and sender address
            /// from the first verified reply.
            /// </summary>
            public bool SearchDev(cDevInfo DevInfo, ref cDevInfo ResDevInfo)
            {
                lock (typeof(SecuritySwitch))
                {
                    TxCmd.usSrc = pSD.usMasterNetAdr;
                    TxCmd.usDst = BROADCAST;
                    TxCmd.bCmd = Cmds.SEARCH_DEV;
                    TxCmd.bDataLen = 4;
                    TxCmd.bPktCnt = 0;
                    TxCmd.Data.DataPos = 0;
                    TxCmd.Data.DataWrite.Write(DevInfo.uiDevSn);
                    SendRequest(TxCmd);
                    if (RxPkt(pSD.Timing.RxPktTimeout))
                    {
                        ResDevInfo.uiDevSn = RxCmd.Data.DataRead.ReadUInt32();
                        ResDevInfo.DevType = pSD.DeserializeToString(RxCmd.Data.DataRead.ReadBytes(8), 0, 8);
                        ResDevInfo.usNetAdr = RxCmd.usSrc;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Reads the channel table block by block. The first request carries counter 0, and
            /// each later one echoes the last reply's counter, so replies counting 3, 2, 1, 0 give
            /// four blocks appended in order. A timeout resends the same request; after ReqRetry
            /// retries of one block, the next timeout fails the download.
            /// </summary>
            public bool GetCInfo(cDevInfo DevInfo, out byte[] binDat)
            {
                byte bPktCnt = 0;
                int iLoop = 0;
                byte bLoopErrCnt = 0;
                MemoryStream MemBin = new MemoryStream();
                binDat = new byte[0];
                lock (typeof(SecuritySwitch))
                {
                    bPktCnt = 0;
                    iLoop = 0;
                    bLoopErrCnt = 0;
                    MemBin.SetLength(0);
                    binDat = new byte[0];

                    RenmenoData.UserMessage(msg.Download_Start);
                    do
                    {
                        TxCmd.usSrc = pSD.usMasterNetAdr;
                        TxCmd.usDst = DevInfo.usNetAdr;
                        TxCmd.bCmd = Cmds.GET_CINFO;
                        TxCmd.bDataLen = 0;
                        TxCmd.bPktCnt = bPktCnt;
                        TxCmd.Data.DataPos = 0;
                        SendRequest(TxCmd);
                        if (RxPkt(pSD.Timing.RxPktTimeout))
                        {
                            bLoopErrCnt = 0;
                            iLoop++;
                            MemBin.Write(RxCmd.Data.DataRead.ReadBytes(RxCmd.bDataLen), 0, RxCmd.bDataLen);
                            bPktCnt = RxCmd.bPktCnt;
                            if (bPktCnt > 0) RenmenoData.UserMessage(msg.Download_block, bPktCnt);
                        }
                        else
                        {
                            bLoopErrCnt++;
                            if (bLoopErrCnt > pSD.Timing.ReqRetry)
                            {
                                RenmenoData.UserMessage(msg.Download_failed);
                                return false;
                            }
                        }
                    }
                    while (!((bPktCnt == 0) && (iLoop > 0)));

                    RenmenoData.UserMessage(msg.Download_finished);

                    binDat = MemBin.ToArray();
                    return true;
                }
            }

            /// <summary>
            /// Same block loop as GetCInfo for GET_BINFO, without progress messages.
            /// </summary>
            public bool GetBInfo(cDevInfo devInfo, out byte[] binDat)
            {
                Byte bPktCnt = 0;
                int iLoop = 0;
                byte bLoopErrCnt = 0;
                MemoryStream MemBin = new MemoryStream();
                binDat = new byte[0];
                lock (typeof(SecuritySwitch))
                {
                    bPktCnt = 0;
                    iLoop = 0;
                    bLoopErrCnt = 0;
                    MemBin.SetLength(0);
                    binDat = new byte[0];

                    do
                    {
                        TxCmd.usSrc = pSD.usMasterNetAdr;
                        TxCmd.usDst = devInfo.usNetAdr;
                        TxCmd.bCmd = Cmds.GET_BINFO;
                        TxCmd.bDataLen = 0;
                        TxCmd.bPktCnt = bPktCnt;
                        TxCmd.Data.DataPos = 0;
                        SendRequest(TxCmd);
                        if (RxPkt(pSD.Timing.RxPktTimeout))
                        {
                            bLoopErrCnt = 0;
                            iLoop++;
                            MemBin.Write(RxCmd.Data.DataRead.ReadBytes(RxCmd.bDataLen), 0, RxCmd.bDataLen);
                            bPktCnt = RxCmd.bPktCnt;
                        }
                        else
                        {
                            bLoopErrCnt++;
                            if (bLoopErrCnt > pSD.Timing.ReqRetry)
                            {
                                return false;
                            }
                        }
                    }
                    while (!((bPktCnt == 0) && (iLoop > 0)));

                    binDat = MemBin.ToArray();
                    return true;
                }
            }

            /// <summary>
            /// Same block loop; each request repeats index, start and size. Each reply carries the
            /// echoed index and offset, then a 16-bit count and that many bytes. On success, size
            /// is set to the bytes collected.
            /// </summary>
            public bool GetBinData(cDevInfo devInfo, byte index, int start, ref int size, out byte[] binData)
            {
                Byte bPktCnt = 0;
                int iLoop = 0;
                byte bLoopErrCnt = 0;
                MemoryStream memBin = new MemoryStream();
                binData = new byte[0];
                lock (typeof(SecuritySwitch))
                {
                    bPktCnt = 0;
                    iLoop = 0;
                    bLoopErrCnt = 0;
                    memBin.SetLength(0);
                    binData = new byte[0];

                    do
                    {
                        TxCmd.usSrc = pSD.usMasterNetAdr;
                        TxCmd.usDst = devInfo.usNetAdr;
                        TxCmd.bCmd = Cmds.GET_BIN;
                        TxCmd.bDataLen = 7;
                        TxCmd.bPktCnt = bPktCnt;
                        TxCmd.Data.DataPos = 0;
                        TxCmd.Data.DataWrite.Write(index);
                        TxCmd.Data.DataWrite.Write((UInt32)start);
                        TxCmd.Data.DataWrite.Write((UInt16)size);
                        SendRequest(TxCmd);
                        if (RxPkt(pSD.Timing.RxPktTimeout))
                        {
                            bLoopErrCnt = 0;
                            iLoop++;
                            RxCmd.Data.DataRead.ReadByte();
                            RxCmd.Data.DataRead.ReadUInt32();
                            ushort dataCnt = RxCmd.Data.DataRead.ReadUInt16();
                            // Start moves past each block, so after blocks of 200 and 100 bytes
                            // from start 0, the second request asked from 200 and size returns
                            // 300.
                            start += dataCnt;
                            memBin.Write(RxCmd.Data.DataRead.ReadBytes(dataCnt), 0, dataCnt);
                            bPktCnt = RxCmd.bPktCnt;
                        }
                        else
                        {
                            bLoopErrCnt++;
                            if (bLoopErrCnt > pSD.Timing.ReqRetry)
                            {
                                return false; ;
                            }
                        }
                    }
                    while (!((bPktCnt == 0) && (iLoop > 0)));

                    binData = memBin.ToArray();
                    size = (int)memBin.Length;
                    return true;
                }
            }
            /// <summary>
            /// Sends index, start, size and the bytes in one packet; the 7 leading bytes leave room
            /// for at most 248 data bytes. Any verified reply counts as success, and the packet is
            /// tried up to 1 + ReqRetry times.
            /// </summary>
            public bool SetBinData(cDevInfo DevInfo, byte index, int start, int size, byte[] binData)
            {
                byte ErrCnt;

                lock (typeof(SecuritySwitch))
                {
                    ErrCnt = 0;
                    do
                    {
                        TxCmd.usSrc = pSD.usMasterNetAdr;
                        TxCmd.usDst = DevInfo.usNetAdr;
                        TxCmd.bCmd = Cmds.SET_BIN;
                        TxCmd.bDataLen = (byte)(7 + binData.Length);
                        TxCmd.bPktCnt = 0;
                        TxCmd.Data.DataPos = 0;
                        TxCmd.Data.DataWrite.Write(index);
                        TxCmd.Data.DataWrite.Write((UInt32)start);
                        TxCmd.Data.DataWrite.Write((UInt16)size);
                        TxCmd.Data.DataWrite.Write(binData);
                        SendRequest(TxCmd);

                        RxCmd.Data.DataPos = 0;
                        if (RxPkt(pSD.Timing.RxPktTimeout))
                        {
                            RenmenoData.UserMessage(msg.SetParameter_succeeded);
                            return true;
                        }
                    }
                    while (++ErrCnt <= pSD.Timing.ReqRetry);

                    RenmenoData.UserMessage(msg.SetParameter_failed);
                    return false;
                }
            }
            /// <summary>
            /// Sends a 32-bit time value to all devices without awaiting a reply, then pauses
            /// SyncOnlineDelay. Over Ethernet it reaches only IPs learned from earlier replies.
            /// </summary>
            public bool SyncOnline(uint uiUnixTime)
            {
                lock (typeof(SecuritySwitch))
                {
                    TxCmd.usSrc = pSD.usMasterNetAdr;
                    TxCmd.usDst = BROADCAST;
                    TxCmd.bCmd = Cmds.SYN_ONLINE;
                    TxCmd.bDataLen = 4;
                    TxCmd.bPktCnt = 0;
                    TxCmd.Data.DataPos = 0;
                    TxCmd.Data.DataWrite.Write(uiUnixTime);
                    SendRequest(TxCmd);
                    Thread.Sleep(pSD.Timing.SyncOnlineDelay);
                    return true;
                }
            }

            /// <summary>
            /// Reads channel values with the block loop, sending mask and channel index each time;
            /// devices with a parent get RxChildAddTimeout more per reply.
            /// </summary>
            public bool GetData(cDevInfo DevInfo, ushort usChMask, byte bChIdx, out byte[] binRes)
            {
                byte bPktCnt = 0;
                int iLoop = 0;
                byte bLoopErrCnt = 0;
                binRes = new byte[0];
                MemoryStream MemBin = new MemoryStream();
                lock (typeof(SecuritySwitch))
                {
                    bPktCnt = 0;
                    iLoop = 0;
                    bLoopErrCnt = 0;
                    binRes = new byte[0];
                    do
                    {
                        TxCmd.usSrc = pSD.usMasterNetAdr;
                        TxCmd.usDst = DevInfo.usNetAdr;
                        TxCmd.bCmd = Cmds.GET_DATA;
                        TxCmd.bDataLen = 3;
                        TxCmd.bPktCnt = bPktCnt;
                        TxCmd.Data.DataPos = 0;
                        TxCmd.Data.DataWrite.Write(usChMask);
                        TxCmd.Data.DataWrite.Write(bChIdx);
                        SendRequest(TxCmd);

                        RxCmd.Data.DataPos = 0;
                        ushort usRxTimeout = pSD.Timing.RxPktTimeout;
                        if (DevInfo.HasParent == true)
                            usRxTimeout += pSD.Timing.RxChildAddTimeout;
                        if (RxPkt(usRxTimeout))
                        {
                            RenmenoData.UserMessage(msg.GetData_succeeded);
                            bLoopErrCnt = 0;
                            iLoop++;
                            MemBin.Write(RxCmd.Data.DataRead.ReadBytes(RxCmd.bDataLen), 0, RxCmd.bDataLen);
                            bPktCnt = RxCmd.bPktCnt;
                        }
                        else
                        {
                            RenmenoData.UserMessage(msg.GetData_failed);
                            // With a proxy, the first missing reply fails the read instead of
                            // being retried.
                            if (pSD.Request.UseProxy == true)
                                return false;
                            bLoopErrCnt++;
                            if (bLoopErrCnt > pSD.Timing.ReqRetry)
                            {
                                return false;
                            }
                        }
                    }
                    while (!((bPktCnt == 0) && (iLoop > 0)));

                    binRes = MemBin.ToArray();
                    return true;
                }
            }

            /// <summary>
            /// Writes values behind the mask, channel index and a duration of 1. It reports each
            /// retry and tries up to 1 + ReqRetry times; these 5 leading bytes leave room for at
            /// most 250 data bytes.
            /// </summary>
            public bool SetData(cDevInfo DevInfo, ushort usChMask, byte bChIdx, byte[] binData)
            {
                byte ErrCnt;
                ushort usDuration;
                lock (typeof(SecuritySwitch))
                {
                    ErrCnt = 0;
                    usDuration = 1;
                    do
                    {
                        if (ErrCnt > 0)
                            RenmenoData.UserMessage(msg.SetParameter_retry);

                        TxCmd.usSrc = pSD.usMasterNetAdr;
                        TxCmd.usDst = DevInfo.usNetAdr;
                        TxCmd.bCmd = Cmds.SET_DATA;
                        TxCmd.bDataLen = (byte)(5 + binData.Length);
                        TxCmd.bPktCnt = 0;
                        TxCmd.Data.DataPos = 0;
                        TxCmd.Data.DataWrite.Write(usChMask);
                        TxCmd.Data.DataWrite.Write(bChIdx);
                        TxCmd.Data.DataWrite.Write(usDuration);
                        TxCmd.Data.DataWrite.Write(binData);
                        SendRequest(TxCmd);

                        RxCmd.Data.DataPos = 0;
                        if (RxPkt(pSD.Timing.RxPktTimeout))
                        {
                            RenmenoData.UserMessage(msg.SetParameter_succeeded);
                            return true;
                        }
                    }
                    while (++ErrCnt <= pSD.Timing.ReqRetry);

                    RenmenoData.UserMessage(msg.SetParameter_failed);
                    return false;
                }
            }
        }

        #endregion

        #region Response

        /// <summary>
        /// Slave side. ReceiveData copies each incoming request into RxCmd and its payload into
        /// ResData, then raises ReceiveEvent when a packet with counter 0 arrives. SendData answers
        /// the requester stored in RxCmd.
        /// </summary>
        public class cResponse
        {
            public delegate void EventHandler(object sender, CommArgs args);
            private EventHandler ResponseReceivedEvent;
            bool result;

            RenmenoData pSD;

            private cRenmenoDataPacket TxCmd;
            public cRenmenoDataPacket RxCmd;

            public event EventHandler ReceiveEvent
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { ResponseReceivedEvent += value; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { ResponseReceivedEvent -= value; }
            }
            /// <summary>
            /// Payload of the latest request packet; cleared on each incoming packet.
            /// </summary>
            public Tools.oDataStream ResData = new Tools.oDataStream();

            public cResponse(RenmenoData renmenoData)
            {
                pSD = renmenoData;
                TxCmd = new cRenmenoDataPacket();
                RxCmd = new cRenmenoDataPacket();
            }

            /// <summary>
            /// Sets the control byte to exactly 0x40 and the args to slave, then returns
            /// TxDataToSubLayer's result.
            /// </summary>
            private bool Send(cRenmenoDataPacket TxOut, CommArgs TxArgs)
            {
                TxOut.bCtrl = 0x40; //Response
                TxArgs.ProtocolAppearance = CommArgs.Appearance.SLAVE;

                result = pSD.TxDataToSubLayer(TxOut, TxArgs);
                return result;
            }

            /// <summary>
            /// Up to 255 bytes go in one packet with counter 0. Longer data goes in 255-byte
            /// packets with falling counters, each waiting for the requester's follow-up before
            /// continuing, and the rest goes last with counter 0. Example: 600 bytes start the
            /// count at 3 and send 255 with 2, 255 with 1, then 90 with 0.
            /// </summary>
            public Result SendData(ushort usSrcAdr, Tools.oDataStream Data, Cmds cmd, CommArgs args)
            {
                byte PktCnt = 0;
                Int64 LeftLength;
                byte lastPktCnt = 0;

                TxCmd.usSrc = usSrcAdr;
                TxCmd.usDst = RxCmd.usSrc;
                TxCmd.bCmd = cmd;
                if (Data.Length > MAX_DATA_SIZE)
                {
                    LeftLength = Data.Length;
                    PktCnt = (byte)((LeftLength / MAX_DATA_SIZE) + 1);
                    Data.DataPos = 0;
                    do
                    {
                        if (LeftLength > MAX_DATA_SIZE)
                        {
                            PktCnt--;
                            TxCmd.bDataLen = (byte)MAX_DATA_SIZE;
                            TxCmd.Data.DataPos = 0;
                            TxCmd.Data.DataWrite.Write(Data.DataRead.ReadBytes((int)(MAX_DATA_SIZE)));
                            LeftLength -= (Int64)(MAX_DATA_SIZE);
                            TxCmd.bPktCnt = PktCnt;

                            // Zeroing the stamp and counter before sending lets the wait below see
                            // only requests that arrive after this packet.
                            RxCmd.iTimestamp = 0;
                            RxCmd.bPktCnt = 0;
                            result = Send(TxCmd, args);
                            if (!result)
                            {
                                return Result.ABORT;
                            }

                            // ReceiveData stamps RxCmd only for a request with a non-zero counter;
                            // with no such request within RxPktTimeout, the method returns
                            // TIMEOUT.
                            int iWaitTime = 0;
                            while (RxCmd.iTimestamp == 0)
                            {
                                Thread.Sleep(pSD.Timing.RxPktSleep);
                                iWaitTime += pSD.Timing.RxPktSleep;
                                if (iWaitTime > pSD.Timing.RxPktTimeout)
                                {
                                    return Result.TIMEOUT;
                                }
                            }

                            // While the requester's counter equals the one already answered, the
                            // same packet is resent every 500 ms; zeroing the counter first means
                            // only a newly arrived request ends the loop.
                            while (lastPktCnt == RxCmd.bPktCnt)
                            {
                                RxCmd.bPktCnt = 0;
                                Send(TxCmd, args);
                                System.Threading.Thread.Sleep(500);
                            }
                            lastPktCnt = RxCmd.bPktCnt;
                        }
                        else
                        {
                            // The remainder, which may be exactly 255 bytes, goes with counter 0,
                            // and nothing waits for a follow-up.
                            TxCmd.bDataLen = (byte)LeftLength;
                            TxCmd.Data.DataPos = 0;
                            TxCmd.Data.DataWrite.Write(Data.DataRead.ReadBytes((int)LeftLength));
                            PktCnt = 0;
                            TxCmd.bPktCnt = PktCnt;
                            Send(TxCmd, args);
                        }
                    }
                    while (PktCnt != 0);
                }
                else
                {
                    TxCmd.bDataLen = (byte)Data.Length;
                    TxCmd.bPktCnt = 0;
                    TxCmd.Data.DataPos = 0;
                    Data.DataPos = 0;
                    TxCmd.Data.DataWrite.Write(Data.DataRead.ReadBytes((int)Data.Length));
                    Send(TxCmd, args);
                }
                return Result.OK;
            }

            /// <summary>
            /// Called for every non-response frame. A packet with counter 0 raises ReceiveEvent; a
            /// non-zero counter instead stamps RxCmd, so a waiting SendData loop can continue.
            /// </summary>
            internal void ReceiveData(cRenmenoDataPacket RxCmdIn, CommArgs args)
            {
                ResData.Clear();

                RxCmd.iTimestamp = RxCmdIn.iTimestamp;
                RxCmd.usSrc = RxCmdIn.usSrc;
                RxCmd.usDst = RxCmdIn.usDst;
                RxCmd.bCtrl = RxCmdIn.bCtrl;
                RxCmd.bPktCnt = RxCmdIn.bPktCnt;
                RxCmd.bCmd = RxCmdIn.bCmd;
                RxCmd.bDataLen = RxCmdIn.bDataLen;
                RxCmd.Data.DataPos = 0;
                RxCmdIn.Data.DataPos = 0;
                for (int i1 = 0; i1 < RxCmdIn.bDataLen; i1++)
                {
                    RxCmd.Data.DataWrite.Write(RxCmdIn.Data.DataRead.ReadByte());
                }
                RxCmdIn.iTimestamp = 0;
                RxCmd.Data.DataPos = 0;
                ResData.DataWrite.Write(RxCmd.Data.DataRead.ReadBytes(RxCmd.bDataLen));

                if (RxCmd.bPktCnt == 0)
                {
                    EventHandler handle = ResponseReceivedEvent;
                    if (handle != null)
                    {
                        handle(this, args);
                        return;
                    }
                }
                else
                {
                    RxCmd.iTimestamp = Environment.TickCount;
                }
            }
        }
        #endregion
    }
}
