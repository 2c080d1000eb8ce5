using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Model Class of Request Header Response
    /// </summary>
    public class HttpProcessorWebResponse
    {
        private bool keepAlive;
        private SocketManager _socketManager;
        private System.IO.Stream workingStream;
        private string expires;

        Hashtable headerValue = new Hashtable();

        public HttpProcessorWebResponse(HttpProcessorWebRequest Request)
        {
            _socketManager = Request.WorkingSocketManager;
            setHeaderValues(Request);
        }
        public HttpProcessorWebResponse(SocketManager socketManager, HttpStatusCode code, string description)
        {
            _socketManager = socketManager;
            headerValue["Server"] = _serverName;
            headerValue["HttpVersion"] = "HTTP/1.1";
            headerValue["Cache-Control"] = "no-store, no-cache, max-age=0";
            headerValue["StatusDescription"] = description;
            headerValue["StatusCode"] = (int)code;
            headerValue["ContentLength"] = "0";
        }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value> The name of the server. </value>
        public static string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }

        private static string _serverName = "Sunny Explorer";

        /// <summary>
        ///   Gets/Sets the Accept Encoding
        /// </summary>
        public string AcceptEncoding
        {
            get { return GetHeaderValue("Accept-Encoding").ToString(); }
            set { headerValue["Accept-Encoding"] = value; }
        }

        /// <summary>
        ///   Gets/Sets the cache-control header
        /// </summary>
        public string CacheControl
        {
            get { return GetHeaderValue("Cache-Control").ToString(); }
            set { headerValue["Cache-Control"] = value; }
        }

        /// <summary>
        /// Gets/Sets the content-encoding header
        /// </summary>
        public string ContentEncoding
        {
            get { return GetHeaderValue("Content-Encoding").ToString(); }
            set { headerValue["Content-Encoding"] = value; }
        }

        /// <summary>
        ///     Gets the content-length header
        /// </summary>
        public int ContentLength
        {
            get { return int.Parse(GetHeaderValue("ContentLength").ToString()); }
            set { headerValue["ContentLength"] = value.ToString(); }
        }

        /// <summary>
        ///     Gets the content-type header
        /// </summary>
        public string ContentType
        {
            get { return GetHeaderValue("ContentType").ToString(); }
            set { headerValue["ContentType"] = value; }
        }

        /// <summary>
        /// Gets Gets date of response
        /// </summary>
        public string Date
        {
            get
            {
                return DateTime.UtcNow.ToString(
                    "ddd, dd MMM yyyy HH':'mm':'ss 'GMT'",
                    (new CultureInfo("en-US")));
            }
        }

        /// <summary>
        /// Gets/Sets the ETag Header
        /// </summary>
        public string ETag
        {
            get { return (string)GetHeaderValue("ETag"); }
            set { headerValue["ETag"] = value.ToString(); }
        }

        /// <summary>
        /// Gets/Sets the Expires Header
        /// </summary>
        public string Expires
        {
            get { return expires; }
            set { expires = value; }
        }

        /// <summary>
        /// Gets/Sets the HttpVersion Header
        /// </summary>
        public string HttpVersion
        {
            get
            {
                return GetHeaderValue("HttpVersion").ToString();
            }
            set { headerValue["HttpVersion"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [keep alive].
        /// </summary>
        public bool KeepAlive
        {
            get { return keepAlive; }
            set { keepAlive = value; }
        }

        /// <summary>
        ///     Gets/Sets the Last-Modified Header
        /// </summary>
        public string LastModified
        {
            get { return (string)GetHeaderValue("Last-Modified"); }
            set { headerValue["Last-Modified"] = value.ToString(); }
        }

        /// <summary>
        ///     Gets/Sets the pragma header
        /// </summary>
        public string Pragma
        {
            get { return GetHeaderValue("Pragma").ToString(); }
            set { headerValue["Pragma"] = value; }
        }

        /// <summary>
        /// Gets/Sets the Server by ServerName 
        /// </summary>
        public string Server
        {
            get { return GetHeaderValue("Server").ToString(); }
            set { headerValue["Server"] = value; }
        }

        /// <summary>
        ///     Gets/Sets the http-status Code header
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get { return (HttpStatusCode)int.Parse(GetHeaderValue("StatusCode").ToString()); }
            set { headerValue["StatusCode"] = (int)value; }
        }

        /// <summary>
        /// Gets/Sets the http-statusdesc header
        /// </summary>
        public string StatusDescription
        {
            get { return GetHeaderValue("StatusDescription").ToString(); }
            set { headerValue["StatusDescription"] = value; }
        }

        /// <summary>
        /// Gets/Sets the Http Vary
        /// </summary>
        public string Vary
        {
            get { return GetHeaderValue("Vary").ToString(); }
            set { headerValue["Vary"] = value; }
        }

        /// <summary>
        ///     Gets Response Stream
        /// </summary>
        public System.IO.Stream GetResponseStream()
        {
            return workingStream;
        }

        public void SendToClient(SocketManager socketManager)
        {
            SendData(Encoding.Default.GetBytes(GenerateHeader()), socketManager);
        }

        public void SendToClient(byte[] sendData, SocketManager socketManager)
        {
            ContentLength = sendData.Length;
            byte[] getHeader = Encoding.Default.GetBytes(GenerateHeader());
            byte[] sendDataWithHeader = new byte[getHeader.Length + sendData.Length];

            Array.Copy(getHeader, 0, sendDataWithHeader, 0, getHeader.Length);
            Array.Copy(sendData, 0, sendDataWithHeader, getHeader.Length, sendData.Length);

            SendData(sendDataWithHeader, socketManager);
        }

        public void SetResponseHeader(string headerTag, string message)
        {
            headerValue[headerTag] = message;
        }

        public void SetResponseStream(ref System.IO.Stream stream)
        {
            workingStream = stream;
        }

        /// <summary>
        ///   Generates the Http Response Header bytes and copy to the byte 
        ///   output stream - Call before copying the content stream to the Output Steam, or else
        ///    Header will be copied later than contents thus may result errors..
        /// </summary>
        private string GenerateHeader()
        {
            // Create new buffer - Header will be always small,
            var header = new StringBuilder(128);

            string sBuffer = string.Empty;

            // First Line
            sBuffer = string.Format(
                "{0} {1} {2}\r\n", HttpVersion,
                (int)StatusCode,
                StatusDescription);
            header.Append(sBuffer);

            sBuffer = string.Format(
                "Server: {0}\r\n", Server);
            header.Append(sBuffer);

            sBuffer = string.Format(
                "Cache-Control: {0}\r\n", CacheControl);
            header.Append(sBuffer);

            sBuffer = string.Format(
                "Date: {0}\r\n", Date);
            header.Append(sBuffer);

            if (Pragma.Length > 0)
            {
                sBuffer = string.Format(
                    "Pragma: {0}\r\n", Pragma);
                header.Append(sBuffer);
            }

            if (!String.IsNullOrEmpty(ContentEncoding))
            {
                sBuffer = string.Format(
                    "Content-Encoding: {0}\r\n", ContentEncoding);
                header.Append(sBuffer);
            }

            if (!String.IsNullOrEmpty(Vary))
            {
                sBuffer = string.Format(
                    "Vary: {0}\r\n", Vary);
                header.Append(sBuffer);
            }

            sBuffer = string.Format(
                "Connection: keep-alive\r\n");
            header.Append(sBuffer);

            if (ETag.Length > 0)
            {
                sBuffer = string.Format(
                                           "ETag: {0}\r\n", ETag);
                header.Append(sBuffer);
            }

            if (LastModified.Length > 0)
            {
                sBuffer = string.Format(
                    "Last-Modified: {0}\r\n", LastModified);
                header.Append(sBuffer);
            }

            if (headerValue.ContainsKey("Expires"))
            {
                sBuffer = string.Format(
                                           "Expires: {0}\r\n", Expires);
                header.Append(sBuffer);
            }

            if (ContentLength > 0)
            {
                sBuffer = string.Format(
                    "Content-Type: {0}\r\n", ContentType);
                header.Append(sBuffer);

                sBuffer = string.Format(
                    "Content-Length: {0}\r\n", ContentLength);
                header.Append(sBuffer);

                if (headerValue.ContainsKey("Content-Disposition"))
                {
                    sBuffer = string.Format(
                        "Content-Disposition: {0}\r\n", headerValue["Content-Disposition"]);
                    header.Append(sBuffer);
                }
            }

            // End
            header.Append("\r\n");

            return header.ToString();
        }

        /// <summary>
        ///   This routine returns the http response value for the given  header
        /// </summary>
        private object GetHeaderValue(string key)
        {
            if (headerValue.Contains(key))
                return headerValue[key];
            return string.Empty;
        }

        /// <summary>
        ///     Send Data to the client
        /// </summary>
        /// <param name="socketManager"> SocketManager </param>
        /// <param name="sendData"> Data </param>
        private void SendData(byte[] sendData, SocketManager socketManager)
        {
            try
            {
                if (socketManager.WorkingSocket.Connected)
                {
                    socketManager.WorkingSocket.Send(sendData);
                }
            }
            catch (Exception e)
            {
                // EXCEPTION IS HANDLED, THE CONNECTION TO CLIENT IS ABORTED.
                throw e;
            }
        }

        /// <summary>
        ///   Sets http Header Values
        /// </summary>
        private void setHeaderValues(HttpProcessorWebRequest Request)
        {
            headerValue.Clear();
            headerValue.Add("Server", _serverName);
            headerValue.Add("HttpVersion", "HTTP/1.1");
            headerValue.Add("StatusCode", 200);
            headerValue.Add("StatusDescription", "OK");
            headerValue.Add("ContentLength", "0");
            headerValue.Add("ContentType", "text/html;charset=utf-8");
            headerValue.Add("Cache-Control", "no-store, no-cache, max-age=0");
            headerValue.Add("Expires", Expires);
        }
    }
}
