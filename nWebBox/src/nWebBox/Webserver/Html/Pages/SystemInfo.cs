/*
 * Builds the device's system information page and handles the buttons posted from it.
 * ReplaceFields fills the template placeholders in _metaTags from static properties, and each of
 * those properties builds a new HTML element from the current state. InfoTable builds one table in
 * which the rows shown depend on the caller's access level, and each action row is wrapped in its
 * own post form. ProcessPostData reads which submit name was posted and either starts the matching
 * exchange operation or puts factory reset or shutdown into a confirm state. That confirm state
 * changes the form targets and button labels when the page is next rendered. The message and the
 * confirm states are static fields, so they carry over between requests until a request with empty
 * content resets them. GetAjax returns upload progress as JSON, and GetWebService returns help
 * text as HTML.
 */
using System;
using System.IO;
using System.Text;
using OpenNETCF.Net;
using System.Net.Sockets;
using System.Resources;

using RENMENO.Data.Odb;

using RENMENO.Update.Packager;
using nFileManager;
using nWebBox;
using nHardware;
using nWebBox.Webserver;
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Json;
using nWebBox.Webserver.Session;
using nWebExchange;

namespace nWebBox.Webserver.Html.Pages {
    public class SystemInfo : WebPage {
        # region ' internal constants and properties '
        /// <summary>
        /// Drives the two-step factory reset. The state is IDLE until BFactoryDefaults is posted,
        /// then TO_CONFIRM, which switches the form target, the button name and the button label.
        /// Only a request with empty content in ReplaceFields sets it back to IDLE. The field is
        /// static, so every request to this page sees the same value.
        /// </summary>
        private static ConfirmationStates _setFacDefState;
        /// <summary>
        /// Drives the two-step shutdown in the same way as _setFacDefState, through BSystemShutDown
        /// and a content-less request.
        /// </summary>
        private static ConfirmationStates _systemShutDown;
        /// <summary>
        /// Holds the text shown in the page's message bar. ProcessPostData sets it when a
        /// confirmation is requested, and a request without content clears it. The static
        /// constructor sets it to empty so the first render never writes null.
        /// </summary>
        private static string MessageBar { get; set; }
        /// <summary>
        /// Formats the current date with the configured date pattern. The empty-string argument is
        /// only used for DateTime.MinValue, which DateTime.Now never returns.
        /// </summary>
        private static string Date { get { return nWebExchange.Format.DateTimeToLongDateString(DateTime.Now, String.Empty); } }
        private static string Time { get { return nWebExchange.Format.DateTimeToLongTimeString(DateTime.Now, String.Empty); } }
        /// <summary>
        /// Uses DateTimeToString, so a boot time left at DateTime.MinValue is shown as "---".
        /// </summary>
        private static cHtmlText BootTimestamp { get { return new cHtmlText(nWebExchange.Format.DateTimeToString(Info.cWebBox.HW_Boot)); } }
        /// <summary>
        /// Status rows follow the pattern "time : message". For example, a registration time that
        /// was never set renders as "--- : " followed by the portal's result message.
        /// </summary>
        private static cHtmlText PortalRegisterTime { get { return new cHtmlText(String.Concat(nWebExchange.Format.DateTimeToString(Info.cPortalAccess.Register), " : ", cWebExchange.PortalRegisterResMsg)); } }
        private static cHtmlInput ButtonRegisterNow {
            get {
                // ProcessPostData dispatches on this input name, so the name, not the label,
                // decides which action runs. The same holds for every button below.
                cHtmlInput button = new cHtmlInput("BRegister");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonRegisterNow");
                return button;
            }
        }
        private static cHtmlText PortalLastUpload { get { return new cHtmlText(String.Concat(nWebExchange.Format.DateTimeToString(Info.cPortalAccess.Upload), " : ", cWebExchange.PortalUploadResMsg)); } }
        private static cHtmlText PortalLastChListUpload { get { return new cHtmlText(String.Concat(nWebExchange.Format.DateTimeToString(Info.cPortalAccess.UplChList), " : ", cWebExchange.PortalUplChListResMsg)); } }
        /// <summary>
        /// Shows the last FTP upload time with its result message, in the same "time : message"
        /// form as the portal rows.
        /// </summary>
        private static cHtmlText FtpUploadUpload { get { return new cHtmlText(String.Concat(nWebExchange.Format.DateTimeToString(Info.cFtpUpload.FtpUploadLastTime), " : ", cWebExchange.FtpUploadResMsg)); } }
        private static cHtmlInput ButtonUploadDataNow {
            get {
                cHtmlInput button = new cHtmlInput("BUpload");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonUploadNow");
                return button;
            }
        }
        private static cHtmlInput ButtonUploadChLists {
            get {
                cHtmlInput button = new cHtmlInput("BUploadChLists");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonUploadChLists");
                return button;
            }
        }
        private static cHtmlInput ButtonFtpUploadNow {
            get {
                cHtmlInput button = new cHtmlInput("BFtpUploadNow");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonFtpUploadNow");
                return button;
            }
        }
        private static cHtmlText PortalLastTimeSync { get { return new cHtmlText(String.Concat(nWebExchange.Format.DateTimeToString(Info.cPortalAccess.TimeSync), " : ", cWebExchange.PortalTimeSyncResMsg)); } }
        private static cHtmlInput ButtonTimeSyncNow {
            get {
                cHtmlInput button = new cHtmlInput("BTimeSync");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonSyncNow");
                return button;
            }
        }
        /// <summary>
        /// Joins the device type, the hardware version and the serial number with hyphens.
        /// </summary>
        private static cHtmlText WebBoxHwInfo { get { return new cHtmlText(String.Concat(Info.cWebBox.HW_DeviceType, "-", Info.cWebBox.HW_Version, "-", Info.cWebBox.HW_SerialNo)); } }
        private static cHtmlText WebBoxModemEquipment { get { return new cHtmlText(cWebExchange.ModemEquipment); } }
        private static cHtmlText WebBoxRenmenoComEquipment { get { return new cHtmlText(cWebExchange.RenmenoComEquipment); } }
        private static cHtmlText WebBoxAuxComEquipment { get { return new cHtmlText(cWebExchange.AuxComEquipment); } }
        private static cHtmlText WebBoxUsbEquipment { get { return new cHtmlText(cWebExchange.UsbEquipment); } }
        private static cHtmlText WebBoxMacAddr { get { return new cHtmlText(Info.cWebBox.MAC); } }
        private static cHtmlText WebBoxOsVersion { get { return new cHtmlText(cWebExchange.WebBoxOsVersion); } }
        private static cHtmlText WebBoxFirmwareVersion { get { return new cHtmlText(cWebExchange.WebBoxFirmwareVersion); } }
        private static cHtmlText WebBoxProfileVersion { get { return new cHtmlText(cWebExchange.WebBoxProfileVersion); } }
        private static cHtmlText WebBoxLanguageVersion { get { return new cHtmlText(cWebExchange.WebBoxLanguageVersion); } }
        private static cHtmlText InternalMemoryLoad { get { return new cHtmlText(cWebExchange.InternalMemoryLoad); } }
        private static cHtmlText ExternalMemoryLoad { get { return new cHtmlText(cWebExchange.ExternalMemoryLoad); } }
        private static cHtmlInput ButtonUpdateApplicationNow {
            get {
                cHtmlInput button = new cHtmlInput("BUpdateApp");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonUpdateNow");
                return button;
            }
        }
        private static cHtmlInput ButtonUploadApplicationNow {
            get {
                cHtmlInput button = new cHtmlInput("BUploadApp");
                button.Type = "submit";
                // The ID lets page script find the button. OnClick hands the submit to AIM.submit
                // with startCallback and completeCallback, which must exist in the page's script.
                // Whatever AIM.submit returns decides whether the browser goes on with the normal
                // submit.
                button.ID = "BUploadApp";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonUploadNow");
                button.OnClick = "return AIM.submit(this, {'onStart' : startCallback, 'onComplete' : completeCallback})";
                return button;
            }
        }
        private static cHtmlInput InputApplicationUpload {
            get {
                cHtmlInput input = new cHtmlInput("fileUpload");
                input.Type = "file";
                input.ID = "file";
                // This value also appears in the hidden MAX_FILE_SIZE field written by InfoTable,
                // so the two must be changed together.
                input.MaxLength = "8388608";
                return input;
            }
        }
        private static cHtmlInput ButtonUpdateOperatingSystemNow {
            get {
                cHtmlInput button = new cHtmlInput("BUpdateOS");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonUpdateNow");
                return button;
            }
        }
        private static cHtmlInput ButtonUpdateProfilesNow {
            get {
                cHtmlInput button = new cHtmlInput("BUpdateProfiles");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonUpdateNow");
                return button;
            }
        }
        private static cHtmlInput ButtonUpdateLanguagesNow {
            get {
                cHtmlInput button = new cHtmlInput("BUpdateLanguages");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("wb_info.ButtonUpdateNow");
                return button;
            }
        }
        /// <summary>
        /// The form for the delete-channel-info button posts back to this page, where
        /// ProcessPostData handles BDeleteCInfos.
        /// </summary>
        private static cHtmlFormOpener FormDeleteCInfos {
            get {
                cHtmlFormOpener form = new cHtmlFormOpener();
                form.Method = "post";
                form.Action = "wb_info.htm";
                return form;
            }
        }
        private static cHtmlElement ButtonDeleteCInfos {
            get {
                // Below INSTALLER level an empty text element is returned, so the template
                // placeholder renders as nothing and no button appears.
                if ((cWebExchange.AccessLevel) < nSecurity.AccessLevels.INSTALLER) return new cHtmlText(String.Empty);
                cHtmlInput button = null;
                button = new cHtmlInput("BDeleteCInfos", "submit"); ;
                button.Value = cLanguage.t("wb_info.ButtonDeleteCInfos");
                button.Class = "input-submit-large";

                return button;
            }
        }
        private static cHtmlInput ButtonDeletePortalBuffer {
            get {
                cHtmlInput button = new cHtmlInput("BDeletePortalBuffer");
                button.Type = "submit";
                button.Class = "input-submit-wide";
                button.Value = cLanguage.t("service.SettingsTable.ButtonDelete");
                return button;
            }
        }
        /// <summary>
        /// While a reset is TO_CONFIRM, the form posts to setting_factory_defaults.htm, so that
        /// page handles the confirming click. Otherwise the form posts back here, where
        /// ProcessPostData moves the state to TO_CONFIRM.
        /// </summary>
        private static cHtmlFormOpener FormFactoryDefaults {
            get {
                cHtmlFormOpener form = new cHtmlFormOpener();
                form.Method = "post";
                if (_setFacDefState == ConfirmationStates.TO_CONFIRM) {
                    form.Action = "setting_factory_defaults.htm";
                } else {
                    form.Action = "wb_info.htm";
                }
                return form;
            }
        }
        private static cHtmlElement ButtonFactoryDefaults {
            get {
                if ((cWebExchange.AccessLevel) < nSecurity.AccessLevels.INSTALLER) return new cHtmlText(String.Empty);
                cHtmlInput button = null;
                // In the confirm state the button is named BConfirmFactoryDefaults.
                // ProcessPostData here has no branch for that name, because the form then targets
                // the other page.
                if (_setFacDefState == ConfirmationStates.TO_CONFIRM) {
                    button = new cHtmlInput("BConfirmFactoryDefaults");
                    button.Value = cLanguage.t("wb_info.ButtonConfirmFactoryDefaults");
                } else {
                    button = new cHtmlInput("BFactoryDefaults");
                    button.Value = cLanguage.t("wb_info.ButtonRestoreFactoryDefaults");
                }
                button.Class = "input-submit-large";
                button.Type = "submit";

                return button;
            }
        }
        private static cHtmlFormOpener FormSystemShutDown {
            get {
                cHtmlFormOpener form = new cHtmlFormOpener();
                form.Method = "post";
                // While a shutdown is TO_CONFIRM, the form posts to wb_systemshutdown.htm.
                // Otherwise it posts back to this page.
                if (_systemShutDown == ConfirmationStates.TO_CONFIRM) {
                    form.Action = "wb_systemshutdown.htm";
                } else {
                    form.Action = "wb_info.htm";
                }
                return form;
            }
        }
        private static cHtmlElement ButtonSystemShutDown {
            get {
                if ((cWebExchange.AccessLevel) < nSecurity.AccessLevels.INSTALLER) return new cHtmlText(String.Empty);
                cHtmlInput button = null;
                // Works like ButtonFactoryDefaults. BConfirmShutDown is only posted to the
                // shutdown page.
                if (_systemShutDown == ConfirmationStates.TO_CONFIRM) {
                    button = new cHtmlInput("BConfirmShutDown");
                    button.Value = cLanguage.t("wb_info.ButtonConfirmSystemShutDown");
                } else {
                    button = new cHtmlInput("BSystemShutDown");
                    button.Value = cLanguage.t("wb_info.ButtonSystemShutDown");
                }
                button.Class = "input-submit-large";
                button.Type = "submit";

                return button;
            }
        }
        private static cHtmlInput ButtonRefresh {
            get {
                cHtmlInput button = new cHtmlInput("BRefresh", "submit");
                button.Class = "input-submit-wide";
                // While either confirmation is pending, this button is labelled Cancel. Posting
                // BRefresh matches no branch in ProcessPostData, and the states go back to IDLE
                // only through a request with empty content.
                if ((_setFacDefState == ConfirmationStates.TO_CONFIRM) || (_systemShutDown == ConfirmationStates.TO_CONFIRM)) {
                    button.Value = cLanguage.t("Buttons.Cancel");
                } else {
                    button.Value = cLanguage.t("Buttons.Refresh");
                }
                return button;
            }
        }
        static SystemInfo() {
            MessageBar = String.Empty;
        }
        /// <summary>
        /// Builds a new table on every read. Every user sees the date, boot time, registration,
        /// upload, time sync, FTP, firmware, hardware and memory rows. INSTALLER adds the
        /// channel-list upload and the buffer-delete button. SERVICE adds the profile and language
        /// rows. DEVELOPER adds the OS update row and, when the SD card allows it, the application
        /// upload row.
        /// </summary>
        private static string InfoTable {
            get {
                cHtmlTable table = new cHtmlTable(String.Empty, "standard-table");
                cHtmlTableRow row = new cHtmlTableRow();

                table.AddHeadRow(3, "0-", new string[] { cLanguage.t("wb_info.Table.Caption") });
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.DateTime"), String.Format("{0}&nbsp;{1}", Date, Time) });
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.LastBootTime"), BootTimestamp.ToHtmlString() });

                row.Clear();
                // Each action row is a form opener, a label, a status text, a submit button and a
                // form closer. This way each button posts only its own form back to wb_info.htm.
                row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.LastRegisterTime"))));
                row.Add(new cHtmlTableData("td1").Add(PortalRegisterTime));
                row.Add(new cHtmlTableData("td2").Add(ButtonRegisterNow));
                row.Add(new cHtmlFormCloser());
                row.Class = table.NextRowCssClass;
                table.Tbody.Add(row);

                row.Clear();
                row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.LastUploadTime"))));
                row.Add(new cHtmlTableData("td1").Add(PortalLastUpload));
                row.Add(new cHtmlTableData("td2").Add(ButtonUploadDataNow));
                row.Add(new cHtmlFormCloser());
                row.Class = table.NextRowCssClass;
                table.Tbody.Add(row);

                // The channel-list upload row is built only for INSTALLER level and above.
                if ((cWebExchange.AccessLevel) >= nSecurity.AccessLevels.INSTALLER) {
                    row.Clear();
                    row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                    row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.LastChListUploadTime"))));
                    row.Add(new cHtmlTableData("td1").Add(PortalLastChListUpload));
                    row.Add(new cHtmlTableData("td2").Add(ButtonUploadChLists));
                    row.Add(new cHtmlFormCloser());
                    row.Class = table.NextRowCssClass;
                    table.Tbody.Add(row);
                }

                row.Clear();
                row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.LastTimeSync"))));
                row.Add(new cHtmlTableData("td1").Add(PortalLastTimeSync));
                row.Add(new cHtmlTableData("td2").Add(ButtonTimeSyncNow));
                row.Add(new cHtmlFormCloser());
                row.Class = table.NextRowCssClass;
                table.Tbody.Add(row);

                row.Clear();
                row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.LastFtpUploadTime"))));
                row.Add(new cHtmlTableData("td1").Add(FtpUploadUpload));
                row.Add(new cHtmlTableData("td2").Add(ButtonFtpUploadNow));
                row.Add(new cHtmlFormCloser());
                row.Class = table.NextRowCssClass;
                table.Tbody.Add(row);

                /* Firmware Version */
                row.Clear();
                row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.FirmwareVersion"))));
                // The firmware history link puts the current language into the path and opens in a
                // new window through the "_blank" target.
                cHtmlLink firmwareHistoryLink = new cHtmlLink(String.Empty, string.Format("http://www.device-vendor.example/webbox/{0}/firmware", cWebExchange.Language), "_blank", cLanguage.t("wb_info.History"));

                cHtmlText firmwareVersionText = null;

                // When the portal has reported an update result, its translated message, filled
                // with UpdateResArgs, replaces the version text and the history link.
                if (!(String.IsNullOrEmpty(Info.cPortalAccess.UpdateResMsg))) {
                    firmwareVersionText = new cHtmlText(cWebExchange.GetPortalResString(Info.cPortalAccess.UpdateResMsg, Info.cPortalAccess.UpdateResArgs));
                }
                else {
                    firmwareVersionText = new cHtmlText(string.Format("{0}&nbsp;&nbsp;&nbsp;{1}", WebBoxFirmwareVersion.ToHtmlString(), firmwareHistoryLink.ToHtmlString()));
                }

                row.Add(new cHtmlTableData("td1").Add(firmwareVersionText));
                row.Add(new cHtmlTableData("td2").Add(ButtonUpdateApplicationNow));
                row.Add(new cHtmlFormCloser());
                row.Class = table.NextRowCssClass;
                table.Tbody.Add(row);

                if ((cWebExchange.AccessLevel >= nSecurity.AccessLevels.DEVELOPER)) {
                    // The upload row also needs the SD card's root directory to exist and the card
                    // to be unlocked. If either fails, the row is left out.
                    if (System.IO.Directory.Exists(cFileManager.cDirectory.GetRootPath(Drive.SDCARD)) && !cHardware.SDCard.IsLocked()) {
                        row.Clear();
                        // The file input needs the multipart encoding. This opener sets no Action,
                        // unlike the other rows.
                        row.Add(new cHtmlFormOpener() { Method = "post", ID = "UploadApp", EncType = "multipart/form-data" });
                        row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.UploadApplication"))));
                        // The hidden MAX_FILE_SIZE field and the progressBox, progressBar and
                        // ulstatus elements are written as raw HTML for the page script to use.
                        row.Add(new cHtmlTableData("td1").Add(new cHtmlText(InputApplicationUpload.ToHtmlString() + "<input type=\"hidden\" name=\"MAX_FILE_SIZE\" value=\"8388608\"><div id=\"progressBox\"><div id=\"progressBar\"></div><div id=\"ulstatus\"></div></div>")));
                        row.Add(new cHtmlTableData("td2").Add(ButtonUploadApplicationNow));
                        row.Add(new cHtmlFormCloser());
                        row.Class = table.NextRowCssClass;
                        table.Tbody.Add(row);
                    }
                }

                // The OS update row is built only for DEVELOPER level. ProcessPostData checks the
                // same level before it handles BUpdateOS.
                if ((cWebExchange.AccessLevel >= nSecurity.AccessLevels.DEVELOPER)) {
                    row.Clear();
                    row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                    row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.OsVersion"))));
                    row.Add(new cHtmlTableData("td1").Add(WebBoxOsVersion));
                    row.Add(new cHtmlTableData("td2").Add(ButtonUpdateOperatingSystemNow));
                    row.Add(new cHtmlFormCloser());
                    row.Class = table.NextRowCssClass;
                    table.Tbody.Add(row);
                }

                /* Profile Version */
                if ((cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE)) {
                    row.Clear();
                    row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                    row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.ProfileVersion"))));
                    row.Add(new cHtmlTableData("td1").Add(WebBoxProfileVersion));
                    row.Add(new cHtmlTableData("td2").Add(ButtonUpdateProfilesNow));
                    row.Add(new cHtmlFormCloser());
                    row.Class = table.NextRowCssClass;
                    table.Tbody.Add(row);
                }

                /* Language Version */
                if ((cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE)) {
                    row.Clear();
                    row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                    row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.LanguageVersion"))));
                    row.Add(new cHtmlTableData("td1").Add(WebBoxLanguageVersion));
                    row.Add(new cHtmlTableData("td2").Add(ButtonUpdateLanguagesNow));
                    row.Add(new cHtmlFormCloser());
                    row.Class = table.NextRowCssClass;
                    table.Tbody.Add(row);
                }

                /* Static Information */
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.HardwareVersion"), WebBoxHwInfo.ToHtmlString() });
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.MacAddress"), WebBoxMacAddr.ToHtmlString() });
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.ModemType"), WebBoxModemEquipment.ToHtmlString() });
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.RenmenoComType"), WebBoxRenmenoComEquipment.ToHtmlString() });
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.AuxComType"), WebBoxAuxComEquipment.ToHtmlString() });
                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.UsbPeripherals"), WebBoxUsbEquipment.ToHtmlString() });

                /* Memory Information */
                row.Clear();
                row.Add(new cHtmlTableData("td0").Add(new cHtmlText(cLanguage.t("wb_info.InternalMemoryLoad"))));
                // INSTALLER and above get the memory value and a delete-buffer button in its own
                // form. Other users get a single value cell, built with "2" as a second argument,
                // in place of the button cell.
                if ((cWebExchange.AccessLevel >= nSecurity.AccessLevels.INSTALLER)) {
                    row.Add(new cHtmlTableData("td1").Add(InternalMemoryLoad));
                    row.Add(new cHtmlFormOpener(String.Empty, "post", "wb_info.htm", String.Empty));
                    row.Add(new cHtmlTableData("td2").Add(ButtonDeletePortalBuffer));
                    row.Add(new cHtmlFormCloser());
                } else {
                    row.Add(new cHtmlTableData("td1", "2").Add(InternalMemoryLoad));
                }
                row.Class = table.NextRowCssClass;
                table.Tbody.Add(row);

                table.AddBodyRow(3, "-2", new string[] { cLanguage.t("wb_info.ExternalMemoryLoad"), ExternalMemoryLoad.ToHtmlString() });

                return table.ToHtmlString();
            }
        }
        # endregion

