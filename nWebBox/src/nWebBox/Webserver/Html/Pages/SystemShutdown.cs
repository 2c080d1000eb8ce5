using System;
using System.Text;
using nWebExchange;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Confirmed shutdown from the system info page: the shutdown runs a few seconds after the
	/// answer, so the page still reaches the browser.
	/// </summary>
	public class SystemShutdown : WebPage
	{
		private static string MessageBar = String.Empty;

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			_metaTags["systeminfo.MessageBar"] = MessageBar;
		}

		/// <summary>
		/// Only a post that contains BConfirmShutDown shuts the device down.
		/// </summary>
		protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
		{
			try
			{
				if (cAsp.GetPostValue(null, "BConfirmShutDown") != null)
				{
					if (cWebExchange.InvokeSystemShutdown())
						MessageBar = cLanguage.t("wb_systemshutdown.MessageBox.Success");
					else
						MessageBar = cLanguage.t("wb_systemshutdown.MessageBox.Failure");
				}
			}
			catch (Exception ex)
			{
				cWebExchange.Exception("cSystemShutdown.ProcessPostData", ex.Message);
			}
			finally
			{
				cSession.PostData.Clear();
			}
		}
	}
}
