namespace nWebBox.Interfaces.TcpServerAsync
{

	using System;
	using System.Collections;
	using System.Threading;
	using System.Text;

	/// <summary>
	/// strong typed wrapper class for a Hashtable.
	/// 
	/// Allows for addition of cClientState's, usefull for an asynchronous Client Server implementation.
	/// that can have several connected clients.
	/// 
	/// </summary>
	public class cClientTable
	{
		Hashtable clientTable; // a hashtable containing enties of type cClientState

		/// <summary>
		/// max_connections
		/// </summary>
		private int max_connections;

		public cClientTable(int maxConnections)
		{
			this.max_connections = maxConnections;
			clientTable = new Hashtable(max_connections);
		}

		public int Count { get { return clientTable.Count; }	}

		public void Add(cClientState cs)
		{
			lock (clientTable) if(!clientTable.ContainsKey(cs.HashCode))
			{
				Console.WriteLine("TCP Thread {0} - adding client  : {1}",
					Thread.CurrentThread.GetHashCode(), cs.HashCode);
				clientTable.Add(cs.HashCode,cs);
			}
		}

		public void Remove(cClientState cs)
		{
			lock (clientTable) if(clientTable.ContainsKey(cs.HashCode))
			{
				Console.WriteLine("TCP Thread {0} - removing client: {1}",
					Thread.CurrentThread.GetHashCode(), cs.HashCode);
				clientTable.Remove(cs.HashCode);
			}
		}

		/// <summary>
		/// Clean the table occasionally or before closing a tcp server.
		/// </summary>
		public void Clean()
		{
			Console.WriteLine("TCP Thread {0} - cleaning clients...",Thread.CurrentThread.GetHashCode());

			lock (clientTable)
			{
				foreach (DictionaryEntry de in clientTable)
				{
					cClientState aClient = (cClientState) de.Value;
					Console.WriteLine(aClient.ToString());
					aClient.Close();
				}
			}
			
		}

		/// <summary>
		/// Print to Console Object
		/// </summary>
		public void Print()
		{
			Console.WriteLine(ToString());
		}

		/// <summary>
		/// toString Method for a ClientObject
		/// </summary>
		/// <returns>string</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			cClientState aCS; // Current Client State

			lock (clientTable)
			{				
				sb.Append(clientTable.Count == 1 ? "entry\n\r" : "entries\n\r");

				foreach (DictionaryEntry de in clientTable)
				{
					aCS = (cClientState) de.Value;
					sb.Append(aCS.ToString() + "\n\r");
				}
			}

			return sb.ToString();
		}
	}
}
