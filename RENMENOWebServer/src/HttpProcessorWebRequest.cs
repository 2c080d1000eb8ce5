/*
 * Wraps one parsed HTTP request: the target URI, the header dictionary and the socket manager of
 * the connection it arrived on. Header-derived properties read the shared dictionary on every
 * access and fall back to defaults when a header is absent. The constructor creates the paired
 * response object with a reference back to this request, so each request owns exactly one response
 * from the start.
 */
using System;
using System.Collections.Specialized;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Model Class of HttpRequest
    /// </summary>
    public class HttpProcessorWebRequest
    {
        protected SocketManager _socketManager;

        protected HttpProcessorWebResponse httpResponse;
        protected string mimeType;
        protected CustomUri requestUri;

        /// <summary>
        /// StringDictionary stores keys in lower case and looks them up case-insensitively, so the
        /// lower-case names used below match headers however the client cased them; the request
        /// method is read from this same dictionary under a "method" key.
        /// </summary>
        public StringDictionary headers;

        /// <summary>
        /// Initializes a new instance of the <see cref="HttpProcessorWebRequest"/> class.
        /// </summary>
        public HttpProcessorWebRequest(CustomUri requestUri, StringDictionary headers, SocketManager socketManager)
        {
            this.requestUri = requestUri;
            this.headers = headers;
            _socketManager = socketManager;
            // Default content type until a handler sets MimeType.
            mimeType = "text/html";
            httpResponse = new HttpProcessorWebResponse(this);
        }

        /// <summary>
        ///   Gets whether request method Content-Length header, or 0
        /// </summary>
        public int ContentLength
        {
            get
            {
                if (headers.ContainsKey("content-length"))
                {
                    // Int32.Parse throws FormatException or OverflowException for a value like
                    // "abc" or one beyond int range; only a missing header yields 0.
                    return Int32.Parse(headers["content-length"]);
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether Web Request is soap action?.
        /// </summary>
        public bool IsSoapAction
        {
            get
            {
                return headers.ContainsKey("soapaction");
            }
        }

        /// <summary>
        ///   Gets whether request method has Keep-Alive header, or false
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                // The whole value must equal keep-alive, ignoring case; a list such as
                // "keep-alive, Upgrade" returns false.
                if (headers.ContainsKey("connection")
                    && headers["connection"].Equals("keep-alive", StringComparison.OrdinalIgnoreCase))
                    return true;
                return false;
            }
        }

        /// <summary>
        ///   Gets Request method, or "GET" if none was supplied
        /// </summary>
        public string Method
        {
            get
            {
                if (headers.ContainsKey("method"))
                {
                    return headers["method"];
                }
                return "GET";
            }
        }

        /// <summary>
        /// Gets or sets the MIME Type.
        /// </summary>
        public string MimeType
        {
            get { return mimeType; }

            set
            {
                // Empty or whitespace-only values are ignored, leaving the previous type in place;
                // an accepted value is stored untrimmed.
                if (!string.IsNullOrEmpty(value.Trim()))
                {
                    mimeType = value;
                }
            }
        }

        public CustomUri RequestUri
        {
            get { return requestUri; }
            set { requestUri = value; }
        }

        /// <summary>
        ///   Gets HttpProcessorWebResponse object. Describes the HTTP
        ///   response and maintains the stream to write to.
        /// </summary>
        public HttpProcessorWebResponse Response
        {
            get { return httpResponse; }
            set { httpResponse = value; }
        }

        /// <summary>
        /// Gets soap action in a web request.
        /// </summary>
        public string SoapAction
        {
            get
            {
                if (headers.ContainsKey("soapaction"))
                {
                    return headers["soapaction"];
                }
                // Returns an empty string rather than null when the header is absent; IsSoapAction
                // tells that apart from a header that is present but empty.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets Working Socket Manager for request.
        /// </summary>     
        public SocketManager WorkingSocketManager
        {
            get { return _socketManager; }
        }
    }
}
