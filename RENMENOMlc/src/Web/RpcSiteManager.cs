/*
 * Answers HTTP GET and POST requests by passing the query string's RPC item to RpcManager and
 * sending the response text back as UTF-8. Both request kinds take the same path, and only the
 * query string is read, never a request body. The configuration handed to
 * SetSiteManagerConfiguration is just stored and exposed again through Configuration.
 */
using System.Text;
using RENMENO.Data.Xml.Transformation;
using RENMENO.Mlc.Interfaces.Rpc;
using RENMENO.Web.Server;

namespace RENMENO.Mlc.Web
{
    /// <threadsafety>RpcSiteManager is threadsafe.</threadsafety>
    public class RpcSiteManager : HttpBaseModule, ISiteManager
    {
        #region Fields

        /// <summary>
        /// Counter behind RequestInProgress and RequestInProgressCounter; a value above zero reads
        /// as a request in progress.
        /// </summary>
        private int _requestInProgress;

        private SiteManagerConfiguration _siteManagerConfiguration;

        #endregion

        #region Properties

        /// <summary>
        /// Gets SiteManagerConfiguration.
        /// </summary>
        public SiteManagerConfiguration Configuration
        {
            get { return _siteManagerConfiguration; }
        }

        /// <summary>
        /// Gets LastRequestedUrl.
        /// </summary>
        public string LastRequestedUrl
        {
            // Always throws NotSupportedException; no last URL is kept here.
            get { throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// Gets RequestInProgress.
        /// </summary>
        public bool RequestInProgress
        {
            get { return _requestInProgress > 0; }
        }

        /// <summary>
        /// Gets RequestInProgressCounter.
        /// </summary>
        public int RequestInProgressCounter
        {
            get { return _requestInProgress; }
        }

        #endregion

        #region ISiteManager Members

        /// <summary>
        /// performs a (remote procedure call) rpc - request
        /// RPC request string has to contain at least the KEY "RPC"
        /// <param name="httpReq"></param>
        /// </summary>
        public void PerformGetRequest(HttpProcessorWebRequest httpReq)
        {
            PerformRequest(httpReq);
        }

        /// <summary>
        /// Performs a post request
        /// </summary>
        public void PerformPostRequest(HttpProcessorWebRequest httpReq)
        {
            PerformRequest(httpReq);
        }

        /// <summary>
        /// The method is called when the module is initialized. With
        /// the usage of the SiteManagerConfiguration the rpc site manaqer
        /// can get the port, the path of the files and the IP address
        /// </summary>
        /// <param name="siteManagerConfiguration"> Configuration as XmlElement. </param>
        public void SetSiteManagerConfiguration(SiteManagerConfiguration siteManagerConfiguration)
        {
            _siteManagerConfiguration = siteManagerConfiguration;
        }

        #endregion

        private void PerformRequest(HttpProcessorWebRequest httpProcessorWebRequest)
        {
            // The plant time is the moment the request is handled, in UTC.
            var resourceArgs = new ResourceArgs(RenmenoDateTime.UtcNow);
            string result = string.Empty;

            // parse query string
            if (httpProcessorWebRequest.RequestUri.QueryParameterString != null &&
                httpProcessorWebRequest.RequestUri.QueryParameterString.Length > 1)
            {
                // Query strings of one character or none are skipped before this call, and
                // SetQueryItems itself ignores anything shorter than three characters.
                resourceArgs.SetQueryItems(httpProcessorWebRequest.RequestUri.QueryParameterString);
            }

            // call the rpc manager
            if (resourceArgs.QueryItems.ContainsKey("RPC"))
            {
                string rpcString = resourceArgs.QueryItems["RPC"];
                // Only the RPC item reaches RpcManager. Without it, result stays empty and a
                // response with an empty body is still sent.
                result = RpcManager.GetRpcResponse(rpcString);
            }

            // build response
            SendBaseResponse(httpProcessorWebRequest, Encoding.UTF8.GetBytes(result));
        }
    }
}
