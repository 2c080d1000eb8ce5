using System;
using System.Net;
using System.Threading;

using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.HtmlModule;
using nWebExchange;

namespace nWebBox.Webserver
{
    /// <summary>
    /// The device's web server: the listener accepts the connections on a thread of its own, every
    /// connection carries one request, which the extractor reads and the one HttpFileProcessor
    /// answers (GET, POST, multipart POST); then the connection is closed.
    /// </summary>
    public class cWebServer
    {
        private string hostIP;
        private int port;
        private RequestListener listener;
        private Thread listenerThread;
        private readonly HttpFileProcessor fileProcessor = new HttpFileProcessor();

        /// <summary>
        /// Login, session and page state are kept for one request at a time, so the requests are
        /// answered one after the other.
        /// </summary>
        private readonly object requestLock = new object();

        public cWebServer(string hostIP, int port)
        {
            this.hostIP = hostIP;
            this.port = port;
        }

        public void Start()
        {
            listener = new RequestListener();
            listener.OnReceiveRequest += OnReceiveRequest;
            RequestListener current = listener;
            listenerThread = new Thread(delegate() { current.StartListening(hostIP, port); });
            listenerThread.Name = "WebServer";
            listenerThread.IsBackground = true;
            listenerThread.Start();
        }

        /// <summary>
        /// Listens anew when address or port changed; same address and port do nothing.
        /// </summary>
        public void Restart(string hostIP, int port)
        {
            if (hostIP == this.hostIP && port == this.port && listener != null)
            {
                return;
            }
            Terminate();
            this.hostIP = hostIP;
            this.port = port;
            Start();
        }

        public void Terminate()
        {
            if (listener == null)
            {
                return;
            }
            listener.OnReceiveRequest -= OnReceiveRequest;
            listener.StopListening();
            // The listening socket is closed by the listener's thread; wait for it so that the port
            // is free for the next Start.
            listenerThread.Join(5000);
            listener = null;
            listenerThread = null;
        }

        private void OnReceiveRequest(object sender, ListenerEventArgs e)
        {
            try
            {
                IPEndPoint remoteEP = (IPEndPoint)e.WorkingSocket.RemoteEndPoint;
                HttpRequestExtractor extractor = new HttpRequestExtractor();
                extractor.OnProcessCompletion += delegate(object s, ExtractorEventArgs ev) { Dispatch(ev.ProcessorWebRequest, remoteEP); };
                extractor.ProcessRequest(e.SocketStream);
            }
            catch (Exception ex)
            {
                cWebExchange.Exception("cWebServer.OnReceiveRequest", ex.Message);
            }
            finally
            {
                e.SocketStream.Close();
                e.WorkingSocket.Close();
            }
        }

        private void Dispatch(HttpProcessorWebRequest httpReq, IPEndPoint remoteEP)
        {
            lock (requestLock)
            {
                switch (httpReq.Method)
                {
                    case "GET":
                        fileProcessor.ActivateGET(httpReq, remoteEP);
                        break;
                    case "POST":
                        if (httpReq.ContentType.StartsWith("multipart/form-data"))
                        {
                            fileProcessor.ActivateFormData(httpReq, remoteEP);
                        }
                        else
                        {
                            fileProcessor.ActivatePOST(httpReq, remoteEP);
                        }
                        break;
                }
            }
        }
    }
}
