/*
 * Holds a request's body in Data and its headers in a StringDictionary, whose keys are
 * case-insensitive; CustomUri reads the "host" and "url" entries.
 */
using System.Collections.Specialized;
namespace RENMENO.Web.Server
{
    public class Request
    {
        private string _data;
        private StringDictionary _headers;

        public Request()
        {
            _data = string.Empty;
            _headers = new StringDictionary();
        }

        public string Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Null assignments are ignored, so Data is never null and starts out empty.
                if (value != null)
                {
                    _data = value;
                }
            }
        }

        public StringDictionary Headers
        {
            get
            {
                return _headers;
            }
        }
    }
}
