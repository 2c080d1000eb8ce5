#region fill EventLog  - eventlog.htm
using nWebBox.Webserver.CompactListener;
using nWebBox.Webserver.Session;
using nWebBox.Configuration;

using System;
using System.Text;

using nWebExchange;

using nWebBox.Webserver.Culture;
using System.Collections;
using System.Collections.Generic;

namespace nWebBox.Webserver.Html.Pages
{
    /// <summary>
    /// The page position and loaded list are static, so all requests and sessions share them.
    /// </summary>
    public class EventLog : WebPage
    {

        private static List<string> _eventList;

        static Int32 currentPage = 1;
        static EventLog()
        {
            EventLog.CurrentPage = 1;
        }

        private static string Form
        {
            get
            {
                cHtmlFormOpener frm = new cHtmlFormOpener();
                frm.Method = "post";
                frm.Action = "wb_eventlog.htm";
                return frm.ToHtmlString();
            }
        }
        private static string NaviTable
        {
            get
            {
                // The keywords move relative to the shared page. Any other non-null value must be
                // numeric, or Int32.Parse throws.
                switch (cSession.RequestedEventPage)
                {
                    case "first": CurrentPage = 1; break;
                    // next stops at PageCount and prev stops at 1. "last" with a PageCount of 0
                    // sets page 0.
                    case "next": if (CurrentPage < nWebExchange.EventLog.PageCount) CurrentPage++; break;
                    case "prev": if (CurrentPage > 1) CurrentPage--; break;
                    case "last": CurrentPage = nWebExchange.EventLog.PageCount; break;
                    default:
                        if (cSession.RequestedEventPage != null) CurrentPage = Int32.Parse(cSession.RequestedEventPage);
                        else CurrentPage = 1;
                        break;
                }

                // The list for MessageTable is loaded here, so NaviTable must be evaluated before
                // MessageTable.
                _eventList = nWebExchange.EventLog.GetPage(CurrentPage);

                cHtmlTable table = new cHtmlTable(string.Empty, "navitable");
                cHtmlTableRow row = new cHtmlTableRow();

                row.Add(new cHtmlTableData("td00").Add(new cHtmlText(Format.DateTimeToString(DateTime.Now))));
                row.Add(new cHtmlTableData("tdcol1").Add(new cHtmlText(EventLog.PageNumbers)));
                row.Add(new cHtmlTableData("tdcol2").Add(new cHtmlText(EventLog.NaviBar)));

                table.Tbody.Add(row);
                // Reset after use so that a later request without a Page value shows page 1 rather
                // than repeating a step.
                cSession.RequestedEventPage = "1";
                return table.ToHtmlString();
            }
        }
        private static string NaviBar
        {
            get
            {
                string icoFirst = new cHtmlImage("image\\first.gif", "0", cLanguage.t("wb_eventlog.NaviTable.Tooltip.First")).ToHtmlString();
                string icoLast = new cHtmlImage("image\\last.gif", "0", cLanguage.t("wb_eventlog.NaviTable.Tooltip.Last")).ToHtmlString();
                string icoNext = new cHtmlImage("image\\next.gif", "0", cLanguage.t("wb_eventlog.NaviTable.Tooltip.Next")).ToHtmlString();
                string icoPrev = new cHtmlImage("image\\prev.gif", "0", cLanguage.t("wb_eventlog.NaviTable.Tooltip.Prev")).ToHtmlString();

                string first = new cHtmlLink(string.Empty, "wb_eventlog.htm?Page=first", string.Empty, icoFirst).ToHtmlString();
                string last = new cHtmlLink(string.Empty, "wb_eventlog.htm?Page=last", string.Empty, icoLast).ToHtmlString();
                string next = new cHtmlLink(string.Empty, "wb_eventlog.htm?Page=next", string.Empty, icoNext).ToHtmlString();
                string prev = new cHtmlLink(string.Empty, "wb_eventlog.htm?Page=prev", string.Empty, icoPrev).ToHtmlString();

                return (first + prev + next + last);
            }
        }
        private static string PageNumbers
        {
            get
            {
                StringBuilder sb = new StringBuilder(128);
                sb.Append(cLanguage.t("wb_eventlog.NaviTable.Pages")  + ":&nbsp;&nbsp;");
                // One entry per page from 1 to PageCount. The current page is bold and not a link.
                for (Int32 i = 1; i <= nWebExchange.EventLog.PageCount; i++)
                {
                    if (i == CurrentPage)
                        sb.Append(new cHtmlTag("b", i.ToString()).ToHtmlString());
                    else
                       sb.Append( new cHtmlLink(string.Empty, "wb_eventlog.htm?Page=" + i.ToString(), string.Empty, i.ToString()).ToHtmlString());
                    sb.Append("&nbsp;");
                    sb.Append("&nbsp;");
                }
                return sb.ToString();
            }
        }