        # region ' ajax & ajax-webservice functions '
        /// <summary>
        /// Appends a JSON object with PercentComplete and Status taken from cSession. The status is
        /// stored as a language key and is translated before it is sent.
        /// </summary>
        public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
            JsonObject jsonFragment = new JsonObject();
            jsonFragment.Add(new JsonNumber("PercentComplete", cSession.UploadProgressPercent.ToString()));

            jsonFragment.Add(new JsonString("Status", cLanguage.t(cSession.UploadStatus)));
            template.Append(jsonFragment.JsonStr);
        }

        /// <summary>
        /// Serves help popups. It reads the "code" and "args" query items, looks up the caption and
        /// text for the code, and fills their format placeholders from args split on '|'. For
        /// example, args "5|W" makes {0} become "5" and {1} become "W". If an exception is raised
        /// before the two appends, the method returns and appends nothing.
        /// </summary>
        public static void GetWebService(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
            try {
                string caption = String.Empty;
                string text = String.Empty;

                string helpCode = (string)cSession._queryItems["code"];
                string msgArgs = (string)cSession._queryItems["args"];

                nWebExchange.Translation.THelpMsg(helpCode, ref caption, ref text);

                if (!String.IsNullOrEmpty(msgArgs)) {
                    string[] args = msgArgs.Split('|');
                    // string.Format throws a FormatException when the caption or text uses more
                    // placeholders than args supplies. The catch below swallows it.
                    caption = string.Format(caption, args);
                    text = string.Format(text, args);
                }

                cHtmlSpan helpCaption = new cHtmlSpan("title", caption);
                cHtmlSpan helpText = new cHtmlSpan("body", text);

                template.Append(String.Concat("<b>", helpCaption.ToHtmlString(), "</b><br /><br />"));
                template.Append(helpText.ToHtmlString());
            } catch (Exception) {
                return;
            }
        }
        # endregion

