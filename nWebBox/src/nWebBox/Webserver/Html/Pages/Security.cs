/*
 * Renders and handles a settings page for the FTP server mode, external memory use, and the user
 * and installer passwords. ReplaceFields fills the page's placeholder table with translated labels
 * and with HTML controls, which the static properties build from the current values in
 * cWebExchange; the installer row is built only when the session's login level is at least
 * Installer. ProcessPostData runs on a posted form, and only when the Save button is present: it
 * writes the settings back to cWebExchange, checks each changed password against its confirm
 * field, and stores the configuration. Feedback from a post is kept in two static message fields,
 * which the next ReplaceFields call shows and then clears, so each message appears once.
 */
using System;
using System.Collections;
using System.Text;

using nWebExchange;
using EnumLoginLevel = nSecurity.AccessLevels;
using nWebBox.Webserver.Session;
using nWebBox.Webserver.CompactListener;

namespace nWebBox.Webserver.Html.Pages
{
    /// <summary>
    /// Page object whose two overrides are the render step (ReplaceFields) and the form-handling
    /// step (ProcessPostData); its own state lives only in the two static message fields below.
    /// </summary>
    public class Security : WebPage
    {
        /// <summary>
        /// HTML feedback for the user password, built up by AddResultMessage. It is static, so
        /// every instance of this page shares it, and it holds text from a post until the next
        /// render clears it.
        /// </summary>
        private static string _userResultMessage = string.Empty;
        /// <summary>
        /// Installer password feedback. It is only ever displayed inside the installer row, yet
        /// ReplaceFields clears it even when that row is not rendered.
        /// </summary>
        private static string _instResultMessage = string.Empty;

        /// <summary>
        /// Form posts back to wb_security.htm, so both Save and Cancel return to this page and
        /// reach ProcessPostData.
        /// </summary>
        private static string Form 
        {
            get { return new nWebBox.Webserver.Html.cHtmlFormOpener("form1", "post", "wb_security.htm", string.Empty).ToHtmlString(); }
        }

        /// <summary>
        /// The three FTP buttons share the name RadioButtonFtpServer, so the browser posts one
        /// value. The button marked checked is the one whose value equals
        /// cWebExchange.FtpServerUsage: for example "r" checks only read-only. A stored value other
        /// than "rw", "r" or "off" leaves all three unchecked.
        /// </summary>
        private static string RadioButtonFtpServerReadWrite
        {
            get
            {
                nWebBox.Webserver.Html.cHtmlRadioButton radioButtonFtpServer = new nWebBox.Webserver.Html.cHtmlRadioButton("RadioButtonFtpServer");
                radioButtonFtpServer.Checked = cWebExchange.FtpServerUsage.Equals("rw");
                radioButtonFtpServer.Value = "rw";
                return radioButtonFtpServer.ToHtmlString();
            }
        }

        private static string RadioButtonFtpServerReadOnly
        {
            get
            {
                nWebBox.Webserver.Html.cHtmlRadioButton radioButtonFtpServer = new nWebBox.Webserver.Html.cHtmlRadioButton("RadioButtonFtpServer");
                radioButtonFtpServer.Checked = cWebExchange.FtpServerUsage.Equals("r");
                radioButtonFtpServer.Value = "r";
                return radioButtonFtpServer.ToHtmlString();
            }
        }

        private static string RadioButtonFtpServerOff
        {
            get
            {
                nWebBox.Webserver.Html.cHtmlRadioButton radioButtonFtpServer = new nWebBox.Webserver.Html.cHtmlRadioButton("RadioButtonFtpServer");
                radioButtonFtpServer.Checked = cWebExchange.FtpServerUsage.Equals("off");
                radioButtonFtpServer.Value = "off";
                return radioButtonFtpServer.ToHtmlString();
            }
        }

        /// <summary>
        /// The two external memory buttons share one name and are checked from the same boolean, so
        /// exactly one of them is checked. ProcessPostData treats the posted value "on" as enabled.
        /// </summary>
        private static string RadioButtonExtMemOn
        {
            get
            {
                nWebBox.Webserver.Html.cHtmlRadioButton radioButtonExtMem = new nWebBox.Webserver.Html.cHtmlRadioButton("RadioButtonExtMem");
                radioButtonExtMem.Checked = cWebExchange.ExtMemUsage;
                radioButtonExtMem.Value = "on";
                return radioButtonExtMem.ToHtmlString();
            }
        }

