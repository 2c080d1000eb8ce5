namespace RENMENO.Diagnostics {
    /// <summary>
    /// One entry for Logging.WriteMessage; MessageType defaults to Debug.
    /// </summary>
    public class LogMessage {
        public string Function;
        public MessageType MessageType;
        public string Message;
    }
}
