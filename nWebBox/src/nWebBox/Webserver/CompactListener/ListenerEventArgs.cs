namespace nWebBox.Webserver.CompactListener
{
    using System;
    using System.Net.Sockets;

    /// <summary>
    /// The System.EventArgs per EventHandler<ListenerEventArgs> type function call.
    /// Contain around opened Socket and opened Socket's stream.
    /// Working for both - in accurate and asynchronously methods
    /// </summary>
    public class ListenerEventArgs : EventArgs
    {
        /// <summary>
        /// Socket returned by EndAccept for one client. The listener never closes it, so the event
        /// handler owns it.
        /// </summary>
        private Socket workingSocket;
        /// <summary>
        /// Gets or Sets the opened socket instance
        /// </summary>
        public Socket WorkingSocket
        {
            get { return this.workingSocket; }
            set { this.workingSocket = value; }
        }

        /// <summary>
        /// Stream wraps WorkingSocket; handlers read the request and write the response through it.
        /// </summary>
        private NetworkStream socketStream;
        /// <summary>
        /// Gets or Sets the opened Stream for inquiry Socket data
        /// </summary>
        public NetworkStream SocketStream
        {
            get { return this.socketStream; }
            set { this.socketStream = value; }
        }
    }
}
