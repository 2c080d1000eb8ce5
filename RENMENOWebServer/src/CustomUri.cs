namespace RENMENO.Web.Server
{
    using System;

    public class CustomUri
    {
        private const char QuerySeparator = '?';
        private readonly Request _request;
        private string _absolutePath;
        private string _absoluteUri;
        private string _action;
        private string _dir;
        private string _extension;
        private string _file = string.Empty;
        private string _host;
        private bool _isAction;
        private string _path;
        private string _port;
        private string _queryParamString;

        public CustomUri(Request request)
        {
            _request = request;
            // The body serves as the query parameter string unless ParseUriString finds a '?' in
            // the url.
            _queryParamString = request.Data;
            ParseUriString(request.Headers["host"] + request.Headers["url"]);
        }

        public string AbsolutePath
        {
            get { return _absolutePath; }
            set { _absolutePath = value; }
        }

        public string AbsoluteUri
        {
            get { return _absoluteUri; }
        }

        public string Action
        {
            get { return _action; }
        }

        public string Dir
        {
            get { return _dir; }
        }

        public string Extension
        {
            get { return _extension; }
        }

        public string File
        {
            get { return _file; }
        }

        public string Host
        {
            get { return _host; }
        }

        public bool IsAction
        {
            get { return _isAction; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public string Port
        {
            get { return _port; }
        }

        public string QueryParameterString
        {
            get { return _queryParamString; }
        }


        public string QueryString
        {
            get
            {
                var queryString = string.Empty;
                string url = _request.Headers["url"];
                // Only a url with exactly one '?' yields a query; a url with no '?' or several
                // gives an empty string.
                string[] urls = url.Split(QuerySeparator);
                if (urls.Length == 2)
                {
                    queryString = urls[1];
                }
                return queryString;

            }
        }

        public string RelativeUriWithQuery
        {
            // For example, host "dev", port "8080", path "app/img/logo.png" and url
            // ".../logo.png?x=1" give "dev:8080/app/img/logo.png?x=1".
            get { return string.Format("{0}:{1}/{2}?{3}", _host, _port, _path, QueryString); }
        }

        public void ParseUriString(string uriString)
        {
            uriString = GrabHost(uriString);
            // Example: host "dev:8080" with url "/app/img/logo.png?x=1" arrives here as
            // "/app/img/logo.png?x=1". It splits into path "app/img/logo.png" and query "x=1", and
            // any text after a second '?' is dropped.
            string pathAndQueryParams = uriString.Trim('/');
            if (pathAndQueryParams.IndexOf(QuerySeparator) < 0)
            {
                _path = pathAndQueryParams;
            }
            else
            {
                string[] pqp = pathAndQueryParams.Split(QuerySeparator);
                _path = pqp[0];
                _queryParamString = pqp[1];
            }

            //now uriPath hat only the file path portion, no query params
            pathAndQueryParams = _path.Substring(_path.IndexOf('/') + 1);
            // Without a dot, the action is the text after the first '/': "api/status" gives
            // "status", and "ping" stays "ping".
            if (_path.IndexOf('.') < 0)
            {
                _action = pathAndQueryParams;
                _isAction = true;
                _file = string.Empty;
                _dir = string.Empty;
                _extension = string.Empty;
            }
            else
            {
                // For the example path, file is "logo.png", dir is "app/img" and extension is
                // ".png", dot included.
                _file = _path.Substring(_path.LastIndexOf('/') + 1);
                _action = string.Empty;
                _isAction = false;

                if (_path.IndexOf('/') > 0)
                {
                    _dir = _path.Substring(0, _path.LastIndexOf('/'));
                }
                else
                {
                    _dir = string.Empty;
                }
                _extension = _file.IndexOf('.') < 0 ? string.Empty : _file.Substring(_file.LastIndexOf('.'));
            }
        }

        private string GrabHost(string uriString)
        {
            if (string.IsNullOrEmpty(uriString))
            {
                return null;
            }

            int queryStart = uriString.IndexOf(QuerySeparator);
            int index = uriString.IndexOf("http://", 0, queryStart < 0 ? uriString.Length : queryStart);
            _absoluteUri = uriString;
            if (index >= 0)
            {
                uriString = uriString.Substring(index + 7, uriString.Length - (index + 7));
            }
            // The text before the first '/' is host[:port], and from that '/' on, query included,
            // is the absolute path; a bare "/" becomes "/index.html".
            if ((index = uriString.IndexOf("/")) >= 0)
            {
                _host = uriString.Substring(0, index);
                _absolutePath = uriString.Substring(index);
                if (_absolutePath == "/")
                {
                    _absolutePath = string.Format("{0}{1}", _absolutePath, "index.html");
                }

                // Because the colon must be at index > 0, a leading ':' sets no port.
                if ((index = _host.IndexOf(":")) > 0)
                {
                    _port = _host.Substring(index + 1);
                    _host = _host.Substring(0, index);
                }
            }
            return _absolutePath;
        }
    }
}
