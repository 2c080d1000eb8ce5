/*
 * Fills the bottom frame's template fields with a timestamp, the firmware version, the hardware
 * version with serial number, and a warning link when the logged-in account's password scores low.
 * Each value is computed anew from static properties on every ReplaceFields call.
 */
using System;
using System.Text;
using nSecurity;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages {
	/// <summary>
	/// Summary description for Bottom.
	/// </summary>
	public class Bottom : WebPage {
		#region Properties
		private static string TimeStamp {
			get {
				// Formats the current local time through nWebExchange.Format and passes it through
				// cHtmlText before it goes into the template.
				return ( new cHtmlText(nWebExchange.Format.DateTimeToString(DateTime.Now)).ToHtmlString() );
			}
		}

		private static string SwInfo {
			get {
				return (string.Format("{0}",cWebExchange.WebBoxFirmwareVersion));
			}
		}

		public static string HwInfo{
			get{
				return(string.Format("{0} - {1}",Info.cWebBox.HW_Version,Info.cWebBox.HW_SerialNo));
			}
		}

		private static string StatusMessage {
			get {
				// Only USER and INSTALLER logins are checked, and any other level falls through to
				// the empty string, so no warning shows. When the password strength is below 20,
				// the link opens the security page in mainFrame.
				switch (cSession.PeerManager.LoginLevel) {
					case AccessLevels.USER:
						if (cSecurity.GetPasswordstrength(cSecurity.UserPassword) < 20) {
							return "<a target='mainFrame' href='wb_security_fs.htm'><b>" + cLanguage.t("Security_Message") + ":</b> " + cLanguage.t("Unsafe_Password_Message") + "</a>";
						}
						break;
					case AccessLevels.INSTALLER:
						if (cSecurity.GetPasswordstrength(cSecurity.InstallerPassword) < 20) {
							return "<a target='mainFrame' href='wb_security_fs.htm'><b>" + cLanguage.t("Security_Message") + ":</b> "  + cLanguage.t("Unsafe_Password_Message") + "</a>";
						}
						break;
				}
				return string.Empty;
			}
		}
		#endregion

		#region Template-Function (ReplaceFields)
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
			_metaTags["bottom.StatusMessage"]	= StatusMessage;
			_metaTags["bottom.TimeStamp"]		= TimeStamp;
			_metaTags["bottom.SwInfo"]			= SwInfo;
			_metaTags["bottom.HwInfo"]			= HwInfo;
		}
		#endregion
	}
}
