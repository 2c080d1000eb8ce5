namespace nWebBox.Webserver.CompactListener
{
    /// <summary>
    /// Base Module used for making request and responses
    /// </summary>
    public abstract class HttpBaseModule
    {
        /// <summary>
        /// Send Response Data to the client
        /// </summary>
        /// <param name="httpReq"> Request Model </param>
        /// <param name="byteContents"> Data </param>
        protected void SendBaseResponse(HttpProcessorWebRequest httpReq, byte[] byteContents)
        {
            if (byteContents != null)
            {
                httpReq.Response.SendToClient(byteContents, httpReq.WorkingStream);
            }
        }
    }
}
