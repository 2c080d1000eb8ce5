/*
 * Builds HTML markup strings for tables, table sections, rows and cells, select lists, inputs,
 * links and forms. Each element class renders itself through ToHtmlString. The containers (rows,
 * table sections, cells, select options and forms) store the rendered string of each child at the
 * moment it is added, not the child object. So a child can be cleared and reused right after Add,
 * and later changes to it do not show up. cHtmlTable drives the table path: addRow fills th or td
 * cells into a cHtmlTableRow and renders that row into the head, body or foot section. The table
 * then emits caption, thead, tfoot and tbody in that order. Attribute properties read and write
 * keys in the inherited Attributes collection. The form-control classes write their own opening
 * tags, passing each value through a local EncodeHtml.
 */
using System;
using System.Text;

namespace nWebBox.Webserver.Html
{
    /// <summary>
    /// Summary description for cHtmlTable.
    /// </summary>
    public class cHtmlTable : cHtmlElement
    {
        private const string Tag = "table";

        /// <summary>
        /// Zero-based column range of the current row's colspan, set by determineColspanBoundaries
        /// before each row is built; 0 and 0 mean no span. Being fields, they only describe the
        /// most recent addRow call.
        /// </summary>
        private int colspan_start_col;
        private int colspan_end_col;

        /// <summary>
        /// The caption and sections are created with the table, so Caption, Thead, Tfoot and Tbody
        /// never start out null; ToHtmlString emits a section only when it holds rows.
        /// </summary>
        private cHtmlCaption caption = new cHtmlCaption();
        private cHtmlTheadSection thead = new cHtmlTheadSection();
        private cHtmlTfootSection tfoot = new cHtmlTfootSection();
        private cHtmlTbodySection tbody = new cHtmlTbodySection();

        /// <summary>
        /// Striping state for body rows: while true, the next NextRowCssClass read returns oddrow.
        /// Clear does not reset it, so striping continues across a cleared table.
        /// </summary>
        private bool odd = true;

        public cHtmlTable()
        {
        }

        public cHtmlTable(string ID, string CssClass)
        {
            this.ID = ID;
            Class = CssClass;
        }

        /// <summary>
        /// Wraps the caption element's text; the table emits a caption only when this text is
        /// non-empty.
        /// </summary>
        public string Caption
        {
            get { return caption.Content; }
            set { caption.Content = value; }
        }

        /// <summary>
        /// Reading this property flips odd, so every read advances the stripe: the first read
        /// returns oddrow, the second evenrow, the third oddrow again. addRow reads it once per
        /// body row, so any extra read elsewhere shifts the pattern of later rows.
        /// </summary>
        public string NextRowCssClass
        {
            get
            {
                string retString = (odd) ? "oddrow" : "evenrow";
                odd = !odd;
                return retString;
            }
        }

        public cHtmlTheadSection Thead
        {
            get { return thead; }
        }

        public cHtmlTfootSection Tfoot
        {
            get { return tfoot; }
        }

        public cHtmlTbodySection Tbody
        {
            get { return tbody; }
        }

        #region Table attributes

        /// <summary>
        /// Each table attribute property maps to one lower-case key in Attributes; the getters use
        /// as string, so a value that is not a string reads as null.
        /// </summary>
        public string Align
        {
            get { return Attributes["align"] as string; }
            set { Attributes["align"] = value; }
        }

        public string BgColor
        {
            get { return Attributes["bgcolor"] as string; }
            set { Attributes["bgcolor"] = value; }
        }

        public string Border
        {
            get { return Attributes["border"] as string; }
            set { Attributes["border"] = value; }
        }

        public string BorderColor
        {
            get { return Attributes["bordercolor"] as string; }
            set { Attributes["bordercolor"] = value; }
        }

        public string CellPadding
        {
            get { return Attributes["cellpadding"] as string; }
            set { Attributes["cellpadding"] = value; }
        }

        public string CellSpacing
        {
            get { return Attributes["cellspacing"] as string; }
            set { Attributes["cellspacing"] = value; }
        }

        public string Height
        {
            get { return Attributes["height"] as string; }
            set { Attributes["height"] = value; }
        }

        public string Width
        {
            get { return Attributes["width"] as string; }
            set { Attributes["width"] = value; }
        }

        #endregion // end table attributes

        // Thead
        public void AddHeadRow(int NumColumns, string ColspanDirective, params string[] Cells)
        {
            // NumColumns fixes how many cells are built, whatever the length of Cells.
            // ColspanDirective is parsed by determineColspanBoundaries: "" means no span, "1-3"
            // merges columns 1 to 3, and "2-" merges from column 2 to the last.
            addRow(TableArea.HEAD, NumColumns, ColspanDirective, Cells);
        }

        // Tbody
        public void AddBodyRow(int NumColumns, string ColspanDirective, params string[] Cells)
        {
            // Body rows also receive the next stripe class from NextRowCssClass.
            addRow(TableArea.BODY, NumColumns, ColspanDirective, Cells);
        }

        // Tfoot
        public void AddFootRow(int NumColumns, string ColspanDirective, params string[] Cells)
        {
            // Foot rows use td cells like body rows but get no stripe class.
            addRow(TableArea.FOOT, NumColumns, ColspanDirective, Cells);
        }

