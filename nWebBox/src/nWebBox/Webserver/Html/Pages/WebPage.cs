/*
 * Base class for pages rendered from templates. CreateHtml first lets a subclass handle posted
 * data, then lets it fill placeholder values into the shared _metaTags table. Finally,
 * ParseTemplate swaps each <%key%> in the template for its value. The order matters because values
 * set while handling a post are read during ReplaceFields.
 */
using System.Collections;
using System.Text;

using nWebBox.Webserver.CompactListener;

namespace nWebBox.Webserver.Html.Pages
{
    public abstract class WebPage
    {
        /// <summary>
        /// One static table shared by every page type; keys set by any page stay in it across
        /// requests.
        /// </summary>
        protected static Hashtable _metaTags = new Hashtable();

        protected abstract void ReplaceFields(ref HttpProcessorWebRequest httpReq, ref StringBuilder template);

        public void CreateHtml(ref HttpProcessorWebRequest httpReq, ref StringBuilder template)
        {
            this.ProcessPostData(ref httpReq);
            this.ReplaceFields(ref httpReq, ref template);
            // Replaces the caller's builder with the parsed result.
            ParseTemplate(ref template, _metaTags);
        }

        protected virtual void ProcessPostData(ref HttpProcessorWebRequest httpReq) { }

        /// <summary>
        /// A character state machine: state 0 copies text, 1 follows a '&lt;', 2 collects a key
        /// after "&lt;%", and 3 follows a '%' inside a key. For "a&lt;%X%&gt;b" with X mapped to
        /// "7", the result is "a7b". "&lt;b&gt;" is copied unchanged because a '&lt;' not followed
        /// by '%' is re-emitted.
        /// </summary>
        protected static void ParseTemplate(ref StringBuilder template, Hashtable metaTags)
        {
            StringBuilder stringBuilder1 = new StringBuilder();
            StringBuilder newTemplate = new StringBuilder(0x8000);
            int iState = 0;
            for (int iStep = 0; iStep < template.Length; iStep++)
            {
                char chr = template[iStep];
                switch (iState)
                {
                    case 0:
                        if (chr == '<')
                        {
                            iState = 1;
                            continue;
                        }
                        newTemplate.Append(chr);
                        continue;
                    case 1:
                        if (chr == '%')
                        {
                            iState = 2;
                            stringBuilder1 = new StringBuilder();
                            continue;
                        }
                        newTemplate.Append('<');
                        newTemplate.Append(chr);
                        iState = 0;
                        continue;
                    case 2:
                        if (chr == '%')
                        {
                            iState = 3;
                            continue;
                        }
                        stringBuilder1.Append(chr);
                        continue;
                    case 3:
                        if (chr == '>')
                        {
                            iState = 0;
                            // A key missing from the table yields null, and appending null adds
                            // nothing, so the placeholder simply disappears.
                            newTemplate.Append(metaTags[stringBuilder1.ToString()]);
                            continue;
                        }
                        // A '%' not followed by '>' belongs to the key, so "<%a%b%>" looks up
                        // "a%b".
                        stringBuilder1.Append('%');
                        stringBuilder1.Append(chr);
                        continue;
                    default:
                        newTemplate.Append(chr);
                        continue;
                }
            }
            template = newTemplate;
        }
    }
}
