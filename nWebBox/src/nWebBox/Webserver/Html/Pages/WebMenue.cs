/*
 * Inserts a menu table built by a subclass into a page template, replacing every literal
 * <%MenueTable%> placeholder.
 */
using System.Text;
using nWebBox.Webserver.CompactListener;

namespace nWebBox.Webserver.Html.Pages
{
    public abstract class WebMenue
    {
        protected abstract string menueTable { get; }

        public void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            template.Replace("<%MenueTable%>", this.menueTable);
        }
    }
}
