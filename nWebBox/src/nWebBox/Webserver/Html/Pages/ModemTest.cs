/*
 * Renders a modem test page that reports the progress of nWbRas.RasTest through five stage rows,
 * from init to portal time sync. ReplaceFields is the entry point. On the first request it either
 * starts the test at once, when the RAS manager is idle, or first shows a Yes/No warning and
 * starts the test on the following request. The static _testing and _confirmed flags carry that
 * progress from one request to the next. Refresh adds a 5-second meta refresh so the browser keeps
 * requesting the page until the test is done or its status leaves OK.
 */
using System.Text;
using nWebBox.Webserver.Culture;


namespace nWebBox.Webserver.Html.Pages
{
    public class ModemTest : WebPage
    {
        /// <summary>
        /// Set after the test body has been rendered once, so later refreshes only redraw progress
        /// and do not start the test again; being static, it is shared by every request.
        /// </summary>
        private static bool _testing = false;
        /// <summary>
        /// Set once the warning dialog has been shown, so the next request that finds no test
        /// running starts it even if RAS is still busy.
        /// </summary>
        private static bool _confirmed = false;

        public static bool IsTesting
        {
            get
            {
                return _testing;
            }

            // Any outside change of the testing flag also drops a pending confirmation, so the
            // warning appears again before the next start.
            set
            {
                _testing = value;
                _confirmed = false;
            }
        }

        private static string Refresh
        {
            get
            {
                nWbRas.RasTest.State state = nWbRas.RasTest.CurrentState;

                // The page stops auto-refreshing once the test is done or its status left OK,
                // for example on failure. It polls every 5 seconds while running.
                if (state == nWbRas.RasTest.State.Done || nWbRas.RasTest.CurrentStatus != nWbRas.RasTest.Status.OK)
                    return string.Empty;

                return new cHtmlMetaRefresh("5").ToHtmlString();
            }
        }

        private static string Body
        {
            get
            {
                cHtmlTable table = new cHtmlTable(string.Empty, "standard-table test-table");
                cHtmlTableRow row = new cHtmlTableRow();
                row.Add(new cHtmlTableHeadData("thcol0", "2").Add(new cHtmlText(cLanguage.t("wb_modem_test.test_modem"))));
                table.Thead.Add(row);

                // Cast to int so AddRow can compare it with each row's stage number.
                int state = (int)nWbRas.RasTest.CurrentState;
                nWbRas.RasTest.Status status = nWbRas.RasTest.CurrentStatus;

                // Stages are numbered 0 to 4. With current state 2, rows 0 and 1 read passed, row
                // 2 shows the login in progress, and rows 3 and 4 keep "---".
                AddRow(table, "wb_modem_test.init", 0, state);
                AddRow(table, "wb_modem_test.dial", 1, state);
                AddRow(table, "wb_modem_test.login", 2, state);
                AddRow(table, "wb_modem_test.connected", 3, state);
                AddRow(table, "wb_modem_test.sync_portal_time", 4, state);

                string s;

                // A failure is reported only while IsTesting is set; the detail line uses a
                // translation key built from the status name.
                if (IsTesting && status != nWbRas.RasTest.Status.OK)
                    s = string.Format("<p class=\"test-text test-failed\">{0}<br>{1}</p>", 
                        cLanguage.t("wb_modem_test.status.failed"),
                        cLanguage.t("wb_modem_test." + status.ToString()));
                else if (state == (int)nWbRas.RasTest.State.Done)
                    s = string.Format("<p class=\"test-text test-passed\">{0}</p>", cLanguage.t("wb_modem_test.status.passed"));
                else
                    s= string.Format("<p class=\"test-text test-status\">{0}</p>", cLanguage.t("wb_modem_test.status.running"));

                return table.ToHtmlString() + s + Modem.ButtonBack;
            }
        }

        /// <summary>
        /// Earlier stages than the current state show passed and later ones "---". The current
        /// stage shows failed when the status left OK. Otherwise it shows dialing with the ISP
        /// phone number for stage 1, authenticating with the ISP user name for stage 2, or running.
        /// </summary>
        private static void AddRow(cHtmlTable table, string key, int ownState, int currentState)
        {
            cHtmlTableRow row = new cHtmlTableRow();
            row.Class = table.NextRowCssClass;
            row.Add(new cHtmlTableData("td0").Add(new cHtmlText(string.Format("{0}:", cLanguage.t(key)))));
            string s = "---";

            if (currentState == ownState)
            {
                if (nWbRas.RasTest.CurrentStatus == nWbRas.RasTest.Status.OK)
                    switch (ownState)
                    {
                        case 1: s = string.Format(cLanguage.t("wb_modem_test.dialing"), nWebExchange.cWebExchange.PortalIspPhoneNumber);
                            break;

                        case 2: s = string.Format(cLanguage.t("wb_modem_test.authenticate"), nWebExchange.cWebExchange.PortalIspUserName);
                            break;

                        default: s = cLanguage.t("wb_modem_test.running");
                            break;
                    }
                else
                    s = cLanguage.t("wb_modem_test.failed");
            }
            else if (currentState > ownState)
                s = cLanguage.t("wb_modem_test.passed");

            row.Add(new cHtmlTableData("td1").Add(new cHtmlText(s)));

            table.Tbody.Add(row);
        }

        private static void StartTest()
        {
            // Open RAS connections are aborted before the test starts, which is why ReplaceFields
            // warns first when the RAS manager is not idle.
            nWbRas.RasManager.AbortConnections();

            nWbRas.RasTest.Start();
        }

        /* replacing metatag fields */

        protected override void ReplaceFields(ref nWebBox.Webserver.CompactListener.HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            if (!_testing)
            {
                // After StartTest the code falls through, so the first progress body is rendered
                // on this same request.
                if (nWbRas.RasManager.Idle || _confirmed)
                    StartTest();
                else
                {
                    _metaTags["wb_modem_test.refresh"] = Refresh;

                    // Yes reloads this page, which then finds _confirmed set and starts the test;
                    // No returns to the modem page.
                    _metaTags["wb_modem_test.body"] = new cHtmlConfirmDialog(
                        "standard-table",
                        cLanguage.t("Warning"),
                        cLanguage.t("wb_modem.ModemUsedMessage"),
                        cLanguage.t("Yes"),
                        "wb_modem_test.htm",
                        cLanguage.t("No"),
                        "wb_modem.htm"
                    ).ToHtmlString();

                    _confirmed = true;

                    // Returning here leaves _testing false, so the next request runs through the
                    // start check again.
                    return;
                }
            }

            _metaTags["wb_modem_test.body"] = Body;

            _metaTags["wb_modem_test.refresh"] = Refresh;

            // Set only after a body has been rendered, so every later request of this page just
            // reports progress.
            _testing = true;
        }
    }
}