        # region ' inherited functions '
        protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template) {
            // A request with empty content resets the message and both confirmations, so the page
            // opens plainly. A request that posted a button keeps whatever ProcessPostData set.
            if (String.IsNullOrEmpty(httpReq.RequestUri.RequestContent)) {
                MessageBar = String.Empty;
                _setFacDefState = ConfirmationStates.IDLE;
                _systemShutDown = ConfirmationStates.IDLE;
            }
            // Each property is read here, so the forms and buttons reflect the current static
            // state and the caller's access level.
            _metaTags["systeminfo.FormFactoryDefaults"] = FormFactoryDefaults.ToHtmlString();
            _metaTags["systeminfo.ButtonFactoryDefaults"] = ButtonFactoryDefaults.ToHtmlString();
            _metaTags["systeminfo.ButtonRefresh"] = ButtonRefresh.ToHtmlString();
            _metaTags["systeminfo.MessageBar"] = MessageBar;
            _metaTags["systeminfo.FormSystemShutDown"] = FormSystemShutDown.ToHtmlString();
            _metaTags["systeminfo.ButtonSystemShutDown"] = ButtonSystemShutDown.ToHtmlString();
            _metaTags["systeminfo.FormDeleteCInfos"] = FormDeleteCInfos.ToHtmlString();
            _metaTags["systeminfo.ButtonDeleteCInfos"] = ButtonDeleteCInfos.ToHtmlString();
            _metaTags["systeminfo.InfoTable"] = InfoTable;
        }

        /// <summary>
        /// Only the first matching button name in this else-if order is acted on, so a post runs at
        /// most one action. Exceptions are reported through cWebExchange.Exception with this
        /// method's tag.
        /// </summary>
        protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq) {
            try {
                if (!String.IsNullOrEmpty(httpReq.RequestUri.RequestContent)) {
                    if (cAsp.GetPostValue(null, "BRegister") != null) {
                        cWebExchange.InvokePortalRegistration();
                    } else if (cAsp.GetPostValue(null, "BUpload") != null) {
                        cWebExchange.InvokePortalUpload();
                    } else if (cAsp.GetPostValue(null, "BUploadChLists") != null) {
                        cWebExchange.InvokePortalChListUpload();
                    } else if (cAsp.GetPostValue(null, "BFtpUploadNow") != null) {
                        cWebExchange.InvokeFtpUploadNow();
                    } else if (cAsp.GetPostValue(null, "BTimeSync") != null) {
                        cWebExchange.InvokePortalTimeSync();
                    } else if (cAsp.GetPostValue(null, "BUpdateApp") != null) {
                        cWebExchange.InvokePortalAppUpdate();
                        System.Console.WriteLine("Invoked APP Update");
                    } else if (cAsp.GetPostValue(null, "BUploadApp") != null && cWebExchange.AccessLevel >= nSecurity.AccessLevels.DEVELOPER) {
                        cWebExchange.InvokeAppUpload();
                        System.Console.WriteLine("Invoked APP Upload");
                    } else if (cAsp.GetPostValue(null, "BUpdateOS") != null && cWebExchange.AccessLevel >= nSecurity.AccessLevels.DEVELOPER) {
                        System.Console.WriteLine("Invoked OS Update");
                        cWebExchange.InvokePortalOSUpdate();
                    } else if (cAsp.GetPostValue(null, "BUpdateProfiles") != null && cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE) {
                        System.Console.WriteLine("Invoked Profile Update");
                        cWebExchange.InvokePortalProfileUpdate();
                    } else if (cAsp.GetPostValue(null, "BUpdateLanguages") != null && cWebExchange.AccessLevel >= nSecurity.AccessLevels.SERVICE) {
                        System.Console.WriteLine("Invoked Profile Update");
                        cWebExchange.InvokePortalLanguageUpdate();
                    } else if (cAsp.GetPostValue(null, "BFactoryDefaults") != null) {
                        // This only arms the confirmation and sets the message. The reset itself
                        // is left to the page that the confirm form posts to.
                        _setFacDefState = ConfirmationStates.TO_CONFIRM;
                        MessageBar = cLanguage.t("wb_info.MessageBar.MsgFacDefsToConfirm");
                    } else if (cAsp.GetPostValue(null, "BSystemShutDown") != null) {
                        _systemShutDown = ConfirmationStates.TO_CONFIRM;
                        MessageBar = cLanguage.t("wb_info.MessageBar.MsgSysShutDownToConfirm");
                    } else if (cAsp.GetPostValue(null, "BDeletePortalBuffer") != null) {
                        nWebExchange.PlantControl.DeletePortalBuffer();
                    } else if (cAsp.GetPostValue(null, "BDeleteCInfos") != null) {
                        nWebExchange.PlantControl.DeleteChannelLists();
                    }
                }
            } catch (Exception ex) {
                cWebExchange.Exception("cSystemInfo.ProcessPostData", ex.Message);
            } finally {
                // Runs even after an exception, so the same button is not seen again by a later
                // request.
                cSession.PostData.Clear();
            }
        }
        # endregion

        # region ' internal functions and properties '
        # endregion

        # region ' internal type declaration '
        /// <summary>
        /// IDLE means no action is pending. TO_CONFIRM means the next click on the related form
        /// confirms the action.
        /// </summary>
        private enum ConfirmationStates { IDLE, TO_CONFIRM };
        # endregion
    }
}