        private static string RadioButtonExtMemOff
        {
            get
            {
                nWebBox.Webserver.Html.cHtmlRadioButton radioButtonExtMem = new nWebBox.Webserver.Html.cHtmlRadioButton("RadioButtonExtMem");
                radioButtonExtMem.Checked = !cWebExchange.ExtMemUsage;
                radioButtonExtMem.Value = "off";
                return radioButtonExtMem.ToHtmlString();
            }
        }

        /// <summary>
        /// Below Admin, only a masked text is rendered and no input named UserPwd exists. The post
        /// then carries no new value for this field, and ProcessPostData compares against the
        /// current password, so nothing changes. At Admin level or above, the input is prefilled
        /// with the stored password.
        /// </summary>
        private static string UserPwd
        {
            get
            {
                // This relies on the numeric order of the access level enum: any level ranked
                // below Admin counts as too low.
                if (cWebExchange.AccessLevel < EnumLoginLevel.Admin)
                {
                    return new nWebBox.Webserver.Html.cHtmlText("*******").ToHtmlString();
                }
                else
                {
                    nWebBox.Webserver.Html.cHtmlInput textboxUserPwd = new nWebBox.Webserver.Html.cHtmlInput("UserPwd");
                    textboxUserPwd.Value = cWebExchange.UserPassword;
                    textboxUserPwd.Type = "password";
                    textboxUserPwd.OnBlur = "HideEntry('idPwdSecure')";
                    // The client-side strength meter receives five translated labels, from very
                    // unsafe to very safe, plus the id of the bar element it updates.
                    textboxUserPwd.OnFocus = "checkPass(this.value, 'idPwdBar', new Array('" + Webserver.Culture.cLanguage.t("wb_security.Password_VeryUnsafe") + "','"
                                                                                           + Webserver.Culture.cLanguage.t("wb_security.Password_Unsafe") + "','"
                                                                                           + Webserver.Culture.cLanguage.t("wb_security.Password_Middle") + "','"
                                                                                           + Webserver.Culture.cLanguage.t("wb_security.Password_Safe") + "','"
                                                                                           + Webserver.Culture.cLanguage.t("wb_security.Password_VerySafe") + "'));";
                    // Reusing the focus script on key-up makes the strength bar follow every
                    // keystroke, not only the moment the field gains focus.
                    textboxUserPwd.OnKeyUp = textboxUserPwd.OnFocus;
                    return textboxUserPwd.ToHtmlString();
                }
            }
        }

        /// <summary>
        /// The confirm box always starts empty, so a changed password must be typed again. Below
        /// Admin the box is not rendered at all.
        /// </summary>
        private static string UserPwdConfirm 
        {
            get 
            {
                if (cWebExchange.AccessLevel < EnumLoginLevel.Admin)
                {
                    return string.Empty;
                }
                else
                {
                    nWebBox.Webserver.Html.cHtmlInput textboxUserPwdConfirm = new nWebBox.Webserver.Html.cHtmlInput("UserPwdConfirm");
                    textboxUserPwdConfirm.Type = "password";
                    textboxUserPwdConfirm.Value = string.Empty;
                    return textboxUserPwdConfirm.ToHtmlString();
                }
            }
        }

        /// <summary>
        /// Same pattern as UserPwd, but gated on the Installer level and bound to the installer
        /// password and the InstPwd field name.
        /// </summary>
        private static string InstPwd
        {
            get
            {
                if (cWebExchange.AccessLevel < EnumLoginLevel.Installer)
                {
                    return new nWebBox.Webserver.Html.cHtmlText("*******").ToHtmlString();
                }
                else
                {
                    nWebBox.Webserver.Html.cHtmlInput textboxInstPwd = new nWebBox.Webserver.Html.cHtmlInput("InstPwd");
                    textboxInstPwd.Value = cWebExchange.InstPassword;
                    textboxInstPwd.Type = "password";
                    textboxInstPwd.OnBlur = "HideEntry('idPwdSecure')";
                    textboxInstPwd.OnFocus = "checkPass(this.value, 'idPwdBar', new Array('" + Webserver.Culture.cLanguage.t("wb_security.Password_VeryUnsafe") + "','"
                                                                                             + Webserver.Culture.cLanguage.t("wb_security.Password_Unsafe") + "','"
                                                                                             + Webserver.Culture.cLanguage.t("wb_security.Password_Middle") + "','"
                                                                                             + Webserver.Culture.cLanguage.t("wb_security.Password_Safe") + "','"
                                                                                             + Webserver.Culture.cLanguage.t("wb_security.Password_VerySafe") + "'));";
                    textboxInstPwd.OnKeyUp = textboxInstPwd.OnFocus;
                    return textboxInstPwd.ToHtmlString();
                }
            }
        }

