/*
 * Renders a date as up to three HTML select boxes (day, month, year) whose options are marked
 * selected to match a stored date. The constructors capture the field name, date and month format,
 * and build a table of translated month names. Each private property builds one complete select
 * when read, using the date as it is at that moment. ToHtmlString joins the enabled boxes, so
 * setting Date before calling it changes which options are preselected.
 */
using System;
using System.Text;
using nWebBox.Webserver.Culture;
using nWebBox.Webserver.Html;

namespace nWebBox.Webserver
{
    /// <summary>
    /// Builds day, month and year select boxes named Name_Day, Name_Month and Name_Year,
    /// preselecting the given date.
    /// </summary>
    public class DatePicker
    {
        /// <summary>
        /// Affects only the month box: NUMERICAL shows 01 to 12, SHORT and LONG show translated
        /// names. Day and year are always numeric.
        /// </summary>
        public enum Formats { NUMERICAL, SHORT, LONG };

        /// <summary>
        /// Prefix for all three select names, so a picker named "Birth" posts Birth_Day,
        /// Birth_Month and Birth_Year.
        /// </summary>
        string   name = string.Empty;
        /// <summary>
        /// Read only when a box is rendered, never while the picker is being built.
        /// </summary>
        DateTime date;
        
        Formats format;
        /// <summary>
        /// All parts are shown by default; only the six-argument constructor changes these flags.
        /// </summary>
        bool    showYear = true;
        bool    showMonth = true;
        bool    showDay = true;

        /// <summary>
        /// Holds the translated abbreviated and full name of one month.
        /// </summary>
        struct MonthNames
        {
            public string ShortName;
            public string LongName;
            
            public MonthNames(string ShortName, string LongName)
            {
                this.ShortName = ShortName;
                this.LongName = LongName;
            }
        };

        MonthNames[] monthNames;

        /// <summary>
        /// Leaves all three show flags at true.
        /// </summary>
        public DatePicker(string Name, DateTime Date, Formats Format)
        {
            name = Name;
            date = Date;
            format = Format;
            
            // Names are looked up once per picker in the current language; the array index is
            // month number minus one.
            monthNames = new MonthNames[12];
            monthNames[0] = new MonthNames(cLanguage.t("common.months.Jan"), cLanguage.t("common.months.January"));
            monthNames[1] = new MonthNames(cLanguage.t("common.months.Feb"), cLanguage.t("common.months.February"));
            monthNames[2] = new MonthNames(cLanguage.t("common.months.Mar"), cLanguage.t("common.months.March"));
            monthNames[3] = new MonthNames(cLanguage.t("common.months.Apr"), cLanguage.t("common.months.April"));
            monthNames[4] = new MonthNames(cLanguage.t("common.months.May"), cLanguage.t("common.months.May"));
            monthNames[5] = new MonthNames(cLanguage.t("common.months.Jun"), cLanguage.t("common.months.June"));
            monthNames[6] = new MonthNames(cLanguage.t("common.months.Jul"), cLanguage.t("common.months.July"));
            monthNames[7] = new MonthNames(cLanguage.t("common.months.Aug"), cLanguage.t("common.months.August"));
            monthNames[8] = new MonthNames(cLanguage.t("common.months.Sep"), cLanguage.t("common.months.September"));
            monthNames[9] = new MonthNames(cLanguage.t("common.months.Oct"), cLanguage.t("common.months.October"));
            monthNames[10] = new MonthNames(cLanguage.t("common.months.Nov"), cLanguage.t("common.months.November"));
            monthNames[11] = new MonthNames(cLanguage.t("common.months.Dec"), cLanguage.t("common.months.December"));
        }

        /// <summary>
        /// Lets callers hide parts, for example only month and year.
        /// </summary>
        public DatePicker(string Name, DateTime Date, Formats Format, bool ShowYear, bool ShowMonth, bool ShowDay) : this(Name, Date, Format)
        {
            // The chained constructor has already stored the name, date and format and built the
            // month names before these flags are set.
            showYear = ShowYear;
            showMonth = ShowMonth;
            showDay = ShowDay;
        }

