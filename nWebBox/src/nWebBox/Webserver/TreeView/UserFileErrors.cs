using nWbLogging;

namespace nWebBox.Webserver.TreeView
{
    /// <summary>
    /// Event codes of errors with the files the web server writes; the message text is the
    /// event's argument.
    /// </summary>
    public enum UserFileErrors
    {
        TreeviewScriptFileWriteFailed = EventCode.FREE_MESSAGE
    }
}
