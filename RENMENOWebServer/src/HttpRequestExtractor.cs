using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RENMENO.Web.Server;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Extracts Request header and Body Used to provide request pointer
    /// </summary>
    public class HttpRequestExtractor
    {
        private const int MaxBuffer = 2048;

        /// <summary>
        ///   Triggers when Read operation of request body completes
        /// </summary>
        public event CompleteRequestDelegate OnProcessCompletion;

        public HttpRequestExtractor(string logPath)
        {
            RequestListener.LogPath = logPath;
        }

        /// <summary>
        ///   Extracts the Data from HTTP Request.
        /// </summary>
        /// <param name="sm"> Client socket request manager </param>
        /// <returns> Request Raw Data </returns>
        public string ExtractData(SocketManager sm)
        {
            var response = new HttpProcessorWebResponse(sm, HttpStatusCode.Continue, "Continue");

            try
            {
                response.SendToClient(sm);
                return ReadAvailableData(sm.WorkingStream);
            }
            catch (IOException ioe)
            {
                // EXCEPTION IS HANDLED, THE CONNECTION TO CLIENT IS ABORTED.
                throw ioe;
            }
            catch (SocketException se)
            {
                // EXCEPTION IS HANDLED, THE CONNECTION TO CLIENT IS ABORTED.
                throw se;
            }
        }

        /// <summary>
        ///   Extracts the Request from the supplied raw HTTP request.
        /// </summary>
        /// <param name="requestString"> Request raw data </param>
        /// <returns> Request model </returns>
        public Request ExtractRequest(string requestString)
        {
            var request = new Request();

            int index = requestString.IndexOf("\r\n\r\n");

            // Incomplete headers received
            if (index < 0) return null;

            string header = requestString.Substring(0, index);
            request.Data = requestString.Substring(index + 4);

            // Extract headers
            string[] lines = header.Split('\n');
            string[] tokens;

            // Handle the First Header,
            if (lines[0].IndexOf("HTTP") > -1)
            {
                // Request Line and Request Type
                // [GET /userguide/standard_protocol.htm HTTP/1.1]
                tokens = lines[0].Split(' ');
                request.Headers.Add("method", tokens[0].ToUpper());
                request.Headers.Add("url", tokens[1]);
            }

            // Read other headers
            for (int i = 1; i < lines.Length; i++)
            {
                // *** empty line means the beginning of the request body
                // *** not applicable here as we already read only headers

                // Laguages=en-gb,en-us;q=0.5

                int j = lines[i].IndexOf(":");
                if (j > -1)
                {
                    string name = lines[i].Substring(0, j).ToLower();
                    string value = lines[i].Substring(j + 2).TrimEnd('\r');
                    if (request.Headers.ContainsKey(name))
                        request.Headers[name] = request.Headers[name] + (name == "cookie" ? "; " : ", ") + value;
                    else
                        request.Headers.Add(name, value);
                }
            }

            return request;
        }

        /// <summary>
        ///   This routine returns the data of the Web Request from the stream
        /// </summary>
        /// <param name="uri"> Parsed URL request </param>
        /// <param name="socketManager"> Socketmanager </param>
        /// <param name="headers"> Request headers </param>
        public void ProcessCompletion(CustomUri uri, SocketManager socketManager, System.Collections.Specialized.StringDictionary headers)
        {
            var args = new ExtractorEventArgs();
            var headersNew = new System.Collections.Specialized.StringDictionary();
            foreach (System.Collections.DictionaryEntry de in headers)
            {
                headersNew.Add((string)de.Key, (string)de.Value);
            }
            args.ProcessorWebRequest = new HttpProcessorWebRequest(uri, headersNew, socketManager);

            // OnProcessCompletion delegate will get invocation 
            // on processor Bins

            if (OnProcessCompletion != null) OnProcessCompletion(this, args);
        }

        /// <summary>
        ///   Handle a new request
        /// </summary>
        /// <param name="sender"> RequestListener </param>
        /// <param name="e"> Request Args </param>
        public void ProcessRequest(object sender, ListenerEventArgs e)
        {
            var urlLocation = new StringBuilder();
            Request request;
            string queryString;
            var socketManager
            = new SocketManager(e.WorkingSocket);
            int count = 0;

            try
            {
                do
                {
                    // Extract the request
                    queryString = ReadAvailableData(socketManager.WorkingStream);

                              if (queryString.IndexOf("POST") > -1)
                              {
                                  for(; queryString.IndexOf("\r\n\r\n") < 0 && count < 10; count++)
                                      queryString = String.Format("{0}{1}",queryString, ReadAvailableData(socketManager.WorkingStream));

                                  int index = queryString.IndexOf("Content-Length: ", StringComparison.OrdinalIgnoreCase);
                                  int inBodyLengthInt = 0;
                                  if (index > -1)
                                  {
                                      index += ("Content-Length: ").Length;
                                      int endIndex = queryString.IndexOf("\r\n",index);
                                      string bodyLength = queryString.Substring(index, endIndex - index);
                                      inBodyLengthInt = Int32.Parse(bodyLength);
                                  }
                                  int indexOfBody = queryString.IndexOf("\r\n\r\n", 0) +4;
                                  int currentBodyLength = Encoding.UTF8.GetBytes(queryString).Length - indexOfBody;
                                  count = 0;
                                  while (currentBodyLength < inBodyLengthInt && count < 50)
                                  {
                                      string newData = ReadAvailableData(socketManager.WorkingStream);
                                      currentBodyLength += Encoding.UTF8.GetBytes(newData).Length;
                                      queryString = String.Format("{0}{1}", queryString, newData);
                                      count++;
                                  }
                              }

                    request = ExtractRequest(queryString);
                    if (request == null)
                    {
                        // this also means invalid Request
                        socketManager = null;
                        return;
                    }

                    // Handle Expects: 100
                    if (request.Headers.ContainsKey("expect") && String.IsNullOrEmpty(request.Data))
                    {
                        request.Data = request.Data + ExtractData(socketManager);
                    }

                    if (request.Headers.ContainsKey("method"))
                    {
                        if (request.Headers["method"].Equals("GET", StringComparison.OrdinalIgnoreCase))
                        {
                            string url = request.Headers["url"];
                            if (!url.StartsWith("/"))
                            {
                                url = url.Insert(0, "/");
                                request.Headers["url"] = url;
                            }
                        }

                        // we have parsed data, we can pass on the
                        // request now
                        ProcessCompletion(new CustomUri(request), socketManager, request.Headers);
                    }
                } while (socketManager.WorkingSocket.Available > 0);
            }
            catch (Exception ex)
            {
                int internalErrorIndex = ex.StackTrace.IndexOf("RENMENO.");
                if (internalErrorIndex < 0)
                    urlLocation.Append(ex.StackTrace);
                else
                {
                    int j2 = ex.StackTrace.IndexOf("\n", internalErrorIndex) >= 0
                                 ? ex.StackTrace.IndexOf("\n", internalErrorIndex) - internalErrorIndex
                                 : ex.StackTrace.Length - internalErrorIndex;

                    if (internalErrorIndex < 0)
                        urlLocation.Append(ex.StackTrace);
                    else
                        urlLocation.Append(ex.GetType().FullName + " in " + ex.StackTrace.Substring(internalErrorIndex, j2) + " "
                                            + ex.Message);
                }
                System.Diagnostics.Trace.WriteLine("HttpRequestExtractor.ProcessRequest: " + urlLocation);
                // the request is given up: the connection is closed, so the client does not wait for an answer
                socketManager.WorkingSocket.Close();
            }
        }

        /// <summary>
        ///   Read request till all data available in the stream
        /// </summary>
        /// <param name="ns"> Network Stream </param>
        /// <returns> Data </returns>
        public string ReadAvailableData(NetworkStream ns)
        {
            lock (ns)
            {
                if (ns.CanRead)
                {
                    int read = 0;
                    var buffer = new byte[MaxBuffer];
                    do
                    {
                        read += ns.Read(buffer, read, MaxBuffer - read);
                    } while ((read < MaxBuffer) && ns.DataAvailable);

                    return Encoding.UTF8.GetString(buffer, 0, read);
                }
            }

            return String.Empty;
        }

        /// <summary>
        ///   Starts Listening port for new Http requests
        /// </summary>
        /// <param name="host"> Host IP to listen </param>
        /// <param name="port"> port number to listen </param>
        /// <returns> Request Listener </returns>
        public RequestListener StartListener(string host, int port)
        {
            RequestListener requestListener = null;

            if(host != null)
            {
                // Start the new request listener to listen the 
                // host environment on the specied port
                requestListener = new RequestListener();
                requestListener.OnReceiveRequest += ProcessRequest;
                requestListener.StartListening(host, port);
            }

            return requestListener;
        }

        /// <summary>
        ///   Kill Request Listener
        /// </summary>
        /// <param name="requestListener"> Request listener </param>
        public void TerminateListener(RequestListener requestListener)
        {
            if (requestListener != null)
            {
                // remove the event handler and then stop the listener
                requestListener.StopListening();
                requestListener.OnReceiveRequest -= ProcessRequest;
            }
        }
    }
}
