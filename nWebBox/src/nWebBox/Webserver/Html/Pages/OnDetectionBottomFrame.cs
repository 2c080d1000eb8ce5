/*
 * Builds the bottom frame shown while devices are detected: ReplaceFields fills template
 * placeholders from static properties whose output depends on whether PlantControl reports an
 * active detection, and ProcessPostData acts on posted button names. The static FirstDetectionInfo
 * flag is shared across requests. While it is set, a render waits four seconds and may show a
 * detecting notice; later renders show detection info, and posting BOk sets it again. While
 * detection is active the page refreshes itself and posts back to itself; otherwise its form opens
 * the devices frameset.
 */
using System;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;
using static nWebBox.Webserver.Common;
using System.Threading;


namespace nWebBox.Webserver.Html.Pages
{
    public class OnDetectionBottomFrame : WebPage
    {
        /// <summary>
        /// Static, so every request and session shares it; MessageBox clears it after the first
        /// notice, and only a posted BOk sets it again.
        /// </summary>
        public static bool FirstDetectionInfo = true;

        #region Meta Tag methods
        private static string MetaRefresh
        {
            get
            {
                // The value is the refresh delay in seconds, so the page reloads every five
                // seconds during detection.
                return new cHtmlMetaRefresh("5").ToHtmlString();
            }
        }

        private static string Form
        {
            get
            {
                cHtmlFormOpener turF = new cHtmlFormOpener();

                // While active, the form posts back to this page so Cancel and Refresh reach
                // ProcessPostData; afterwards it loads the devices frameset into mainFrame for the
                // plant's device key.
                if (nWebExchange.PlantControl.ActiveDetection)
                {
                    turF.Method = "post";
                    turF.Action = "plant_on_detection_bottomframe.htm";
                }
                else
                {
                    turF.Method = "get";
                    turF.Target = "mainFrame";
                    turF.Action = "plant_devices_frameset.htm?DevKey=" + nWebExchange.PlantControl.WebBoxDevKey;
                }
         
                return turF.ToHtmlString();
            }
        }

        private static string MessageBox
        {
            get
            {
                string[] msg;
                System.Text.StringBuilder sbuffer = new System.Text.StringBuilder();

                if (FirstDetectionInfo)
                {
                    // Blocks the request thread for four seconds on each render while the flag is
                    // set.
                    Thread.Sleep(4000);
                }

                // The flag is cleared only here, so with NumDevicesToSearch at 0 it stays set, and
                // each render sleeps and then falls through to GetDetectionInfo.
                if (FirstDetectionInfo && nWebBox.Webserver.Session.cSession.NumDevicesToSearch > 0)
                {
                    msg = new String[] { string.Format("<br /><br /><br /><br />{0}", cLanguage.t("plant_on_detection_bottomframe.MessageBox.Detecting.Line1")),
                                         cLanguage.t("plant_on_detection_bottomframe.MessageBox.Detecting.Line2"),
                                         cLanguage.t("plant_on_detection_bottomframe.MessageBox.Detecting.Line3") 
                                       };
                    FirstDetectionInfo = false;
                }
                else
                {
                    msg = nWebExchange.PlantControl.GetDetectionInfo(10);                    
                }

                // Each entry is followed by a line break; an empty array yields an empty string.
                foreach (string s in msg)
                {
                    sbuffer.Append(s);
                    sbuffer.Append("<br />");
                }

                return sbuffer.ToString();
            }
        }

        private static string ButtonContinue
        {
            get
            {
                cHtmlInput inpButton;

                // Refresh shows during detection and while the flag is still set; only after that
                // does OK appear, whose post sets the flag again.
                if (nWebExchange.PlantControl.ActiveDetection || FirstDetectionInfo)
                {
                    inpButton = new cHtmlInput("BContinue", "submit");
                    inpButton.Value = cLanguage.t("Buttons.Refresh");
                }
                else
                {
                    inpButton = new cHtmlInput("BOk", "submit");
                    inpButton.Value = cLanguage.t("Buttons.OK");
                }
                return inpButton.ToHtmlString();
            }
        }

        private static string ButtonCancel
        {
            get
            {
                if (nWebExchange.PlantControl.ActiveDetection)
                {
                    cHtmlInput inpButton = new cHtmlInput("BCancel", "submit");
                    inpButton.Value = cLanguage.t("Buttons.Cancel");

                    return inpButton.ToHtmlString();
                }

                // No Cancel button once detection has ended.
                return string.Empty;
            }
        }
        #endregion

        protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref System.Text.StringBuilder template)
        {
            _metaTags["plant_on_detection_bottomframe.Continue"] = ButtonContinue;
            _metaTags["plant_on_detection_bottomframe.Cancel"] = ButtonCancel;
            // ButtonContinue is evaluated before MessageBox, so on the first render it still sees
            // the flag set and shows Refresh even though MessageBox clears it in the same call.
            _metaTags["plant_on_detection_bottomframe.MessageBox"] = MessageBox;
            _metaTags["plant_on_detection_bottomframe.Form"] = Form;

            if (nWebExchange.PlantControl.ActiveDetection)
                _metaTags["plant_on_detection_bottomframe.MetaRefresh"] = MetaRefresh;
            else
            {
                // Once detection is over, the session's current device becomes the plant's device
                // key, matching the frameset link built by Form.
                cSession.CurrentDeviceKey = nWebExchange.PlantControl.WebBoxDevKey;
                _metaTags["plant_on_detection_bottomframe.MetaRefresh"] = string.Empty;
            }
        }

        protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
        {
            try
            {
                // Only requests with a body are handled, and the button values are read through
                // cAsp with a null first argument rather than from httpReq.
                if (!string.IsNullOrEmpty(httpReq.RequestUri.RequestContent))
                {
                    if (cAsp.GetPostValue(null, "BCancel") != null)
                    {
                        nWebExchange.PlantControl.AbortDetection();
                    }

                    if (cAsp.GetPostValue(null, "BOk") != null)
                    {
                        FirstDetectionInfo = true;
                    }

                    // Clearing the posted values keeps a button from acting again on a later
                    // request.
                    cSession.PostData.Clear();
                }
            }
            catch (Exception e)
            {
                // Only the exception message is reported; the error is not rethrown.
                nWebExchange.cWebExchange.Exception("cPlantDetectionBottom.ProcessPostData", e.Message);
            }
        }
    }
}
