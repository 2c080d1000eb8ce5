using System;
using System.Net.Sockets;
using System.Threading;

namespace nWebBox.Interfaces.TcpServer
{
    /// <summary>
    /// Status-class for sending/receiving (handled elswhere)
    /// </summary>
    public class cClientState
    {
        /// <summary>
        /// Constructor of the object
        /// </summary>
        /// <param name="sender">object that created this instance</param>
        /// <param name="clntSock">application creates the accepted client during listening</param>
        /// <param name="BufferSize">application built instance size here</param>
        /// <param name="Clients">reference to the ClientTable instance that should be assigned to an instance</param>
        public cClientState(object sender, Socket clntSock, int BufferSize, cClientTable Clients)
        {
            // The sender must be a cTcpServer, or this cast throws.
            listener = (cTcpServer)sender;
            this.clntSock = clntSock;
            recvBuf = new byte[BufferSize];
            clients = Clients;
            lastContact = DateTime.Now;

            // Create hashcode
            hashCode = this.GetHashCode().ToString();

            // Setup the timer callback to fire once at now + timeout
            Timer = new System.Threading.Timer( new TimerCallback( TimerCallback ), null, TimeOut, -1 );

            // Each client gets its own receive thread, started before the server adds this object
            // to the table.
            clientThread = new Thread(new ThreadStart(ThreadClient));
            clientThread.Start();
        }

        #region Properties

        /// <summary>
        /// Client has locked listening for how many miliseconds after the last time the client has contacted us.
        /// </summary>
        private TimeSpan timeout = new TimeSpan(0, 0, 2, 0, 0);

        /// <summary>
        /// Thread-Member for receiving
        /// </summary>
        private bool ThreadRun = true;

        /// <summary>
        /// collects the number of bytes which have been received
        /// </summary>
        private int bytesReceived;

        /// <summary>
        /// Buffer-Member for received data
        /// </summary>
        private byte[] recvBuf;

        /// <summary>
        /// the thread instance for receiving
        /// </summary>
        private Thread clientThread;

        private cTcpServer listener;

        /// <summary>
        /// Clientsocket-Members for receiving and sending
        /// </summary>
        private Socket clntSock;

        /// <summary>
        /// hashcode of the client state
        /// </summary>
        private string hashCode;

        /// <summary>
        /// timer which closes the client after the timeout; it is restarted on incoming messages (see <see cref="nWebBox.Interfaces.TcpServer.cClientState.ResetTimer"/>)
        /// </summary>
        private System.Threading.Timer Timer;

        /// <summary>
        /// The last time a server has received data from this client
        /// </summary>
        DateTime lastContact;

        /// <summary>
        /// The ClientTable instance, which is referenced
        /// </summary>
        cClientTable clients;

        /// <summary>
        /// Buffer-Member for received data
        /// </summary>
        public byte[] RecvBuffer
        {
            get { return recvBuf; }
        }

        /// <summary>
        /// Hashcode of this ClientState-Instance
        /// </summary>
        public string HashCode
        {
            get { return hashCode; }
        }

        /// <summary>
        /// Property of clntSock
        /// </summary>
        public Socket ClntSocket
        {
            get { return clntSock; }
            set { clntSock = value; }
        }

        /// <summary>
        /// The last time the client has communicated with the server
        /// </summary>
        public DateTime LastContact
        {
            get { return lastContact; }
            set { lastContact = value; }
        }

        /// <summary>
        /// When a timeout occures, the server will close the client after this amount of miliseconds
        /// </summary>
        public int TimeOut
        {
            // Whole seconds times 1000; any fraction of a second in timeout is dropped.
            get { return (int)timeout.TotalSeconds * 1000; }
        }

        #endregion

        /// <summary>
        /// does the work for receiving data from a connection
        /// </summary>
        private void ThreadClient()
        {
            try
            {
                // Receive returns 0 when the peer closes, which ends the loop. bytesReceived holds
                // only the length of the latest chunk; earlier data in recvBuf is overwritten.
                while (ThreadRun && 
                      (bytesReceived = clntSock.Receive(recvBuf, 0, recvBuf.Length, SocketFlags.None)) > 0)
                {
                    listener.Receive(this);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // it's never supposed to happen, that a client closes it's connection
                Close(true);
            }
        }

        /// <summary>
        /// is invoked, when the amount of miliseconds, which are set in timeout, have passed 
        /// without any signal from the client.
        /// </summary>
        /// <param name="state"></param>
        public void TimerCallback( object state )
        {
            // Runs on a thread-pool thread and can race with the receive thread; the lock in Close
            // keeps the two in order.
            Close(true);
        }

        /// <summary>
        /// Restarts the timeout.
        /// To be invoked especially when parsing incoming data.
        /// </summary>
        public void ResetTimer()
        {
            // Throws if Close has already disposed the timer and set it to null.
            Timer.Change(TimeOut, -1);
        }

        /// <summary>
        /// Kind of destructor. It is supposed to be useable instead of the built in "destructor", 
        /// whose behaviour is not predictable.
        /// </summary>
        public void Close(bool RemoveFromClientTable)
        {
            // The null checks under the lock let Close run more than once without a second
            // Shutdown or Dispose.
            lock (this)
            {
                if (Timer != null)
                {

                    Timer.Dispose();
                    Timer = null;
                }

                if (ClntSocket != null)
                {
                    // Shutting the socket down unblocks the receive thread, which then calls Close
                    // again; that second call finds everything already null.
                    try
                    {
                        ClntSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException)
                    {
                    }
                    ClntSocket.Close();
                    ClntSocket = null;
                }
            }

            // This runs even when RemoveFromClientTable is false. cClientTable.Close calls it
            // while holding the same type lock, which is re-entrant, so no deadlock follows.
            clients.Remove(this);
        }

        /// <summary>
        /// Provides detailed information about the Object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "Client: " + GetHashCode().ToString() + " Last Contact: " + lastContact.ToLongTimeString() +
                   " Expires: " + ( LastContact + timeout ).ToLongTimeString() + " Connected: " + ClntSocket.Connected.ToString();
        }
    }
}
