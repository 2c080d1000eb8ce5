/*
 * Gives derived request handlers a shared way to send a finished body back to the client over the
 * request's own socket manager.
 */
namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Base Module used for making request and responses
    /// </summary>
    public abstract class HttpBaseModule
    {
        /// <summary>
        ///     Send Response Data to the client
        /// </summary>
        /// <param name="HttpReq"> Request Model </param>
        /// <param name="byteContents"> Data </param>
        protected void SendBaseResponse(HttpProcessorWebRequest HttpReq, byte[] byteContents)
        {
            // A null body makes this a no-op; an empty array is still sent, with a content length
            // of 0.
            if (byteContents != null)
            {
                HttpReq.Response.ContentLength = byteContents.Length;
                HttpReq.Response.SendToClient(byteContents, HttpReq.WorkingSocketManager);
            }
        }
    }
}