        /// <summary>
        /// Builds one row of NumColumns cells by reusing a single cell object. Each pass sets the
        /// cell's ID, class and optional colspan, adds its text, appends its rendered string to the
        /// row unless a span swallows the column, and then clears it. The reuse works because
        /// cHtmlTableRow.Add stores the cell's rendered string rather than the object. The finished
        /// row is rendered into the section chosen by ta.
        /// </summary>
        private void addRow(TableArea ta, int NumColumns, string ColspanDirective, params string[] Cells)
        {
            cHtmlElement data;
            cHtmlTableRow row = new cHtmlTableRow();
            // Zero-based index the new row will have within its section, read before the row is
            // added, and used only in cell IDs.
            int tr_number = 0;
            string class_id = string.Empty;
            string area_id = string.Empty;

            // Must run before the loop, which reads the two colspan fields it sets. A null
            // directive throws here when Split is called on it, and a non-numeric column number
            // throws FormatException from Int32.Parse.
            determineColspanBoundaries(NumColumns, ColspanDirective);

            switch (ta)
            {
                case TableArea.HEAD:
                    tr_number = Thead.NumRows;
                    data = new cHtmlTableHeadData();
                    class_id = cHtmlTableHeadData.Tag;
                    area_id = "thead";
                    break;
                case TableArea.BODY:
                    tr_number = Tbody.NumRows;
                    data = new cHtmlTableData();
                    class_id = cHtmlTableData.Tag;
                    area_id = "tbody";
                    break;
                case TableArea.FOOT:
                    tr_number = Tfoot.NumRows;
                    data = new cHtmlTableData();
                    class_id = cHtmlTableData.Tag;
                    area_id = "tfoot";
                    break;
                // Any other TableArea value builds td cells with an empty area part in their IDs,
                // and the second switch then adds the row to no section.
                default:
                    tr_number = Tbody.NumRows;
                    data = new cHtmlTableData();
                    class_id = cHtmlTableData.Tag;
                    break;
            }

            row.Clear();

            for (int j = 0; j < NumColumns; j++)
            {
                // For a table whose ID is grid, the third cell of the first body row gets
                // grid_tbody_r0c2 before cHtml.EscapeID is applied; the head and foot use thead
                // and tfoot in that slot.
                data.ID = cHtml.EscapeID(string.Format("{0}_{1}_r{2}c{3}", ID, area_id, tr_number, j));

                // The class is the cell tag plus the column index, such as td2 or th0, so each
                // column can be styled separately.
                data.Class = string.Format("{0}{1}", class_id, j.ToString());

                // Only the first column of a span gets a colspan, equal to the number of columns
                // covered: start 1 and end 3 give 3. A one-column directive such as "2" leaves end
                // equal to start, so no colspan is set.
                if (j == colspan_start_col)
                    if (colspan_end_col != 0 && colspan_end_col > colspan_start_col)
                        data.ColSpan = ((colspan_end_col - colspan_start_col) + 1).ToString();

                // Columns past the end of Cells are still emitted, just with no text, so a short
                // Cells array pads the row with empty cells.
                if (j < Cells.Length)
                    data.Add(new cHtmlText(Cells[j]));

                // Columns inside the span after its first one are dropped. With "1-3" and five
                // columns, cells 0, 1 and 4 are appended and 2 and 3 are skipped, so the texts
                // given for columns 2 and 3 do not appear. With no directive, start and end are
                // both 0 and every column passes.
                if ((j <= colspan_start_col) || (j > colspan_end_col))
                    row.Add(data);

                // Empties the reused cell's content before the next column; the row already holds
                // the rendered copy.
                data.Clear();
            }

            switch (ta)
            {
                case TableArea.HEAD:
                    Thead.Add(row);
                    break;
                case TableArea.BODY:
                    // Only body rows get a stripe class; this read flips the odd flag.
                    row.Class = NextRowCssClass;
                    Tbody.Add(row);
                    break;
                case TableArea.FOOT:
                    Tfoot.Add(row);
                    break;
                default:
                    // Nothing to do
                    break;
            }
        }

        /// <summary>
        /// Parses a directive of the form start, start- or start-end into zero-based column bounds.
        /// With NumColumns 5, "2" gives 2 and 2, "2-" gives 2 and 4, and "1-3" gives 1 and 3. An
        /// empty directive, one beginning with '-', and one containing more than one '-' all give 0
        /// and 0.
        /// </summary>
        private void determineColspanBoundaries(int NumColumns, string Directive)
        {
            if (Directive == "")
            {
                colspan_start_col = 0;
                colspan_end_col = 0;
                return;
            }

            string[] pair = Directive.Split('-');
            if (pair[0] == "")
            {
                colspan_start_col = 0; ;
                colspan_end_col = 0;
                return;
            }


            switch (pair.Length)
            {
                case 1:
                    colspan_start_col = Int32.Parse(pair[0]);
                    colspan_end_col = colspan_start_col;
                    break;
                case 2:
                    colspan_start_col = Int32.Parse(pair[0]);
                    colspan_end_col = NumColumns - 1;
                    break;
                default:
                    colspan_start_col = 0;
                    colspan_end_col = 0;
                    break;
            }
            // Second pass for the two-part form: an end given in the text overrides the NumColumns
            // - 1 set above, while an empty end, as in "2-", keeps that default.
            if (pair.Length == 2)
            {
                if (pair[0] != string.Empty)
                    colspan_start_col = Int32.Parse(pair[0]);

                if (pair[1] != string.Empty)
                    colspan_end_col = Int32.Parse(pair[1]);
            }
        }

