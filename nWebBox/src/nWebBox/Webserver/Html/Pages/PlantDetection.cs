using System.Text;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Start of the device detection: the number of devices to search (the plant's current count
	/// by default) is posted to the detection frameset, whose top frame starts the search.
	/// </summary>
	public class PlantDetection : WebPage
	{
		private static string Form
		{
			get
			{
				return new cHtmlFormOpener(string.Empty, "post", "plant_on_detection_frameset.htm", "mainFrame").ToHtmlString();
			}
		}

		private static string NumDevicesToSearch
		{
			get
			{
				return new cHtmlInput("NumDevicesToSearch", "text", "5", PlantControl.DeviceCount.ToString(), "4").ToHtmlString();
			}
		}

		private static string ButtonStart
		{
			get
			{
				cHtmlInput button = new cHtmlInput("BStartDetection", "submit");
				button.Value = cLanguage.t("plant_detection.ButtonStart");
				return button.ToHtmlString();
			}
		}

		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			_metaTags["plant_detection.Form"] = Form;
			_metaTags["plant_detection.lblNumDevices"] = cLanguage.t("plant_detection.lblNumDevices");
			_metaTags["plant_detection.NumDevicesToSearch"] = NumDevicesToSearch;
			_metaTags["plant_detection.ButtonStart"] = ButtonStart;
		}
	}
}
