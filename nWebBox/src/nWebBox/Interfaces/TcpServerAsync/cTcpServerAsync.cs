/*
 * Accepts TCP clients on a dedicated thread and handles their traffic with the socket's Begin and
 * End asynchronous calls. The constructor starts ThreadServer, which binds to all IPv4 addresses
 * on the port. It then loops, issuing BeginAccept and waiting for each accept to complete, so only
 * one accept is pending at a time. AcceptCallback registers the client in a cClientTable capped at
 * maxConnections and starts a receive. ReceiveCallback raises OnReceiveData for each non-empty
 * read and re-arms the receive, while a zero-byte read closes and removes the client. Close stops
 * the loop, cleans the table and closes the listening socket.
 */
namespace nWebBox.Interfaces.TcpServerAsync
{	
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Threading;


	/// <summary>
	/// Summary description for TcpServerAsync.
	/// </summary>
	public class cTcpServerAsync
	{	
		/// <summary>
		/// The handler gets the cClientState whose RecvBuffer was just filled, and it runs on the
		/// socket's callback thread, not the server thread.
		/// </summary>
		public delegate void DataReceived(cClientState cs);
		public event DataReceived OnReceiveData;
		
		Thread servThread;
		Socket servSock;
		/// <summary>
		/// The loop tests this flag only after each accept completes.
		/// </summary>
		bool servThreadRun = true;
		
		cClientTable clients;
		int maxConnections=1;
		int servPort;
		int bufferSize;
		int backLog;
		string name = string.Empty;
		private string Name {get { return name;}}

		public cTcpServerAsync(string name, int servPort, int bufferSize, int maxConnections)
		{
			this.name		 = name;
			this.servPort	 = servPort;
			this.bufferSize  = bufferSize;
			this.maxConnections = maxConnections;
			// The listen backlog equals the connection cap, so with maxConnections 1 only one
			// connection can wait in the queue.
			this.backLog	 = maxConnections;
			this.clients	 = new cClientTable(maxConnections);
			
			servThread = new Thread(new ThreadStart(this.ThreadServer));
			servThread.Start();
		}

		/// <summary>
		/// Thread for Server
		/// </summary>
		private void ThreadServer()
		{
			servSock = new Socket(AddressFamily.InterNetwork,  
								  SocketType.Stream,  
								  ProtocolType.Tcp);
			// Linger disabled with a time of 0 makes Close return at once, leaving any unsent data
			// to the system.
			LingerOption LingOpt = new LingerOption(false,0);
			servSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, LingOpt);
			servSock.Bind(new IPEndPoint(IPAddress.Any, servPort));
			servSock.Listen(backLog); 
	
			while (servThreadRun)
			{
				try
				{
					IAsyncResult acceptResult = 
						servSock.BeginAccept(new AsyncCallback(AcceptCallback),servSock);
					// Waiting on the handle keeps exactly one accept pending; exceptions are
					// swallowed so the loop keeps going.
					acceptResult.AsyncWaitHandle.WaitOne();
				}
				catch
				{
				}
			}
			Close();
		}


