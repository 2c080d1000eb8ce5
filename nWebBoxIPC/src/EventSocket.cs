/*
 * Receives and sends one-way event datagrams over UDP on the loopback address, using the same port
 * number as the service's TCP server. Start runs a thread that posts one asynchronous receive at a
 * time and waits on dataReceived until OnReceive signals it. OnReceive copies the datagram out of
 * the shared buffer and raises OnDataReceived with the sender's port. Stop clears run, wakes the
 * thread and waits for it to finish before closing the socket.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Threading;
using System.Net.Sockets;

namespace nWebBoxIPC
{
	/// <summary>
	/// Summary description for EventSocket.
	/// </summary>
	public class EventSocket
	{
		public delegate void ReceiveDelegate(int port, byte[] receiveBuffer);
		public event ReceiveDelegate OnDataReceived;

		const int ReceiveBufferSize = 4096;

		int port;
		Socket server;
		Thread listener;
		ManualResetEvent dataReceived;
		bool run = false;
		Transceiver parent = null;
		byte[] receiveBuffer;
		EndPoint sender;


		public EventSocket(int port, Transceiver parent)
		{
			this.port   = port;
			this.parent = parent;

			server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			receiveBuffer = new byte[ReceiveBufferSize];

			sender = new IPEndPoint(Transceiver.LocalIP, port);
			IPEndPoint ep = new IPEndPoint(Transceiver.LocalIP, port);
			server.Bind(ep);
		}

		public void Start()
		{
			run = true;
			listener = new Thread(new ThreadStart(Listen));
			dataReceived = new ManualResetEvent(false);
			listener.Start();
		}

		public void Stop()
		{
			run = false;
			// Wakes Listen if it is blocked in WaitOne, so it can see run is false, leave the loop
			// and set listener to null, which the wait below depends on.
			dataReceived.Set();
			while (listener != null)
				Thread.Sleep(100);

			server.Close();
		}

		private void Listen()
		{
			while (run)
			{
				dataReceived.Reset();
				server.BeginReceiveFrom(receiveBuffer, 0, 
					ReceiveBufferSize, SocketFlags.Partial, 
					ref sender, 
					new AsyncCallback(OnReceive), server);
			
				// Only one receive is pending at a time, because every receive writes into the
				// same receiveBuffer.
				dataReceived.WaitOne();
			}
			listener = null;
		}


		private void OnReceive(IAsyncResult result)
		{
			if (run)
			{
				bool signalled = false;
				try
				{
					int read = server.EndReceiveFrom(result, ref sender);
					int senderPort = (sender as IPEndPoint).Port;
					byte[] data = null;
					if (read != 0)
					{
						data = new byte[read];
						// The copy has to happen before dataReceived is set, because the next
						// BeginReceiveFrom reuses receiveBuffer. A zero-length datagram leaves
						// data null and raises no event.
						Array.Copy(receiveBuffer, 0, data, 0, data.Length);
					}
					dataReceived.Set();
					signalled = true;

					// Send always goes out from this socket's own port, so a datagram whose source
					// is that port came from this same service and is dropped.
					if (senderPort != port)
					{
						if (data != null && OnDataReceived != null)
							OnDataReceived(senderPort, data);
					}
				}
				catch (Exception)
				{
					if (!signalled)
						dataReceived.Set();
				} 
			}
		}

		public void Send(WebBoxService service, byte[] data)
		{
			IPEndPoint ep = new IPEndPoint(Transceiver.LocalIP, (ushort)service);
			server.SendTo(data, ep);
		}

		#region IBase Members

		[Conditional("DEBUG")]
		public void DebugOut(string format, params object[] args)
		{
		}

		#endregion
	}
}
