/*
 * Serves HTTP on IPv4 and IPv6. Start creates an HttpRequestExtractor for the root directory,
 * subscribes ProcessData to its completion event, and opens a listener for each port above zero.
 * ProcessData records the caller's endpoint in the shared Session. It queues a GET or POST handler
 * on the thread pool for a registered site manager whose domain occurs in the request's absolute
 * path, and uses the default manager only when nothing was queued. Each handler closes the client
 * socket when it finishes. The Restart methods and Terminate use the extractor that Start creates,
 * so they belong after Start.
 */
namespace RENMENO.Web.Server
{
    using System.Collections.Generic;
    using System.Net;
    using System.Threading;

    public delegate void CompleteRequestDelegate(object sender, ExtractorEventArgs e);

    public class WebServer : HttpBaseModule
    {
        /// <summary>
        /// Start applies this cap to both worker and completion-port threads, and ThreadPool limits
        /// are process-wide.
        /// </summary>
        private const int MaxThreadPoolThreads = 24;

        /// <summary>
        /// These are any-addresses, so each listener accepts connections on all local interfaces of
        /// its address family.
        /// </summary>
        private const string _hostIPv4 = "0.0.0.0";

        private const string _hostIPv6 = "::";

        private readonly string _fullRootDirectory;
        /// <summary>
        /// ProcessData checks these in registration order for every request.
        /// </summary>
        private readonly List<ISiteManager> _registeredSiteManagers = new List<ISiteManager>();
        private readonly Session _session = new Session();

        private ISiteManager _defaultSiteManager;
        private HttpRequestExtractor _httpRequestExtractor;
        private RequestListener _listenerIPv4;
        private RequestListener _listenerIPv6;
        private int _portIPv4;
        private int _portIPv6;

        /// <summary>
        /// Only stores settings; nothing listens until Start is called.
        /// </summary>
        public WebServer(int portIPv4, int portIPv6, string fullRootDirectory)
        {
            _portIPv4 = portIPv4;
            _portIPv6 = portIPv6;
            _fullRootDirectory = fullRootDirectory;
        }

        public Session Session
        {
            get { return _session; }
        }

        public void AddSiteManager(ISiteManager siteManager)
        {
            lock (_registeredSiteManagers)
            {
                _registeredSiteManagers.Add(siteManager);
            }
        }

        public void RestartIPv4(int port)
        {
            // Calling with the same port does nothing; a port of zero or below stops the listener
            // without opening another.
            if (port == _portIPv4)
            {
                return;
            }
            _httpRequestExtractor.TerminateListener(_listenerIPv4);
            _portIPv4 = port;
            if (_portIPv4 > 0)
            {
                _listenerIPv4 = _httpRequestExtractor.StartListener(_hostIPv4, _portIPv4);
            }
        }

        public void RestartIPv6(int port)
        {
            if (port == _portIPv6)
            {
                return;
            }
            if (_listenerIPv6 != null)
            {
                _httpRequestExtractor.TerminateListener(_listenerIPv6);
            }
            _portIPv6 = port;
            if (_portIPv6 > 0)
            {
                _listenerIPv6 = _httpRequestExtractor.StartListener(_hostIPv6, _portIPv6);
            }
        }

        public void SetDefaultSiteManager(ISiteManager siteManager)
        {
            _defaultSiteManager = siteManager;
        }

        public void Start()
        {
            ThreadPool.SetMaxThreads(MaxThreadPoolThreads, MaxThreadPoolThreads);
            _httpRequestExtractor = new HttpRequestExtractor(_fullRootDirectory);
            _httpRequestExtractor.OnProcessCompletion += ProcessData;
            if (_portIPv4 > 0)
            {
                _listenerIPv4 = _httpRequestExtractor.StartListener(_hostIPv4, _portIPv4);
            }
            if (_portIPv6 > 0)
            {
                _listenerIPv6 = _httpRequestExtractor.StartListener(_hostIPv6, _portIPv6);
            }
        }

        public void Terminate()
        {
            if (_listenerIPv6 != null)
            {
                _httpRequestExtractor.TerminateListener(_listenerIPv6);
                _listenerIPv6 = null;
            }
            _httpRequestExtractor.TerminateListener(_listenerIPv4);
            _listenerIPv4 = null;

            _httpRequestExtractor.OnProcessCompletion -= ProcessData;
            _httpRequestExtractor = null;
            // After detaching the listeners and the handler, waits one second before returning.
            Thread.Sleep(1000);
        }

        private static void PerformGetRequest(object state)
        {
            // Exceptions from the site manager are swallowed, and the finally block closes the
            // socket either way, so a manager must finish its response within this call.
            try
            {
                ((ThreadPoolArgument) state).SiteManager.PerformGetRequest(
                    ((ThreadPoolArgument) state).HttpProcessorRequest);
            }
            catch
            {
            }
            finally
            {
                ((ThreadPoolArgument) state).HttpProcessorRequest.WorkingSocketManager.WorkingSocket.Close();
            }
        }