        private static Int32 CurrentPage
        {
            get { return currentPage; }
            set { currentPage = value; }
        }

        private static string MessageTable
        {
            get
            {
                string[] row;
                string line;



                cHtmlTable table = new cHtmlTable();
                table.Class = "standard-table";

                cHtmlTableRow trow = new cHtmlTableRow();

                trow.Clear();
                trow.Add(new cHtmlTableHeadData("thcol0").Add(new cHtmlText(cLanguage.t("wb_eventlog.Table.Caption.Time"))));
                trow.Add(new cHtmlTableHeadData("thcol1").Add(new cHtmlText(cLanguage.t("wb_eventlog.Table.Caption.Type"))));
                trow.Add(new cHtmlTableHeadData("thcol2").Add(new cHtmlText(cLanguage.t("wb_eventlog.Table.Caption.Source"))));
                trow.Add(new cHtmlTableHeadData("thcol3").Add(new cHtmlText(cLanguage.t("wb_eventlog.Table.Caption.Category"))));
                trow.Add(new cHtmlTableHeadData("thcol4").Add(new cHtmlText(cLanguage.t("wb_eventlog.Table.Caption.Message"))));
                table.Thead.Add(trow);


                for (int i = 0; i < _eventList.Count; i++)
                {
                    Int32 samestring = 0;
                    line = _eventList[i];
                    // Each event line has five '|' separated fields: time, type, source, category
                    // and message.
                    row = line.Split('|');
                    trow.Clear();
                    trow.Class = table.NextRowCssClass;

                    try
                    {
                        // Exactly five cells are taken and extra fields are ignored. A line with
                        // fewer fields throws IndexOutOfRangeException and is handled in the
                        // catch.
                        for (Int32 j = 0; j < Int32.Parse("5"); j++)
                        {
                            trow.Add(new cHtmlTableData("tdcol" + (samestring++).ToString()).Add(new cHtmlText(row[j])));
                        }
                        table.Tbody.Add(trow);
                    }
                    catch (Exception e)
                    {
                        // Partial cells are dropped and an error row is shown instead. Only
                        // row.Length of the five error texts appear; for example, a 3-field line
                        // shows the time, "Internal Error" and "WebInterface". samestring is not
                        // reset, so cell class numbers continue after the failed ones.
                        trow.Clear();

                        ArrayList al = new ArrayList(Int32.Parse("5"));
                        al.Add(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                        al.Add("Internal Error");
                        al.Add("WebInterface");
                        al.Add(string.Empty);
                        al.Add(e.Message);

                        for (Int32 j = 0; j < row.Length; j++)
                        {
                            trow.Add(new cHtmlTableData("tdcol" + (samestring++).ToString()).Add(new cHtmlText((string)al[j])));
                        }
                        table.Tbody.Add(trow);
                    }
                }
                return table.ToHtmlString();
            }
        }

        private static string ButtonRefresh
        {
            get
            {
                cHtmlInput submit = new cHtmlInput("BRefresh", "submit");
                submit.Value = cLanguage.t("Buttons.Refresh");
                return submit.ToHtmlString();
            }
        }

        /// <summary>
        /// Order matters: NaviTable loads the event page that MessageTable renders.
        /// </summary>
        protected override void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            _metaTags["wb_eventlog.NaviTable"] = EventLog.NaviTable;
            _metaTags["wb_eventlog.MessageTable"] = EventLog.MessageTable;

            _metaTags["wb_eventlog.Form"] = Form;

            _metaTags["wb_eventlog.ButtonRefresh"] = EventLog.ButtonRefresh;
        }
    }
    #endregion



}