        /// <summary>
        /// Write-only. A new value takes effect at the next ToHtmlString call, because each box
        /// reads the date when it is rendered.
        /// </summary>
        public DateTime Date
        {
            set { date = value; }
        }

        private string dateDay
        {
            get
            {
                cHtmlSelect dateSel = new cHtmlSelect(string.Format("{0}_Day", name), "1");
                dateSel.Title = cLanguage.t("wb_system_datetime.Day");

                // A single option object is reused for every entry. Each pass overwrites Text,
                // Value and selected before rendering it to a string, so the previous entry's
                // selection does not carry over.
                cHtmlOption option = new cHtmlOption();
                
                // Always offers 31 days whatever the month, so the form can submit a day the month
                // lacks.
                for (int i = 1; i <= 31; i++)
                {
                    option.Text = i.ToString("00");
                    option.Value = i.ToString("00");
                    // Values are zero-padded two digits, so comparison uses the same padding, e.g.
                    // day 5 matches 05.
                    option.selected = option.IsSelected(date.Day.ToString("00"), option.Value);
                    dateSel.AddOption(option.ToHtmlString());
                }
                return dateSel.ToHtmlString();
            }
        }

        private string dateMonth
        {
            get
            {
                // Built the same way as the day box, with the title looked up under a different
                // translation key.
                cHtmlSelect dateSel = new cHtmlSelect(string.Format("{0}_Month", name), "1");
                dateSel.Title = cLanguage.t("wb_datetime.Month");
                cHtmlOption option = new cHtmlOption();
                
                // Numerical values run 01 to 12, matching DateTime.Month.
                if (format == Formats.NUMERICAL)
                {
                    int i;

                    for(i = 1; i <= 12; i++)
                    {
                        option.Text = i.ToString("00");
                        option.Value = i.ToString("00"); 
                        option.selected = option.IsSelected(date.Month.ToString("00"), option.Value);                       
                        dateSel.AddOption(option.ToHtmlString());                        
                    }
                }
                else
                {
                    int i;

                    for (i = 0; i < 12; i++)
                    {
                        // Only SHORT uses the abbreviated name. Any other non-numerical format
                        // falls through to the full name.
                        if (format == Formats.SHORT)
                            option.Text = monthNames[i].ShortName;
                        else
                            option.Text = monthNames[i].LongName;
                        // Named months use values 01 to 12, matching DateTime.Month and the
                        // numerical format.
                        option.Value = (i + 1).ToString("00");
                        // For example, a date in March gives "03", which matches the option at
                        // index 2, so the name from monthNames[2] is shown as selected.
                        option.selected = option.IsSelected(date.Month.ToString("00"), option.Value);                        
                        dateSel.AddOption(option.ToHtmlString());                        
                    }
                }
                return dateSel.ToHtmlString();
            }
        }

        private string dateYear
        {
            get
            {
                // Unlike day and month, year values are unpadded four-digit strings, compared
                // against date.Year.ToString(). For example, 2010 matches "2010".
                cHtmlSelect dateSel = new cHtmlSelect(string.Format("{0}_Year", name), "1");
                dateSel.Title = cLanguage.t("wb_datetime.Year");
                cHtmlOption option = new cHtmlOption();
                
                int year;

                // Only years 2003 to 2039 are offered; a date outside that range leaves no option
                // preselected.
                for (year = 2003; year <= 2039; year++)
                {
                    option.Text = year.ToString();
                    option.Value = year.ToString();
                    option.selected = option.IsSelected(date.Year.ToString(), option.Value);
                    dateSel.AddOption(option.ToHtmlString());
                }

                return dateSel.ToHtmlString();
            }
        }

        /// <summary>
        /// Appends the enabled boxes back to back with no separator between them. With all three
        /// flags false it returns an empty string.
        /// </summary>
        public string ToHtmlString()
        {
            StringBuilder newStr = new StringBuilder();
            // Output order is always day, month, year, independent of culture.
            if (showDay)
                newStr.Append(dateDay);
            if (showMonth)
                newStr.Append(dateMonth);
            if (showYear)
                newStr.Append(dateYear);

            return newStr.ToString();
        }
    }
}
