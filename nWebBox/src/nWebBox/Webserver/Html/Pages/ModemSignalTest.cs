/*
 * Renders the modem signal test page and controls the test behind it. If no test runs and the
 * modem is busy and not yet confirmed, a request shows a yes/no dialog about dropping the modem
 * connection. Otherwise it aborts connections, starts the test, and fills the page with a refresh
 * tag, a test style sheet, and a table and bar built from the latest strength, operator and time
 * reading. The flags are static, so one test state is shared by every request and session.
 */
using System;
using System.Text;
using nWbRas;
using nWebBox.Webserver;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;
using nWebBox.Webserver.Session;
using CompactListener = nWebBox.Webserver.CompactListener;
using DateTime = System.DateTime;

namespace nWebBox.Webserver.Html.Pages
{
    public class ModemSignalTest : WebPage
    {
        /// <summary>
        /// Static, so shared by all page instances; set true by StartTest and cleared only through
        /// IsTesting.
        /// </summary>
        static bool _testing = false;
        /// <summary>
        /// Set when the warning dialog is rendered, so the following request to this page starts
        /// the test; reset whenever IsTesting is assigned.
        /// </summary>
        static bool _confirmed = false;

        /// <summary>
        /// True while the modem signal test runs.
        /// <para>Setting false stops the test</para>
        /// </summary>
        public static bool IsTesting
        {
            get { return _testing; }
            set
            {
                // Stops the signal test only on a true-to-false change; setting false while idle
                // does not call Stop.
                if (_testing && !value)
                {
                    RasSignalTest.Stop();
                }

                _testing = value;
                // Any assignment clears the confirmation, so a later run has to pass the idle
                // check or the dialog again.
                _confirmed = false;
            }
        }

        static string Refresh
        {
            // Empty when no test runs, so the confirmation dialog page does not reload by itself.
            get { return _testing ? new cHtmlMetaRefresh(@"1").ToHtmlString() : String.Empty; }
        }

        static string Style
        {
            get
            {
                return _testing ? "<link href=\"css/wb_modem_signaltest.css\" type=\"text/css\" rel=\"stylesheet\">"
                : "<link href=\"css/style.css\" type=\"text/css\" rel=\"stylesheet\">" +
                  "<link href=\"css/wb_modem.css\" type=\"text/css\" rel=\"stylesheet\">";
            }
        }

        static string Buttons
        {
            get
            {
                cHtmlFormOpener form = new cHtmlFormOpener();
                form.Method = "post";
                form.Action = "wb_modem_signaltest.htm";

                cHtmlInput refresh = new cHtmlInput("BRefresh", "submit");
                refresh.Value = cLanguage.t("Buttons.Refresh");

                cHtmlInput back = new cHtmlInput("BBack", "button");
                back.Value = cLanguage.t("Buttons.Back");
                back.OnClick = @"window.location.href='wb_modem.htm'";

                cHtmlFormCloser formCloser = new cHtmlFormCloser();
                return string.Format("{0}<div class=\"back-button\">{1}&nbsp;&nbsp;{2}</div>{3}",
                                     form.ToHtmlString(), refresh.ToHtmlString(), back.ToHtmlString(),
                                     formCloser.ToHtmlString());
            }
        }

