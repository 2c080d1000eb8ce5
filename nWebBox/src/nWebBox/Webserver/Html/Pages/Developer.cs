using System;
using System.Text.RegularExpressions;
using System.Text;
using nWebBox.Webserver;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages
{
    public class Developer : WebPage
    {
        #region page layout
        #region Members

        private static string Form
        {
            get
            {
                var formOpener = new cHtmlFormOpener();
                formOpener.Method = "post";
                formOpener.Action = "developer.htm";

                return formOpener.ToHtmlString();
            }
        }

        private static string TimeStamp
        {
            get
            {
                return Format.DateTimeToString(DateTime.Now);
            }
        }

        private static string SettingsTable
        {
            get
            {
                int cols = 2;
                var table = new cHtmlTable("SettingsTable", "standard-table");
                table.AddHeadRow(cols, "0-", "Developer settings");

                table.AddBodyRow(cols, string.Empty, "FTDI adapter", string.Format("{0}&nbsp;enable&nbsp;&nbsp;&nbsp;&nbsp;{1}&nbsp;disable", RadioButtonFtdiAdapterOn, RadioButtonFtdiAdapterOff));

                table.AddBodyRow(cols, string.Empty, "Latest SolTrk version", LatestSolTrkVersion);
                
                return table.ToHtmlString();
            }
        }

        private static string RadioButtonFtdiAdapterOn
        {
            get
            {
                var enableFtdi = cWebExchange.EnableFtdiAdapter;

                var rb = new cHtmlRadioButton("RadioButtonFtdiAdapter");
                rb.Checked = enableFtdi;
                rb.Value = "on";

                return rb.ToHtmlString();
            }
        }

        private static string RadioButtonFtdiAdapterOff
        {
            get
            {
                var enableFtdi = cWebExchange.EnableFtdiAdapter;

                var rb = new cHtmlRadioButton("RadioButtonFtdiAdapter");
                rb.Checked = !enableFtdi;
                rb.Value = "off";

                return rb.ToHtmlString();
            }
        }

        private static string MessageTable
        { 
            get
            {
                return string.Empty;
            }
        }

        private static string ButtonSave
        {
            get
            {
                var butSave = new cHtmlInput("BSave", "submit");
                butSave.Value = cLanguage.t("Buttons.Save");

                return butSave.ToHtmlString();
            }
        }

        private static string ButtonCancel
        {
            get
            {
                var butCancel = new cHtmlInput("BCancel", "submit");
                butCancel.Value = cLanguage.t("Buttons.Cancel");

                return butCancel.ToHtmlString();
            }
        }

        private static string LatestSolTrkVersion
        {
            get
            {
                var solTrkVersion = cWebExchange.BU_LastSpreadedSolTrkVersion;
                var hInpTxtLatestSolTrkVersion = new cHtmlInput("LatestSolTrkVer");
                hInpTxtLatestSolTrkVersion.Type = "text";
                hInpTxtLatestSolTrkVersion.Value = solTrkVersion;

                return hInpTxtLatestSolTrkVersion.ToHtmlString();
            }
            set
            {
                if (Regex.IsMatch(value, "^[0-9]\\.[0-9][0-9]$"))
                {
                    cWebExchange.BU_LastSpreadedSolTrkVersion = value;
                }
            }
        }
        #endregion

        #region Format
        protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            _metaTags["developer.SettingsTable"] = SettingsTable;

            _metaTags["developer.MessageTable"] = MessageTable;

            _metaTags["developer.Form"] = Form;

            _metaTags["developer.ButtonSave"] = ButtonSave;

            _metaTags["developer.ButtonCancel"] = ButtonCancel;
        }
        #endregion
        #endregion
        #region Functions

        protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
        {
            try
            {
#if !__MonoCS__                
                // Save development settings
                if (cAsp.GetPostValue(null, "BSave") != null)
                {
                    // Store enable FTDI settings
                    if (cAsp.GetPostValue("off", "RadioButtonFtdiAdapter") == "on")
                    {
                        cWebExchange.EnableFtdiAdapter = true;
                    }
                    else
                    {
                        cWebExchange.EnableFtdiAdapter = false;
                    }

                    // Store latest SolTrk version
                    if (cAsp.GetPostValue(null, "LatestSolTrkVer") != null)
                    {
                        LatestSolTrkVersion = cAsp.GetPostValue(null, "LatestSolTrkVer");
                    }

                    // All written to cWebExchange, store them to configuration
                    MainClass.Config.StoreConfig();
                }
#endif
            }
            catch (Exception ex)
            {
                cWebExchange.Exception("Developer.ProcessPostData", ex.Message, new object[] { });
            }
            finally
            {
                cSession.PostData.Clear();
            }
        }
        #endregion
    }
}