        /// <summary>
        /// Rendered empty below Installer, matching InstPwd, so a lower level cannot submit an
        /// installer confirmation.
        /// </summary>
        private static string InstPwdConfirm 
        {
            get 
            {
                if (cWebExchange.AccessLevel < EnumLoginLevel.Installer)
                {
                    return string.Empty;
                }
                else
                {
                    nWebBox.Webserver.Html.cHtmlInput textboxInstPwdConfirm = new nWebBox.Webserver.Html.cHtmlInput("InstPwdConfirm");
                    textboxInstPwdConfirm.Type = "password";
                    textboxInstPwdConfirm.Value = string.Empty;
                    return textboxInstPwdConfirm.ToHtmlString();
                }
            }
        }

        /// <summary>
        /// Both buttons are submit inputs. ProcessPostData acts only when the BSave name is posted,
        /// so pressing Cancel just clears the post data and re-renders the stored values.
        /// </summary>
        private static string ButtonSave
        {
            get
            {
                nWebBox.Webserver.Html.cHtmlInput buttonSave = new nWebBox.Webserver.Html.cHtmlInput("BSave", "submit");
                buttonSave.Value = Webserver.Culture.cLanguage.t("Buttons.Save");
                return buttonSave.ToHtmlString();
            }
        }

        private static string ButtonCancel
        {
            get
            {
                nWebBox.Webserver.Html.cHtmlInput buttonCancel = new nWebBox.Webserver.Html.cHtmlInput("BCancel");
                buttonCancel.Type = "submit";
                buttonCancel.Value = Webserver.Culture.cLanguage.t("Buttons.Cancel");
                return buttonCancel.ToHtmlString();
            }
        }

        /// <summary>
        /// Every entry is keyed by a placeholder name from the page template. The message fields
        /// must be read before they are cleared further down, or the feedback from the last post
        /// would never be displayed.
        /// </summary>
        protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            _metaTags["wb_security.Form"] = Security.Form;
            _metaTags["wb_security.lblCaption"] = Webserver.Culture.cLanguage.t("wb_security.lblCaption");

            _metaTags["wb_security.lblFtpServerUsage"] = Webserver.Culture.cLanguage.t("wb_security.lblFtpServerUsage");
            _metaTags["wb_security.RadioButtonFtpServerReadWrite"] = Security.RadioButtonFtpServerReadWrite;
            _metaTags["wb_security.lblReadWrite"] = Webserver.Culture.cLanguage.t("wb_security.lblReadWrite");
            _metaTags["wb_security.RadioButtonFtpServerReadOnly"] = Security.RadioButtonFtpServerReadOnly;
            _metaTags["wb_security.lblReadOnly"] = Webserver.Culture.cLanguage.t("wb_security.lblReadOnly");
            _metaTags["wb_security.RadioButtonFtpServerOff"] = Security.RadioButtonFtpServerOff;
            _metaTags["Off"] = Webserver.Culture.cLanguage.t("Off");

            _metaTags["wb_security.lblExtMemUsage"] = Webserver.Culture.cLanguage.t("wb_security.lblExtMemUsage");
            _metaTags["wb_security.RadioButtonExtMemOn"] = Security.RadioButtonExtMemOn;
            _metaTags["wb_security.lblEnabled"] = Webserver.Culture.cLanguage.t("wb_security.lblEnabled");
            _metaTags["wb_security.RadioButtonExtMemOff"] = Security.RadioButtonExtMemOff;
            _metaTags["wb_security.lblDisabled"] = Webserver.Culture.cLanguage.t("wb_security.lblDisabled");
            
