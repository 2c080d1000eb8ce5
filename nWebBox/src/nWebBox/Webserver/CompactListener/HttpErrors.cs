using System.IO;
using System.Net;
using System.Text;

using nWebBox.Webserver.Configuration;

namespace nWebBox.Webserver.CompactListener
{
    /// <summary>
    /// Handles Http Error responses
    /// </summary>
    public class HttpErrors
    {
        /// <summary>
        /// Builds the error page from the template error.htm of the web root and sets the status of
        /// the response to the error code.
        /// </summary>
        /// <param name="httpReq"> Request whose response carries the error </param>
        /// <param name="serverErrorDesc"> Error description with more details about the error </param>
        /// <param name="serverErrorCode"> Error code </param>
        /// <returns> The error page, or null when error.htm cannot be read </returns>
        public static byte[] Error(ref HttpProcessorWebRequest httpReq, string serverErrorDesc, HttpStatusCode serverErrorCode)
        {
            httpReq.Response.StatusCode = serverErrorCode;
            httpReq.Response.StatusDescription = serverErrorCode.ToString();

            string errorpage = WebServerConfiguration.RootDir + "error.htm";

            if (File.Exists(errorpage))
            {
                StringBuilder page = new StringBuilder(4096);

                try
                {
                    using (StreamReader reader = new StreamReader(errorpage))
                    {
                        page.Append(reader.ReadToEnd());
                    }

                    page.Replace("<%error.htm.ErrorCode%>", ((int)serverErrorCode).ToString() + " " + serverErrorCode);
                    page.Replace("<%error.htm.Message1%>", serverErrorDesc);

                    return Encoding.UTF8.GetBytes(page.ToString());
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
