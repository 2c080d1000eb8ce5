using System;
using System.Collections;
using System.Text;

namespace nWebBox.Interfaces.TcpServer
{
    /// <summary>
    /// Container for several communication channels
    /// </summary>
    public class cClientTable
    {
        /// <summary>
        /// Constructor of the table
        /// </summary>
        /// <param name="maxConnections">limits connections of the tcp server, limits memory use (2k per connection). 
        /// minimum is 4k but since it's based on win32 socket API it's limited to 2000.</param>
        public cClientTable(int maxConnections)
        {
            max_connections = maxConnections;
            // The hashtable capacity is only a hint; Add does not enforce max_connections.
            clientTable = new Hashtable(max_connections);
        }

        /// <summary>
        /// Reference to the clientTable-Instance
        /// </summary>
        private Hashtable clientTable;
        private int max_connections;

        /// <summary>
        /// Amount of stored ClientState's
        /// </summary>
        public int Count
        {
            get { return clientTable.Count; }
        }

        /// <summary>
        /// Add a new channel
        /// </summary>
        /// <param name="cs"></param>
        public void Add(cClientState cs)
        {
            // The lock is on the type, so every cClientTable instance shares this one lock.
            lock (typeof(cClientTable))
            {
                // An already existing key is silently ignored, and so is a client that closed
                // before it was added (Close clears its socket before it removes it).
                if (!clientTable.ContainsKey(cs.HashCode) && cs.ClntSocket != null)
                    clientTable.Add(cs.HashCode, cs);
            }
        }

        /// <summary>
        /// Remove a channel
        /// </summary>
        /// <param name="cs"></param>
        public void Remove(cClientState cs)
        {
            lock (typeof(cClientTable))
            {
                if (clientTable.ContainsKey(cs.HashCode))
                    clientTable.Remove(cs.HashCode);
            }
        }

        /// <summary>
        /// Close all in-/active channels and remove them. It's save to call this method MULTIPLE TIMES.
        /// </summary>
        public void Close()
        {
            lock (typeof(cClientTable))
            {
                // Iterates over a copy, because each cs.Close removes its entry from clientTable
                // during the loop.
                foreach (cClientState cs in new ArrayList(clientTable.Values))
                {
                    try
                    {
                        // Don't remove these clients from client table; we're doing that right now
                        cs.Close( false );
                    }
                    catch { }
                }

                clientTable.Clear();
            }
        }

        public void Print() 
        {}

        /// <summary>
        /// Implements the ToString() interface. Provides detailed information about the object.
        /// </summary>
        /// <returns>None-XML-Formatted whole object status</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // This locks the hashtable itself, not the type lock that Add and Remove use, so it
            // does not exclude them.
            lock (clientTable)
            {
                if (clientTable.Count == 1)
                   sb.Append("entry\n\r");
                else
                   sb.Append("entries\n\r");

                foreach (DictionaryEntry de in clientTable)
                {
                    cClientState cs = (cClientState)de.Value;
                    sb.Append(cs.ToString() + "\n\r");
                }
            }

            return sb.ToString();
        }
    }
}
