/*
 * Answers UDP discovery scans over IPv6. A dedicated thread binds a datagram socket to the any
 * address on the configured port and joins the multicast group in Ipv6MulticastAddress. It then
 * posts one asynchronous receive at a time, waiting on _dataReceived between receives. When a
 * datagram exactly matches DetectionCommand, the callback sends the XML from
 * SystemInformation.ToXml back to the sender. Shutdown clears Running, wakes the thread, then
 * locks _lockObject, which the thread holds for its whole run, so Shutdown returns only after the
 * socket has been closed.
 */
namespace RENMENO.Web.Server
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public class DetectionService
    {
        private const string DetectionCommand = "WB20_IP_SCAN";

        private const string Ipv6MulticastAddress = "FF02::3";
        /// <summary>
        /// Reset before each receive and set by the callback or by Shutdown, so the loop keeps one
        /// receive pending at a time.
        /// </summary>
        private readonly ManualResetEvent _dataReceived = new ManualResetEvent(false);


        /// <summary>
        /// Held by the listen thread from socket creation until close; Shutdown locks it to wait
        /// for that thread to end.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// A changed port takes effect on the next Listen call.
        /// </summary>
        private int _listenPort = 80;
        private Thread _listenThread;
        private Socket _listener;
        private bool _running;
        private IDetectionSystemInformation _systemInformation;

        public DetectionService(int port, IDetectionSystemInformation systemInformation)
        {
            _listenPort = port;
            _systemInformation = systemInformation;
            Running = false;
        }

        public int Port
        {
            get { return _listenPort; }
            set { _listenPort = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the server is running.
        /// </summary>
        public bool Running
        {
            get { return _running; }
            set { _running = value; }
        }

        public IDetectionSystemInformation SystemInformation
        {
            get { return _systemInformation; }
            set { _systemInformation = value; }
        }

        public void Listen()
        {
            // Stops any earlier listen thread first, so a second Listen call restarts the service
            // instead of adding a thread.
            if (_listenThread != null)
            {
                Shutdown();
            }
            Running = true;
            _listenThread = new Thread(ListenAsyncThreadFunc);
            _listenThread.Name = "DetectionService listen thread";
            _listenThread.Start();
        }


        public void Shutdown()
        {
            if (_listenThread != null)
            {
                Running = false;
                // Wakes the loop's WaitOne so that it sees Running as false and leaves.
                _dataReceived.Set();

                // Blocks until the listen thread releases the lock after closing the socket.
                lock (_lockObject)
                {
                    _listenThread = null;
                }
            }
        }

        private static int GetDetectionScanCommandLength()
        {
            // The receive buffer is sized to exactly this many bytes.
            return Encoding.UTF8.GetBytes(DetectionCommand).Length;
        }

        private void AsyncReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Signals first, so the loop can post the next receive while this datagram is
                // handled.
                _dataReceived.Set();

                // Once Running is cleared, the datagram is discarded unread.
                if (Running)
                {
                    var hostEndPoint = new IPEndPoint(IPAddress.IPv6Any, _listenPort);
                    EndPoint newEndPoint = hostEndPoint;
                    // EndReceiveFrom replaces newEndPoint with the sender's address, and the reply
                    // goes to that address.
                    _listener.EndReceiveFrom(ar, ref newEndPoint);

                    var detectionAsyncResult = (DetectionAsyncResult) ar.AsyncState;
                    // The whole buffer is decoded, so a shorter datagram leaves zero bytes that
                    // prevent a match.
                    if (Encoding.UTF8.GetString(detectionAsyncResult.Data, 0, detectionAsyncResult.Data.Length) ==
                        DetectionCommand)
                    {
                        _listener.SendTo(Encoding.UTF8.GetBytes(_systemInformation.ToXml()), newEndPoint);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void ListenAsyncThreadFunc()
        {
            int detectionRequestLength = GetDetectionScanCommandLength();
            lock (_lockObject)
            {
                try
                {
                    _listener = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
                    _listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                    var hostEndPoint = new IPEndPoint(IPAddress.IPv6Any, _listenPort);
                    _listener.Bind(hostEndPoint);
                    _listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.AddMembership,
                                              new IPv6MulticastOption(IPAddress.Parse(Ipv6MulticastAddress)));

                    while (Running)
                    {
                        EndPoint newEndPoint = hostEndPoint;
                        var detectionAsyncResult = new DetectionAsyncResult
                                                      {
                                                          EndPointReceiver = newEndPoint,
                                                          Data = new byte[detectionRequestLength]
                                                      };
                        _dataReceived.Reset();
                        _listener.BeginReceiveFrom(detectionAsyncResult.Data, 0, detectionRequestLength,
                                                   SocketFlags.None,
                                                   ref detectionAsyncResult.EndPointReceiver, AsyncReceiveCallback,
                                                   detectionAsyncResult);
                        _dataReceived.WaitOne();
                    }
                }
                catch (Exception)
                {
                    // Any failure in setup or receiving stops the service by clearing Running; the
                    // finally block still closes the socket.
                    Running = false;
                }
                finally
                {
                    if (_listener != null)
                    {
                        _listener.Close();
                    }
                }
            }
        }

        #region Nested type: DetectionAsyncResult

        /// <summary>
        /// Holds per-receive state: the buffer and the endpoint passed by ref to BeginReceiveFrom.
        /// It comes back to the callback as AsyncState.
        /// </summary>
        private class DetectionAsyncResult
        {
            public byte[] Data;
            public EndPoint EndPointReceiver;
        }

        #endregion
    }
}