            _metaTags["wb_security.lblUserPassword"] = Webserver.Culture.cLanguage.t("wb_security.lblUserPassword");
            _metaTags["wb_security.UserPwd"] = Security.UserPwd;
            _metaTags["wb_security.UserPwdConfirm"] = Security.UserPwdConfirm;

            // This stays empty by default, so the HideIntallerRow placeholder renders nothing
            // below Installer. The check here reads cSession.PeerManager.LoginLevel, whereas
            // InstPwd and InstPwdConfirm read cWebExchange.AccessLevel.
            StringBuilder strBdInstRow = new StringBuilder();
            if (cSession.PeerManager.LoginLevel >= EnumLoginLevel.Installer)
            {
                // The row text contains its own placeholders. Because the whole row is itself the
                // value of one placeholder, it is filled separately with rowHt before being
                // stored.
                strBdInstRow = new StringBuilder("<tr class='evenrow'>"
                                                    + "\t<td class='td0'><%wb_security.lblInstallerPassword%>:</td>"
                                                    + "\t<td class='td1'><%wb_security.InstPwd%></td>"
                                                    + "\t<td class='td2'><%wb_security.InstPwdConfirm%></td>"
                                                    + "\t<td class='td3'><%wb_security.InstResultMessage%></td></tr>");

                Hashtable rowHt = new Hashtable(4);
                rowHt["wb_security.lblInstallerPassword"] = Webserver.Culture.cLanguage.t("wb_security.lblInstallerPassword");
                rowHt["wb_security.InstPwd"] = Security.InstPwd;
                rowHt["wb_security.InstPwdConfirm"] = Security.InstPwdConfirm;
                // The installer message is shown only through this row, so it is visible only when
                // the row itself is rendered.
                rowHt["wb_security.InstResultMessage"] = _instResultMessage;
                ParseTemplate(ref strBdInstRow, rowHt);

            }
            // The key spelling must match the template placeholder exactly as written.
            _metaTags["wb_security.HideIntallerRow"] = strBdInstRow.ToString();

            // Read, then reset both messages, so feedback from a post shows on one render only.
            _metaTags["wb_security.UserResultMessage"] = _userResultMessage;
            _userResultMessage = string.Empty;
            _instResultMessage = string.Empty;
            
            _metaTags["wb_security.ButtonCancel"] = Security.ButtonCancel;
            _metaTags["wb_security.ButtonSave"] = Security.ButtonSave;
            
            _metaTags["wb_security.lblPassword_Strongness"]  = Webserver.Culture.cLanguage.t("wb_security.lblPassword_Strongness");
            _metaTags["wb_security.lblPasswordHints"]        = Webserver.Culture.cLanguage.t("wb_security.lblPasswordHints");
            _metaTags["wb_security.lblPasswordHint1"]        = Webserver.Culture.cLanguage.t("wb_security.lblPasswordHint1");
            _metaTags["wb_security.lblPasswordHint2"]        = Webserver.Culture.cLanguage.t("wb_security.lblPasswordHint2");
            _metaTags["wb_security.lblPasswordHint3"]        = Webserver.Culture.cLanguage.t("wb_security.lblPasswordHint3");

        }

