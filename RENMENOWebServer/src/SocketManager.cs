/*
 * Wraps an accepted socket with a NetworkStream and a count of work in progress on it.
 * RemoveInProcessing closes the socket once that count reaches zero and no unread bytes remain.
 */
namespace RENMENO.Web.Server
{
    using System;
    using System.Net.Sockets;

    public class SocketManager
    {
        private readonly Socket _socket;
        private readonly NetworkStream _stream;

        private int inProcessing;

        public SocketManager(Socket socket)
        {
            _socket = socket;
            inProcessing = 0;
            _stream = new NetworkStream(socket);

            _socket.Blocking = true;
        }

        public int InProcessing
        {
            get { return inProcessing; }
        }

        public Socket WorkingSocket
        {
            get { return _socket; }
        }

        public NetworkStream WorkingStream
        {
            get { return _stream; }
        }

        /// <summary>
        /// Pairs with RemoveInProcessing; each add needs a matching remove before the socket can
        /// close.
        /// </summary>
        public void AddInProcessing()
        {
            inProcessing++;
        }

        public void RemoveInProcessing()
        {
            inProcessing--;
            try
            {
                // The socket closes only when this was the last pending item and Available reports
                // no unread bytes; otherwise it stays open.
                if (_socket.Available == 0 && inProcessing == 0)
                {
                    _socket.Shutdown(SocketShutdown.Send);
                    _socket.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

}
