using System;
using System.Xml.XPath;

using nWebExchange;
using nWebBox.Interfaces.Json;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.RPC;
using nWebBox.Webserver.Session;


namespace nWebBox.Webserver.RPC
{
    /// <summary>
    /// Handles JSON-RPC requests posted to the web server.
    /// </summary>
    public class Rpc
    {
        /// <summary>
        /// Processes the posted JSON-RPC request and appends the result to the template.
        /// </summary>
        public static void ProcessRequest(ref HttpProcessorWebRequest HttpReq, ref System.Text.StringBuilder sbTemplate)
        {
            try
            {
                // Only the "RPC" post field is read; without it nothing is appended to the
                // template.
                string strRpc = (string)HttpReq.PostData["RPC"];
                if (strRpc != null)
                {
                    JsonRPC json = new JsonRPC(null);
                    string strResult = json.ProcessRequest(strRpc);

                    // The template may come in as null and is created here, which is why it is
                    // passed by reference.
                    if (sbTemplate == null)
                        sbTemplate = new System.Text.StringBuilder();

                    sbTemplate.Append(strResult);
                }
            }
            catch (Exception ex)
            {
				// Errors are logged and swallowed, so the response then carries no RPC result.
				cWebExchange.Exception("cSystem.ProcessPostData", ex.Message);
            }
            finally
            {
                // Post data is always cleared, even after a failure, so it cannot be processed
                // again.
                HttpReq.PostData.Clear();
            }
        }	
	}
}
