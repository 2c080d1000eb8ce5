/*
 * Starts device detection when the session asks for devices, then renders a status line that
 * depends on whether detection is active.
 */
using System.Text;
using System.Threading;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;
using nWebExchange;
using nSecurity;


namespace nWebBox.Webserver.Html.Pages
{
	/// <summary>
	/// Summary description for OnDetectionTopFrame.
	/// 
	/// This Class holds all the is needed for a the TopFrame on Device Detection.
	/// </summary>
	public class OnDetectionTopFrame : WebPage
	{
		private static string MessageBox{
			get{
				// While detection runs, the requested count fills {0} of the translated text, so
				// asking for 3 devices shows that text with 3. Otherwise a three-part sentence
				// wraps a link that opens the detection page in mainFrame.
				if(PlantControl.ActiveDetection){
					return( 
						string.Format(
							cLanguage.t("plant_on_detection_topframe.MessageBox.Searching"), 
							cSession.NumDevicesToSearch
						)
					);
				}
				else{
					return(
						string.Format(
							"{0}{1}{2}",
							cLanguage.t("plant_on_detection_topframe.MessageBox.Searching.Part1"),
							new cHtmlLink("", "plant_detection_frameset.htm", "mainFrame", cLanguage.t("plant_on_detection_topframe.MessageBox.Searching.Part2")).ToHtmlString(),
							cLanguage.t("plant_on_detection_topframe.MessageBox.Searching.Part3")
						)
					);
				}
			}
		}
		protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template){
			//Erkennung starten
			if(cSession.NumDevicesToSearch > 0)
			{
				OnDetectionBottomFrame.FirstDetectionInfo = true; // First time detected
				nWebExchange.PlantControl.DetectDevices(cSession.NumDevicesToSearch);
				// Waits 100 ms before MessageBox below reads PlantControl.ActiveDetection.
				Thread.Sleep(100);
			}
			else
			{
				// With zero devices requested, no detection starts and the state goes straight to
				// FINISHED.
				nWebExchange.PlantControl.DetectPlantState = PlantControl.ProcessStates.FINISHED;
			}
			_metaTags["plant_on_detection_topframe.MessageBox"]		= MessageBox;
		}
	}
}