        /// <summary>
        /// Save handling: first the external memory and FTP settings are written, then each
        /// password is checked on its own, and finally the configuration is stored.
        /// </summary>
        protected override void ProcessPostData(ref HttpProcessorWebRequest httpReq)
        {
            string strTmp;
            try
            {
                //check if Save Button is pressed
                if (cAsp.GetPostValue(null, "BSave") != null)
                {
                    //check if External Memory radiobutton selected
                    strTmp = cAsp.GetPostValue(null, "RadioButtonExtMem");
                    // Any posted value other than exactly "on" disables external memory.
                    if (strTmp.Equals("on"))
                    {
                        cWebExchange.ExtMemUsage = true;
                    }
                    else
                    {
                        cWebExchange.ExtMemUsage = false;
                    }

                    // read FtpServerUsage and store in config
                    strTmp = cAsp.GetPostValue(null, "RadioButtonFtpServer");
                    // The FTP mode is stored as posted, normally one of "rw", "r" or "off" as
                    // offered by the radio buttons.
                    cWebExchange.FtpServerUsage = strTmp;

                    // changedPass starts true and becomes false as soon as either posted password
                    // differs from the stored one. If it stays true, neither password was touched,
                    // and any leftover messages are cleared below.
                    bool changedPass = true;

                    // The current password is passed in and then compared with the result;
                    // equality means no change and skips all confirmation checks.
                    strTmp = cAsp.GetPostValue(cWebExchange.UserPassword, "UserPwd");
                    if (strTmp.CompareTo(cWebExchange.UserPassword) != 0)
                    {
                        changedPass = false;

                        string userPwdConfirm = cAsp.GetPostValue(string.Empty, "UserPwdConfirm");
                        // Three outcomes follow. A non-empty new value with an empty confirm asks
                        // for confirmation. A new value equal to its confirm is saved. Anything
                        // else reports a mismatch. Example: stored "abc", posted "" and confirm ""
                        // fails the first test, matches the second, and sets the password to the
                        // empty string.
                        if (strTmp != string.Empty && userPwdConfirm == string.Empty)
                        {
                            AddResultMessage(ref _userResultMessage, Webserver.Culture.cLanguage.t("wb_security.Password.ToConfirm"), "#CC3300");
                        }
                        else if (strTmp.CompareTo(userPwdConfirm) == 0)
                        {
                            cWebExchange.UserPassword = strTmp;
                            AddResultMessage(ref _userResultMessage, Webserver.Culture.cLanguage.t("wb_security.Password.OK"), "#007000");
                        }
                        else
                        {
                            AddResultMessage(ref _userResultMessage, Webserver.Culture.cLanguage.t("wb_security.Password.Mismatch"), "#CC3300");
                        }

                    }                    

                    // Same three-way check for the installer password, with its feedback collected
                    // in _instResultMessage.
                    strTmp = cAsp.GetPostValue(cWebExchange.InstPassword, "InstPwd");
                    if (strTmp.CompareTo(cWebExchange.InstPassword) != 0)
                    {
                        changedPass = false;

                        string instPwdConfirm = cAsp.GetPostValue(string.Empty, "InstPwdConfirm");
                        if (strTmp != string.Empty && instPwdConfirm == string.Empty)
                        {
                            AddResultMessage(ref _instResultMessage, Webserver.Culture.cLanguage.t("wb_security.Password.ToConfirm"), "#CC3300");
                        }
                        else if (strTmp.CompareTo(instPwdConfirm) == 0)
                        {
                            cWebExchange.InstPassword = strTmp;
                            AddResultMessage(ref _instResultMessage, Webserver.Culture.cLanguage.t("wb_security.Password.OK"), "#007000");
                        }
                        else
                        {
                            AddResultMessage(ref _instResultMessage, Webserver.Culture.cLanguage.t("wb_security.Password.Mismatch"), "#CC3300");
                        }
                    }//else keep old password

                    // This runs only when neither password differed, so any message here can only
                    // be one left over from an earlier, unrendered post.
                    if (changedPass)
                    {
                        _userResultMessage = string.Empty;
                        _instResultMessage = string.Empty;
                    }

                    // The configuration is stored after every Save, even when a password was
                    // rejected. The FTP and external memory values have already been written by
                    // this point.
                    MainClass.Config.StoreConfig();
                }
            }
            catch(Exception e)
            {
                // An exception is reported under the label "cSystem.ProcessPostData". Values
                // written to cWebExchange before the throw stay in place, but StoreConfig is
                // skipped if it had not yet run.
                cWebExchange.Exception("cSystem.ProcessPostData", e.Message);
            }
            finally
            {
                // Runs on every path, whether Save succeeded or failed or Cancel was pressed, so
                // no posted values remain in the session after this call.
                cSession.PostData.Clear();
            }
        }

        /// <summary>
        /// Appends rather than replaces, so several posts before one render stack their bold,
        /// line-broken messages in order.
        /// </summary>
        private static void AddResultMessage(ref string targetMsg, string msg, string color)
        {
            targetMsg = targetMsg + new nWebBox.Webserver.Html.cHtmlText("<b>" + msg + "</b><br />").ToHtmlString();
        }
    }
}
