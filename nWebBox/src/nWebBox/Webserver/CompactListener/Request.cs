using System.Collections;

namespace nWebBox.Webserver.CompactListener
{
    /// <summary>
    /// Provides a simple way to read a request.
    /// </summary>
    public class Request
    {
        private Hashtable _headers;

#region Constructor
        /// <summary>
        /// The header table is created here so Headers is never null for callers.
        /// </summary>
        public Request()
        {
            Headers = new Hashtable();
        }
#endregion

        public Hashtable Headers
        {
            get{return _headers;}
            // Private setter: callers may change entries but cannot swap the table.
            private set{_headers = value;}
        }
    }
}
