using System;
using System.IO;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   <code>WebServerConfiguration</code> can be used to configure simple WebServer and the imbedded RequestProcessor.
    /// </summary>
    public class WebServerConfiguration
    {
        /// <summary>
        ///   Keeps track of the number of bytes sent since the server was started.
        /// </summary>
        public static readonly long BytesSent = 0;

        /// <summary>
        ///   Keeps track of the number of request since the server was started.
        /// </summary>
        public static readonly long RequestCnt = 0;

        /// <summary>
        ///   Initialise the Start time with the local time
        /// </summary>
        public static DateTime StartTime = DateTime.Now.ToLocalTime();

        private static string _fullRootDirectory;
        private static string homePage;
        private static string hostIP;
        private static int port;

        static WebServerConfiguration()
        {
            homePage = "index.htm";
            hostIP = string.Empty;
            port = 80;
           RequestListener.LogPath = _fullRootDirectory;
        }

        public static string FullRootDirectory
        {
            get { return _fullRootDirectory; }
            set { _fullRootDirectory = value; }
        }

        /// <summary>
        ///   Get/Set the Home page
        /// </summary>
        public static string HomePage
        {
            get { return homePage; }
            set { homePage = value; }
        }

        /// <summary>
        ///   Get/Set IP to start WebServer
        /// </summary>
        public static string HostIP
        {
            get { return hostIP; }
            set { hostIP = value; }
        }

        /// <summary>
        ///   Get/Set port to reserve port 80
        /// </summary>
        public static int Port
        {
            get { return port; }
            set { port = value; }
        }

        /// <summary>
        ///   Get/Set Root Directory
        /// </summary>
        public static string RootDirectory
        {
            get
            {
                string[] pathTokens =
                    _fullRootDirectory.Trim('\\').Split('\\');

                return pathTokens[pathTokens.Length - 1];
            }
        }

        /// <summary>
        ///   Gets the File Extension from Request URI
        /// </summary>
        /// <param name="uri"> Request URI i.e. Header Url </param>
        /// <returns> File Extension </returns>
        public static string GetFileExtension(string uri)
        {
            int pathEnd = uri.IndexOfAny(new[] { '?', ' ' });
            if (pathEnd < 0) pathEnd = uri.Length;
            int beginIndex = uri.Substring(0, pathEnd).LastIndexOf('.') + 1;
            int querystringIndex = uri.IndexOf("/", beginIndex);
            if (querystringIndex < 0) querystringIndex = uri.IndexOf("?", beginIndex);
            int endspace = uri.IndexOf(" ", beginIndex);

            int lastIndex = endspace;
            if (querystringIndex == -1 && endspace == -1) lastIndex = uri.Length;
            else if (querystringIndex == -1) lastIndex = endspace;
            else if (endspace == -1) lastIndex = querystringIndex;
            else
            {
                if (querystringIndex < endspace) lastIndex = querystringIndex;
                else lastIndex = endspace;
            }

            return uri.Substring(beginIndex, lastIndex - beginIndex).ToLower();
        }

        /// <summary>
        ///   using the Header Requested URI; Actual File system location of the Request will be calculated and returned.
        /// </summary>
        /// <param name="uri"> Request URI i.e. Header Url </param>
        /// <returns> Local file System location </returns>
        public static string GetRelativeAddress(string uri)
        {
            int beginIndex = uri.IndexOf(".") + 1;
            int querystringIndex = uri.IndexOf("/", beginIndex);
            int endspace = uri.IndexOf(" ", beginIndex);

            int lastIndex = endspace;
            if (querystringIndex == -1 && endspace == -1) lastIndex = uri.Length;
            else if (querystringIndex == -1) lastIndex = endspace;
            else if (endspace == -1) lastIndex = querystringIndex;
            else
            {
                if (querystringIndex < endspace) lastIndex = querystringIndex;
                else lastIndex = endspace;
            }

            int queryStart = uri.IndexOf('?');
            if (queryStart >= 0 && queryStart < lastIndex) lastIndex = queryStart;

            string requestUri = uri.Substring(0, lastIndex).ToLower().Replace('/', '\\');
            if (requestUri.Length > 0) if (requestUri[0].Equals('\\')) requestUri = requestUri.Substring(1, requestUri.Length - 1);
            string originalloc = _fullRootDirectory + requestUri;
            if (!Path.GetFullPath(originalloc.Trim()).StartsWith(Path.GetFullPath(_fullRootDirectory), StringComparison.OrdinalIgnoreCase)) return _fullRootDirectory;

            return originalloc.Trim();
        }
    }
}
