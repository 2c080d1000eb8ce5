/*
 * Answers UDP datagrams with a snapshot of plant readings packed into a fixed-length binary
 * record. MatrixController keeps a list of MatrixProvider instances. Each provider binds the UDP
 * port chosen by its consumer and chains asynchronous receives: every frame of at least eight
 * bytes gets a reply made of an eight-byte header, partly echoed from the request, followed by a
 * MatrixData payload. Read supplies that payload. It asks the AccessHandler for process data in a
 * fixed set of address ranges only when a background thread has flagged that ten seconds have
 * passed, and otherwise returns the cached snapshot. CloseAll closes every socket and stops each
 * provider's timer thread.
 */
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Data.Xml.Transformation;
using RENMENO.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RENMENO.Mlc.Interfaces.Matrix
{
    public static class MatrixController
    {
        /// <summary>
        /// Every provider whose constructor succeeded, kept so CloseAll can close them together.
        /// </summary>
        private static readonly List<MatrixProvider> _activeServers = new List<MatrixProvider>();

        /// <summary>
        /// Closes each provider's socket and signals its timer thread, then empties the list; a
        /// second call finds the list empty and does nothing.
        /// </summary>
        public static void CloseAll()
        {
            foreach (MatrixProvider server in _activeServers)
                server.Close();

            _activeServers.Clear();
        }

        public static void RunModBusInterface(Consumer consumer, AccessHandler handler, UInt16 susyId, UInt32 serialnumber)
        {
            try
            {
                // A constructor failure, such as the port already being in use, is logged here and
                // nothing is added, so the caller never sees the exception.
                _activeServers.Add(new MatrixProvider(consumer, handler, susyId, serialnumber));
            }
            catch (Exception ex)
            {
                Logging.WriteLine(MessageType.Error, string.Format("Exception in ModBusInterface during Interface creation: {0}", ex));
            }
        }
    }

    /// <summary>
    /// One UDP listener per instance. All receive and send callbacks lock on _socket, so only one
    /// of them runs at a time for this provider, while _lockObject guards the refresh flag shared
    /// with the timer thread.
    /// </summary>
    internal class MatrixProvider
    {
        private const UInt16 CounterObject = 0x5400;
        private const UInt16 InstantaneousValueObject = 0x5100;

        /// <summary>
        /// Size of each receive buffer; WaitForReceive allocates a fresh buffer of this length
        /// before every receive.
        /// </summary>
        private const int MaximumReceiveBufferLength = 1024;
        /// <summary>
        /// Both the minimum accepted request length and the reply header length; shorter datagrams
        /// get no reply.
        /// </summary>
        private const int ProtocolFrameLength = 8;

        /// <summary>
        /// Ten seconds: the period after which RefreshTimeoutSignal lets Read fetch new data again.
        /// </summary>
        private static readonly TimeSpan _odbReadTimeSpan = new TimeSpan(0, 0, 0, 10);

        private readonly AccessHandler _handler;
        private readonly object _lockObject = new object();
        private readonly int _port;
        private readonly uint _serialnumber;
        private readonly Socket _socket;
        private readonly ushort _susyId;
        /// <summary>
        /// Set by Close to end the loop in RefreshTimeoutSignal.
        /// </summary>
        private readonly ManualResetEvent _stopTimeoutThreadEvent = new ManualResetEvent(false);
        private readonly Thread _timeOutThread;
        /// <summary>
        /// Reset to the any-address before each receive, then filled by EndReceiveFrom with the
        /// sender, which is where the reply goes.
        /// </summary>
        private EndPoint _endPoint;
        private MatrixData _lastMatrixData;
        private byte[] _rcvBuffer;
        /// <summary>
        /// Starts true, so the first request always fetches fresh data; after that the cached
        /// snapshot is reused until the timer thread sets the flag again.
        /// </summary>
        private bool _timeoutPast = true;

        internal MatrixProvider(Consumer consumer, AccessHandler handler, UInt16 susyId, UInt32 serialnumber)
        {
            // Init Socket
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            _rcvBuffer = new byte[MaximumReceiveBufferLength];

            _handler = handler;
            _susyId = susyId;
            _serialnumber = serialnumber;

            // The timer thread starts before the bind; if binding fails, Close in the catch below
            // stops it again.
            _timeOutThread = new Thread(RefreshTimeoutSignal);
            _timeOutThread.Start();

            try
            {
                // Only the two listed consumers bind a port and start receiving; any other value
                // leaves _port at zero and the provider constructed but idle.
                switch (consumer)
                {
                    case Consumer.Public:
                        _port = (int)UdpPort.Public;
                        _socket.Bind(new IPEndPoint(IPAddress.Any, _port));
                        WaitForReceive(OnPublicReceive);
                        break;
                    case Consumer.RENMENO:
                        _port = (int)UdpPort.RENMENO;
                        _socket.Bind(new IPEndPoint(IPAddress.Any, _port));
                        WaitForReceive(OnRenmenoReceive);
                        break;
                }
            }
            catch
            {
                // Releases the socket and stops the timer thread before rethrowing, so a failed
                // construction leaves no thread running.
                Close();
                throw;
            }
        }

        /// <summary>
        /// After this, BeginReceiveFrom in WaitForReceive fails with ObjectDisposedException, which
        /// it ignores, so the receive chain ends.
        /// </summary>
        internal void Close()
        {
            _socket.Close();
            _stopTimeoutThreadEvent.Set();
        }

        /// <summary>
        /// Completes one receive on the public port and replies with the reduced 32-byte payload;
        /// every path, errors included, re-arms the next receive so the listener keeps running.
        /// </summary>
        private void OnPublicReceive(IAsyncResult ar)
        {
            lock (_socket)
            {
                try
                {
                    int readBytes = _socket.EndReceiveFrom(ar, ref _endPoint);
                    // Frames shorter than the header are ignored. Of a longer frame only bytes 0–3
                    // and 6 are used; the rest of the request is not inspected.
                    if (readBytes < ProtocolFrameLength)
                    {
                        WaitForReceive(OnPublicReceive);
                        return;
                    }

                    // Reply header: bytes 0–3 and 6 echo the request, bytes 4–5 hold a length, and
                    // byte 7 is a fixed value.
                    var sendArrayHeader = new byte[ProtocolFrameLength];
                    sendArrayHeader[0] = _rcvBuffer[0];
                    sendArrayHeader[1] = _rcvBuffer[1];
                    sendArrayHeader[2] = _rcvBuffer[2];
                    sendArrayHeader[3] = _rcvBuffer[3];

                    var responseData = Read().GetReducedBytes();
                    // The length counts header bytes 6 and 7 plus the payload: 32 + 2 = 34,
                    // written as 0x00 0x22 after the reversal below.
                    byte[] responseDataLength = BitConverter.GetBytes((Int16)(responseData.Length + 2));
                    // BitConverter gives host byte order; reversing puts the high byte first on a
                    // little-endian host.
                    Array.Reverse(responseDataLength);
                    Array.Copy(responseDataLength, 0, sendArrayHeader, 4, 2);
                    sendArrayHeader[6] = _rcvBuffer[6];
                    sendArrayHeader[7] = 0x64;

                    byte[] sendData = new byte[sendArrayHeader.Length + responseData.Length];
                    Array.Copy(sendArrayHeader, sendData, sendArrayHeader.Length);
                    Array.Copy(responseData, 0, sendData, sendArrayHeader.Length, responseData.Length);

                    // The reply goes to the endpoint EndReceiveFrom just filled, and the next
                    // receive is armed at once without waiting for the send to finish.
                    _socket.BeginSendTo(sendData, 0, sendData.Length, SocketFlags.None, _endPoint, OnSend, null);
                    WaitForReceive(OnPublicReceive);
                }
                catch (Exception ex)
                {
                    Logging.WriteLine(MessageType.Error, string.Format("Exception in ModBusInterface during Receive on public port: {0}", ex));
                    WaitForReceive(OnPublicReceive);
                }
            }
        }

        /// <summary>
        /// Completes an asynchronous send; failures are only logged, because the receive loop has
        /// already been re-armed.
        /// </summary>
        private void OnSend(IAsyncResult ar)
        {
            lock (_socket)
            {
                try
                {
                    _socket.EndSendTo(ar);
            }
            catch (Exception ex)
            {
                    Logging.WriteLine(MessageType.Error, string.Format("Exception in ModBusInterface during Send: {0}", ex));
            }
        }
        }

        /// <summary>
        /// Same reply path as OnPublicReceive, but it sends the full 39-byte payload from GetBytes,
        /// so the length field is 39 + 2 = 41 (0x00 0x29).
        /// </summary>
        private void OnRenmenoReceive(IAsyncResult ar)
        {
            lock (_socket)
            {
            try
            {
                    int readBytes = _socket.EndReceiveFrom(ar, ref _endPoint);
                    if (readBytes < ProtocolFrameLength)
                    {
                        WaitForReceive(OnRenmenoReceive);
                        return;
                    }

                    var sendArrayHeader = new byte[ProtocolFrameLength];
                    sendArrayHeader[0] = _rcvBuffer[0];
                    sendArrayHeader[1] = _rcvBuffer[1];
                    sendArrayHeader[2] = _rcvBuffer[2];
                    sendArrayHeader[3] = _rcvBuffer[3];

                    var responseData = Read().GetBytes();
                    byte[] responseDataLength = BitConverter.GetBytes((Int16)(responseData.Length + 2));
                    Array.Reverse(responseDataLength);
                    Array.Copy(responseDataLength, 0, sendArrayHeader, 4, 2);
                    sendArrayHeader[6] = _rcvBuffer[6];
                    sendArrayHeader[7] = 0x64;

                    byte[] sendData = new byte[sendArrayHeader.Length + responseData.Length];
                    Array.Copy(sendArrayHeader, sendData, sendArrayHeader.Length);
                    Array.Copy(responseData, 0, sendData, sendArrayHeader.Length, responseData.Length);

                    _socket.BeginSendTo(sendData, 0, sendData.Length, SocketFlags.None, _endPoint, OnSend, null);
                    WaitForReceive(OnRenmenoReceive);
            }
            catch (Exception ex)
            {
                    Logging.WriteLine(MessageType.Error, string.Format("Exception in ModBusInterface during Receive on RENMENO port: {0}", ex));
                    WaitForReceive(OnRenmenoReceive);
                }
            }
        }

        /// <summary>
        /// Returns the cached snapshot unless the timer thread has set _timeoutPast since the last
        /// fetch. In that case it clears the flag first and rebuilds the snapshot from a single
        /// GetProcessData call.
        /// </summary>
        private MatrixData Read()
        {
            if (_timeoutPast)
            {
                lock (_lockObject)
                {
                    _timeoutPast = false;

                    var matrixData = new MatrixData();
                    var addressRanges = new OdbAddressRangeCollection(UserLevel.Guest, ObjectGroup.Inverter);


                    // Eight ranges of 256 addresses each; the base of every range appears as a
                    // case in the switch below.
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(InstantaneousValueObject, 0x263f00, 0x263fff));
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(CounterObject, 0x262200, 0x2622ff));
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(CounterObject, 0x260100, 0x2601ff));
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(InstantaneousValueObject, 0x2f4b00, 0x2f4bff));
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(InstantaneousValueObject, 0x4f4e00, 0x4f4eff));
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(InstantaneousValueObject, 0x2f7a00, 0x2f7aff));
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(InstantaneousValueObject, 0x2f2000, 0x2f20ff));
                    addressRanges.AddAtAllUserLevels(new OdbAddressRange(InstantaneousValueObject, 0x2f1e00, 0x2f1eff));

                    // If no items come back, the measurement fields keep their default of zero,
                    // but the time fields are still filled in.
                    ItemCollection items = _handler.GetProcessData(new DeviceAddress(_susyId, _serialnumber), addressRanges);
                    if (items.Count > 0)
                    {
                        foreach (ItemBase item in items)
                        {
                            try
                            {
                                // Masking the low byte maps any address in a range to its base;
                                // for example, 0x263f05 becomes 0x263f00 and selects CurrentPower.
                                uint rangeBase = ((XmlItem)item).OdbAddress.LRI.Value & 0xffffff00;
                                XmlItem parsedValue = ((XmlItem)item).GetSubValueBySubValueType(SubValueType.Value);
                                XmlItem parsedStatus = ((XmlItem)item).GetSubValueBySubValueType(SubValueType.Status);

                                // An item without a Value or Status sub-value falls back to the
                                // item itself.
                                if (parsedValue == null)
                                    parsedValue = (XmlItem)item;

                                if (parsedStatus == null)
                                    parsedStatus = (XmlItem)item;

                                // Addresses outside the eight bases match no case and are skipped.
                                // Power and the yields take the Value sub-value, while
                                // irradiation, wind and the temperatures take Status.
                                switch (rangeBase)
                                {
                                    case 0x263f00: matrixData.CurrentPower = (int)parsedValue.BaseValue; break;
                                    case 0x262200: matrixData.DailyYield = (UInt32)parsedValue.BaseValue; break;
                                    // Totals above 1,000,000 are stored divided by 1000 (integer
                                    // division) with bit 31 set: 5,000,000 becomes 5000 +
                                    // 2,147,483,648 = 2,147,488,648.
                                    case 0x260100: matrixData.TotalYield = (UInt32)parsedValue.BaseValue; if (matrixData.TotalYield > 1000000) matrixData.TotalYield = 2147483648 + MatrixUtils.DecimalToUInt32(matrixData.TotalYield / 1000); break;
                                    case 0x2f4b00: matrixData.GlobalIrradiationInternal = (UInt16)parsedStatus.BaseValue; break;
                                    case 0x4f4e00: matrixData.GlobalIrradiationExternal = (UInt16)parsedStatus.BaseValue; break;
                                    // Wind and the two temperatures are multiplied by ten to keep
                                    // one decimal in an integer; for example, 21.5 becomes 215.
                                    case 0x2f7a00: matrixData.WindVelocity = (UInt16)(parsedStatus.BaseValue * 10); break;
                                    case 0x2f2000: matrixData.ModuleTemp = (short)(parsedStatus.BaseValue * 10); break;
                                    case 0x2f1e00: matrixData.EnvironmentTemp = (short)(parsedStatus.BaseValue * 10); break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one item is logged and only that field keeps its
                                // default; the remaining items are still processed.
                                Logging.WriteMessage(new LogMessage { Function = "RENMENO.Mlc.Interfaces.Matrix.MatrixProvider.Read", MessageType = MessageType.Error, Message = "Error while parsing odb value: " + ex.Message });
                            }
                        }
                    }

                    // The time fields are set on every refresh, each from its own read of
                    // RenmenoDateTime.Now.
                    matrixData.UnixTime = UnixTime.UnixTimeFromDateTime(RenmenoDateTime.Now);
                    matrixData.HoursLocalTimeNow = (byte)RenmenoDateTime.Now.Hour;
                    matrixData.MinutesLocalTimeNow = (byte)RenmenoDateTime.Now.Minute;
                    matrixData.SecondsLocalTimeNow = (byte)RenmenoDateTime.Now.Second;
                    matrixData.DayLocalTimeNow = (byte)RenmenoDateTime.Now.Day;
                    matrixData.MonthLocalTimeNow = (byte)RenmenoDateTime.Now.Month;
                    matrixData.YearLocalTimeNow = MatrixUtils.DecimalToUInt16(RenmenoDateTime.Now.Year);

                    // The cache is replaced only after the whole snapshot has been built.
                    _lastMatrixData = matrixData;
                }
            }

            return _lastMatrixData;
        }

        /// <summary>
        /// Timer thread body: WaitOne returns false on each ten-second timeout, which sets the flag
        /// again, and true once Close signals the event, which ends the loop.
        /// </summary>
        private void RefreshTimeoutSignal()
        {
            while (_stopTimeoutThreadEvent.WaitOne((int)_odbReadTimeSpan.TotalMilliseconds, false) == false)
            {
                lock (_lockObject)
                {
                    _timeoutPast = true;
                }
            }
        }

        /// <summary>
        /// Arms the next asynchronous receive into a newly allocated buffer and resets _endPoint so
        /// EndReceiveFrom can fill in the sender.
        /// </summary>
        private void WaitForReceive(AsyncCallback callback)
        {
            try
            {
                Array.Clear(_rcvBuffer, 0, _rcvBuffer.Length);
                _rcvBuffer = new byte[MaximumReceiveBufferLength];
                _endPoint = new IPEndPoint(IPAddress.Any, 0);
                _socket.BeginReceiveFrom(_rcvBuffer, 0, _rcvBuffer.Length, SocketFlags.None, ref _endPoint, callback, null);
            }
            catch (ObjectDisposedException) //Exception will be thrown if the socket is closed on MLC-Shutdown, that's fine
            {
            }
        }
    }

    /// <summary>
    /// Decimal-to-integer conversions that return 0 instead of throwing when the value lies outside
    /// the target range. Fractions are cut toward zero, so DecimalToUInt16 turns 12.7 into 12 and
    /// 70000 or -1 into 0.
    /// </summary>
    internal static class MatrixUtils
    {
        internal static short DecimalToInt16(decimal decVal)
        {
            try
            {
                return (short)decVal;
            }
            catch
            {
                return 0;
            }
        }

        internal static int DecimalToInt32(decimal decVal)
        {
            try
            {
                return (int)decVal;
            }
            catch
            {
                return 0;
            }
        }

        internal static UInt16 DecimalToUInt16(decimal decVal)
        {
            try
            {
                return (UInt16)decVal;
            }
            catch
            {
                return 0;
            }
        }

        internal static UInt32 DecimalToUInt32(decimal decVal)
        {
            try
            {
                return (UInt32)decVal;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>
    /// Snapshot of readings and local time. Both serializers write fields in a fixed order, each
    /// byte-reversed from BitConverter output, and Size and ReducedSize must equal the number of
    /// bytes they write.
    /// </summary>
    struct MatrixData
    {
        /// <summary>
        /// 32 = four 4-byte fields, then two 2-byte fields, then six 2-byte constants.
        /// </summary>
        public static int ReducedSize
        {
            get { return 32; }
        }

        /// <summary>
        /// 39 = 4×4 (power, two yields, Unix time) + 4×2 (two irradiations, battery, wind) + 2×2
        /// (temperatures) + 4 (S0Counter) + 5 single clock bytes + 2 (year).
        /// </summary>
        public static int Size
        {
            get { return 39; }
        }

        /// <summary>
        /// Read never assigns BatteryChargeState or S0Counter, so both serialize as zero.
        /// </summary>
        public UInt16 BatteryChargeState { get; set; }
        public int CurrentPower { get; set; }
        public UInt32 DailyYield { get; set; }
        public byte DayLocalTimeNow { get; set; }
        public Int16 EnvironmentTemp { get; set; }
        public UInt16 GlobalIrradiationExternal { get; set; }
        public UInt16 GlobalIrradiationInternal { get; set; }
        public byte HoursLocalTimeNow { get; set; }
        public byte MinutesLocalTimeNow { get; set; }
        public Int16 ModuleTemp { get; set; }
        public byte MonthLocalTimeNow { get; set; }
        public UInt32 S0Counter { get; set; }
        public byte SecondsLocalTimeNow { get; set; }
        public UInt32 TotalYield { get; set; }
        public UInt32 UnixTime { get; set; }
        public UInt16 WindVelocity { get; set; }
        public UInt16 YearLocalTimeNow { get; set; }

        public byte[] GetBytes()
        {
            int pos = 0;
            byte[] ret = new byte[Size];
            byte[] val = BitConverter.GetBytes(CurrentPower);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(DailyYield);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(TotalYield);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(UnixTime);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(GlobalIrradiationInternal);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(BatteryChargeState);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(GlobalIrradiationExternal);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(WindVelocity);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(ModuleTemp);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(EnvironmentTemp);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(S0Counter);
            Serialize(ret, val, ref pos);
            // Clock bytes are written as hour, minute, second, day and month, followed by the
            // two-byte year.
            ret[pos] = HoursLocalTimeNow;
            pos++;
            ret[pos] = MinutesLocalTimeNow;
            pos++;
            ret[pos] = SecondsLocalTimeNow;
            pos++;
            ret[pos] = DayLocalTimeNow;
            pos++;
            ret[pos] = MonthLocalTimeNow;
            pos++;
            val = BitConverter.GetBytes(YearLocalTimeNow);
            Serialize(ret, val, ref pos);
            return ret;
        }

        /// <summary>
        /// The first 20 bytes match GetBytes; the last 12 hold the UInt16 constants 2 to 7 in place
        /// of the remaining fields.
        /// </summary>
        public byte[] GetReducedBytes()
        {
            int pos = 0;
            byte[] ret = new byte[ReducedSize];
            byte[] val = BitConverter.GetBytes(CurrentPower);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(DailyYield);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(TotalYield);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(UnixTime);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(GlobalIrradiationInternal);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes(BatteryChargeState);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes((UInt16)2);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes((UInt16)3);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes((UInt16)4);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes((UInt16)5);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes((UInt16)6);
            Serialize(ret, val, ref pos);
            val = BitConverter.GetBytes((UInt16)7);
            Serialize(ret, val, ref pos);
            return ret;
        }

        /// <summary>
        /// Copies val into buffer in reverse order and advances pos. Writing past the buffer end
        /// throws IndexOutOfRangeException, so the sizes must match the field list.
        /// </summary>
        private static void Serialize(byte[] buffer, byte[] val, ref int pos)
        {
            for (var i = val.Length - 1; i >= 0; i--)
            {
                buffer[pos] = val[i];
                pos++;
            }
        }
    }
}
