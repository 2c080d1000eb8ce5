using System.Collections;
using System.IO;
using System.Text;

namespace nWebBox.Webserver.Html
{
    /// <summary>
    /// Text that is already HTML: it is written as it stands, without a tag.
    /// </summary>
    public class cHtmlText : cHtmlElement
    {
        public cHtmlText() {}

        public cHtmlText(string Content)
        {
            sbContentBuilder.Append(Content);
        }

        public cHtmlText Add(string Content)
        {
            sbContentBuilder.Append(Content);
            return this;
        }

        public override string ToHtmlString()
        {
            return sbContentBuilder.ToString();
        }
    }

    /// <summary>
    /// Only the opening tag of a form; the elements of the form and cHtmlFormCloser follow it, so a
    /// form can span the cells of a table row.
    /// </summary>
    public class cHtmlFormOpener : cHtmlElement
    {
        public cHtmlFormOpener() {}

        public cHtmlFormOpener(string name, string method, string action, string target)
        {
            Attributes["name"] = name;
            Attributes["method"] = method;
            Attributes["action"] = action;
            Attributes["target"] = target;
        }

        public string Method
        {
            get { return Attributes["method"] as string; }
            set { Attributes["method"] = value; }
        }

        public string Action
        {
            get { return Attributes["action"] as string; }
            set { Attributes["action"] = value; }
        }

        public string Target
        {
            get { return Attributes["target"] as string; }
            set { Attributes["target"] = value; }
        }

        public string EncType
        {
            get { return Attributes["enctype"] as string; }
            set { Attributes["enctype"] = value; }
        }

        public override string ToHtmlString()
        {
            StringBuilder sb = new StringBuilder();
            Indent(sb);
            sb.Append(TagOpener + "form");
            foreach (DictionaryEntry de in Attributes)
            {
                if (!string.IsNullOrEmpty((string)de.Value))
                    sb.Append(" " + de.Key + "=\"" + ((string)de.Value).Replace("\"", "&quot;") + "\"");
            }
            sb.Append(TagCloser);
            sb.Append(CrLf);
            return sb.ToString();
        }
    }

    /// <summary>
    /// The closing tag of a form opened by cHtmlFormOpener.
    /// </summary>
    public class cHtmlFormCloser : cHtmlElement
    {
        public override string ToHtmlString()
        {
            return EndTagOpener + "form" + TagCloser + CrLf;
        }
    }

    /// <summary>
    /// An image (img tag).
    /// </summary>
    public class cHtmlImage : cHtmlElement
    {
        public cHtmlImage(string src, string border, string alt)
        {
            Attributes["src"] = src;
            Attributes["border"] = border;
            Attributes["alt"] = alt;
        }

        public cHtmlImage(string src, string border, string alt, string title) : this(src, border, alt)
        {
            Title = title;
        }

        public cHtmlImage(string src, string border, string alt, string title, string id) : this(src, border, alt, title)
        {
            ID = id;
        }

        public override string ToHtmlString()
        {
            StringBuilder sb = new StringBuilder();
            Indent(sb);
            sb.Append(TagOpener + "img");
            foreach (DictionaryEntry de in Attributes)
            {
                // alt is always written, also when empty
                if ((string)de.Key == "alt" || !string.IsNullOrEmpty((string)de.Value))
                    sb.Append(" " + de.Key + "=\"" + ((string)de.Value ?? string.Empty).Replace("\"", "&quot;") + "\"");
            }
            sb.Append(" /" + TagCloser);
            return sb.ToString();
        }
    }

    /// <summary>
    /// A span around content that is already HTML.
    /// </summary>
    public class cHtmlSpan : cHtmlElement
    {
        private string content;

        public cHtmlSpan(string Content)
        {
            content = Content;
        }

        public cHtmlSpan(string CssClass, string Content)
        {
            Class = CssClass;
            content = Content;
        }

        public override string ToHtmlString()
        {
            sbContentBuilder.Length = 0;
            return BuildHtmlString("span", content);
        }
    }

