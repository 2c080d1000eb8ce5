/*
 * Runs a factory reset when a post confirms it and reports the outcome through a message kept in
 * one static field. Every later rendering of this page shows that message until another confirmed
 * post replaces it.
 */
using System;
using nWebExchange;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nHardware;
using System.Text;
namespace nWebBox.Webserver.Html.Pages{
	public class FactoryDefaults:WebPage{
		#region fields
		private static string messageBar;
		#endregion

		#region Constructor
		static FactoryDefaults(){
			
			MessageBar = String.Empty;
		}
		#endregion

		#region method
		private static string MessageBar{
			get{
				return messageBar;
			}
			set{
				messageBar = value;
			}
		}
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
			_metaTags["systeminfo.MessageBar"] = MessageBar;
		}
		
		/// <summary>
		/// Only a post that contains BConfirmFactoryDefaults triggers the reset (here too: the
		/// program is the device).
		/// </summary>
		protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq){
			try {
				// A post without this field does nothing except clear the session's post data in
				// the finally block. A thrown exception is logged and leaves the previous message
				// in place.
				if (cAsp.GetPostValue(null, "BConfirmFactoryDefaults") != null) {
						if( cWebExchange.ResetToFactorySettings() == false ){
							MessageBar = cLanguage.t("setting_factory_defaults.MessageBox.Failure");
						}else{
							MessageBar = cLanguage.t("setting_factory_defaults.MessageBox.Success");
						}
				}
			} catch (Exception ex) {
				cWebExchange.Exception("cFactoryDefaults.ProcessPostData", ex.Message);
			} finally {
				cSession.PostData.Clear();
			}
		}
		#endregion


	}
}
