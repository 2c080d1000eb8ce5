/*
 * Defines the ABORT and NOT_MODIFIED reply markers for Ajax responses. Abort appends the ABORT
 * text to the response builder and does not read the request.
 */
using System.Text;
using nWebBox.Webserver;
using nWebBox.DeviceProfiles;
using static nWebExchange.PlantControl;
using nWebBox.Webserver.Culture;
namespace nWebBox.Webserver
{
	public class Ajax
	{
		public class ControlStrings 
		{
			public const string ABORT = "ABORT";
			public const string NOT_MODIFIED = "NOT_MODIFIED";
		}
		public static void Abort(ref CompactListener.HttpProcessorWebRequest HttpReq, ref StringBuilder sbTemplate)
		{
			sbTemplate.Append("ABORT");
		}
	}
}
