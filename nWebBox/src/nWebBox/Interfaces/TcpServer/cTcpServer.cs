using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace nWebBox.Interfaces.TcpServer
{
    /// <summary>
    /// An instace of this class handles a ClientTable. Register the Receive-Method for CallBack
    /// </summary>
    public class cTcpServer
    {
        #region Construction & Properties

        /// <summary>
        /// Creates a new TcpServer-Instance
        /// </summary>
        /// <param name="name">Name of the tcp-/ip connection</param>
        /// <param name="servPort">TCP-Port</param>
        /// <param name="bufferSize">Size of the buffer for ClientTable</param>
        /// <param name="maxConnections">Max. amount of dropable connections (if greater then OperatingSystem ensures this like 2000 for win32)</param>
        public cTcpServer(string name, int servPort, int bufferSize, int maxConnections)
        {
            // The constructor starts the listener thread at once, so the socket is opened as soon
            // as the object is created.
            this.name = name;
            this.servPort = servPort;
            this.bufferSize = bufferSize;
            this.maxConnections = maxConnections;
            // The listen backlog is the same as the connection limit.
            backLog = maxConnections;
            clients = new cClientTable(maxConnections);
            servThread = new Thread(new ThreadStart(ThreadServer));
            servThread.Start();
            started.WaitOne();
            if (startError != null)
                throw startError;
        }

        private bool ThreadRun = true;
        private readonly ManualResetEvent started = new ManualResetEvent(false);
        private Exception startError;
        private Thread servThread;
        private Socket servSock;
        private cClientTable clients;
        private int maxConnections = 10;
        private string name = string.Empty;
        private int servPort;
        private int bufferSize;
        private int backLog;

        /// <summary>
        /// Name of the tcp-/ip connection
        /// </summary>
        private string Name
        {
            get { return name; }
        }

        #endregion

        #region incoming data event

        /// <summary>
        /// Event is rasied after each incoming connection has received some data.
        /// </summary>
        public event DataReceived OnReceiveData;

        /// <summary>
        /// Delegate Method to be called, when some data was successfully received.
        /// </summary>
        /// <param name="cs">container for the received data</param>
        public delegate void DataReceived(cClientState cs);

        #endregion

        /// <summary>
        /// Open the server port and listen for incoming connections.
        /// When data is received, then the registerd <see cref="nWebBox.Interfaces.TcpServer.cTcpServer.OnReceiveData"/> is invoked
        /// </summary>
        private void ThreadServer()
        {
            try
            {
                servSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Linger off means Close returns immediately, without waiting for unsent data.
                LingerOption lo = new LingerOption(false, 0);
                servSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lo);

                servSock.Bind(new IPEndPoint(IPAddress.Any, servPort));   //Accept any interface
                servSock.Listen(backLog);
                started.Set();
            }
            catch (Exception ex)
            {
              // If binding or listening fails, the error is handed to the constructor, which
              // throws it, and the thread ends.
              startError = ex;
              started.Set();
              return;  
            }

            // Run the server forever
            while (ThreadRun)
            {
                Socket clntSock = null;

                try
                {
                    // Block waiting for a client to connect
                    clntSock = servSock.Accept();  
                    if (clntSock == null)
                        continue;

                    // Refuse the client if the connection limit has been reached
                    if (clients.Count >= maxConnections)
                    {
                        clntSock.Close();
                        continue;
                    }

                    // Don't put a new client into a list if we're closing
                    if (ThreadRun)
                        clients.Add(new cClientState(this, clntSock, bufferSize, clients));
                }
                catch {}
            }

            Close();
        }

        /// <summary>
        /// does inherited forwarding
        /// </summary>
        /// <param name="cs"></param>
        public void Receive(cClientState cs)
        {
            // Each received chunk restarts the idle timeout before the handler runs.
            cs.ResetTimer();

            if (OnReceiveData != null)
                OnReceiveData(cs);
        }

        /// <summary>
        /// does inherited forwarding
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="cs"></param>
        public void Send(byte[] Data, cClientState cs)
        {
            // A blocking send on the caller's thread; it throws if the client socket has already
            // been closed and set to null.
            cs.ClntSocket.Send(Data, 0, Data.Length, SocketFlags.None);
        }

        /// <summary>
        /// Closes socket as well as ClientTable
        /// </summary>
        public void Close()
        {
            // Clearing the flag first stops any client accepted meanwhile from being added while
            // the table is being closed.
            ThreadRun = false;
            clients.Close();

            if (servSock != null)
            {
                servSock.Close();
                servSock = null;
            }
        }
    }
}
