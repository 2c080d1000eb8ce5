/*
 * Holds per-connection state for the asynchronous TCP server: receive buffer, socket and a
 * one-shot inactivity timer. Construction starts the timer and ResetTimer pushes its deadline
 * back. If the timer fires, the callback removes the client from its cClientTable and closes it.
 * Close runs under a lock and nulls both the timer and the socket, so later calls do nothing.
 */
namespace nWebBox.Interfaces.TcpServerAsync
{	
	using System;
    using System.Net.Sockets; 
	using System.Threading;
	
	/// <summary>
	/// Summary description for cClientState.
	/// </summary>
	public class cClientState
	{

		byte[] recvBuf;
		Socket clntSock;
		IAsyncResult asyncRecvResult;
		/// <summary>
		/// String of this object's hash code, used as the client's key in cClientTable.
		/// </summary>
		string hashCode;
		System.Threading.Timer Timer;
		System.TimeSpan timeout = new TimeSpan(0,0,0,10,0);

		DateTime lastContact;
		cClientTable clients;

		public byte[] RecvBuffer {get { return recvBuf;}}
		public string HashCode {get {return hashCode;} }

		public Socket  ClntSocket       {get { return clntSock;}      set { clntSock = value;} }
		public IAsyncResult  AsyncRecvResult {get { return asyncRecvResult;}   set { asyncRecvResult = value;} }
		public DateTime LastContact	{	get { return lastContact;	}		set{ lastContact = value; }	}

		/// <summary>
		/// Milliseconds: the cast applies before the multiplication, so 10.0 seconds gives 10 *
		/// 1000 = 10000.
		/// </summary>
		public int TimeOut{ get { return (int) timeout.TotalSeconds * 1000 ; } }

		public cClientState(Socket clntSock, int BufferSize,cClientTable Clients) 
		{
			
			this.clntSock	= clntSock;
			recvBuf			= new byte[BufferSize];
			clients			= Clients;

			lastContact		= DateTime.Now;

			hashCode        = this.GetHashCode().ToString();
			// A period of -1 makes the timer fire only once, TimeOut ms after creation.
			Timer			= new System.Threading.Timer( new System.Threading.TimerCallback(TimerCallback),null,TimeOut,-1);
		}

		public void TimerCallback(object state)
		{
			Console.WriteLine("TCP Thread {0} - TimerCallback():  at {1}",
				Thread.CurrentThread.GetHashCode(),System.DateTime.Now.ToLongTimeString());
			
			clients.Remove(this);
			this.Close();
		}

		public void ResetTimer()
		{
			lock (this)
			{
				if (Timer != null)
					Timer.Change(TimeOut,-1);  // Once
			}
		}


		public void Close()
		{
			lock (this)
			{
				if (Timer != null)
				{ 
					Timer.Dispose();
					Timer = null;
				}

				if (ClntSocket != null)
				{
					try
					{
						// A SocketException from Shutdown is ignored so the socket is still
						// closed.
						ClntSocket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
					}
					catch (SocketException)
					{
					}
					ClntSocket.Close();
					ClntSocket = null;
				}
			}
		}

		public override string ToString()
		{
			Socket s = ClntSocket;
			return "Client: " + GetHashCode().ToString() + 
				" Last Contact: " + lastContact.ToLongTimeString() +
				" Expires: "+ ( LastContact + timeout).ToLongTimeString() + 
				" Connected: " +(s != null && s.Connected).ToString();
		}
	}
}
