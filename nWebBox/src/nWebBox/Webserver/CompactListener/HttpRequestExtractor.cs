#region Using Directives
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Collections;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;

#endregion

namespace nWebBox.Webserver.CompactListener
{
  public class ExtractorEventArgs : EventArgs
  {
    private HttpProcessorWebRequest _processorWebRequest;

    public HttpProcessorWebRequest ProcessorWebRequest
    {
      get { return _processorWebRequest; }
      set { _processorWebRequest = value; }
    }
  }

  public class HttpRequestExtractor
  {
    public event CompleteRequestDelegate OnProcessCompletion;

    /// <summary>
    /// Very General method that extracts the different sections of a method
    /// handles all methods from the CompactWeb interface
    /// </summary>
    /// <param name="networkStream"></param>
    /// <returns></returns>
    public bool ProcessRequest(NetworkStream networkStream)
    {

      // wait here for request header bytes
      Request request;
      MemoryStream ms = new MemoryStream();

      int readCounter = 0;
      int bodyLength = 0;
      int bodyStart = 0;

      try
      {
        int nbytes = 0;
        int tmpEndOfHeader = 0;
        int endOfHeader = 0;
        int startScanAt = 0;

        do
        {
          nbytes = ReadAvailableBytes(networkStream, ref ms);
          if (nbytes == 0)
          {
            Thread.Sleep(50);
            readCounter++;
          }
          else
          {
            tmpEndOfHeader = CustomUri.FindSeparator(ms.GetBuffer(), new byte[] { (byte)'\r', (byte)'\n', (byte)'\r', (byte)'\n' }, startScanAt);
            if (tmpEndOfHeader > 0)
            {
              endOfHeader = tmpEndOfHeader;
            }

            if (ms.Length > 4)
            {
              // This is to prevent a missing pattern over two succeding buffers, even of not likely
              startScanAt = (int)ms.Length - 4;
            }

            // Reset
            readCounter = 0;
          }
        }
        while (endOfHeader <= 0 && readCounter < 100); // Wait for header dataget the request header message (this is being sent by the client

        if (endOfHeader < 4)
        {
          return false;
        }

        // extract request
        string requestStr = Encoding.UTF8.GetString(ms.GetBuffer(), 0, endOfHeader - 4);
        request = ExtractRequest(requestStr);

        // if the request has a header that NEEDS a response...
        if (request.Headers.Contains("expect"))
        {
          AppendData(networkStream, ref ms);
        }

        // If content-length is specified, read content
        if (((string)request.Headers["method"] == "POST") &&
            request.Headers.ContainsKey("content-length"))
        {
          bool isUploading = false;
          bodyLength = int.Parse((string)request.Headers["content-length"]);
          if ((bodyLength > 0) && (requestStr.IndexOf("multipart/form-data") > 0))
          {
            cSession.UploadProgressPercent = 0;
            cSession.UploadStatus = "uploading_file";
            isUploading = true;
          }

          // Do read the body
          bodyStart = endOfHeader; // the length that was apparently read so far...
          int bodyLengthRead = (int)ms.Length - bodyStart;
          readCounter = 0;

          // wait for rest of datato complete the body data
          while ((bodyLengthRead < bodyLength) && readCounter < 100)
          {
            if(isUploading)
            {
              cSession.UploadProgressPercent = (100 * bodyLengthRead) / bodyLength;
            }

            nbytes = ReadAvailableBytes(networkStream, ref ms);  // let those bytes being appended
            bodyLengthRead += nbytes;

            if (nbytes != 0)
            {
              readCounter = 0;
            }
            else
            {
              Thread.Sleep(50);
              readCounter++;
            }
          }
        }

        ProcessCompletion(new CustomUri(request, ms),
                          networkStream,
                          request.Headers);
        ms.Close();
      }
      catch (Exception e)
      {
        throw e;
      }
      return (true);
    }

    /// <summary>
    /// Reads any additional data available in the networkStream into 
    /// the memorystream, and returns to us
    /// </summary>
    /// <param name="ns">networkstream</param>
    /// <param name="ms">memorystream</param>
    public void AppendData(NetworkStream ns, ref MemoryStream ms)
    {
      HttpProcessorWebResponse webResp = new HttpProcessorWebResponse(System.Net.HttpStatusCode.Continue, "Continue");

      try
      {
        webResp.SendToClient(ns);
        this.ReadAvailableBytes(ns, ref ms);
      }

      catch (System.IO.IOException ioe)
      {
        throw ioe;
      }
      catch (SocketException se)
      {
        throw se;
      }
    }

    /// <summary>
    /// All methods should come here when they are to be processed.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="networkStream"></param>
    /// <param name="headers"></param>
    public void ProcessCompletion(CustomUri uri, NetworkStream networkStream, Hashtable headers)
    {
      ExtractorEventArgs ev = new ExtractorEventArgs();

      ev.ProcessorWebRequest = new HttpProcessorWebRequest(uri, (Hashtable)headers.Clone(), networkStream);
      if (OnProcessCompletion != null)
      {
        OnProcessCompletion(this, ev);
      }
    }

    public Request ExtractRequest(string requestString)
    {
      Request request = new Request();
      string requestStr = requestString;
      string[] headers = requestStr.Split('\n');
      if (headers[0].IndexOf("HTTP") > -1)
      {
        string[] methodLine = headers[0].Split(' ');
        // Add in request Line
        request.Headers.Add("method", methodLine[0].ToUpper());
        request.Headers.Add("url", methodLine[1]);
      }

      // Add in all other headers in header dictionary
      for (int i = 1; i < headers.Length; i++)
      {
        int index = headers[i].IndexOf(":");
        if (index > -1)
        {
          string name = headers[i].Substring(0, index).ToLower();
          string value = headers[i].Substring(index + 2).TrimEnd('\r');
          if (request.Headers.ContainsKey(name))
            request.Headers[name] = (string)request.Headers[name] + (name == "cookie" ? "; " : ", ") + value;
          else
            request.Headers.Add(name, value);
        }
      }
      return request;
    }

    /// <summary>
    /// reads the available bytes from a networkstream into memory stream
    /// </summary>
    /// <param name="ns"></param>
    /// <returns>amount of bytes that were read</returns>
    public int ReadAvailableBytes(NetworkStream ns, ref MemoryStream ms)
    {
      int totalReadBytes = 0;

      lock (ns)
      {
        if (ns.CanRead)
        {
          const int bufferSize = 2048;
          const int maxTotalReadSize = 9 * 1024 * 1024;  // allow uploads of up to 9 Mb

          byte[] buffer = new byte[bufferSize];
          int bytesRead;
          while (ns.DataAvailable && ms.Length <= maxTotalReadSize)
          {
            bytesRead = ns.Read(buffer, 0, bufferSize);
            ms.Write(buffer, 0, bytesRead);
            totalReadBytes += bytesRead;
          }
        }
      }
      return totalReadBytes;
    }
  }
}