    /// <summary>
    /// Meta tag that makes the browser load the page again after the given seconds.
    /// </summary>
    public class cHtmlMetaRefresh : cHtmlElement
    {
        private string seconds;

        public cHtmlMetaRefresh(string Seconds)
        {
            seconds = Seconds;
        }

        public override string ToHtmlString()
        {
            return "<meta http-equiv=\"refresh\" content=\"" + seconds + "\" />" + CrLf;
        }
    }

    /// <summary>
    /// A style element with the rules of a style file of the device, read when the page is built.
    /// </summary>
    public class cHtmlStyle : cHtmlElement
    {
        private string filePath;

        public cHtmlStyle(string Media, string FilePath)
        {
            if (!string.IsNullOrEmpty(Media))
                Attributes["media"] = Media;
            Attributes["type"] = "text/css";
            filePath = FilePath;
        }

        public override string ToHtmlString()
        {
            sbContentBuilder.Length = 0;
            string rules = File.Exists(filePath) ? File.ReadAllText(filePath) : string.Empty;
            return BuildHtmlString("style", CrLf + rules + CrLf);
        }
    }

    /// <summary>
    /// A bar of segments side by side; each segment has a width in percent of the bar and a CSS
    /// class.
    /// </summary>
    public class cHtmlHorizontalBar : cHtmlElement
    {
        private ArrayList widths = new ArrayList();
        private ArrayList classes = new ArrayList();

        public cHtmlHorizontalBar(string CssClass)
        {
            Class = CssClass;
        }

        public void Add(int width, string cssClass)
        {
            // segments without width are not drawn
            if (width <= 0)
                return;
            widths.Add(width);
            classes.Add(cssClass);
        }

        public override string ToHtmlString()
        {
            cHtmlTable bar = new cHtmlTable();
            bar.Class = Class;
            cHtmlTableRow row = new cHtmlTableRow();
            for (int i = 0; i < widths.Count; i++)
            {
                cHtmlTableData segment = new cHtmlTableData((string)classes[i]);
                segment.Style = "width:" + widths[i] + "%";
                row.Add(segment);
            }
            bar.Tbody.Add(row);
            return bar.ToHtmlString();
        }
    }

    /// <summary>
    /// A question with a caption and two links to answer it, e.g. "Yes" to go on and "No" to go
    /// back.
    /// </summary>
    public class cHtmlConfirmDialog : cHtmlElement
    {
        private string tableClass, caption, text, yesText, yesUrl, noText, noUrl;

        public cHtmlConfirmDialog(string TableClass, string Caption, string Text, string YesText, string YesUrl, string NoText, string NoUrl)
        {
            tableClass = TableClass;
            caption = Caption;
            text = Text;
            yesText = YesText;
            yesUrl = YesUrl;
            noText = NoText;
            noUrl = NoUrl;
        }

        public override string ToHtmlString()
        {
            cHtmlTable table = new cHtmlTable();
            table.Class = tableClass;
            table.Caption = caption;
            cHtmlTableRow row = new cHtmlTableRow();
            row.Add(new cHtmlTableData(string.Empty, "2").Add(new cHtmlText(text)));
            table.Tbody.Add(row);
            row = new cHtmlTableRow();
            row.Add(new cHtmlTableData().Add(new cHtmlText(new cHtmlLink(yesUrl, yesText).ToHtmlString())));
            row.Add(new cHtmlTableData().Add(new cHtmlText(new cHtmlLink(noUrl, noText).ToHtmlString())));
            table.Tbody.Add(row);
            return table.ToHtmlString();
        }
    }

    /// <summary>
    /// Any tag around content that is already HTML, e.g. b.
    /// </summary>
    public class cHtmlTag : cHtmlElement
    {
        private string tag;
        private string content;

        public cHtmlTag(string Tag, string Content)
        {
            tag = Tag;
            content = Content;
        }

        public override string ToHtmlString()
        {
            sbContentBuilder.Length = 0;
            return BuildHtmlString(tag, content);
        }
    }
}
