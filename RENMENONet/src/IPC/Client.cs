/*
 * Opens a TCP connection to a message server and hands the connected socket to the inherited
 * MessageHandler. From then on the base class's receive and handle threads read, dispatch and
 * answer messages on that socket. Those threads are already running once the constructor returns,
 * so Connect only has to add the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace RENMENO.Net.IPC
{
    /// <summary>
    /// Client.
    /// </summary>
    public class Client : MessageHandler
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Client"/> class.
        /// </summary>
        public Client()
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// Connect to 127.0.0.1 on the given port
        /// </summary>
        /// <param name="serverPort">The server port.</param>
        /// <returns></returns>
        public virtual bool Connect(int serverPort)
        {
            // Always targets the IPv4 loopback address. A non-loopback peer is sent an
            // authentication request, so this path avoids that step.
            return Connect("127.0.0.1", serverPort);
        }
        /// <summary>
        /// Connect to the given IP address on the given port
        /// </summary>
        /// <param name="serverAddress">The server address.</param>
        /// <param name="serverPort">The server port.</param>
        /// <returns></returns>
        public virtual bool Connect(string serverAddress, int serverPort)
        {
            // Returns false on any failure, including a server address that is not a numeric IP
            // literal.
            bool ok = false;

            try
            {
                // Create connection
                Socket clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // ignore pending data
                LingerOption no_linger = new LingerOption(false, 10);
                // LingerOption(false, 10) turns lingering off, so the seconds value has no effect.
                clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, no_linger);

                // Port 0 lets the operating system choose an ephemeral local port on any local
                // interface.
                IPEndPoint localEP = new IPEndPoint(IPAddress.Any, 0);
                clientSocket.Bind(localEP);

                // IPAddress.Parse accepts only literal addresses, not host names. A parse failure
                // throws, the catch below handles it, and Connect returns false.
                IPEndPoint serverEP = new IPEndPoint(IPAddress.Parse(serverAddress), serverPort);
                clientSocket.Connect(serverEP);

                // Once the socket is in the shared list, the receive thread picks it up on its
                // next pass and selects on it.
                AddReadingSocket(clientSocket);

                ok = true;
            }
            catch (System.Exception)
            {
                // connect failed
                ok = false;
            }

            return ok;
        }
        #endregion
    }
}
