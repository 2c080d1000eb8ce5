/*
 * Event payload carrying an accepted connection's socket and its network stream to listener
 * handlers; both are plain settable properties with no validation.
 */
using System;
using System.Net.Sockets;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///     Listener Arguments
    /// </summary>
    public class ListenerEventArgs : EventArgs
    {
        private NetworkStream SocketStream1;
        private Socket WorkingSocket1;

        public NetworkStream SocketStream
        {
            get { return SocketStream1; }
            set { SocketStream1 = value; }
        }

        public Socket WorkingSocket
        {
            get { return WorkingSocket1; }
            set { WorkingSocket1 = value; }
        }
    }
}
