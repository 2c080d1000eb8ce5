using nWbLogging;

namespace nWebExchange.DataLogging
{
    /// <summary>
    /// Event codes of the user's files: a new firmware found at start (old and new version).
    /// </summary>
    public enum UserFileInformations
    {
        FirmwareUpdate = EventCode.SYSTEM_Update_carried_out_2
    }
}
