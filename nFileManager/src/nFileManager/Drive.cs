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

        // Names the callers use, each on the drive its paths and calls mean:
        // the memory card,
        SD_MMC = SDCARD, SDMMC_CARD = SDCARD, SdmmcCard = SDCARD, SDCard = SDCARD, ExtMem_2 = SDCARD, ExternalFlash = SDCARD,
        // the file log with the \public and \private files (Mean.*, Log.*) and the portal buffer,
        Ftp = FILELOG, FileSystem = FILELOG, FlashCardNative = FILELOG, ConfigReadWrite = FILELOG, InternalFlash = FILELOG, CF_Default = FILELOG,
        // the folder in RAM with \wwwroot, \FTP\public and the downloads,
        Flash = TEMP, RAM = TEMP, RAM_DRIVE = TEMP, Root = TEMP, CompactFlash = TEMP, PermanentStorage_1 = TEMP, FFS1 = TEMP,
        // the flash disk with \data, \web and \Upload,
        FlashDisk = IPSM, FlashDiskNative = IPSM, FFS0 = IPSM, Data = IPSM, Init = IPSM,
        // and the two backup volumes (configuration; daily energy).
        SystemDisk = BAK_CONFIG, FFS = BAK_ENERGY,
    }

    public enum DriveState : int
    {
        READY = 0,
        READ = 1,
        WRITE = 2,
        ERROR = 3,
    }
}