        /// <summary>
        /// Appends the sections to the inherited content builder in caption, thead, tfoot, tbody
        /// order, then wraps them in the table tag through BuildHtmlString. Empty sections are
        /// skipped entirely, so the placeholder row of an empty tbody never appears from here.
        /// </summary>
        public override string ToHtmlString()
        {
            if (caption.Content.Length > 0)
                sbContentBuilder.Append(caption.ToHtmlString());

            if (!thead.IsEmpty)
                sbContentBuilder.Append(thead.ToHtmlString());

            if (!tfoot.IsEmpty)
                sbContentBuilder.Append(tfoot.ToHtmlString());

            if (!tbody.IsEmpty)
                sbContentBuilder.Append(tbody.ToHtmlString());

            return (BuildHtmlString(Tag));
        }

        /// <summary>
        /// Clears the inherited state and the rows of the three sections; the caption text and the
        /// stripe flag are left untouched.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            thead.Clear();
            tfoot.Clear();
            tbody.Clear();
        }
    }

    /// <summary>
    /// Summary description for cHtmlCaption.
    /// </summary>
    public class cHtmlCaption : cHtmlElement
    {
        private const string Tag = "caption";

        /// <summary>
        /// Starts as an empty string; cHtmlTable reads its Length directly when rendering, so it
        /// must not be set to null before then.
        /// </summary>
        private string content = string.Empty;

        public cHtmlCaption()
        {
        }

        public cHtmlCaption(string Content)
        {
            content = Content;
        }

        public string Align
        {
            get { return Attributes["align"] as string; }
            set { Attributes["align"] = value; }
        }

        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        public override string ToHtmlString()
        {
            return (BuildHtmlString(Tag, content));
        }
    }

    /// <summary>
    /// Summary description for cHtmlTheadSection.
    /// </summary>
    public class cHtmlTheadSection : cHtmlElement
    {
        public const string Tag = "thead";

        /// <summary>
        /// Holds rendered tr strings, not row objects, so NumRows counts the rows added and a row
        /// object can be reused after Add.
        /// </summary>
        private System.Collections.ArrayList rows = new System.Collections.ArrayList(2);

        #region Thead constructors

        public cHtmlTheadSection()
        {
        }

        /// <summary>
        /// Uses Attributes.Add for both keys at construction; later changes go through the Align
        /// and Valign properties.
        /// </summary>
        public cHtmlTheadSection(string Align, string Valign)
        {
            Attributes.Add("align", Align);
            Attributes.Add("valign", Valign);
        }

        #endregion // end Thead constructors

        #region Thead attributes

        public string Align
        {
            get { return Attributes["align"] as string; }
            set { Attributes["align"] = value; }
        }

        public string Valign
        {
            get { return Attributes["valign"] as string; }
            set { Attributes["valign"] = value; }
        }

        public bool IsEmpty
        {
            get { return (rows.Count == 0); }
        }

        public int NumRows
        {
            get { return rows.Count; }
        }
        #endregion // end Thead attributes

        /// <summary>
        /// Renders the row at once and keeps only the string. Unlike the tbody section, this is a
        /// separate method taking a cHtmlTableRow rather than an override of the general Add.
        /// </summary>
        public void Add(cHtmlTableRow tr)
        {
            rows.Add(tr.ToHtmlString());
        }

        /// <summary>
        /// Appends the stored rows to the inherited builder and wraps them in thead; with no rows,
        /// nothing is appended before BuildHtmlString.
        /// </summary>
        public override string ToHtmlString()
        {
            foreach (string row in rows)
                sbContentBuilder.Append(row);

            return BuildHtmlString(Tag);
        }

        /// <summary>
        /// Clears both the inherited state and the stored rows, so IsEmpty becomes true and NumRows
        /// returns to 0.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            rows.Clear();
        }

    }

    /// <summary>
    /// Summary description for cHtmlTfootSection.
    /// </summary>
    public class cHtmlTfootSection : cHtmlElement
    {
        public const string Tag = "tfoot";

        /// <summary>
        /// Rendered tr strings, in the order they were added.
        /// </summary>
        private System.Collections.ArrayList rows = new System.Collections.ArrayList(2);

        #region Tfoot constructors

        public cHtmlTfootSection()
        {
        }

        public cHtmlTfootSection(string Align, string Valign)
        {
            Attributes.Add("align", Align);
            Attributes.Add("valign", Valign);
        }

        #endregion // end Tfoot constructors

        #region Tfoot attributes

        public string Align
        {
            get { return Attributes["align"] as string; }
            set { Attributes["align"] = value; }
        }

        public string Valign
        {
            get { return Attributes["valign"] as string; }
            set { Attributes["valign"] = value; }
        }

        public bool IsEmpty
        {
            get { return (rows.Count == 0); }
        }

        public int NumRows
        {
            get { return rows.Count; }
        }

        #endregion // end Tfoot attributes

        /// <summary>
        /// Renders the row immediately and keeps only the string, so the row object can be cleared
        /// and reused afterwards.
        /// </summary>
        public void Add(cHtmlTableRow tr)
        {
            rows.Add(tr.ToHtmlString());
        }

        /// <summary>
        /// With no rows, nothing is appended before the tfoot tag is built.
        /// </summary>
        public override string ToHtmlString()
        {
            foreach (string row in rows)
                sbContentBuilder.Append(row);

            return BuildHtmlString(Tag);
        }

        public override void Clear()
        {
            base.Clear();
            rows.Clear();
        }

    }

    /// <summary>
    /// Summary description for cHtmlTbodySection.
    /// </summary>
    public class cHtmlTbodySection : cHtmlElement
    {
        public const string Tag = "tbody";

        /// <summary>
        /// Rendered strings of whatever elements were added, in order; NumRows counts them.
        /// </summary>
        private System.Collections.ArrayList rows = new System.Collections.ArrayList(2);

        #region Tbody constructors

        public cHtmlTbodySection()
        {
        }

        public cHtmlTbodySection(string Align, string Valign)
        {
            Attributes.Add("align", Align);
            Attributes.Add("valign", Valign);
        }

        #endregion // end Tbody constructors

        #region Tbody attributes

        public string Align
        {
            get { return Attributes["align"] as string; }
            set { Attributes["align"] = value; }
        }

        public string Valign
        {
            get { return Attributes["valign"] as string; }
            set { Attributes["valign"] = value; }
        }

        public bool IsEmpty
        {
            get { return (rows.Count == 0); }
        }

        public int NumRows
        {
            get { return rows.Count; }
        }

        #endregion // end Tbody attributes

        /// <summary>
        /// Overrides the general Add, so any element, not only a row, is accepted. It is rendered
        /// at once, and returning this allows chained calls.
        /// </summary>
        public override cHtmlElement Add(cHtmlElement element)
        {
            rows.Add(element.ToHtmlString());
            return this;
        }

        public override string ToHtmlString()
        {
            if (rows.Count > 0)
            {
                foreach (string row in rows)
                    sbContentBuilder.Append(row);
            }
            else
            {
                // With no rows, emits one placeholder row, which in turn renders a single empty
                // td, so a tbody rendered on its own is never left empty.
                sbContentBuilder.Append(new cHtmlTableRow().ToHtmlString());
            }

            return BuildHtmlString(Tag);
        }

        public override void Clear()
        {
            base.Clear();
            rows.Clear();
        }

    }

    /// <summary>
    /// Summary description for cHtmlTableHeadData.
    /// </summary>
    public class cHtmlTableHeadData : cHtmlElement
    {
        /// <summary>
        /// Public and read by cHtmlTable.addRow as the prefix of each header cell's class, giving
        /// th0, th1 and so on.
        /// </summary>
        public static readonly string Tag = "th";

        /// <summary>
        /// Rendered child strings, appended in order when the cell is rendered.
        /// </summary>
        private System.Collections.ArrayList content = new System.Collections.ArrayList(2);

        #region tablehead constructors

        public cHtmlTableHeadData()
        {
        }

        public cHtmlTableHeadData(string CssClass, string ColSpan)
        {
            Attributes.Add("class", CssClass);
            Attributes.Add("colspan", ColSpan);
        }

        public cHtmlTableHeadData(string CssClass)
        {
            Attributes.Add("class", CssClass);
        }

        /// <summary>
        /// The argument order here is width, colspan, style, unlike the other constructors.
        /// </summary>
        public cHtmlTableHeadData(string width, string colspan, string style)
        {
            Attributes.Add("colspan", colspan);
            Attributes.Add("width", width);
            Attributes.Add("style", style);
        }

        public cHtmlTableHeadData(string align, string valign, string height, string width, string colspan, string bgcolor)
        {
            Attributes.Add("align", align);
            Attributes.Add("bgcolor", bgcolor);
            Attributes.Add("colspan", colspan);
            Attributes.Add("height", height);
            Attributes.Add("valign", valign);
            Attributes.Add("width", width);
        }

        #endregion // end tablehead constructors

        #region tablehead attributes

        public string Align
        {
            get { return Attributes["align"] as string; }
            set { Attributes["align"] = value; }
        }

        public string BgColor
        {
            get { return Attributes["bgcolor"] as string; }
            set { Attributes["bgcolor"] = value; }
        }

        /// <summary>
        /// Overrides the base ColSpan so the value lives in Attributes under colspan; addRow sets
        /// it through this property on the first cell of a span.
        /// </summary>
        public override string ColSpan
        {
            get { return Attributes["colspan"] as string; }
            set { Attributes["colspan"] = value; }
        }

        public string Height
        {
            get { return Attributes["height"] as string; }
            set { Attributes["height"] = value; }
        }

        public string NoWrap
        {
            get { return Attributes["nowrap"] as string; }
            set { Attributes["nowrap"] = value; }
        }

        public string NoSpan
        {
            get { return Attributes["nospan"] as string; }
            set { Attributes["nospan"] = value; }
        }

        public string Valign
        {
            get { return Attributes["valign"] as string; }
            set { Attributes["valign"] = value; }
        }

        public string Width
        {
            get { return Attributes["width"] as string; }
            set { Attributes["width"] = value; }
        }

        #endregion // end tablehead attributes

        /// <summary>
        /// Stores the child's rendered string; addRow adds one cHtmlText per cell through this.
        /// </summary>
        public override cHtmlElement Add(cHtmlElement element)
        {
            content.Add(element.ToHtmlString());
            return this;
        }

        public override string ToHtmlString()
        {
            foreach (string data in content)
                sbContentBuilder.Append(data);

            return BuildHtmlString(Tag);
        }

        public override void Clear()
        {
            base.Clear();
            content.Clear();
        }
    }

    /// <summary>
    /// Summary description for cHtmlTableRow.
    /// </summary>
    public class cHtmlTableRow : cHtmlElement
    {
        private const string Tag = "tr";

        /// <summary>
        /// Rendered cell strings. NumColumns counts these, so a span that skips columns makes it
        /// smaller than the count passed to addRow: "1-3" with five columns leaves 3.
        /// </summary>
        private System.Collections.ArrayList data = new System.Collections.ArrayList(5);

        public cHtmlTableRow()
        {
        }

        public cHtmlTableRow(string CssClass)
        {
            Attributes.Add("class", CssClass);
        }

        public int NumColumns
        {
            get { return data.Count; }
        }

        /// <summary>
        /// Renders the cell immediately; this is what lets addRow clear and reuse one cell object
        /// for every column.
        /// </summary>
        public override cHtmlElement Add(cHtmlElement element)
        {
            data.Add(element.ToHtmlString());
            return this;
        }

        public override string ToHtmlString()
        {
            if (data.Count > 0)
            {
                foreach (string datum in data)
                    sbContentBuilder.Append(datum);
            }
            else
            {
                // A row with no cells still emits one empty td.
                sbContentBuilder.Append(new cHtmlTableData().ToHtmlString());
            }

            return BuildHtmlString(Tag);
        }

        public override void Clear()
        {
            base.Clear();
            data.Clear();
        }
    }

    /// <summary>
    /// Summary description for cHtmlTableData.
    /// </summary>
    public class cHtmlTableData : cHtmlElement
    {
        /// <summary>
        /// Read by addRow as the class prefix for body and foot cells, giving td0, td1 and so on.
        /// </summary>
        public static readonly string Tag = "td";

        private System.Collections.ArrayList content = new System.Collections.ArrayList(5);

        #region tabledata constructors

        public cHtmlTableData()
        {
        }

        public cHtmlTableData(string CssClass)
        {
            Attributes.Add("class", CssClass);
        }

        public cHtmlTableData(string CssClass, string Colspan)
        {
            Attributes.Add("class", CssClass);
            Attributes.Add("colspan", Colspan);
        }

        /// <summary>
        /// The ID goes through the ID property rather than into Attributes.
        /// </summary>
        public cHtmlTableData(string CssClass, string ColSpan, string ID)
        {
            Attributes.Add("class", CssClass);
            Attributes.Add("colspan", ColSpan);
            this.ID = ID;
        }

        public cHtmlTableData(string align, string valign, string height, string width, string colspan, string bgcolor)
        {
            Attributes.Add("align", align);
            Attributes.Add("bgcolor", bgcolor);
            Attributes.Add("colspan", colspan);
            Attributes.Add("height", height);
            Attributes.Add("valign", valign);
            Attributes.Add("width", width);
        }

        #endregion // end tabledata constructors

        #region tabledata attributes

        public string Align
        {
            get { return Attributes["align"] as string; }
            set { Attributes["align"] = value; }
        }

        public string BgColor
        {
            get { return Attributes["bgcolor"] as string; }
            set { Attributes["bgcolor"] = value; }
        }

        /// <summary>
        /// Overrides the base ColSpan so addRow's span value is stored under the colspan key.
        /// </summary>
        public override string ColSpan
        {
            get { return Attributes["colspan"] as string; }
            set { Attributes["colspan"] = value; }
        }

        public string Height
        {
            get { return Attributes["height"] as string; }
            set { Attributes["height"] = value; }
        }

        public string NoWrap
        {
            get { return Attributes["nowrap"] as string; }
            set { Attributes["nowrap"] = value; }
        }

        public string NoSpan
        {
            get { return Attributes["nospan"] as string; }
            set { Attributes["nospan"] = value; }
        }

        public string RunAt
        {
            get { return Attributes["runat"] as string; }
            set { Attributes["runat"] = value; }
        }

        public string Valign
        {
            get { return Attributes["valign"] as string; }
            set { Attributes["valign"] = value; }
        }

        public string Width
        {
            get { return Attributes["width"] as string; }
            set { Attributes["width"] = value; }
        }

        #endregion // end tabledata attributes

        /// <summary>
        /// Keeps the child's rendered string, so later changes to the child do not reach this cell.
        /// </summary>
        public override cHtmlElement Add(cHtmlElement element)
        {
            content.Add(element.ToHtmlString());
            return this;
        }

        /// <summary>
        /// Appends the stored children in order, then wraps them in the td tag through
        /// BuildHtmlString.
        /// </summary>
        public override string ToHtmlString()
        {
            foreach (string data in content)
                sbContentBuilder.Append(data);

            return BuildHtmlString(Tag);
        }

        public override void Clear()
        {
            base.Clear();
            content.Clear();
        }
    }

    /// <summary>
    /// Summary description for cHtmlSelect.
    /// </summary>
    public class cHtmlSelect : cHtmlElement
    {
        // member variables

        private const string Tag = "select";

        /// <summary>
        /// Option markup strings, appended verbatim inside the select without escaping, so each is
        /// expected to be finished markup such as the output of cHtmlOption.ToHtmlString.
        /// </summary>
        private System.Collections.ArrayList options = new System.Collections.ArrayList(10);

        #region Select constructors

        /// <summary>
        /// Both values go in through Attributes.Add; a size given as an empty string is left out
        /// when rendering, since empty attributes are skipped.
        /// </summary>
        public cHtmlSelect(string Name, string size)
        {
            Attributes.Add("name", Name);
            Attributes.Add("size", size);
        }

        #endregion // end select constructors

        #region select elements

        public string RunAt
        {
            get { return Attributes["runat"] as string; }
            set { Attributes["runat"] = value; }
        }

        /// <summary>
        /// Stored as a selected_index attribute, so it is written onto the select tag itself and
        /// marks no option.
        /// </summary>
        public string SelectedIndex
        {
            get { return Attributes["selected_index"] as string; }
            set { Attributes["selected_index"] = value; }
        }

        public string Size
        {
            get { return Attributes["size"] as string; }
            set { Attributes["size"] = value; }
        }

        /// <summary>
        /// Exposes the live list, so callers can add or remove entries directly.
        /// </summary>
        public System.Collections.ArrayList Options
        {
            get { return options; }
        }
        #endregion //end select elements

        public void AddOption(string strOption)
        {
            options.Add(strOption);
        }

        /// <summary>
        /// Escapes &amp; first so the entities made by the later replacements are not escaped
        /// again: a&lt;b&amp;c becomes a&amp;lt;b&amp;amp;c. Null becomes an empty string, and
        /// single quotes are left alone because values are always written inside double quotes.
        /// </summary>
        private static string EncodeHtml(string s)
        {
            if (s == null)
                return string.Empty;
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Builds into a local StringBuilder that hides the inherited sbContentBuilder, so repeated
        /// calls do not pile content into the inherited builder.
        /// </summary>
        public override string ToHtmlString()
        {
            System.Text.StringBuilder sbContentBuilder = new StringBuilder(); Indent(sbContentBuilder);

            sbContentBuilder.Append('<' + Tag);
            // Attributes whose value is an empty string are omitted. A null value passes the check
            // and is written as an empty attribute because EncodeHtml turns it into an empty
            // string. Each value is cast to string, so a non-string value throws
            // InvalidCastException.
            foreach (System.Collections.DictionaryEntry h in Attributes)
                if ((string)h.Value != string.Empty) sbContentBuilder.Append(" " + h.Key + "=\"" + EncodeHtml((string)h.Value) + "\"");
            sbContentBuilder.Append('>'); sbContentBuilder.Append(CrLf);

            foreach (string option in Options)
            {
                sbContentBuilder.Append(option);
            }

            Indent(sbContentBuilder); sbContentBuilder.Append("</select" + '>'); sbContentBuilder.Append(CrLf);

            return sbContentBuilder.ToString();
        }

        /// <summary>
        /// Resets the inherited state and the option list together; the inherited Clear on its own
        /// cannot reach the private options list.
        /// </summary>
        public void ClearOptions()
        {
            base.Clear();
            options.Clear();
        }
    }

    /// <summary>
    /// Summary description for cHtmlOption.
    /// </summary>
    public class cHtmlOption : cHtmlElement
    {
        // member variables

        private const string Tag = "option";
        /// <summary>
        /// When true, ToHtmlString adds a bare selected attribute; IsSelected does not change it.
        /// </summary>
        public bool selected = false;
        private string text;

        #region constructors

        public cHtmlOption()
        {
        }

        #endregion // end constructors

        #region option attributes

        public cHtmlOption(string Value)
        {
            Attributes.Add("value", Value);
        }

        public string RunAt
        {
            get { return Attributes["runat"] as string; }
            set { Attributes["runat"] = value; }
        }

        public string Value
        {
            get { return Attributes["Value"] as string; }
            set { Attributes["Value"] = value; }
        }
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        private static string EncodeHtml(string s)
        {
            if (s == null)
                return string.Empty;
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }
        /// <summary>
        /// The text is escaped with EncodeHtml, so a null Text renders as an empty option label.
        /// </summary>
        public override string ToHtmlString()
        {
            System.Text.StringBuilder sbContentBuilder = new StringBuilder(); Indent(sbContentBuilder);

            sbContentBuilder.Append('<' + Tag);
            foreach (System.Collections.DictionaryEntry h in Attributes)
                if ((string)h.Value != string.Empty) sbContentBuilder.Append(" " + h.Key + "=\"" + EncodeHtml((string)h.Value) + "\"");
            if (selected == true) sbContentBuilder.Append(" selected");
            sbContentBuilder.Append('>');
            sbContentBuilder.Append(EncodeHtml(Text));
            sbContentBuilder.Append("</option" + '>'); sbContentBuilder.Append(CrLf);

            return sbContentBuilder.ToString();
        }
        #endregion // end option attributes
        #region methods
        /// <summary>
        /// An ordinal, case-sensitive comparison of the two arguments that uses no state of this
        /// option; two nulls compare equal. The result is not stored, so assigning it to selected
        /// is left to the caller.
        /// </summary>
        public bool IsSelected(string configValue, string CompareValue)
        {
            if (configValue == CompareValue)
                return true;
            return false;
        }
        #endregion
    }

    /// <summary>
    /// Summary description for cHtmlInput.
    /// </summary>
    public class cHtmlInput : cHtmlElement
    {
        // member variables

        protected const string Tag = "input";
        /// <summary>
        /// When true, a bare readonly attribute is added after the other attributes.
        /// </summary>
        public bool ReadOnly = false;

        #region constructors

        public cHtmlInput(string Name)
        {
            Attributes.Add("name", Name);
        }

        public cHtmlInput(string Name, string Type)
        {
            Attributes.Add("name", Name);
            Attributes.Add("type", Type);
        }

        /// <summary>
        /// Each argument is stored in Attributes, and any passed as an empty string is left out of
        /// the output.
        /// </summary>
        public cHtmlInput(string Name, string Type, string Size, string Value, string MaxLength)
        {
            Attributes.Add("maxlength", MaxLength);
            Attributes.Add("name", Name);
            Attributes.Add("size", Size);
            Attributes.Add("type", Type);
            Attributes.Add("value", Value);
        }

        #endregion // end constructors

        #region HTML input elements

        public string MaxLength
        {
            get { return Attributes["maxlength"] as string; }
            set { Attributes["maxlength"] = value; }
        }

        public string RunAt
        {
            get { return Attributes["runat"] as string; }
            set { Attributes["runat"] = value; }
        }

        public string Size
        {
            get { return Attributes["size"] as string; }
            set { Attributes["size"] = value; }
        }

        public string Type
        {
            get { return Attributes["type"] as string; }
            set { Attributes["type"] = value; }
        }

        public string Value
        {
            get { return Attributes["Value"] as string; }
            set { Attributes["Value"] = value; }
        }

        public string Disabled
        {
            get { return Attributes["Disabled"] as string; }
            set { Attributes["Disabled"] = value; }
        }

        #endregion // end HTML input elements

        private static string EncodeHtml(string s)
        {
            if (s == null)
                return string.Empty;
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Emits only an opening tag ending in '&gt;', with no closing tag or line break.
        /// SetCssClass runs before the attribute loop so that a default class it adds is written
        /// out.
        /// </summary>
        public override string ToHtmlString()
        {
            System.Text.StringBuilder sbContentBuilder = new StringBuilder(); Indent(sbContentBuilder);

            sbContentBuilder.Append('<' + Tag);
            SetCssClass();
            foreach (System.Collections.DictionaryEntry h in Attributes)
                if ((string)h.Value != string.Empty) sbContentBuilder.Append(" " + h.Key + "=\"" + EncodeHtml((string)h.Value) + "\"");
            if (ReadOnly) sbContentBuilder.Append(" readonly");
            sbContentBuilder.Append('>');

            return sbContentBuilder.ToString();
        }

        /// <summary>
        /// Adds a class only when none is present, chosen by the type attribute. Reset, submit and
        /// button get input-submit, radio gets input-radio, checkbox gets input-checkbox, and any
        /// other type value, null included, gets input-text. Because it writes to Attributes, the
        /// class chosen on the first render stays for later renders.
        /// </summary>
        protected void SetCssClass()
        {
            if (!Attributes.ContainsKey("class"))
            {
                switch (Attributes["type"] as string)
                {
                    case HtmlInputTypes.RESET:
                    case HtmlInputTypes.SUBMIT:
                    case HtmlInputTypes.BUTTON:
                        Attributes["class"] = "input-submit";
                        break;
                    case HtmlInputTypes.RADIO:
                        Attributes["class"] = "input-radio";
                        break;
                    case HtmlInputTypes.CHECKBOX:
                        Attributes["class"] = "input-checkbox";
                        break;
                    default:
                        Attributes["class"] = "input-text";
                        break;
                }
            }
        }

    }

    /// <summary>
    /// Constants rather than readonly fields, so SetCssClass can use them as case labels.
    /// </summary>
    public class HtmlInputTypes
    {
        public const string TEXT = "text";
        public const string CHECKBOX = "checkbox";
        public const string HIDDEN = "hidden";
        public const string SUBMIT = "submit";
        public const string BUTTON = "button";
        public const string FILE = "file";
        public const string IMAGE = "image";
        public const string PASSWORD = "password";
        public const string RADIO = "radio";
        public const string RESET = "reset";

    }
    /// <summary>
    /// Summary description for cHtmlCheckbox.
    /// </summary>
    public class cHtmlCheckbox : cHtmlInput
    {
        /// <summary>
        /// When true, a bare checked attribute is added before readonly.
        /// </summary>
        public bool Checked = false;

        /// <summary>
        /// Sets type through the Type property, so SetCssClass later picks input-checkbox.
        /// </summary>
        public cHtmlCheckbox(string Name)
            : base(Name)
        {
            Type = "checkbox";
        }

        private static string EncodeHtml(string s)
        {
            if (s == null)
                return string.Empty;
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Matches the base rendering, with checked written before readonly.
        /// </summary>
        public override string ToHtmlString()
        {
            System.Text.StringBuilder sbContentBuilder = new StringBuilder(); Indent(sbContentBuilder);

            sbContentBuilder.Append('<' + Tag);
            SetCssClass();
            foreach (System.Collections.DictionaryEntry h in Attributes)
                if ((string)h.Value != string.Empty) sbContentBuilder.Append(" " + h.Key + "=\"" + EncodeHtml((string)h.Value) + "\"");
            if (Checked == true) sbContentBuilder.Append(" checked");
            if (ReadOnly) sbContentBuilder.Append(" readonly");
            sbContentBuilder.Append('>');

            return sbContentBuilder.ToString();
        }

    }

    /// <summary>
    /// Summary description for cHtmlRadioButton.
    /// </summary>
    public class cHtmlRadioButton : cHtmlInput
    {
        public bool Checked = false;

        /// <summary>
        /// Type radio would map to input-radio in SetCssClass, but this class's ToHtmlString does
        /// not call it, so the tag carries a class only if one is set explicitly.
        /// </summary>
        public cHtmlRadioButton(string Name)
            : base(Name)
        {
            Type = "radio";
        }

        private static string EncodeHtml(string s)
        {
            if (s == null)
                return string.Empty;
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Writes the attributes and an optional checked, then ends the tag with '&gt;'; no
        /// readonly is written here.
        /// </summary>
        public override string ToHtmlString()
        {
            System.Text.StringBuilder sbContentBuilder = new StringBuilder(); Indent(sbContentBuilder);

            sbContentBuilder.Append('<' + Tag);
            foreach (System.Collections.DictionaryEntry h in Attributes)
                if ((string)h.Value != string.Empty) sbContentBuilder.Append(" " + h.Key + "=\"" + EncodeHtml((string)h.Value) + "\"");
            if (Checked == true) sbContentBuilder.Append(" checked");
            sbContentBuilder.Append('>');

            return sbContentBuilder.ToString();
        }

    }

    /// <summary>
    /// Summary description for cHtmlLink.
    /// </summary>
    public class cHtmlLink : cHtmlElement
    {
        // member variables

        private const string Tag = "a";

        /// <summary>
        /// Written between the tags without escaping, so it can carry nested markup.
        /// </summary>
        private string content;

        #region constructors

        public cHtmlLink(string href, string content)
        {
            Attributes.Add("href", href);
            this.Content = content;
        }

        public cHtmlLink(string Name, string href, string content)
        {
            Attributes.Add("href", href);
            Attributes.Add("name", Name);
            this.Content = content;
        }

        public cHtmlLink(string Name, string href, string target, string content)
        {
            Attributes.Add("href", href);
            Attributes.Add("name", Name);
            Attributes.Add("target", target);
            this.Content = content;
        }

        public cHtmlLink(string Name, string href, string target, string content, string title)
        {
            Attributes.Add("href", href);
            Attributes.Add("name", Name);
            Attributes.Add("target", target);
            Attributes.Add("title", title);
            this.Content = content;
        }

        #endregion // end constructors

        #region HTML link elements

        public string Href
        {
            get { return Attributes["href"] as string; }
            set { Attributes["href"] = value; }
        }

        public string Target
        {
            get { return Attributes["target"] as string; }
            set { Attributes["target"] = value; }
        }

        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        #endregion // end HTML link elements

        /// <summary>
        /// Turns every &amp;amp; back into &amp; and then escapes all &amp; again, so ampersands
        /// already encoded are not doubled: x?a=1&amp;amp;b=2 and x?a=1&amp;b=2 both become
        /// x?a=1&amp;amp;b=2. Other entities are still escaped, so &amp;lt; becomes &amp;amp;lt;.
        /// </summary>
        private static string EncodeHtml(string s)
        {
            if (s == null)
                return string.Empty;
            return s.Replace("&amp;", "&").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        public override string ToHtmlString()
        {
            System.Text.StringBuilder sbContentBuilder = new StringBuilder(); Indent(sbContentBuilder);

            sbContentBuilder.Append('<' + Tag);
            foreach (System.Collections.DictionaryEntry h in Attributes)
                if ((string)h.Value != string.Empty) sbContentBuilder.Append(" " + h.Key + "=\"" + EncodeHtml((string)h.Value) + "\"");
            sbContentBuilder.Append('>');

            // Content is appended raw, unlike the attribute values above.
            sbContentBuilder.Append(Content);

            Indent(sbContentBuilder); sbContentBuilder.Append("</a" + '>');

            return sbContentBuilder.ToString();
        }
    }

    /// <summary>
    /// Summary description for cHtmlForm.
    /// </summary>
    public class cHtmlForm : cHtmlElement
    {
        // member variables

        private const string Tag = "form";
        /// <summary>
        /// Holds the rendered markup of every added child in order; it grows with each Add until
        /// Clear empties it.
        /// </summary>
        private StringBuilder sbContent = new StringBuilder();

        #region constructors

        /// <summary>
        /// Values passed as empty strings are omitted when rendering.
        /// </summary>
        public cHtmlForm(string name, string method, string action, string target)
        {
            Attributes.Add("name", name);
            Attributes.Add("method", method);
            Attributes.Add("action", action);
            Attributes.Add("target", target);
        }

        public cHtmlForm()
        {
        }

        #endregion // end constructors

        #region HTML form attributes

        public string Action
        {
            get { return Attributes["action"] as string; }
            set { Attributes["action"] = value; }
        }

        public string EncType
        {
            get { return Attributes["enctype"] as string; }
            set { Attributes["enctype"] = value; }
        }

        public string Method
        {
            get { return Attributes["method"] as string; }
            set { Attributes["method"] = value; }
        }

        public string Target
        {
            get { return Attributes["target"] as string; }
            set { Attributes["target"] = value; }
        }

        public string OnReset
        {
            get { return Attributes["onreset"] as string; }
            set { Attributes["onreset"] = value; }
        }

        #endregion // end HTML form attributes

        /// <summary>
        /// Renders the child immediately, so changes made to it after Add do not show up.
        /// </summary>
        public override cHtmlElement Add(cHtmlElement element)
        {
            sbContent.Append(element.ToHtmlString());
            return this;
        }

        public override void Clear()
        {
            base.Clear();
            // Remove(0, Length) empties the builder while keeping the same instance.
            sbContent.Remove(0, sbContent.Length);
        }

        private static string EncodeHtml(string s)
        {
            if (s == null)
                return string.Empty;
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
        }

        /// <summary>
        /// Builds its own output around sbContent instead of calling BuildHtmlString, and each call
        /// re-renders the same stored children without consuming them.
        /// </summary>
        public override string ToHtmlString()
        {
            System.Text.StringBuilder sbContentBuilder = new StringBuilder(); Indent(sbContentBuilder);

            sbContentBuilder.Append('<' + Tag);
            foreach (System.Collections.DictionaryEntry h in Attributes)
                if ((string)h.Value != string.Empty) sbContentBuilder.Append(" " + h.Key + "=\"" + EncodeHtml((string)h.Value) + "\"");
            sbContentBuilder.Append('>'); sbContentBuilder.Append(CrLf);

            sbContentBuilder.Append(sbContent.ToString());

            sbContentBuilder.Append("</form" + '>'); sbContentBuilder.Append(CrLf);

            return sbContentBuilder.ToString();
        }
    }
}
