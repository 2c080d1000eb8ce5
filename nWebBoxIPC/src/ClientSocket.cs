/*
 * Wraps one outgoing loopback TCP connection to another service's port. The constructor binds the
 * socket to a free port just above the owner's own service port, so the receiving ServerSocket can
 * work out the caller's service from the source port. Connect must run before Send or Receive.
 */
using System.Net;
using System.Net.Sockets;

namespace nWebBoxIPC
{
	/// <summary>
	/// Summary description for ClientSocket.
	/// </summary>
	public class ClientSocket
	{
		Socket client = null;
		int port = 0;
		Transceiver parent = null;

		public Socket BaseSocket
		{
			get
			{
				return client;
			}
		}

		public ClientSocket(int port, Transceiver parent)
		{
			client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

			// With linger on, Close blocks for up to 10 seconds while unsent data is still being
			// delivered.
			LingerOption opts = new LingerOption(true, 10);
			client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, opts);
			IPEndPoint clientPoint = new IPEndPoint(Transceiver.LocalIP, parent.connectionDir.GetFreeClientPort());
			client.Bind(clientPoint);
			this.parent = parent;
			this.port   = port;
		}

		public void Connect()
		{
			IPEndPoint serverPoint = new IPEndPoint(Transceiver.LocalIP, port);
			client.Connect(serverPoint);
		}
		
		public void Disconnect()
		{
			client.Close();
		}
		
		public int Send(byte[] data)
		{
			return client.Send(data);
		}

		public int Receive(byte[] data)
		{
			return client.Receive(data);
		}
	}
}
