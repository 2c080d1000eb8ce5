/*
 * Answers the debugger page's AJAX poll with the messages read from cWebExchange.DebugMessages,
 * packed as one JSON object, or with a plain text marker when there are none.
 */
using System.Text;

using nWebExchange;
using nWebBox.DeviceProfiles;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Html.Pages;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// class to show debug messages
	/// </summary>
	public class Debugger : WebPage
	{
		/// <summary>
		/// Replace fields in HTML-page by specific values
		/// </summary>
		/// <param name="httpReq">HTTP request</param>
		/// <param name="template">HTML page</param>
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
		}


		#region AJAX Section

		/// <summary>
		/// Ajax- debug messages
		/// </summary>
		/// <param name="httpReq">HTTP request</param>
		/// <param name="template">HTML page</param>
		/// <returns></returns>
		public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			string[] msgs = cWebExchange.DebugMessages;
			// An empty array yields the bare text NOT_MODIFIED rather than JSON, so the client
			// must test for that marker before parsing the reply.
			if (msgs.Length == 0)
			{ 
				template.Append("NOT_MODIFIED");
				return;
			}

			var resJsonObject = new Json.JsonObject();
			var messages = new Json.JsonArray("Messages");
			// The count goes into the object before the array; with two messages the reply holds
			// totalResultsReturned 2 followed by Messages with both strings in their original
			// order.
			resJsonObject.Add(new Json.JsonNumber("totalResultsReturned", msgs.Length.ToString()));

			foreach (var message in msgs)
			{
				messages.Add(new Json.JsonString(message));
			}

			resJsonObject.Add(messages);

			template.Append(resJsonObject.JsonStr);
		}

		#endregion
	}
}
