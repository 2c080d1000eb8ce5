/*
 * Carries the outcome of one resource lookup back from ResourceManager: response bytes, success
 * flag, error message and caching values. A fresh instance reports failure, with empty ETag and
 * Message, null content and the default DateTime as LastModified, until the producer fills it in.
 */
using System;
using System.IO;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    /// result of an resource query operation in the resource manager
    /// </summary>
    public class ResourceResult
    {
        #region Fields

        private string _etag = String.Empty;

        /// <summary>
        /// Starts false, so a result counts as failed unless a producer sets IsOk to true.
        /// </summary>
        private bool _isOk = false;

        private DateTime _lastModified;

        private string _message = String.Empty;

        private FileInfo _resourceFileInfo;

        /// <summary>
        /// Null until content is assigned; a static read of a missing file leaves it null.
        /// </summary>
        private byte[] _responseContent = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets ETag.
        /// </summary>
        public string ETag
        {
            get { return _etag; }
            set { _etag = value; }
        }

        /// <summary>
        /// Gets or sets IsOk.
        /// </summary>
        public bool IsOk
        {
            get { return _isOk; }
            set { _isOk = value; }
        }

        /// <summary>
        /// Gets or sets LastModified.
        /// </summary>
        public DateTime LastModified
        {
            get { return _lastModified; }
            set { _lastModified = value; }
        }

        /// <summary>
        /// Gets or sets Message.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Gets or sets ResourceFileInfo.
        /// </summary>
        public FileInfo ResourceFileInfo
        {
            get { return _resourceFileInfo; }
            set { _resourceFileInfo = value; }
        }

        /// <summary>
        /// Gets or sets ResponseContent.
        /// </summary>
        public byte[] ResponseContent
        {
            get { return _responseContent; }
            set { _responseContent = value; }
        }

        #endregion
    }
}
