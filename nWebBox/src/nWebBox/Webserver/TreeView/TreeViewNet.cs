using System.Text;

namespace nWebBox.Webserver.TreeView.Net
{
    /// <summary>
    /// Settings of the tree script: each field is a script value as it is to stand in the script
    /// (strings with their quotes); fields left null are not written.
    /// </summary>
    public class cConfiguration
    {
        public string USEFRAMES;
        public string BUILDALL;
        public string USETEXTLINKS;
        public string HIGHLIGHT;
        public string HIGHLIGHT_BG;
        public string HIGHLIGHT_COLOR;
        public string STARTALLOPEN;
        public string PRESERVESTATE;
        public string WRAPTEXT;
        public string ICONPATH;

        /// <summary>
        /// One assignment per setting, e.g. "USEFRAMES = 1;"
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            Append(sb, "USEFRAMES", USEFRAMES);
            Append(sb, "BUILDALL", BUILDALL);
            Append(sb, "USETEXTLINKS", USETEXTLINKS);
            Append(sb, "HIGHLIGHT", HIGHLIGHT);
            Append(sb, "HIGHLIGHT_BG", HIGHLIGHT_BG);
            Append(sb, "HIGHLIGHT_COLOR", HIGHLIGHT_COLOR);
            Append(sb, "STARTALLOPEN", STARTALLOPEN);
            Append(sb, "PRESERVESTATE", PRESERVESTATE);
            Append(sb, "WRAPTEXT", WRAPTEXT);
            Append(sb, "ICONPATH", ICONPATH);
            return sb.ToString().TrimEnd('\r', '\n');
        }

        private static void Append(StringBuilder sb, string name, string value)
        {
            if (value != null)
                sb.Append(name + " = " + value + ";\r\n");
        }
    }

    /// <summary>
    /// A node of the tree: caption (HTML), icon (relative to ICONPATH) and the page it opens.
    /// With a variable name it is written as an assignment, without one as an expression for
    /// InsNode.
    /// </summary>
    public class gNode
    {
        private string caption, icon, url;

        public gNode(string jsVarName, string caption, string icon, string url)
        {
            JsVarName = jsVarName;
            this.caption = caption;
            this.icon = icon;
            this.url = url;
        }

        public string JsVarName { get; private set; }

        public override string ToString()
        {
            string node = "gNode(" + Quote(caption) + ", " + Quote(icon) + ", " + Quote(url) + ")";
            return JsVarName == null ? node : JsVarName + " = " + node + ";";
        }

        internal static string Quote(string text)
        {
            return "\"" + (text ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }
    }

    /// <summary>
    /// Inserts a node under its parent node and keeps it in a variable.
    /// </summary>
    public class InsNode
    {
        private string jsVarName, parentVarName;
        private gNode node;

        public InsNode(string jsVarName, string parentVarName, gNode node)
        {
            this.jsVarName = jsVarName;
            this.parentVarName = parentVarName;
            this.node = node;
        }

        public override string ToString()
        {
            return jsVarName + " = insNode(" + parentVarName + ", " + node + ");";
        }
    }

    /// <summary>
    /// Sets a property of a node, e.g. the id of its element.
    /// </summary>
    public class ID
    {
        private string jsVarName, property, value;

        public ID(string jsVarName, string property, string value)
        {
            this.jsVarName = jsVarName;
            this.property = property;
            this.value = value;
        }

        public override string ToString()
        {
            return jsVarName + "." + property + " = " + gNode.Quote(value) + ";";
        }
    }
}
