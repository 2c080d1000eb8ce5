/*
 * Defines the handler contract an HTTP module implements, plus delegate types for request-received
 * and request-completed events.
 */
using System.Net.Sockets;
using System.Security;
using System.Timers;

namespace nWebBox.Webserver.CompactListener
{
  public delegate void ReceiveRequestDelegate(object sender, ListenerEventArgs e);

  public interface IHttpModule
  {
    /// <summary>
    /// Unlike GET and Error, POST also takes a CustomUri.
    /// </summary>
    void ActivatePOST(HttpProcessorWebRequest HttpReq, CustomUri uri);

    void ActivateGET(HttpProcessorWebRequest HttpReq);

    void Error(HttpProcessorWebRequest HttpReq);
 }

  public delegate void CompleteRequestDelegate(object sender, ExtractorEventArgs e) ;
}
