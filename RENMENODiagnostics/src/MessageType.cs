namespace RENMENO.Diagnostics {
    /// <summary>
    /// Raw writes the message without the product code and severity prefix.
    /// </summary>
    public enum MessageType {
        Debug,
        Information,
        Warning,
        Error,
        Raw,
        // Names some callers use; they mean Information and share its prefix.
        Info = Information,
        Informational = Information,
        Notification = Information
    }
}
