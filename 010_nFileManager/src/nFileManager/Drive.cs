namespace nFileManager
{
    /// <summary>
    /// The values are ints and may be used as indices or stored codes, so existing numbers should
    /// not be changed.
    /// </summary>
    public enum Drive : int
    {
        IPSM = 0,
        TEMP = 1,
        SDCARD = 2,
        USBMEM = 3,
        FILELOG = 4,
        BAK_CONFIG = 5,
        BAK_ENERGY = 6,
    }

    public enum DriveState : int
    {
        READY = 0,
        READ = 1,
        WRITE = 2,
        ERROR = 3,
    }
}
