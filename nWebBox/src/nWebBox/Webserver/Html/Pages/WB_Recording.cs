/*
 * Builds the recording settings page: an HTML form for averaging interval, file format, monthly
 * archive download, optional Bin2Log controls and data reduction switches. Each request runs
 * ProcessPostData first, which writes posted choices into the static cWebExchange settings and
 * stores the config. ReplaceFields then either swaps the template for a zipped month archive or
 * fills the page's meta tags from properties that read those same settings. GetBinStatus and
 * GetAjax are separate static entry points that return short status or request-result text for the
 * Bin2Log area. Which parts are rendered and saved depends on cWebExchange.AccessLevel, and the
 * render side and the save side check it the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;

using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Session;

using nWebExchange;

using nWebBox.Export;

namespace nWebBox.Webserver.Html.Pages
{
    /// <summary>
    /// A page whose controls are static properties, each built on every access from the current
    /// cWebExchange values, so a render made after a save already shows the saved state.
    /// </summary>
    public class WB_Recording : WebPage
    {
        /// <summary>
        /// Sentinel shown in the month list when no archive exists. ReplaceFields compares the
        /// posted month against it to skip the download.
        /// </summary>
        private const string NoDownloadData = "- / -";

        /// <summary>
        /// The form posts back to this same page, so Save, Cancel and Download all come back
        /// through CreateHtml and ProcessPostData.
        /// </summary>
        private static string Form
        {
            get
            {
                cHtmlFormOpener form = new cHtmlFormOpener();
                form.Method = "post";
                form.Action = "wb_recording.htm";
                return form.ToHtmlString();
            }
        }

        /// <summary>
        /// The names BSave, BCancel and BDownload are the keys ProcessPostData and ReplaceFields
        /// look up in the posted data. Renaming one breaks its handler.
        /// </summary>
        private static string ButtonSave
        {
            get
            {
                cHtmlInput btn = new cHtmlInput("BSave", "submit");
                btn.Value = cLanguage.t("Buttons.Save");
                return btn.ToHtmlString();
            }
        }

        private static string ButtonCancel
        {
            get
            {
                cHtmlInput btn = new cHtmlInput("BCancel", "submit");
                btn.Value = cLanguage.t("Buttons.Cancel");
                return btn.ToHtmlString();
            }
        }

        /// <summary>
        /// Submits the form with the month chosen in the DownloadMonth list, which ReplaceFields
        /// turns into a zip download.
        /// </summary>
        private static string ButtonDownload
        {
            get
            {
                cHtmlInput btn = new cHtmlInput("BDownload", "submit");
                btn.Value = cLanguage.t("Buttons.Download");
                return btn.ToHtmlString();
            }
        }

        /// <summary>
        /// The getter renders the averaging drop-down from the stored MeanValueInterval. The setter
        /// writes the posted value straight back, with no check against the listed options.
        /// </summary>
        private static string Averaging
        {
            get
            {
                string str = cWebExchange.MeanValueInterval;
                cHtmlSelect select = new cHtmlSelect("Averaging","1");
                cHtmlOption option = new cHtmlOption();
                // Options 1, 2 and 3 are offered only from AdvancedUser up. If a lower user's
                // stored interval is 1, 2 or 3, no option in the list has that value.
                if (cWebExchange.AccessLevel >= nSecurity.AccessLevels.AdvancedUser)
                {
                    option.Text = "1 " + cLanguage.t("wb_recording.DataLoggingTable.Averaging.Unit");
                    option.Value = "1";
                    // A single option object is reused, so selected must be recomputed for every
                    // option. Otherwise one selected flag would carry over to the following
                    // entries.
                    option.selected = option.IsSelected(str, option.Value);
                    select.AddOption(option.ToHtmlString());

                    option.Text = "2 " + cLanguage.t("wb_recording.DataLoggingTable.Averaging.Unit");
                    option.Value = "2";
                    option.selected = option.IsSelected(str, option.Value);
                    select.AddOption(option.ToHtmlString());

                    option.Text = "3 " + cLanguage.t("wb_recording.DataLoggingTable.Averaging.Unit");
                    option.Value = "3";
                    option.selected = option.IsSelected(str, option.Value);
                    select.AddOption(option.ToHtmlString());
                }

                // Options 5, 10 and 15 are offered at every access level.
                option.Text = "5 " + cLanguage.t("wb_recording.DataLoggingTable.Averaging.Unit");
                option.Value = "5";
                option.selected = option.IsSelected(str, option.Value);
                select.AddOption(option.ToHtmlString());

                option.Text = "10 " + cLanguage.t("wb_recording.DataLoggingTable.Averaging.Unit");
                option.Value = "10";
                option.selected = option.IsSelected(str, option.Value);
                select.AddOption(option.ToHtmlString());

                option.Text = "15 " + cLanguage.t("wb_recording.DataLoggingTable.Averaging.Unit");
                option.Value = "15";
                option.selected = option.IsSelected(str, option.Value);
                select.AddOption(option.ToHtmlString());

                return select.ToHtmlString();
            }
            // Called only from ProcessPostData with the posted Averaging value.
            set
            {
                cWebExchange.MeanValueInterval = value;
            }
        }

        /// <summary>
        /// Lists the archive entries from GetDownloadMonths, with the array's last element first
        /// and preselected.
        /// </summary>
        private static string DownloadMonths
        {
            get
            {
                string[] downloadMonths = GetDownloadMonths();
                cHtmlSelect select = new cHtmlSelect("DownloadMonth", "1");
                cHtmlOption option = new cHtmlOption();

                // Decending sort
                if (downloadMonths.Length > 0)
                {
                    // Only the first option written, which is the last array element, carries
                    // selected. The flag is cleared after each add.
                    option.selected = true;
                    for (int i = downloadMonths.Length - 1; i >= 0; i--)
                    {
                        // Each entry must have at least six characters laid out as year then
                        // month, for example "YYYYMM" becomes "MM/YYYY". A shorter entry makes
                        // Substring throw.
                        option.Text = string.Format("{0}/{1}", downloadMonths[i].Substring(4, 2), downloadMonths[i].Substring(0, 4));
                        option.Value = downloadMonths[i];
                        select.AddOption(option.ToHtmlString());
                        option.selected = false;
                    }
                }
                else
                {
                    // The placeholder gets no Value. If no value attribute is rendered, browsers
                    // submit the option text with its whitespace stripped, which equals
                    // NoDownloadData.
                    option.Text = string.Format("  {0}  ", NoDownloadData);
                    select.AddOption(option.ToHtmlString());
                }
                return select.ToHtmlString();
            }
        }

        /// <summary>
        /// One head row and one body row that holds the Averaging select.
        /// </summary>
        private static string DataLoggingTable
        {
            get
            {
                cHtmlTable table = new cHtmlTable("DataLoggingTable", "standard-table");
                table.AddHeadRow(2, "0-", new string[] { cLanguage.t("wb_recording.DataLoggingTable.Caption") });
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.DataLoggingTable.Averaging")), Averaging });
                return table.ToHtmlString();
            }
        }

        /// <summary>
        /// Groups file format, CSV settings link, month download and, from AdvancedUser up, the
        /// recorder switch.
        /// </summary>
        private static string FileStorageTable
        {
            get
            {
                cHtmlTable table = new cHtmlTable("FileStorageTable", "standard-table");
                table.AddHeadRow(2, "0-", new string[] { cLanguage.t("wb_recording.FileStorageTable.Caption") });
                // Both format radios share one group name, so only one value, "csv" or "xml", is
                // posted. The settings link is empty unless CSV is in use.
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.FileStorageTable.FileFormat")), string.Format("{0}&nbsp;CSV&nbsp;&nbsp;&nbsp;&nbsp;{1}&nbsp;XML&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{2}", RadioButtonFileFormatCsv, RadioButtonFileFormatXml, LinkCsvSettings) });
                // The download select and button sit in the same form as Save. ReplaceFields tells
                // them apart by which button name was posted.
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.FileStorageTable.FileDownload")), string.Format("{0}&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;{1}", DownloadMonths, ButtonDownload) });
                if (cWebExchange.AccessLevel >= nSecurity.AccessLevels.AdvancedUser)
                {
                    // This row is built only for AdvancedUser and up; the save handler reads it
                    // only then.
                    table.AddBodyRow(2, string.Empty, new string[] { "Vendor-Service Recorder:", string.Format("{0}&nbsp;on&nbsp;&nbsp;&nbsp;&nbsp;{1}&nbsp;off", RadioButtonExternalRecorderOn, RadioButtonExternalRecorderOff) });
                }
                return table.ToHtmlString();
            }
        }

        /// <summary>
        /// Three yes/no radio pairs. ReplaceFields places this table only from AdvancedUser up,
        /// matching the level ProcessPostData checks before reading these fields.
        /// </summary>
        private static string DataReductionTable
        {
            get
            {
                cHtmlTable table = new cHtmlTable("DataReductionTable", "standard-table");
                table.AddHeadRow(2, "0-", new string[] { cLanguage.t("wb_recording.DataReduction.Caption") });
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.DataReduction.SendAllTestChannels")), string.Format("{0}&nbsp;{1}&nbsp;&nbsp;&nbsp;&nbsp;{2}&nbsp;{3}", RadioButtonSendAllTestChanYes, cLanguage.t("Yes"), RadioButtonSendAllTestChanNo, cLanguage.t("No")) });
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.DataReduction.SendRENMENOMeanChannels")), string.Format("{0}&nbsp;{1}&nbsp;&nbsp;&nbsp;&nbsp;{2}&nbsp;{3}", RadioButtonSendRENMENOMeanChanYes, cLanguage.t("Yes"), RadioButtonSendRENMENOMeanChanNo, cLanguage.t("No")) });
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.DataReduction.SendDeveloperLog")), string.Format("{0}&nbsp;{1}&nbsp;&nbsp;&nbsp;&nbsp;{2}&nbsp;{3}", RadioButtonSendDeveloperLogYes, cLanguage.t("Yes"), RadioButtonSendDeveloperLogNo, cLanguage.t("No")) });
                return table.ToHtmlString();
            }
        }

        /// <summary>
        /// Rendered only when cWebExchange.Bin2Log_IsAvailable is set.
        /// </summary>
        private static string Bin2LogTable
        {
            get
            {
                cHtmlTable table = new cHtmlTable("Bin2LogTable", "standard-table");
                table.AddHeadRow(2, "0-", new string[] { cLanguage.t("wb_recording.Bin2Log.Caption") });
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.Bin2Log.Enabled")), string.Format("{0}&nbsp;{1}&nbsp;&nbsp;&nbsp;&nbsp;{2}&nbsp;{3}", RadioButtonBin2LogEnabledYes, cLanguage.t("Yes"), RadioButtonBin2LogEnabledNo, cLanguage.t("No")) });
                // These buttons have type "button", so clicking them does not submit the form.
                // Their onclick passes a code that GetAjax compares against.
                table.AddBodyRow(2, string.Empty, new string[] { cLanguage.t("wb_recording.Bin2Log.ErrorLogManual"),ButtonGetErrorLog.ToHtmlString() });
                table.AddBodyRow(2, string.Empty, new string[] { cLanguage.t("wb_recording.Bin2Log.EventLogManual"), ButtonGetEventLog.ToHtmlString() });
                // The status div starts as "---", the same text GetBinStatus writes on an unknown
                // file type or on failure.
                table.AddBodyRow(2, string.Empty, new string[] { string.Format("{0}:", cLanguage.t("wb_recording.Bin2Log.StatusCaption")), string.Format("<div id=\"status\">---</div>") });

                return table.ToHtmlString();
            }
        }

        /// <summary>
        /// The CSV and XML radios read two separate flags. ProcessPostData always saves them as
        /// opposites, so normally exactly one is checked.
        /// </summary>
        private static string RadioButtonFileFormatCsv
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonFileFormat");
                rdbtn.Checked = cWebExchange.Recording_CsvUsage;
                rdbtn.Value = "csv";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonFileFormatXml
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonFileFormat");
                rdbtn.Checked = cWebExchange.Recording_XmlUsage;
                rdbtn.Value = "xml";
                return rdbtn.ToHtmlString();
            }
        }

        /// <summary>
        /// Links to wb_files_fs.htm in the "mainFrame" target. When CSV is not selected the cell
        /// shows only the two radios.
        /// </summary>
        private static string LinkCsvSettings
        {
            get
            {
                if (cWebExchange.Recording_CsvUsage)
                    return (new cHtmlLink("CsvSettings", "wb_files_fs.htm", "mainFrame", cLanguage.t("wb_recording.FileStorageTable.LinkCsvSettings"))).ToHtmlString();
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each On/Off pair checks On from the flag and Off from its negation, so exactly one of
        /// the pair is checked. Their values "on" and "off" are what ProcessPostData compares
        /// against.
        /// </summary>
        private static string RadioButtonExternalRecorderOn
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonExternalRecorder");
                rdbtn.Checked = cWebExchange.Recording_ExternalRecorder;
                rdbtn.Value = "on";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonExternalRecorderOff
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonExternalRecorder");
                rdbtn.Checked = !cWebExchange.Recording_ExternalRecorder;
                rdbtn.Value = "off";
                return rdbtn.ToHtmlString();
            }
        }

        /// <summary>
        /// Same On/Off pattern as the recorder pair, used for the data reduction and Bin2Log
        /// switches below.
        /// </summary>
        private static string RadioButtonSendAllTestChanYes
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonSendAllTestChan");
                rdbtn.Checked = cWebExchange.SendAllTestChan;
                rdbtn.Value = "on";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonSendAllTestChanNo
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonSendAllTestChan");
                rdbtn.Checked = !cWebExchange.SendAllTestChan;
                rdbtn.Value = "off";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonSendRENMENOMeanChanYes
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonSendRENMENOMeanChan");
                rdbtn.Checked = cWebExchange.SendRENMENOMeanChan;
                rdbtn.Value = "on";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonSendRENMENOMeanChanNo
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonSendRENMENOMeanChan");
                rdbtn.Checked = !cWebExchange.SendRENMENOMeanChan;
                rdbtn.Value = "off";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonSendDeveloperLogYes
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonSendDeveloperLog");
                rdbtn.Checked = cWebExchange.SendDeveloperLog;
                rdbtn.Value = "on";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonSendDeveloperLogNo
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonSendDeveloperLog");
                rdbtn.Checked = !cWebExchange.SendDeveloperLog;
                rdbtn.Value = "off";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonBin2LogEnabledYes
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonBin2LogEnabled");
                rdbtn.Checked = cWebExchange.Bin2LogEnabled;
                rdbtn.Value = "on";
                return rdbtn.ToHtmlString();
            }
        }

        private static string RadioButtonBin2LogEnabledNo
        {
            get
            {
                cHtmlRadioButton rdbtn = new cHtmlRadioButton("RadioButtonBin2LogEnabled");
                rdbtn.Checked = !cWebExchange.Bin2LogEnabled;
                rdbtn.Value = "off";
                return rdbtn.ToHtmlString();
            }
        }

        /// <summary>
        /// Returns the input object rather than HTML, so the caller calls ToHtmlString.
        /// </summary>
        private static cHtmlInput ButtonGetErrorLog
        {
            get
            {
                cHtmlInput btn = new cHtmlInput("BGetErrorLog", "button");
                btn.Class = "input-submit-wide";
                btn.Value = cLanguage.t("wb_recording.Bin2Log.ReceiveButton");
                // The code string here must equal the one GetAjax tests, "BGetErrorLog", and
                // likewise "BGetEventLog" below.
                btn.OnClick = "openMsg(event, 'BGetErrorLog')";
                return btn;
            }
        }


        private static cHtmlInput ButtonGetEventLog
        {
            get
            {
                cHtmlInput btn = new cHtmlInput("BGetEventLog", "button");
                btn.Class = "input-submit-wide";
                btn.Value = cLanguage.t("wb_recording.Bin2Log.ReceiveButton");
                btn.OnClick = "openMsg(event, 'BGetEventLog')";
                return btn;
            }
        }

        /// <summary>
        /// Order matters: saving first lets the controls rendered afterwards show the new values.
        /// Template parsing is skipped when ReplaceFields has turned the response into a zip
        /// download.
        /// </summary>
        public void CreateHtml(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
           
            // Runs on every request. Without a Save or Bin2Log button in the posted data it
            // changes nothing.
            ProcessPostData(ref httpReq);
            ReplaceFields(ref httpReq,ref template);

            // On a download the template holds archive bytes as characters, and the meta tags were
            // never filled. Parsing it as a template would alter the file.
            if (!httpReq.Response.ContentType.Equals("application/x-compressed"))
            {
                ParseTemplate(ref template, _metaTags);
            }
           
        }

        /// <summary>
        /// On a POST with BDownload and a real month, it replaces the template with the zip and
        /// returns early. Otherwise it clears the session post data and fills every meta tag for
        /// the page.
        /// </summary>
        protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            // Empty request content means a plain GET. Then only the meta tags are filled.
            if (!string.IsNullOrEmpty(httpReq.RequestUri.RequestContent))
            {
                // GetPostValue with a null default returns null when the field is absent, so this
                // checks whether the Download button was the one pressed.
                if (cAsp.GetPostValue(null, "BDownload") != null)
                {
                    string targetMonth = cAsp.GetPostValue(null, "DownloadMonth");
                    // The empty-list placeholder posts NoDownloadData and falls through to a
                    // normal page render.
                    if (targetMonth != NoDownloadData)
                    {
                        // Compress download
                        string zipFile = GetZipFile(ref targetMonth, ref template);
                        // An empty file name means no archive was produced. The page is then
                        // rendered again, as if Download had not been pressed.
                        if (zipFile.Length > 0)
                        {
                            httpReq.Response.SetResponseHeader("Content-Disposition", string.Format("attachment; filename={0}",
                                zipFile));
                            httpReq.Response.ContentType = "application/x-compressed";
                            return;
                        }
                    }
                }
                // Runs for every POST that did not end in a download, after ProcessPostData has
                // already read the values.
                cSession.PostData.Clear();
            }

            // Each key here must match a placeholder in the page template that ParseTemplate
            // replaces.
            _metaTags["wb_recording.Form"] = Form;
            _metaTags["wb_recording.DataLoggingTable"] = DataLoggingTable;
            _metaTags["wb_recording.FileStorageTable"] = FileStorageTable;
            // When Bin2Log is unavailable the table and its spacing line breaks are both set
            // empty, so the layout leaves no gap.
            if (cWebExchange.Bin2Log_IsAvailable)
            {
                _metaTags["wb_recording.Bin2LogTable"] = Bin2LogTable;
                _metaTags["wb_recording.Bin2LogLineBreaks"] = "<br /><br/>";
            }
            else
            {
                _metaTags["wb_recording.Bin2LogTable"] = string.Empty;
                _metaTags["wb_recording.Bin2LogLineBreaks"] = string.Empty;
            }
            // Same empty-or-filled handling as Bin2Log, keyed on access level.
            if (cWebExchange.AccessLevel >= nSecurity.AccessLevels.AdvancedUser)
            {
                _metaTags["wb_recording.DataReductionTable"] = DataReductionTable;
                _metaTags["wb_recording.DataReductionLineBreaks"] = "<br /><br/>";
            }
            else
            {
                _metaTags["wb_recording.DataReductionTable"] = string.Empty;
                _metaTags["wb_recording.DataReductionLineBreaks"] = string.Empty;
            }
            _metaTags["wb_recording.ButtonSave"] = ButtonSave;
            _metaTags["wb_recording.ButtonCancel"] = ButtonCancel;
        }

        /// <summary>
        /// HttpDownload.ExportGetHttpDownloadFile fills zip and returns a file name. The template
        /// is overwritten only when both are non-empty. The name is returned either way and serves
        /// as the download filename.
        /// </summary>
        private static string GetZipFile(ref string targetMonth, ref StringBuilder sbTemplate)
        {
            byte[] zip = null;
            // zip starts as null and is set only by this call through ref.
            string zipFile = HttpDownload.ExportGetHttpDownloadFile(targetMonth, ref zip);
            // When either the name or the bytes are empty, the template is left as it was.
            if ((zipFile.Length > 0) && (zip.Length > 0))
            {
                // Replace Template with zipped file
                sbTemplate.Remove(0, sbTemplate.Length);
                // Bytes become chars through Latin-1, one char per byte. The response writer
                // encodes the chars back the same way, so the archive arrives intact.
                char[] fileChars = Encoding.GetEncoding(28591).GetChars(zip);
                sbTemplate.Insert(0, fileChars, 0, fileChars.Length);
            }
            return zipFile;
        }

        /// <summary>
        /// Applies a Save from either this page or the CSV settings page, chosen by the referer
        /// header, then stores the config. Also starts Bin2Log error or event log requests. Any
        /// exception is reported through cWebExchange.Exception with its message, and the remaining
        /// steps, including StoreConfig, are skipped.
        /// </summary>
        protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
        {
            try
            {
                //----- Processing from Default Site-----
                if (cAsp.GetPostValue(null, "BSave") != null)
                {
                    // A request without a referer header makes the cast yield null and EndsWith
                    // throw. The catch block then reports it and nothing is stored.
                    if (((string)httpReq.Headers["referer"]).EndsWith("/wb_recording.htm"))
                    {
                        // Averaging
                        if (cAsp.GetPostValue(null, "Averaging") != null)
                        {
                            // The default passed is the current interval. It is only used if the
                            // field vanished between the check above and this read.
                            Averaging = cAsp.GetPostValue(cWebExchange.MeanValueInterval, "Averaging");
                        }
                        // Any value other than "csv", including a missing field, selects XML.
                        if (cAsp.GetPostValue("off", "RadioButtonFileFormat") == "csv")
                        {
                            cWebExchange.Recording_CsvUsage = true;
                            cWebExchange.Recording_XmlUsage = false;
                        }
                        else
                        {
                            cWebExchange.Recording_CsvUsage = false;
                            cWebExchange.Recording_XmlUsage = true;
                        }
                        // The recorder row is shown from AdvancedUser up, as the data reduction table.
                        if (cWebExchange.AccessLevel >= nSecurity.AccessLevels.AdvancedUser)
                        {
                            // Missing radio fields default to "off", which is why the reads are
                            // gated by access level. Without the check, a lower user's save would
                            // reset settings that were never shown to them.
                            if (cAsp.GetPostValue("off", "RadioButtonExternalRecorder") == "on")
                            {
                                cWebExchange.Recording_ExternalRecorder = true;
                            }
                            else
                            {
                                cWebExchange.Recording_ExternalRecorder = false;
                            }
                        }
                        // This read is not gated by access level or by Bin2Log_IsAvailable.
                        if (cAsp.GetPostValue("off", "RadioButtonBin2LogEnabled") == "on")
                        {
                            cWebExchange.Bin2LogEnabled = true;
                        }
                        else
                        {
                            cWebExchange.Bin2LogEnabled = false;
                        }
                        // Same gating as the DataReductionTable in ReplaceFields, so only fields
                        // that were actually rendered are read.
                        if (cWebExchange.AccessLevel >= nSecurity.AccessLevels.AdvancedUser)
                        {
                            if (cAsp.GetPostValue("off", "RadioButtonSendAllTestChan") == "on")
                            {
                                cWebExchange.SendAllTestChan = true;
                            }
                            else
                            {
                                cWebExchange.SendAllTestChan = false;
                            }

                            if (cAsp.GetPostValue("off", "RadioButtonSendRENMENOMeanChan") == "on")
                            {
                                cWebExchange.SendRENMENOMeanChan = true;
                            }
                            else
                            {
                                cWebExchange.SendRENMENOMeanChan = false;
                            }

                            if (cAsp.GetPostValue("off", "RadioButtonSendDeveloperLog") == "on")
                            {
                                cWebExchange.SendDeveloperLog = true;
                            }
                            else
                            {
                                cWebExchange.SendDeveloperLog = false;
                            }
                        }
                    }
                    // Both referer checks can run on one request, but a single referer matches at
                    // most one of them.
                    if (((string)httpReq.Headers["referer"]).EndsWith("/wb_files.htm"))
                    {
                        // From wb_files_fs.htm
                        if (cAsp.GetPostValue("off", "RadioButtonColumnHeaders") == "on")
                        {
                            cWebExchange.ExportCsvWriteHeader = true;

                        }
                        else
                        {
                            cWebExchange.ExportCsvWriteHeader = false;
                        }
                        // The posted index is cast to the ExportCsvEndOfLineTags enum without a
                        // range check. A missing field gives "0".
                        int i = int.Parse(cAsp.GetPostValue("0", "RadioButtonCsvEol"));
                        cWebExchange.ExportCsvEndOfLineTagIndex = (nWebExchange.cWebExchange.ExportCsvEndOfLineTags)i;

                        // int.Parse throws on a non-numeric value. The catch block then skips the
                        // remaining fields and StoreConfig, so earlier fields on this request stay
                        // changed in memory but are not stored.
                        cWebExchange.ExportCsvColumnSeparatorIndex = int.Parse(cAsp.GetPostValue("0", "CsvSeparator"));
                        cWebExchange.ExportCsvFilenameFormatIndex = int.Parse(cAsp.GetPostValue("0", "CsvFilenameFormat"));
                        cWebExchange.ExportCsvNumberFormatIndex = int.Parse(cAsp.GetPostValue("0", "CsvNumberFormat"));
                        cWebExchange.ExportCsvTimestampFormatIndex = int.Parse(cAsp.GetPostValue("0", "CsvTimestampFormat"));


                        if (cAsp.GetPostValue("off", "RadioButtonCsvStatChanNumeric") == "on")
                        {
                            cWebExchange.ExportCsvStatChanNumeric = true;
                        }
                        else
                        {
                            cWebExchange.ExportCsvStatChanNumeric = false;
                        }

                    }
                    
                    // From Default
                    MainClass.Config.StoreConfig();
                }
                else if (cAsp.GetPostValue(null, "BGetErrorLog") != null)
                {
                    // The request's return code is discarded here. GetAjax performs the same
                    // request and turns the code into a message.
                    MainClass.ComManager.MngMaster.RequestErrBinData();
                }
                else if (cAsp.GetPostValue(null, "BGetEventLog") != null)
                {
                    MainClass.ComManager.MngMaster.RequestEvtBinData();
                }
            }
            catch (Exception ex)
            {
                cWebExchange.Exception("cPortal.ProcessPostData", ex.Message);
            }
        }

        /// <summary>
        /// Returns DataManager.AvailableFiles as is. DownloadMonths relies on its element order for
        /// the newest-first display.
        /// </summary>
        private static string[] GetDownloadMonths()
        {
            return DataManager.AvailableFiles;
        }

        /// <summary>
        /// Writes a one-line Bin2Log status into template from the values MngMaster.GetBinStatus
        /// returns through refs. Any exception writes "---" instead.
        /// </summary>
        public static void GetBinStatus(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            // Anzeige von "Bin2Log Status:"
            try
            {
                String binFileName = string.Empty;
                Byte fileType = 0;
                Boolean waiting = false;

                // The three locals are outputs. Their starting values are used only if the call
                // leaves them untouched.
                MainClass.ComManager.MngMaster.GetBinStatus(ref binFileName, ref fileType, ref waiting);
                // When waiting is true, the StateIdle text is written and the file name and type
                // are ignored.
                if (waiting)
                {
                    template.Append(cLanguage.t("wb_recording.Bin2Log.StateIdle"));
                }
                else
                {
                    //querry only while not waiting
                    String statustext = cLanguage.t("wb_recording.Bin2Log.Statustext").Replace("{1}", binFileName);

                    // An empty file name writes the wait text whatever fileType is.
                    if (binFileName == string.Empty)
                    {
                       template.Append(cLanguage.t("wb_recording.Bin2Log.StateWait"));
                    }
                    else
                    {
                        // The type selects the label put into {0}, and {1} already holds the file
                        // name. For example, type 2 with a name gives Statustext with the event
                        // log label and that name. Type 0 writes the wait text, and any other type
                        // writes "---".
                        switch (fileType)
                        {
                            case 1:
                                template.Append(statustext.Replace("{0}", cLanguage.t("wb_recording.Bin2Log.ErrorLog")));
                                break;
                            case 2:
                                template.Append(statustext.Replace("{0}", cLanguage.t("wb_recording.Bin2Log.Eventlog")));
                                break;
                            case 3:
                                template.Append(statustext.Replace("{0}", cLanguage.t("wb_recording.Bin2Log.Textfile")));
                                break;
                            case 0:
                                template.Append(cLanguage.t("wb_recording.Bin2Log.StateWait"));
                                break;
                            default:
                                template.Append("---");
                                break;
                        }
                    }

                }
            }
            catch (Exception )
            {
                // A failure in MngMaster or in a translation lookup leaves "---" in the status.
                template.Append("---");
            }
        } //GetBinStatus

        /// <summary>
        /// Answers the client call made by the Bin2Log buttons. It starts the log request named by
        /// the "code" query item and writes a translated outcome into template.
        /// </summary>
        public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            // If "code" is missing or matches neither button name, nothing is appended and the
            // response stays empty.
            string code = (string)cSession._queryItems["code"];
            string result = string.Empty;
            try
            {
                if (code == "BGetErrorLog")
                {
                    int ret = MainClass.ComManager.MngMaster.RequestErrBinData();
                    // -3 means no device, -2 not idle (its text names the log type), -1 a request
                    // already running. Any other value, including zero or positive, counts as a
                    // started request.
                    switch (ret)
                    {
                        case -3:
                            template.Append(cLanguage.t("wb_recording.Bin2Log.NoDeviceAvailable"));
                            break;
                        case -2:
                            result = cLanguage.t("wb_recording.Bin2Log.NotIdle");
                            template.Append(result.Replace("{0}", cLanguage.t("wb_recording.Bin2Log.ErrorLog")));
                            break;
                        case -1:
                            template.Append(cLanguage.t("wb_recording.Bin2Log.RequestRunning"));
                            break;
                        // Both branches build messages the same way and differ only in the request
                        // called and the log label put into {0}.
                        default:
                            result = cLanguage.t("wb_recording.Bin2Log.BinRequest");
                            template.Append(result.Replace("{0}", cLanguage.t("wb_recording.Bin2Log.ErrorLog")));
                            break;
                    }

                }
                else if (code == "BGetEventLog")
                {
                    // Exceptions from either request are swallowed. Template then keeps whatever
                    // was appended before the failure.
                    int ret = MainClass.ComManager.MngMaster.RequestEvtBinData();
                    switch (ret)
                    {
                        case -3:
                            template.Append(cLanguage.t("wb_recording.Bin2Log.NoDeviceAvailable"));
                            break;
                        case -2:
                            result = cLanguage.t("wb_recording.Bin2Log.NotIdle");
                            template.Append(result.Replace("{0}", cLanguage.t("wb_recording.Bin2Log.Eventlog")));
                            break;
                        case -1:
                            template.Append(cLanguage.t("wb_recording.Bin2Log.RequestRunning"));
                            break;
                        default:
                            result = cLanguage.t("wb_recording.Bin2Log.BinRequest");
                            template.Append(result.Replace("{0}", cLanguage.t("wb_recording.Bin2Log.Eventlog")));
                            break;
                    }

                }
            }
            catch (Exception) { }

        } //GetAjax
    }
}