        static string Body
        {
            get
            {
                int     signalStrength;
                string  operatorName;
                DateTime time;
                RasSignalTest.GetStrengthAndOperatorname(out signalStrength, out operatorName, out time);

                cHtmlTable dataTable = new cHtmlTable(string.Empty, "signal-table");

                cHtmlTableRow row = new cHtmlTableRow();
                    row.Add(new cHtmlTableData("signal-text")
                            .Add(new cHtmlText(cLanguage.t("wb_modem_signaltest.operator") + ":&nbsp;")));
                    row.Add(new cHtmlTableData("signal-text").Add(new cHtmlText(operatorName)));
                dataTable.Tbody.Add(row);

                row.Clear();
                row.Add(new cHtmlTableData("signal-text")
                        .Add(new cHtmlText(cLanguage.t("wb_modem_signaltest.time") + ":&nbsp;")));
                row.Add(new cHtmlTableData("signal-text").Add(new cHtmlText(nWebExchange.Format.DateTimeToLongTimeString(time))));
                dataTable.Tbody.Add(row);

                row.Clear();
                row.Add(new cHtmlTableData("signal-text")
                        .Add(new cHtmlText(cLanguage.t("wb_modem_signaltest.signalStrength") + ":&nbsp;")));
                row.Add(new cHtmlTableData("signal-text").Add(new cHtmlText(signalStrength.ToString())));
                dataTable.Tbody.Add(row);

                cHtmlHorizontalBar signalBar = new cHtmlHorizontalBar("signal-bar");

                // Band widths truncate to 28, 28 and 44, summing to 100, so the bar covers
                // strengths 1 to 100 in bad, average and good bands.
                int[] limits = {(int) (100 / 3.5), (int) (100 / 3.5), (int) (100 / 2.25)};
                string[] classes = new string[]{"bad", "average", "good"};

                int prelimit = 0;
                int limit = 0;
                for(int i = 0; i < limits.Length; i++)
                {
                    limit += limits[i];

                    // For strength 40, band (0..28] misses and is drawn as 28 bad-signal; band
                    // (28..56] holds it, giving 11 average-signal, 1 current-signal and 16
                    // average-signal-gh; band (56..100] misses and is 44 good-signal-gh, 100 in
                    // total.
                    if(signalStrength > prelimit && signalStrength <= limit)
                    {
                        signalBar.Add(signalStrength - prelimit - 1, classes[i] + "-signal");
                        signalBar.Add(1, "current-signal");
                        // Skips an empty trailing segment when the strength sits exactly on a
                        // band's upper edge.
                        if (signalStrength != limit)
                            signalBar.Add(limit - signalStrength, classes[i] + "-signal-gh");
                    }
                    else
                    {
                        // Bands wholly below the strength are filled and bands above it greyed; a
                        // strength of 0 or less greys all bands and one over 100 fills all, with
                        // no current marker.
                        signalBar.Add(signalStrength > prelimit ? limits[i] : limits[i], 
                                classes[i] + (signalStrength > prelimit ? "-signal" : "-signal-gh"));
                    }
                    prelimit = limit;
                }

                return dataTable.ToHtmlString() + signalBar.ToHtmlString() + Modem.ButtonBack;
            }
        }

        static void StartTest()
        {
            // The flag is set first, so later requests render the running-test view.
            _testing = true;

            RasManager.AbortConnections();
            RasSignalTest.Start();
        }

        protected override void ReplaceFields(ref CompactListener.HttpProcessorWebRequest httpReq,
                                              ref System.Text.StringBuilder template)
        {
            if (!_testing)
            {
                // Confirm if we should drop modem connection
                if (RasManager.Idle || _confirmed)
                {
                    StartTest();
                }
                else
                {
                    _metaTags["wb_modem_signaltest.refresh"] = Refresh;
                    _metaTags["wb_modem_signaltest.style"] = Style;
                    // Yes reloads this page, which then passes the confirmed check; No returns to
                    // the modem page.
                    _metaTags["wb_modem_signaltest.body"] = new cHtmlConfirmDialog("standard-table",
                        cLanguage.t("Warning"), cLanguage.t("wb_modem.ModemUsedMessage"),
                        cLanguage.t("Yes"), "wb_modem_signaltest.htm",
                        cLanguage.t("No"), "wb_modem.htm").ToHtmlString();

                    _confirmed = true;
                    return;
                }
            }

            _metaTags["wb_modem_signaltest.refresh"] = Refresh;
            _metaTags["wb_modem_signaltest.style"] = Style;
            _metaTags["wb_modem_signaltest.body"] = Body;
        }
    }
}