		/// <summary>
		/// Handles accepted connection.
		/// </summary>
		/// <param name="asyncResult">Server socket represented as IAsyncResult</param>
		public void AcceptCallback(IAsyncResult asyncResult)
		{
			Socket serverSocket	= (Socket)asyncResult.AsyncState;
			Socket clntSocket		= null;
			cClientState cs		= null;

			try
			{
				clntSocket = serverSocket.EndAccept(asyncResult);
				
				LingerOption LingOpt = new LingerOption(false,0);
				clntSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, LingOpt);

				Console.WriteLine(Name +" TCP Thread {0} - AcceptCallback(): handling client at {1}", 
					Thread.CurrentThread.GetHashCode(),clntSocket.RemoteEndPoint);

				// A client over the cap is accepted and then closed at once, so it sees a
				// disconnect rather than a refusal.
				if (clients.Count >= maxConnections)
				{
					Console.WriteLine(Name +" TCP Thread {0} - AcceptCallback(): connection refused! {1}",
						Thread.CurrentThread.GetHashCode(),clntSocket.RemoteEndPoint);
					
					clntSocket.Close();
					return;
				}
				
				cs = new cClientState(clntSocket, bufferSize, clients);
				
				Console.WriteLine(Name +" TCP Thread {0} - AcceptCallback(): adding Client {1}", 
					Thread.CurrentThread.GetHashCode(),cs.GetHashCode().ToString());

				clients.Add(cs);
				clients.Print();

				// Only one receive is pending per client; ReceiveCallback starts the next one.
				cs.AsyncRecvResult = 
					clntSocket.BeginReceive(cs.RecvBuffer, 
								0, 
								cs.RecvBuffer.Length, 
								SocketFlags.None,
								new AsyncCallback(ReceiveCallback), 
								cs);
			}
			catch (SocketException e)
			{
				Console.WriteLine(e.ErrorCode + ": " + e.Message);
				// Only a client that was already created is closed and removed; other exceptions
				// are ignored.
				if (cs != null)
				{
					cs.Close();
					clients.Remove(cs);
				}
			}
			catch 
			{
			}
		}


		/// <summary>
		/// Receive callback.
		/// </summary>
		/// <param name="asyncResult">Client Socket represented as IAsyncResult</param>
		public void ReceiveCallback(IAsyncResult asyncResult) 
		{
			cClientState cs = (cClientState) asyncResult.AsyncState;
			int recvCount	= 0;
			try
			{
				Console.WriteLine(Name +" TCP Thread {0} - ReceiveCallback(): Client {1}", 
					Thread.CurrentThread.GetHashCode(),cs.GetHashCode().ToString());
			
				// If the socket or its remote end point is gone, recvCount stays 0 and the client
				// is treated as disconnected.
				if(cs.ClntSocket != null && cs.ClntSocket.RemoteEndPoint != null)
				{
					recvCount = cs.ClntSocket.EndReceive(asyncResult);
				}
				// A read of zero bytes means the peer shut down the connection.
				if (recvCount > 0)
				{
					Console.WriteLine(Name +" TCP Thread {0} - ReceiveCallback(): received {1} Bytes",
						Thread.CurrentThread.GetHashCode(),recvCount);

					cs.LastContact = DateTime.Now;
					cs.ResetTimer();

					// The handler runs before the next BeginReceive, so RecvBuffer is not refilled
					// while the handler still reads it.
					if(OnReceiveData != null)
						OnReceiveData(cs);					

					cs.ClntSocket.BeginReceive(cs.RecvBuffer, 
								0, 
								cs.RecvBuffer.Length, 
								SocketFlags.None,
								new AsyncCallback(ReceiveCallback), 
								cs);
				}
				else
				{
					cs.Close();
					clients.Remove(cs);
				}
			}
			catch (ObjectDisposedException)
			{
				Console.WriteLine(Name + " TCP Thread {0} - ReceiveCallback(): Client {1} Socket has been closed.", 
					Thread.CurrentThread.GetHashCode(),cs.GetHashCode());
			}
			catch (NullReferenceException)
			{
				Console.WriteLine(Name + " TCP Thread {0} - ReceiveCallback(): Client {1} Socket has been closed.", 
					Thread.CurrentThread.GetHashCode(),cs.GetHashCode());
			}
			catch (SocketException e)
			{
				// Only error 10054 closes and removes the client; other codes are just logged.
				if (e.ErrorCode == 10054)
				{
					cs.Close();
					clients.Remove(cs);
				}
				else
					Console.WriteLine(e.ErrorCode + ": " + e.Message);
			}
		}


		/// <summary>
		/// Send Data to an client
		/// </summary>
		/// <param name="Data">byte[] to send</param>
		/// <param name="cs">ClientState</param>
		public void Send(byte[] Data, cClientState cs)
		{
			// The whole array is queued from offset 0, and SendCallback completes it.
			cs.ClntSocket.BeginSend(Data, 0, Data.Length, 
				SocketFlags.None, new AsyncCallback(SendCallback), cs);
		}


		/// <summary>
		/// Send Callback.
		/// </summary>
		/// <param name="asyncResult">Client Socket represented as IAsyncResult</param>
		public void SendCallback(IAsyncResult asyncResult) 
		{
			cClientState cs = (cClientState) asyncResult.AsyncState;
			try
			{
				int sentCount = cs.ClntSocket.EndSend(asyncResult);
				Console.WriteLine(Name +" TCP Thread {0} - SendCallback(): sent {1} Bytes",
					Thread.CurrentThread.GetHashCode(),sentCount);
				clients.Print();
			}
			catch (ObjectDisposedException)
			{
				Console.WriteLine(Name + " TCP Thread {0} - SendCallback(): Client {1} Socket has been closed.", 
					Thread.CurrentThread.GetHashCode(),cs.GetHashCode());
			}
			catch (NullReferenceException)
			{
				Console.WriteLine(Name + " TCP Thread {0} - SendCallback(): Client {1} Socket has been closed.", 
					Thread.CurrentThread.GetHashCode(),cs.GetHashCode());
			}
			catch (SocketException e)
			{
				Console.WriteLine(e.ErrorCode + ": " + e.Message);
				// A failed send closes the client and drops it from the table.
				cs.Close();
				clients.Remove(cs);
			}
		}

		
		/// <summary>
		/// Close Server
		/// </summary>
		public void Close()
		{
			Console.WriteLine(Name +" TCP Thread {0} - threadListener(): closing.", 
				Thread.CurrentThread.GetHashCode());
			// Close also runs at the end of ThreadServer. Closing the listening socket ends a
			// pending accept, which lets the loop see the cleared flag.
			servThreadRun = false;
			clients.Clean();
			
			if (servSock != null)
			{
				servSock.Close();
				servSock = null;
			}
		}
	}
}
