/*
 * Plain data holder describing how one file suffix is delivered: content type, encoding,
 * cache-control value and whether a login is needed. It has only a parameterless constructor and
 * settable properties, so instances are filled in field by field after creation.
 */
namespace RENMENO.Mlc.Web
{
    /// <summary>
    /// ClassMimeInfo
    /// </summary>
    public class MimeInfo
    {
        /// <summary>
        /// Field CacheControl
        /// </summary>
        private string _CacheControl;

        /// <summary>
        /// Field ContentEncoding
        /// </summary>
        private string _ContentEncoding;

        /// <summary>
        /// Field ContentType
        /// </summary>
        private string _ContentType;

        /// <summary>
        /// Field LoginNeeded
        /// </summary>
        private bool _LoginNeeded;

        /// <summary>
        /// Field Suffix
        /// </summary>
        private string _Suffix;

        /// <summary>
        /// Standard Constructor
        /// </summary>
        public MimeInfo()
        {
        }

        /// <summary>
        /// Gets or sets CacheControl
        /// </summary>
        public string CacheControl
        {
            // All string properties start as null rather than empty and are stored without any
            // check or normalization.
            get { return _CacheControl; }
            set { _CacheControl = value; }
        }

        /// <summary>
        /// Gets or sets ContentEncoding
        /// </summary>
        public string ContentEncoding
        {
            get { return _ContentEncoding; }
            set { _ContentEncoding = value; }
        }

        /// <summary>
        /// Gets or sets ContentType
        /// </summary>
        public string ContentType
        {
            get { return _ContentType; }
            set { _ContentType = value; }
        }

        /// <summary>
        /// Gets or sets LoginNeeded
        /// </summary>
        public bool LoginNeeded
        {
            // False until set, so a MimeInfo that never had LoginNeeded assigned does not ask for
            // a login.
            get { return _LoginNeeded; }
            set { _LoginNeeded = value; }
        }

        /// <summary>
        /// Gets or sets Suffix
        /// </summary>
        public string Suffix
        {
            get { return _Suffix; }
            set { _Suffix = value; }
        }
    }
}
