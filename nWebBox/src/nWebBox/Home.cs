/*
 * Renders the home page: it fills named template fields with the plant's current power and yield
 * values, a login or logout form, and a message about the last login attempt, and it answers an
 * AJAX request with the same three plant values as JSON. ReplaceFields reads the session's login
 * state and the lock time from HttpFileProcessor, then chooses a message and an optional meta
 * refresh tag. It then stores every field in _metaTags. The login message lives in one static
 * field shared by all requests; it is shown on one render and then cleared.
 */
using System.Text;

using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.HtmlModule;
using nWebBox.Webserver.Session;
using nWebExchange;
using LOGINLEVEL = nSecurity.AccessLevels;

using Json = nWebBox.Webserver.Json;
using nWebBox.Webserver.Culture;

namespace nWebBox
{
    namespace Webserver
    {
        namespace Html.Pages
        {
            /// <summary>
            /// The value and HTML properties below are static and computed on each read, so they
            /// reflect the session and lock state at the moment ReplaceFields or GetAjax reads
            /// them.
            /// </summary>
            public class Home : WebPage
            {
                static Home()
                {
                    LoginResult = string.Empty;
                }

                #region internal fields
                /// <summary>
                /// Static, so there is one message for the whole process; any caller can post it
                /// through the public setter.
                /// </summary>
                private static string _loginResult;
                #endregion

                #region accessors
                // ReSharper disable once MemberCanBePrivate.Global
                public static string LoginResult
                {
                    // Reading is private, so outside code can only post a message; ReplaceFields
                    // reads it into the page and then empties it.
                    private get
                    {
                        return _loginResult;
                    }
                    set
                    {
                        _loginResult = value;
                    }
                }

                /// <summary>
                /// Pac and the two yield properties read PlantControl on every access and cache
                /// nothing, so the page and the AJAX reply both show the latest values.
                /// </summary>
                private static string Pac
                {
                    get
                    {
                        return PlantControl.Pac;
                    }
                }

                private static string DailyYield
                {
                    get
                    {
                        return PlantControl.DailyYield;
                    }
                }

                private static string TotalYield
                {
                    get
                    {
                        return PlantControl.TotalYield;
                    }
                }

                private static string Form
                {
                    get
                    {
                        // The form posts to "login" in the frame "mainFrame"; any level above
                        // GUEST switches the action to "logout", so the same form signs in and
                        // signs out.
                        cHtmlFormOpener f = new cHtmlFormOpener(string.Empty, "post", "login", "mainFrame");
                        if (cSession.PeerManager.LoginLevel > LOGINLEVEL.GUEST)
                        {
                            f.Action = "logout";
                        }

                        return f.ToHtmlString();
                    }
                }

                private static string Password
                {
                    get
                    {
                        cHtmlInput i = new cHtmlInput("Password");
                        i.Type = "password";
                        i.Value = string.Empty;
                        i.Size = "32";

                        // While a lock is running, the field holds the dummy password from
                        // HttpFileProcessor and is disabled, so no new password can be typed until
                        // the lock time reaches zero.
                        if (HttpFileProcessor.GetLockedTime() > 0)
                        {
                            i.Value = HttpFileProcessor.GetLastDummyPassword();
                            i.Disabled = "disabled";
                        }

                        return i.ToHtmlString();
                    }
                }

                private static string ButtonLogin
                {
                    get
                    {
                        cHtmlInput b = new cHtmlInput("ButtonLogin");
                        b.Type = "submit";
                        // Only the login branch checks the lock, so the logout button is never
                        // disabled here.
                        if (cSession.PeerManager.LoginLevel > LOGINLEVEL.GUEST)
                        {
                            b.Value = cLanguage.t("home.ButtonLogout");
                        }
                        else
                        {
                            b.Value = cLanguage.t("home.ButtonLogin");
                            if (HttpFileProcessor.GetLockedTime() > 0)
                            {
                                b.Disabled = "disabled";
                            }
                        }

                        // The size attribute follows the translated caption's length; a caption of
                        // 6 characters gives Size "6".
                        b.Size = b.Value.Length.ToString();

                        return b.ToHtmlString();
                    }
                }
                #endregion

                protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
                {
                    string refreshMetaTag = string.Empty;
                    // Read once here and used as seconds in the refresh tags; Password and
                    // ButtonLogin query the lock time again when their fields are filled below.
                    var dummies = HttpFileProcessor.GetLockedTime();
                    // A rejected session overrides every login state: the busy message puts
                    // PeerList in place of {0}.
                    if (cSession.PeerManager.SessionState == cSession.SidState.rejected)
                    {
                        LoginResult = cLanguage.t("home.LoginResult.Busy").Replace("{0}", cSession.PeerManager.PeerList);
                    }
                    else
                    {
                        switch (cSession.PeerManager.LoginState)
                        {
                            case cSession.LOGINSTATE.LOGIN_LOCKED:
                                // The lock message is built only while time remains; at zero this
                                // case leaves LoginResult unchanged.
                                if (dummies > 0)
                                {
                                    LoginResult = cLanguage.t("home.LoginResult.Locked") + "<br /><br />";
                                    // Above 60 the wait is shown in minutes and the page reloads
                                    // every 60 seconds: 150 gives 1 + 150 / 60 = 3 minutes.
                                    // Otherwise the page reloads one second after the lock ends,
                                    // so 45 gives content='46'.
                                    if (dummies > 60)
                                    {
                                        LoginResult += cLanguage.t("home.LoginResult.LockedMessageMinutes");
                                        LoginResult = LoginResult.Replace("{0}", (1 + dummies / 60).ToString());
                                        refreshMetaTag = "<meta http-equiv='refresh' content='60'>";
                                    }
                                    else
                                    {
                                        LoginResult += cLanguage.t("home.LoginResult.LockedMessageMinute");
                                        refreshMetaTag = "<meta http-equiv='refresh' content='" + (dummies + 1) + "'>";
                                    }
                                }
                                break;
                            case cSession.LOGINSTATE.LOGIN_FAIL_HINT:
                                // With no lock, the failure text and hint are shown with the tries
                                // left in place of {0}. During a lock, only a refresh is scheduled
                                // for when it ends, and LoginResult is left as it was.
                                if (dummies == 0)
                                {
                                    LoginResult = cLanguage.t("home.LoginResult.Failure") + "<br /><br />";
                                    LoginResult += cLanguage.t("home.LoginResult.Hint");
                                    LoginResult = LoginResult.Replace("{0}", HttpFileProcessor.GetLoginTriesLeft().ToString());
                                }
                                else
                                {
                                    refreshMetaTag = "<meta http-equiv='refresh' content='" + dummies + "'>";
                                }
                                break;
                            case cSession.LOGINSTATE.LOGIN_FAIL:
                                if (dummies == 0)
                                {
                                    LoginResult = cLanguage.t("home.LoginResult.Failure");
                                }
                                else
                                {
                                    refreshMetaTag = "<meta http-equiv='refresh' content='" + dummies + "'>";
                                }
                                break;
                        }
                    }
                    // The refresh field is always written, as an empty string when no branch above
                    // set a tag.
                    _metaTags["home.meta.refresh"] = refreshMetaTag;
                    _metaTags["home.lblPac"] = cLanguage.t("home.lblPac");
                    _metaTags["home.Pac"] = Pac;
                    _metaTags["home.lblTodaysYield"] = cLanguage.t("home.lblTodaysYield");
                    _metaTags["home.DailyYield"] = DailyYield;
                    _metaTags["home.lblTotalYield"] = cLanguage.t("home.lblTotalYield");
                    _metaTags["home.TotalYield"] = TotalYield;
                    _metaTags["home.Form"] = Form;
                    _metaTags["home.lblLanguage"] = cLanguage.t("wb_system.lblLanguage");
                    _metaTags["home.Language"] = WB_System.Language;
                    _metaTags["home.lblPassword"] = cLanguage.t("home.lblPassword");
                    _metaTags["home.Login"] = Password;
                    _metaTags["home.ButtonLogin"] = ButtonLogin;
                    _metaTags["home.LoginResult"] = LoginResult;

                    // after rendering, clear LoginResult for proper rendering after login is done
                    LoginResult = string.Empty;
                }

                /// <summary>
                /// Appends one JSON object holding an array "Items" of three single-member objects
                /// keyed Power, DailyYield and TotalYield. Session and login state play no part in
                /// the reply.
                /// </summary>
                public static void GetAjax(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
                {
                    Json.JsonObject jo = new Json.JsonObject();
                    Json.JsonArray ja = new Json.JsonArray("Items");
                    ja.Add(new Json.JsonObject(new Json.JsonElement[] { new Json.JsonString("Power", Pac) }));
                    ja.Add(new Json.JsonObject(new Json.JsonElement[] { new Json.JsonString("DailyYield", DailyYield) }));
                    ja.Add(new Json.JsonObject(new Json.JsonElement[] { new Json.JsonString("TotalYield", TotalYield) }));
                    jo.Add(ja);
                    template.Append(jo.JsonStr);
                }
            }
        }
    }
}
