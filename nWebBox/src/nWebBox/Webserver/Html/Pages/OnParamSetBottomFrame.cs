/*
 * Fills the bottom-frame template's placeholders from PlantControl's parameter-setting state.
 * While a setting is active, the page gets a meta refresh and no OK button. Once the setting ends,
 * the refresh is dropped and an OK button appears; it submits into mainFrame and leads back to the
 * current device's frameset.
 */
using System.Text;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Bottom frame of the parameter setting: the progress messages, reloaded every few seconds
	/// while the parameters are written, then OK leads back to the device.
	/// </summary>
	public class OnParamSetBottomFrame : WebPage
	{
		private static string Form
		{
			get
			{
				cHtmlFormOpener form = new cHtmlFormOpener();
				form.Method = "get";
				form.Target = "mainFrame";
				// The device key is read from the session when the page is rendered, so OK returns
				// to whichever device is current at that moment.
				form.Action = "plant_devices_frameset.htm?DevKey=" + cSession.CurrentDeviceKey;
				return form.ToHtmlString();
			}
		}

		private static string MessageBox
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Each message from GetParamSetInfo(10) becomes its own line ended by a line break
				// tag; with no messages the placeholder gets an empty string.
				foreach (string s in PlantControl.GetParamSetInfo(10))
				{
					sb.Append(s);
					sb.Append("<br />");
				}
				return sb.ToString();
			}
		}

		private static string ButtonOk
		{
			get
			{
				// Returning an empty string leaves the placeholder blank, so no button is shown
				// while the setting runs.
				if (PlantControl.ActiveParamSetting)
					return string.Empty;

				cHtmlInput button = new cHtmlInput("BOk", "submit");
				button.Value = cLanguage.t("Buttons.OK");
				return button.ToHtmlString();
			}
		}

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			// The refresh with value "5" is emitted only while the setting is active; once it is
			// not, the next rendered page stops reloading and keeps the final messages and the OK
			// button on screen.
			_metaTags["plant_on_param_set_bottomframe.MetaRefresh"] = PlantControl.ActiveParamSetting ? new cHtmlMetaRefresh("5").ToHtmlString() : string.Empty;
			_metaTags["plant_on_param_set_bottomframe.Form"] = Form;
			_metaTags["plant_on_param_set_bottomframe.MessageBox"] = MessageBox;
			_metaTags["plant_on_param_set_bottomframe.ButtonOk"] = ButtonOk;
		}
	}
}
