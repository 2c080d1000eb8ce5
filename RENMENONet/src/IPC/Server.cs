using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;


namespace RENMENO.Net.IPC
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", 
                                                     "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public class Server: MessageHandler
	{
		public Server()
		{
		}

        public void Connect(int serverPort)
        { 
            /// Prepare server socket
            Socket handler = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            /// After the client has closed the socket the server must wait so it can close the
            /// socket. If we don't use the linger option the whole device hangs until the client 
            /// comes back an confirms the socket closure.
            LingerOption lingerOption = new LingerOption(false, 10);
            // Linger disabled means Close returns at once instead of waiting for unsent data.
            handler.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
            /// Listen for all incoming requests
            handler.Bind(new IPEndPoint(IPAddress.Any, serverPort));
            /// Infinite queue depth. number of sockets ready to make a connection that are held in the queue
            handler.Listen(Int32.MaxValue);
            /// Enable incoming connection requests
            SetServerSocket(handler);
        }
    }
}