        /// <summary>
        /// Same flow as PerformGetRequest, but calls PerformPostRequest.
        /// </summary>
        private static void PerformPostRequest(object state)
        {
            try
            {
                ((ThreadPoolArgument) state).SiteManager.PerformPostRequest(
                    ((ThreadPoolArgument) state).HttpProcessorRequest);
            }
            catch
            {
            }
            finally
            {
                ((ThreadPoolArgument) state).HttpProcessorRequest.WorkingSocketManager.WorkingSocket.Close();
            }
        }

        private void ProcessData(object sender, ExtractorEventArgs e)
        {
            HttpProcessorWebRequest httpProcessorWebRequest = e.ProcessorWebRequest;
            if (httpProcessorWebRequest != null)
            {
                // Session is a single shared object, so RequestingPeer holds the peer of whichever
                // request ProcessData saw last.
                var requestingPeerEndpoint =
                    (IPEndPoint) httpProcessorWebRequest.WorkingSocketManager.WorkingSocket.RemoteEndPoint;
                _session.PeerManager.RequestingPeer = requestingPeerEndpoint;

                bool found = false;


                #region Find registered siteManager

                foreach (ISiteManager siteManager in _registeredSiteManagers)
                {
                    foreach (string domain in siteManager.Configuration.Domains)
                    {
                        // Plain substring test on a path that still carries the query: domain
                        // "/api" matches "/api/status?x=1" and also "/v1/api".
                        if (
                            httpProcessorWebRequest.RequestUri.AbsolutePath.IndexOf(domain) >= 0
                            )
                        {
                            // The method comparison ignores case. Any method other than GET or
                            // POST leaves found false, so the search continues through later
                            // domains and managers.
                            if (httpProcessorWebRequest.Method.Equals("GET", System.StringComparison.OrdinalIgnoreCase))
                            {
                                WaitCallback executeGetRequest = PerformGetRequest;

                                var args = new ThreadPoolArgument();
                                args.SiteManager = siteManager;
                                args.HttpProcessorRequest = httpProcessorWebRequest;
                                ThreadPool.QueueUserWorkItem(executeGetRequest, args);

                                found = true;
                            }
                            else if (httpProcessorWebRequest.Method.Equals("POST", System.StringComparison.OrdinalIgnoreCase))
                            {
                                WaitCallback executePostRequest = PerformPostRequest;

                                var args = new ThreadPoolArgument();
                                args.SiteManager = siteManager;
                                args.HttpProcessorRequest = httpProcessorWebRequest;
                                ThreadPool.QueueUserWorkItem(executePostRequest, args);
                                found = true;
                            }

                            // These breaks leave the current manager's domain loop once a handler
                            // has been queued for it.
                            if (found)
                            {
                                break;
                            }
                        }
                        if (found)
                        {
                            break;
                        }
                    }
                }

                #endregion

                #region Perform request on default siteManager

                // The default manager is used only when nothing was queued above, and again only
                // for GET or POST.
                if (!found && _defaultSiteManager != null)
                {
                    if (httpProcessorWebRequest.Method.Equals("GET", System.StringComparison.OrdinalIgnoreCase))
                    {
                        WaitCallback executeGetRequest = PerformGetRequest;

                        var args = new ThreadPoolArgument();
                        args.SiteManager = _defaultSiteManager;
                        args.HttpProcessorRequest = httpProcessorWebRequest;
                        ThreadPool.QueueUserWorkItem(executeGetRequest, args);
                    }
                    else if (httpProcessorWebRequest.Method.Equals("POST", System.StringComparison.OrdinalIgnoreCase))
                    {
                        WaitCallback executePostRequest = PerformPostRequest;

                        var args = new ThreadPoolArgument();
                        args.SiteManager = _defaultSiteManager;
                        args.HttpProcessorRequest = httpProcessorWebRequest;
                        ThreadPool.QueueUserWorkItem(executePostRequest, args);
                    }
                }

                #endregion
            }
        }

        #region Nested type: ThreadPoolArgument

        /// <summary>
        /// Bundles the manager and the request into the single state object a WaitCallback accepts.
        /// </summary>
        private class ThreadPoolArgument
        {
            private HttpProcessorWebRequest _httpProcessorRequest;
            private ISiteManager _siteManager;

            public HttpProcessorWebRequest HttpProcessorRequest
            {
                get { return _httpProcessorRequest; }
                set { _httpProcessorRequest = value; }
            }

            public ISiteManager SiteManager
            {
                get { return _siteManager; }
                set { _siteManager = value; }
            }
        }

        #endregion
    }
}
