using nFileManager;

namespace nWebBox.Webserver.Configuration
{
    /// <summary>
    /// Where the web server finds its files: the folder \wwwroot of the drive that holds the web
    /// pages (cWebExchange unpacks the pages of a language there), and the page of "/".
    /// </summary>
    public class WebServerConfiguration
    {
        private static string homePage = "index.html";

        /// <summary>
        /// The web root with a separator at its end
        /// </summary>
        public static string RootDir
        {
            get { return cFileManager.cDirectory.GetFullPath(Drive.Root, @"\wwwroot") + @"\"; }
        }

        /// <summary>
        /// Get/Set the Home page
        /// </summary>
        public static string HomePage
        {
            get { return homePage; }
            set { homePage = value; }
        }

        /// <summary>
        /// The file of a request URI: the part before any query or trailing path, under the web
        /// root, e.g. "/css/style.css?x" gives "&lt;root&gt;css\style.css".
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

            string requestUri = uri.Substring(0, lastIndex).Replace('/', '\\');
            if (requestUri.Length > 0 && requestUri[0] == '\\') requestUri = requestUri.Substring(1);

            return (RootDir + requestUri).Trim();
        }
    }
}
