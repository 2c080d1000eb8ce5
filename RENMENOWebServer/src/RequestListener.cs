using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Listens to incoming request
    /// </summary>
    public class RequestListener
    {
        /// <summary>
        ///   Occurs when Request raised
        /// </summary>
        public event ReceiveRequestHandler OnReceiveRequest;

        private bool active;
        private ManualResetEvent allDone = new ManualResetEvent(false);
        private int counter;
        private Thread listenThread;
        private IPEndPoint localEP;
        private int requestcounter;
        private static string logPath = string.Empty;

        /// <summary>
        ///   Path where traces are written
        /// </summary>
        public static string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }

        /// <summary>
        ///     Returns where listener thread is active or not
        /// </summary>
        public bool Active
        {
            get { return active; }
        }

        public ManualResetEvent ManualResetEvent
        { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="RequestListener" /> class.
        /// </summary>
        public RequestListener()
        {
        }

        /// <summary>
        ///     Accepts Request form client
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            // Signal the main thread to continue.
            allDone.Set();

            if (active)
            {
                var listener = (Socket)ar.AsyncState;
                //Create Abstract for the SOCKET
                Socket handler = listener.EndAccept(ar);

                //Fill the Listener Event Args with the Socket
                var args = new ListenerEventArgs();
                args.WorkingSocket = handler;
                args.SocketStream = new NetworkStream(handler);
                counter++;

                requestcounter++;
                if (OnReceiveRequest != null)
                {
                    if (requestcounter < 10) OnReceiveRequest(this, args);
                    else
                    {
                        args.SocketStream.Close();
                        handler.Close();
                    }
                }
                requestcounter--;
            }
        }

        /// <summary>
        ///     Listen
        /// </summary>
        /// <param name="hostIP"> Host IP to listen </param>
        /// <param name="port"> Port number on which listen </param>
        public void StartListening(string hostIP, int port)
        {
            active = true;
            localEP = new IPEndPoint(IPAddress.Parse(hostIP), port);

            listenThread = new Thread(ListenThreadStart);
            listenThread.Priority = ThreadPriority.AboveNormal;
            listenThread.Name = "WebServer";

            listenThread.Start();
        }

        /// <summary>
        ///     Stop Listener
        /// </summary>
        public void StopListening()
        {
            active = false;
            allDone.Set();
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ListenThreadStart()
        {
            var listener = new Socket(localEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                listener.Bind(localEP);
                listener.Listen(50);

                // Do Listen Request
                while (active)
                {
                    // Set the event to nonsignaled state.
                    allDone.Reset();

                    // Start an asynchronous socket to listen for connections.
                    listener.BeginAccept(AcceptCallback, listener);

                    // Wait until a connection is made before continuing.
                    allDone.WaitOne();
                }

                if (listener.Connected)
                    listener.Shutdown(SocketShutdown.Receive);
                listener.Close();
            }
            catch (Exception)
            {
                active = false;
            }
            finally
            {
                listener.Close();
                Thread.Sleep(100);
            }
        }
    }
}
