using System.Text;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Top frame: the product's title, the name of the plant and the device.
	/// </summary>
	public class Top : WebPage
	{
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
		{
			_metaTags["top.Title"] = cLanguage.t("top.Title");
			_metaTags["top.PlantName"] = cWebExchange.NS_Plantname;
			_metaTags["top.HwInfo"] = Bottom.HwInfo;
		}
	}
}
