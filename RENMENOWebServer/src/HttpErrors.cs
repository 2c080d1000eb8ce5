/*
 * Builds an HTTP error page from the error.htm template in the configured web root, filling in the
 * status code and description. It returns the encoded bytes rather than writing them, and returns
 * null when the template is missing or can't be read, which SendBaseResponse treats as nothing to
 * send.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Handles Http Error responses
    /// </summary>
    public class HttpErrors
    {
        /// <summary>
        ///   Creates and sends HTTP error response to the client based on the error code supplied
        /// </summary>
        /// <param name="httpReq"> Processor to the client </param>
        /// <param name="serverErrorDesc"> Error description with more details about the error </param>
        /// <param name="serverErrorCode"> Error code </param>
        /// <returns> Desired HTTP error page </returns>
        public static byte[] Error(HttpProcessorWebRequest httpReq, string serverErrorDesc, HttpStatusCode serverErrorCode)
        {
            string errorpage = WebServerConfiguration.FullRootDirectory;
            // Plain concatenation, so FullRootDirectory must already end with a directory
            // separator for the path to land inside the root.
            errorpage += "error.htm";

            if (File.Exists(errorpage))
            {
                var page = new StringBuilder(4096);

                try
                {
                    using (var reader = new StreamReader(errorpage))
                    {
                        page.Append(reader.ReadToEnd());
                    }

                    // The status enum is rendered by name, e.g. HttpStatusCode.NotFound yields
                    // "File NotFound".
                    page.Replace("<%error.htm.ErrorCode%>",
                                 "File " + serverErrorCode);
                    page.Replace("<%error.htm.Message1%>", serverErrorDesc);

                    // Encoding.Default follows the host's system code page.
                    byte[] sendData = Encoding.Default.GetBytes(page.ToString());

                    return sendData;
                }
                catch
                {
                    return null;
                }
            }

            // error.htm could not be loaded...so we are not sending any response
            return null;
        }
    }
}
