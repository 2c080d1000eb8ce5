/*
 * Connects one service to the others over loopback. Connect starts a TCP server and a UDP event
 * socket on the service's port. Transceive sends a request over an outgoing client connection and
 * blocks until the reply arrives. Every TCP message is framed with a 4-byte length. Incoming
 * requests go to the bound MessageEncoder, whose result is framed and sent back on the same
 * socket; incoming events are decoded and dispatched with no reply. The connection directory,
 * locked on itself, maps each peer service to its socket and tracks which client ports are taken.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.Diagnostics;
using System.Collections.Specialized;

namespace nWebBoxIPC
{
	/// <summary>
	/// Summary description for Transceiver.
	/// </summary>
	public class Transceiver : IDisposable
	{
		/// <summary>
		/// Tracks which of the client ports serverPort+1 through serverPort+size are in use. Index
		/// 0 stands for the server port itself and is never handed out.
		/// </summary>
		internal class ClientPortDirectory
		{
			int serverPort;
			bool[] clientPortDirectory;
	
			public ClientPortDirectory(int serverPort, int size)
			{
				clientPortDirectory = new bool[size+1];
				this.serverPort = serverPort;
			}

			public int GetFreeClientPort()
			{
				// This returns the lowest free port without marking it. The port counts as taken
				// only when a socket bound to it is recorded through SetClientPort.
				for (int i = 1; i < clientPortDirectory.Length; i++)
					if (clientPortDirectory[i] == false)
						return (i + serverPort);
				throw new System.ApplicationException("No clientport available!");
			}

			public void FreeClientPort(int clientPort)
			{
				clientPortDirectory[clientPort-serverPort] = false;
			}

			public void SetClientPort(int clientPort)
			{
				clientPortDirectory[clientPort-serverPort] = true;
			}

			public void Clear()
			{
				Array.Clear(clientPortDirectory, 0, clientPortDirectory.Length);
			}
		}

		internal class ConnectionDirectory
		{
			int server;
			HybridDictionary connections;
			ClientPortDirectory clientPorts;

			public ConnectionDirectory(int server, int size)
			{
				this.server = server;
				connections = new HybridDictionary(5);
				clientPorts = new ClientPortDirectory(server, size);
			}
			
			public void Add(WebBoxService service, Socket s)
			{
				connections.Add(service, s);
				// This marks the local port of the stored socket, so an outgoing connection holds
				// its client port until Remove frees it.
				clientPorts.SetClientPort((((IPEndPoint)(s.LocalEndPoint)).Port));
			}

			public void Remove(WebBoxService service)
			{
				// The service must be present; otherwise the indexer returns null, and reading
				// LocalEndPoint fails.
				Socket s = this[service];
				int port = (((IPEndPoint)(s.LocalEndPoint)).Port);
				s.Close();
				connections.Remove(service);
				clientPorts.FreeClientPort(port);
				
			}
			public Socket this[WebBoxService service]
			{
				get
				{ return connections[service] as Socket; }
				set
				{
					connections[service] = value;
					// For a socket accepted by ServerSocket, the local port is the listening port
					// itself, so this marks index 0 and leaves the client ports untouched.
					clientPorts.SetClientPort(((IPEndPoint)(value.LocalEndPoint)).Port);
				}
			}

			public int Count
			{
				get
				{ return connections.Count; }
			}

			public void Clear()
			{
				connections.Clear();				
				clientPorts.Clear();
			}

			public bool Contains(WebBoxService service)
			{
				return connections.Contains(service);
			}

			public ICollection Values
			{
				get
				{ return connections.Values; }
			}

			public int GetFreeClientPort()
			{
				return clientPorts.GetFreeClientPort();
			}

			[Conditional("DEBUG")]
			public void DbgListConnections()
			{
				foreach (DictionaryEntry de in connections)
				{
    
    
					WebBoxService service = (WebBoxService)de.Key;
					Socket s = de.Value as Socket;
    
					IPEndPoint remoteEM = s.RemoteEndPoint as IPEndPoint;
					IPEndPoint localEM = s.LocalEndPoint as IPEndPoint;
    
					string type = "C";
					// An accepted socket shares the server's local port and is shown as S;
					// outgoing sockets are shown as C.
					if (localEM.Port == server)
						type = "S";
					Console.WriteLine("{0}\t{3} {1} <--> {2}", service, localEM, remoteEM, type);
				}
			}
		}

		
		public const ProtocolType Protocol  = ProtocolType.Tcp;
		public const SocketType   Type      = SocketType.Stream;
		/// <summary>
		/// MaxClients sets both the listen backlog and the number of client ports above each
		/// service port; GetRequestingService relies on the same value.
		/// </summary>
		public const int          MaxClients= 10;
		/// <summary>
		/// The value is in milliseconds; Wait4Response multiplies it by 1000 for Poll, which takes
		/// microseconds, so 300000 ms means 300 seconds.
		/// </summary>
		public const int          ResponseTimeout = 300000;

		internal ConnectionDirectory connectionDir;

		ServerSocket serverSocket;
		EventSocket  eventSocket;
		
		MessageEncoder messageEncoder;

		WebBoxService serverPort;

		public static IPAddress LocalIP
		{
			get
			{
				return IPAddress.Loopback;
			}
		}


		public WebBoxService Service
		{
			get
			{ return serverPort; }
		}

		public Transceiver(WebBoxService listenPort)
		{
			serverPort      = listenPort;
			connectionDir   = new ConnectionDirectory((ushort)listenPort,MaxClients);
		}


		#region Server methods

		public void Send(WebBoxService service, byte[] sendBuffer)
		{
			lock (connectionDir)
			{
				if (connectionDir.Contains(service))
				{
					Socket s = connectionDir[service] as Socket;
					try
					{
						s.Send(Frame(sendBuffer));
					}
					catch (Exception)
					{
						connectionDir.Remove(service);
					}
				}
			}
		}
		
		/// <summary>
		/// Sends the specified buffer to an eventSocket, connected to the lister with the specified service.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="sendBuffer">The send buffer.</param>
		public void SendEvent(WebBoxService service, byte[] sendBuffer)
		{
			try
			{
				if (eventSocket != null)
					eventSocket.Send(service, sendBuffer);
			}
			catch (Exception)
			{ }
		}

	
		public void Transceive(WebBoxService service, ref byte[] txrxBuffer)
		{
			lock (connectionDir)
			{
				// The first request to a service opens the connection on demand. If that fails,
				// the caller gets null.
				if (connectionDir.Contains(service) == false)
				{
					AddClientConnection(service);
					if (connectionDir.Contains(service) == false)
					{
						txrxBuffer = null;
						return;
					}
				}

				try
				{
					Send(service, txrxBuffer);
					
					// If Send has just dropped the connection after a failure, the indexer gives
					// null here and Wait4Response returns null.
					txrxBuffer = Wait4Response(connectionDir[service], ResponseTimeout);
				}
				catch (SocketException)
				{
					txrxBuffer = null;
					connectionDir.Remove(service);
				}
			}
		}
		#endregion

	
		public void Connect()
		{
			// Start normal server
			serverSocket = new ServerSocket((ushort)serverPort, this);
			serverSocket.OnDataReceived += new ServerSocket.ReceiveDelegate(OnDataReceived);
			serverSocket.Connect();

			// Start event server
			eventSocket = new EventSocket((ushort)serverPort, this);
			eventSocket.OnDataReceived += new EventSocket.ReceiveDelegate(OnEventReceived);
			eventSocket.Start();
		}

		public void Disconnect()
		{
			// Disconnect, close all connectins
			lock (connectionDir)
			{
				serverSocket.Disconnect();
				eventSocket.Stop();

				connectionDir.Clear();

			}
		}

		private byte[] Wait4Response(ArrayList sockets, int timeout)
		{
			byte[] buffer = null;
			if (sockets != null && sockets.Count != 0)
			{
				Socket.Select(sockets, null, null, timeout * 1000);
				for (int i = 0; i < sockets.Count; i++)
				{
					Socket s = sockets[i] as Socket;
					buffer = new Byte[s.Available];
					s.Receive(buffer);
					if (s.Available == 0)
						buffer = null;
				}
			}
			return buffer;
		}
		
		
		private byte[] Wait4Response(Socket socket, int timeout)
		{
			byte[] buffer = null;
			if (socket != null)
			{
				// Poll returns false once the timeout has passed with nothing to read, and in that
				// case the result stays null.
				if (socket.Poll(timeout*1000, SelectMode.SelectRead))
				{
					lock (connectionDir)
					{
						// A socket that is readable but has no bytes available means the peer has
						// closed, so the result is null.
						if (socket.Available != 0)
						{
							buffer = ReceiveFrame(socket);
						}
						else
							buffer = null;
					}

				}
			}
			return buffer;
		}

		/// <summary>
		/// A message goes over TCP behind its length (4 bytes), so that the receiver reads it whole
		/// when it arrives in pieces.
		/// </summary>
		internal static byte[] Frame(byte[] message)
		{
			byte[] frame = new byte[4 + message.Length];
			// The length goes first, in BitConverter's machine byte order. On a little-endian
			// machine, a 3-byte message becomes 7 bytes starting with 03 00 00 00.
			Array.Copy(BitConverter.GetBytes(message.Length), 0, frame, 0, 4);
			Array.Copy(message, 0, frame, 4, message.Length);
			return frame;
		}

		/// <summary>
		/// Reads one message sent with Frame; null when the peer closes before it is complete.
		/// </summary>
		internal static byte[] ReceiveFrame(Socket socket)
		{
			byte[] length = ReceiveAll(socket, new byte[4]);
			// When the length read is 0, ReceiveAll returns an empty array at once without calling
			// Receive.
			return length == null ? null : ReceiveAll(socket, new byte[BitConverter.ToInt32(length, 0)]);
		}

		private static byte[] ReceiveAll(Socket socket, byte[] buffer)
		{
			for (int read = 0; read < buffer.Length; )
			{
				int count = socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
				// Receive returning 0 means the peer has shut the connection down, so a partly
				// received frame is thrown away.
				if (count == 0)
					return null;
				read += count;
			}
			return buffer;
		}
		
		public void BindMessageEncoder(MessageEncoder aMessageEncoder)
		{
			messageEncoder = aMessageEncoder;
		}

		public void OnDataReceived(Socket s, byte[] data)
		{
			// let message encoder/dispatcher decode and interpret the message
			// result is returned in data and send back to the client
			messageEncoder.Receive(ref data);
			// When no registered handler matches, Receive leaves data unchanged, so the request
			// bytes themselves are framed and sent back.
			if (data != null && data.Length != 0)
				s.Send(Frame(data));
		}

		/// <summary>
		/// Events come in as single unframed datagrams, and whatever Receive puts into data is
		/// discarded.
		/// </summary>
		public void OnEventReceived(int port, byte[] data)
		{
			// let message encoder/dispatcher decode and interpret the message
			// result is returned in data but this time not send back to the client
			// this happens automatically because of it's a system message
			// with the specified ID the reader remains waiting
			messageEncoder.Receive(ref data);
		}
		
		public void AddClientConnection(WebBoxService service)
		{
			IPEndPoint remoteEndpoint = new IPEndPoint(LocalIP, (ushort)service);
			AddClientConnection(remoteEndpoint);
		}


		private void AddClientConnection(IPEndPoint remoteEndpoint)
		{

			WebBoxService service;
			ClientSocket client = null;
			lock (connectionDir)
			{
				service = (WebBoxService)remoteEndpoint.Port;
				if (connectionDir.Contains(service) == false)
				{
					try
					{
						// A failure to find a free port throws ApplicationException, which the
						// SocketException handler below does not catch. The ClientSocket
						// constructor asks the directory again and gets the same port, because
						// nothing is marked in between.
						int clientPort = connectionDir.GetFreeClientPort();
						client = new ClientSocket(remoteEndpoint.Port, this);
						client.Connect();
						connectionDir.Add(service, client.BaseSocket);
					}
					catch (SocketException)
					{
						if (client != null)
							client.Disconnect();
					}
				}
			}
		}
		
		#region IBase Members
		
		[Conditional("DEBUG")]
		public void DebugOut(string format, params object[] args)
		{
			string src = ((WebBoxService)serverPort).ToString();
			src = ((WebBoxService)serverPort).ToString();
			
			if (format != null)
			{
				int tick = Environment.TickCount;
				// The tick count in milliseconds is split into hours, minutes, seconds and
				// milliseconds. For example, 3723456 gives 1 h, 2 min, 3 s and 456 ms, which
				// prints as 001:02:03,456.
				int t0 = tick / 3600000;
				tick %= 3600000;
				int t1 = tick / 60000;
				tick %= 60000;
				int t2 = tick / 1000;
				tick %= 1000;
				
				Console.WriteLine("--- {0}:{1}:{2},{3} {4}\t{5}",
					t0.ToString("000"), t1.ToString("00"), t2.ToString("00"), tick.ToString("000"),
					src,
					string.Format(format, args));
			}
		}
		
		[Conditional("PROFILE")]
		public void ProfileOut(string format, params object[] args)
		{}
		
		#endregion

		public void Dispose()
		{
			Disconnect();
		}

	}
}
