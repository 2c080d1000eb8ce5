using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.IO;

namespace nWebBox.Webserver.CompactListener
{
    /// <summary>
    /// Accepts TCP connections in a loop and raises OnReceiveRequest for each one on the accept
    /// callback thread.
    /// </summary>
    public class RequestListener
   {

        //=============== Local variables ===================
        public System.Threading.ManualResetEvent allDone = new ManualResetEvent(false);


        //=============== Declare events ===================       
        public event ReceiveRequestDelegate OnReceiveRequest;
        private int counter;
        /// <summary>
        /// Number of handlers currently running inside AcceptCallback. When 10 are already running,
        /// a new connection is not passed to the event.
        /// </summary>
        private int requestcounter;
        public string data;
        private bool active;
        private static string logPath = "";
 

        public static string LogPath
        {
             get { return logPath; }
             set { logPath = value; }
        }

        public bool Active
        {
            get { return active; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public RequestListener()
        {
            this.active = true;
        }
        

        /// <summary>
        /// Method of receive the socket requests
        /// Method required IP address and port number for closed Socket, opened for connection
        /// </summary>
        /// <param name="hostIP">Host ip address, required for opennig the Socket. e.g. "192.168.1.103"</param>
        /// <param name="port">Listened port for Socket. e.g. 9999</param>
        public void StartListening(string hostIP, int port)
        {
            IPEndPoint ipEndPoint = new IPEndPoint(IPAddress.Parse(hostIP), port);
            Socket listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            try
            {
                listenSocket.Bind(ipEndPoint);
                // Up to 50 pending connections may queue before the operating system refuses new
                // ones.
                listenSocket.Listen(50);
                while (this.active)
                {
                    // Reset before BeginAccept so that WaitOne blocks until AcceptCallback or
                    // StopListening signals. Without it the loop would keep posting accepts.
                    allDone.Reset();

                    IAsyncResult ar = listenSocket.BeginAccept(new AsyncCallback(AcceptCallback), listenSocket);

                    // AcceptCallback signals before it runs the handler, so the next accept is
                    // posted while earlier requests are still being handled.
                    allDone.WaitOne();
                }

                //Der blöde haupt-Thread muss irgendwann mal beendet weden, weil es sonst klemmt.

                if (listenSocket.Connected) listenSocket.Shutdown(SocketShutdown.Receive);

                listenSocket.Close();
            }
            catch (Exception e)
            {
                nWebExchange.cWebExchange.Exception("RequestListener.StartListening", e.Message);
            }
            finally
            {
                listenSocket.Close();
                Thread.Sleep(100);
            }
            nWebExchange.cWebExchange.DebugMsg("RequestListener.StartListening", "StartListening finalized");
        }
        /// <summary>
        /// Closed the listener-socket. The opened sockets wasn't closed.
        /// </summary>
        public void StopListening()
        {
            // active is cleared before the signal, so the woken loop sees false and exits instead
            // of posting another accept.
            this.active = false;
            allDone.Set();
            nWebExchange.cWebExchange.DebugMsg("RequestListener.StopListening", "StopListening finalized");
        }
        public void AcceptCallback(IAsyncResult ar)
        {
          
            try
            {
                // Signal first so the listen loop can accept the next client while this one is
                // processed.
                allDone.Set();

                // After StopListening, an accept that still completes is ignored here.
                if (active)
                {
                    Socket listener = (Socket)ar.AsyncState;
                    Socket workingSocket = listener.EndAccept(ar);
                    ListenerEventArgs e = new ListenerEventArgs();
                
                    e.WorkingSocket = workingSocket;
                    e.SocketStream = new NetworkStream(workingSocket);
           
                    counter++;
                    requestcounter++;

                    if (this.OnReceiveRequest != null && requestcounter < 10)
                        this.OnReceiveRequest(this, e);
                    else
                    {
                        e.SocketStream.Close();
                        workingSocket.Close();
                    }
                    
                    // The decrement follows the synchronous handler call, so the count covers only
                    // handlers that have not yet returned.
                    requestcounter--;
                }
            }
            catch (ObjectDisposedException exep)
            {
                //wird beendet wenn StopListening aufgerufen
                nWebExchange.cWebExchange.Exception("RequestListener.AcceptCallback", exep.Message);
            }
        }
    }
}
