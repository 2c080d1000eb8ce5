/*
 * Runs the TCP server side of a service. It listens on the service port, accepts only loopback
 * peers, and stores each accepted socket in the owner's connection directory under the service
 * worked out from the peer's source port. A background thread repeatedly selects over every socket
 * in that directory. It drops sockets that report errors or close, and raises OnDataReceived,
 * outside the directory lock, with each whole framed message it reads. Connect starts the
 * listening and accepting; Disconnect stops the thread and the accept loop and empties the
 * directory.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;
using System.Collections;

namespace nWebBoxIPC
{
	/// <summary>
	/// Summary description for ServerSocket.
	/// </summary>
	public class ServerSocket
	{
		public delegate void ReceiveDelegate(Socket s, byte[] receiveBuffer);
		public event ReceiveDelegate OnDataReceived;

		int port;
		Socket server;
		Thread listener;
		bool run = false;

		Transceiver parent = null;

		public ServerSocket(int port, Transceiver parent)
		{
			this.port   = port;
			this.parent = parent;

			server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			IPEndPoint serverPoint = new IPEndPoint(Transceiver.LocalIP, port);
			LingerOption opts = new LingerOption(true, 10);
			server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, opts);
			server.Bind(serverPoint);
		}

		public void Connect()
		{
			server.Listen(Transceiver.MaxClients);
			listener = new Thread(new ThreadStart(Listener));
			run = true;
			try
			{ server.BeginAccept(new AsyncCallback(OnAccept), server); }
			catch (InvalidOperationException)
			{ }
			listener.Start();
		}

		private void Listener()
		{
			ArrayList readSockets = null;
			ArrayList writeSockets = null;
			ArrayList errorSockets = null;

			while (run)
			{
				// The directory also holds outgoing client sockets. Transceive keeps this lock
				// from the moment it sends until its reply has been read, so this thread cannot
				// take that reply off the socket first.
				lock (parent.connectionDir)
				{
					if (parent.connectionDir.Count > 0)
					{
						readSockets = new ArrayList(parent.connectionDir.Values);
						errorSockets = new ArrayList(parent.connectionDir.Values);

						// Wait for 10 ms for connections
						Socket.Select(readSockets, writeSockets, errorSockets, 10 * 1000);
						// If any socket reported an error, reading is skipped for this round and
						// the surviving sockets are selected again on the next pass.
						if (HandleError(errorSockets) == 0)
							HandleRead(readSockets);
					}
				}
				Thread.Sleep(1);
			}
			listener = null;
		}

		private int HandleError(ArrayList errorList)
		{
			if (errorList == null || errorList.Count == 0)
				return 0;

			lock (parent.connectionDir)
			{
				for (int i = 0; i < errorList.Count; i++)
				{
					try
					{
						IPEndPoint remote = (errorList[i] as Socket).RemoteEndPoint as IPEndPoint;
						IPEndPoint local  = (errorList[i] as Socket).LocalEndPoint  as IPEndPoint;
						WebBoxService service = GetRequestingService(remote.Port);
						parent.connectionDir.Remove(service);
					}
					catch (Exception)
					{ }
				}
			}
			return 1;
		}

		private int HandleRead(ArrayList readList)
		{
			if (readList == null || readList.Count == 0)
				return 0;

			for (int i = 0; i < readList.Count; i++)
			{
				byte[] buffer = null;
				Socket s = null;
				lock(parent.connectionDir)
				{
					s = readList[i] as Socket;
					int Cnt = s.Available;
					// A socket that Select marks readable but that has no bytes available has been
					// closed by its peer. The else branch therefore drops the socket and frees its
					// port.
					if (Cnt != 0)
					{
						// Reads one whole message, also when it arrives in several TCP segments.
						buffer = Transceiver.ReceiveFrame(s);
					}
					else
					{
						try
						{
							WebBoxService service = GetRequestingService((s.RemoteEndPoint as IPEndPoint).Port);
							parent.connectionDir.Remove(service);
							s.Close();
						}
						catch (Exception)
						{ }
					}
				}
				if (buffer != null && OnDataReceived != null)
				{
					OnDataReceived(s, buffer);
				}
			}

			return 0;
		}

		private void OnAccept(IAsyncResult result)
		{
			if (run)
			{
				lock (parent.connectionDir)
				{
					Socket socket = null;
					try
					{
						socket = server.EndAccept(result);
						IPEndPoint remote = socket.RemoteEndPoint as IPEndPoint;
						// Only connections from the same machine are kept; any other peer is
						// closed straight away.
						if (IPAddress.IsLoopback(remote.Address))
						{
							WebBoxService service = GetRequestingService(remote.Port);
							if (parent.connectionDir.Contains(service))
							{
								// A new connection from the same service replaces the old one. The
								// old socket is closed so that only one socket per service stays
								// in the directory.
								parent.connectionDir[service].Close();
							}
							parent.connectionDir[service] = socket;
						}
						else
							socket.Close();
						// Every accept re-arms the next one, whether it succeeded or failed, so
						// the server keeps accepting until run is cleared.
						try
						{ server.BeginAccept(new AsyncCallback(OnAccept), server); }
						catch (InvalidOperationException)
						{ }
					}
					catch (Exception)
					{
						if (socket != null)
							socket.Close();
						try
						{ server.BeginAccept(new AsyncCallback(OnAccept), server); }
						catch (Exception)
						{ }
					}
				}
			}

		}
		
		private WebBoxService GetRequestingService(int clientPort)
		{
			// Client ports are the service port plus 1 to MaxClients, so rounding down to a
			// multiple of MaxClients gives the service port back. For example, 30103 minus 3 gives
			// 30100, which is WebBoxMain. A value that is not a defined service throws.
			ushort servicePort = (ushort)(clientPort - (clientPort % Transceiver.MaxClients));
			if (Enum.IsDefined(typeof(WebBoxService), servicePort))
				return (WebBoxService)servicePort;
			else
				throw new ApplicationException(string.Format("Unkown service {0}", servicePort));
		}

		public void Disconnect()
		{
			run = false;
			// This waits at most 20 times 500 ms, that is 10 seconds, for the listener thread to
			// clear its field.
			for (int i = 0; i < 20 && listener != null; i++) // 10 seconds
				Thread.Sleep(500);
			
			// Connect the server once, then exit!
			lock (parent.connectionDir)
			{
				// This connection completes the pending BeginAccept. Because run is already false,
				// OnAccept does nothing and starts no new accept before the server socket is
				// closed.
				Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				IPEndPoint ep = new IPEndPoint(Transceiver.LocalIP, port);
				s.Connect(ep);

				parent.connectionDir.Clear();
				server.Close();

			}
		}

		#region IDispose Members

		[Conditional("DEBUG")]
		public void DebugOut(string format, params object[] args)
		{
		}

		#endregion
	}
}
