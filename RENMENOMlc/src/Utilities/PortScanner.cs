using System.Net;
using System.Net.Sockets;

namespace RENMENO.Utilities
{
    public static class PortScanner
    {
        /// <summary>
        /// Tells whether a server can listen on the port of the host, i.e. whether it is free.
        /// </summary>
        public static bool IsPortAccessible(string host, int port)
        {
            var listener = new TcpListener(IPAddress.Parse(host), port);
            try
            {
                listener.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
