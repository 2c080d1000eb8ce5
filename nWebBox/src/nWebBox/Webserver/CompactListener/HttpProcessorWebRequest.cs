using System.Collections;
using System.Net.Sockets;

namespace nWebBox.Webserver.CompactListener
{
    /// <summary>
    /// One HTTP request as the extractor read it: the URI with the raw bytes, the headers (names in
    /// lower case, plus "method" and "url" of the request line), the form fields once parsed and the
    /// response that goes back through the same stream.
    /// </summary>
    public class HttpProcessorWebRequest
    {
        private CustomUri requestUri;
        private Hashtable headers;
        private NetworkStream networkStream;
        private HttpProcessorWebResponse httpResponse;
        private Hashtable postData;

        public HttpProcessorWebRequest(CustomUri requestUri, Hashtable headers, NetworkStream networkStream)
        {
            this.requestUri = requestUri;
            this.headers = headers;
            this.networkStream = networkStream;
            this.postData = new Hashtable();
        }

        public CustomUri RequestUri
        {
            get { return requestUri; }
            set { requestUri = value; }
        }

        public Hashtable Headers
        {
            get { return headers; }
        }

        /// <summary>
        /// The response, made at its first use: by then the request has set its session, whose id
        /// the response's Set-Cookie carries.
        /// </summary>
        public HttpProcessorWebResponse Response
        {
            get { return httpResponse ?? (httpResponse = new HttpProcessorWebResponse(this)); }
            set { httpResponse = value; }
        }

        public Hashtable PostData
        {
            get { return postData; }
            set { postData = value; }
        }

        /// <summary>
        /// Request method, or "GET" if none was supplied
        /// </summary>
        public string Method
        {
            get
            {
                if (headers.ContainsKey("method"))
                {
                    return (string)headers["method"];
                }
                return "GET";
            }
        }

        /// <summary>
        /// The Content-Type header as sent (with the boundary of a multipart body), or empty
        /// </summary>
        public string ContentType
        {
            get
            {
                if (headers.ContainsKey("content-type"))
                {
                    return (string)headers["content-type"];
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// The stream of the client's connection the response is written to
        /// </summary>
        public NetworkStream WorkingStream
        {
            get { return networkStream; }
        }
    }
}
