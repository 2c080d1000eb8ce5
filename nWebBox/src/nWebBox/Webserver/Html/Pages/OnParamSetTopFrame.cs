using System.Collections;
using System.Text;
using System.Threading;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Top frame of the parameter setting: the parameter page posts its values (and BSave, and
	/// CheckboxSaveAll for all devices of the type) to the frameset; this frame writes them and
	/// shows whether the writing still runs.
	/// </summary>
	public class OnParamSetTopFrame : WebPage
	{
		private static string MessageBox
		{
			get
			{
				if (PlantControl.ActiveParamSetting)
					return string.Format(cLanguage.t("plant_on_param_set_topframe.MessageBox.Setting"), cSession.CurrentDeviceKey);

				return new cHtmlLink(string.Empty, "plant_devices_frameset.htm?DevKey=" + cSession.CurrentDeviceKey, "mainFrame", cLanguage.t("plant_on_param_set_topframe.MessageBox.Done")).ToHtmlString();
			}
		}

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			if (cSession.PostData.ContainsKey("BSave"))
			{
				bool allSameType = cAsp.GetPostValue("off", "CheckboxSaveAll") == "on";
				Hashtable values = new Hashtable(cSession.PostData);
				values.Remove("BSave");
				values.Remove("CheckboxSaveAll");
				// the same values are not written twice by a reload of the frame
				cSession.PostData.Clear();

				PlantControl.SetParamValues(cSession.CurrentDeviceKey, ref values, allSameType);
				// gives the master time to start before ActiveParamSetting is read
				Thread.Sleep(100);
			}
			_metaTags["plant_on_param_set_topframe.MessageBox"] = MessageBox;
		}
	}
}
