/*
 * Provides a static file-manager facade that maps each Drive value to one long-lived drive object
 * (two backup volumes, the file log, SD card and USB memory stores, and two FAT folders) and
 * routes file, directory, XML, zip and volume queries through that object's IDrive members. Most
 * public methods catch exceptions, log them through LogEx with the drive and arguments, and return
 * a sentinel instead of throwing: -1, false, an empty array or DateTime.MinValue. The cFile and
 * cDirectory methods that change a volume first check its VolumeWriteLock and return -11 when it
 * is set; Abort and a write-protected SD mount set that lock, and a successful SD mount clears it.
 * XML is stored either plain or as a single-entry zip, file log names carry a sortable timestamp,
 * and the read methods expect the names those writers produce. State shared across calls lives in
 * static fields: the drive objects, DeviceID and the last GetFiles request.
 */
using System;
using System.IO;
using System.Text;
using OpenNETCF.IO;
using OpenNETCF.WindowsCE;
using nFileIO;
using nHardware;
using nWbLogging;
using nWbZipLib;
using nXmlEncoder;

namespace nFileManager
{
    #region Constants for File Manager
    // ***** Constants for File Manager *****

    public partial class cFileManager
    {
        /// <summary>
        /// Each drive is a single static instance created once per process, and GetDrive hands out
        /// these same objects, so state such as VolumeWriteLock set through one call is seen by
        /// every later call for that Drive.
        /// </summary>
        private static cBackup DriveConfigBackup = new cBackup("Config", 4u, 5u);
        private static cBackup DriveEnergyBackup = new cBackup("Energy", 6u, 7u);
        private static cFileLog DriveFileLog = new cFileLog(8u, 72u);
        private static cSDMMC DriveSDMMC = new cSDMMC("\\SDMMC");
        private static cSDMMC DriveUSBMEM = new cSDMMC("\\USBMEM");
        private static cFAT DriveTEMP = new cFAT("\\Temp");
        private static cFAT DriveIPSM = new cFAT("\\IPSM");

        /// <summary>
        /// FTP staging folder names; the public and private constants are joined at compile time,
        /// giving "\FTP\public" and "\FTP\private".
        /// </summary>
        public const string FTP_TEMP_ROOT = "\\FTP";
        public const string FTP_TEMP_PUB = FTP_TEMP_ROOT + "\\public";
        public const string FTP_TEMP_PRV = FTP_TEMP_ROOT + "\\private";

        // ***** Maximum read buffer *****
        private static int MAX_READ_SIZE = 100000;

        // ***** Device ID info *****
        private static string _DeviceID = "";
        /// <summary>
        /// Recomputed on each access from the backing field, so it follows any later DeviceID
        /// assignment; a DeviceID of "ABC" yields "\ABC".
        /// </summary>
        public static string PathSdmmcRoot {get {return @"\" + _DeviceID;}}

        public static cVolumeList Volumes = new cVolumeList();

        /// <summary>
        /// Sets the write lock on the SD card, USB memory and file log drives, so later
        /// cFile.Write, Append, Delete and cDirectory.Create or Delete on them return -11 until the
        /// lock is cleared. A failure on one drive is logged by cVolumeInfo.Lock and the remaining
        /// drives are still locked.
        /// </summary>
        public static void Abort()
        {
            cVolumeInfo.Lock(Drive.SDCARD);
            cVolumeInfo.Lock(Drive.USBMEM);
            cVolumeInfo.Lock(Drive.FILELOG);
        }

        /// <summary>
        /// Builds a pipe-separated detail string that starts with the drive name; drive SDCARD with
        /// arguments "data" and "a.xml" gives "SDCARD|data|a.xml". The record is logged under the
        /// source prefixed with "FileManager:", and each extra argument is taken as a string by the
        /// foreach.
        /// </summary>
        public static void LogEx(String source, String message, Drive drive, params object[] msgArgs)
        {
            string extraDetails = drive.ToString();
            foreach (string msg in msgArgs)
                extraDetails += '|' + msg;

            cEventLog.Exception("FileManager:" + source, message, extraDetails);
        }

        /// <summary>
        /// Maps the Drive enum to its static drive object. Any value not listed yields null, and
        /// callers that wrap the result in try/catch turn the resulting NullReferenceException into
        /// a logged failure and their default return.
        /// </summary>
        public static IDrive GetDrive(Drive drive)
        {
            switch(drive)
            {
                case (Drive.FILELOG):
                    return DriveFileLog;
                case (Drive.SDCARD):
                    return DriveSDMMC;
                case (Drive.USBMEM):
                    return DriveUSBMEM;
                case (Drive.TEMP):
                    return DriveTEMP;
                case (Drive.IPSM):
                    return DriveIPSM;
                case (Drive.BAK_CONFIG):
                    return DriveConfigBackup;
                case (Drive.BAK_ENERGY):
                    return DriveEnergyBackup;
                default:
                    return null;
            }
        }

        // ***** DeviceID Property *****
        public static string DeviceID { get { return _DeviceID; } set { _DeviceID = value; } }


        #region File Name TimeStamp

        /// <summary>
        /// Produces a fixed 15-character stamp: four-digit year, month, day, an underscore, then
        /// 24-hour hours, minutes and seconds, so names built from it sort chronologically as plain
        /// text.
        /// </summary>
        public static string FileTimeStamp(DateTime timeStamp)
        {
            return timeStamp.ToString("yyyyMMdd_HHmmss");
        }

        public static DateTime ParseFileTimeStamp(string FileTimeStamp)
        {
            // Reads the fields by fixed position as FileTimeStamp writes them: year at 0-3, month
            // at 4-5, day at 6-7, the underscore at 8 skipped, then hour at 9-10, minute at 11-12
            // and second at 13-14. The input needs at least 15 characters; shorter or non-digit
            // text throws from Substring or Int32.Parse, and nothing here catches it.
            DateTime FileTime = new DateTime(Int32.Parse(FileTimeStamp.Substring(0, 4)),
                                             Int32.Parse(FileTimeStamp.Substring(4, 2)),
                                             Int32.Parse(FileTimeStamp.Substring(6, 2)),
                                             Int32.Parse(FileTimeStamp.Substring(9, 2)),
                                             Int32.Parse(FileTimeStamp.Substring(11, 2)),
                                             Int32.Parse(FileTimeStamp.Substring(13, 2)));
            return FileTime;
        }
        #endregion
    }

    #endregion


    #region File Operations for File Manager
    // ***** File Operations for File Manager *****

    public partial class cFileManager
    {
        /// <summary>
        /// Last directory request formatted by GetFiles, kept so its catch block can log the
        /// request as a second event; every call overwrites it.
        /// </summary>
        static string debugMsg = "";

        #region Drive functions

        /// <summary>
        /// Returns array of file names in the specified path
        /// </summary>
        /// <param name="drive">Storage drive to read from</param>
        /// <param name="path">Path (in the storage drive) no starting delimiter</param>
        /// <returns>file names in specified path</returns>
        public static string[] GetFiles(Drive drive, string path)
        {
            debugMsg = string.Format("Dir: {0}/{1}", drive, path);

            try
            {
                // For a drive that GetDrive does not map, this call throws on null; that or any
                // drive error logs both the exception text and the request and returns an empty
                // array, so callers can iterate the result without a null check.
                return GetDrive(drive).DirectoryGetFiles(path);
            }
            catch (Exception e)
            {
                LogEx("cDirectory.GetFiles", e.Message, drive, path);
                LogEx("cDirectory.GetFiles", debugMsg, drive);
            }
            return new String[0];
        }

        /// <summary>
        /// SetArchiveFlag - set the archive flag to 1 for this file
        ///                
        /// </summary>
        /// <param name="drive">Drive name</param>
        /// <param name="path">Path to the file</param>
        /// <param name="name">File name only</param>
        /// <returns >result of the drive or -1 if the drive is not supported</returns>
        public static int SetArchiveFlag(Drive drive, string path, String name)
        {
            // Only the file log drive supports the archive flag; the path argument is not used,
            // and the drive's result is passed back unchanged.
            switch (drive)
            {
                case (Drive.FILELOG):
                    return DriveFileLog.SetArchiveFlag(name);
                default:
                    return -1;
            }
        }
        /// <summary>
        /// Size - returns the file size in bytes
        /// </summary>
        /// <param name="drive">Drive name</param>
        /// <param name="path">Path to the file</param>
        /// <param name="name">File name only</param>
        /// <returns >file size in bytes or
        /// -1 if the drive is not supported</returns>
        public static long Size(Drive drive, string path, string name)
        {
            // Only the file log drive is handled, with no try/catch, so drive exceptions reach the
            // caller; cFile.Size covers every mapped drive and returns -1 after logging instead.
            switch (drive)
            {
                case (Drive.FILELOG):
                    return DriveFileLog.FileSize(path, name);
                default:
                    return -1;
            }
        }
        #endregion
        
        #region Drive Handling

        /// <summary>
        /// DriveUnmount - Unmounts (logically) a persistent storage drive
        /// </summary>
        /// <param name="drive">Drive to unmount (unlock)</param>
        /// <returns>Error code (negatove number) or zero if successful</returns>
        public static int DriveUnmount(Drive drive)
        {
            // Unmounting is only logical: the file log is locked, the SD card only has its LED
            // turned off and an event logged, and USB memory needs nothing. Unsupported drives
            // return -1, the rest 0.
            switch (drive)
            {
                case Drive.FILELOG:
                    DriveFileLog.Lock();
                    break;

                case Drive.SDCARD:
                    cHardware.Led[LedId.SDCard].State = LedState.Off;
                    cEventLog.User.Information(evt.Running_SDMMC_Unmounted);
                    break;

                case Drive.USBMEM:
                    break;

                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// DriveMount - Mounts (logically) a persistent storage drive
        /// </summary>
        /// <param name="drive">Drive to mount (unlock)</param>
        /// <returns>Error code (negatove number) or zero if successful</returns>
        public static int DriveMount(Drive drive)
        {
            // Returns 0 on success, -1 for an unsupported drive, -2 when the SD card or USB memory
            // volume does not report ready, and -3 when the SD card is present but
            // write-protected.
            switch (drive)
            {
                case Drive.FILELOG:
                    DriveFileLog.UnLock();
                    break;

                case Drive.SDCARD:
                    // IsReady logs and returns false when the drive throws, so a drive error is
                    // reported the same way as a missing card.
                    if (!cVolumeInfo.IsReady(Drive.SDCARD))
                    {
                        cEventLog.User.Warning(evt.Running_SDMMC_Not_Present);
                        cHardware.Led[LedId.SDCard].State = LedState.Error;
                        return -2;
                    }
                    // A write-protected card stays readable; setting the volume write lock makes
                    // the cFile and cDirectory write methods refuse it with -11, and the LED shows
                    // the error.
                    if (cHardware.SDCard.IsLocked())
                    {
                        cEventLog.User.Warning(evt.Running_SDMMC_Locked);
                        cHardware.Led[LedId.SDCard].State = LedState.Error;
                        GetDrive(drive).VolumeWriteLock = true;
                        return -3;
                    }
                    // Clearing the lock here is what re-enables SD writes after Abort or an
                    // earlier write-protected mount.
                    GetDrive(drive).VolumeWriteLock = false;
                    // Capacity and free space are logged in whole megabytes by two integer
                    // divisions; 2147483648 bytes gives 2048, and any remainder is dropped.
                    cEventLog.User.Information(evt.Running_SDMMC_Unlocked,
                            cVolumeInfo.TotalMem(Drive.SDCARD)/1024/1024,
                            cVolumeInfo.FreeMem(Drive.SDCARD)/1024/1024);
                    break;

                case Drive.USBMEM:
                    if (!cVolumeInfo.IsReady(Drive.USBMEM))
                    {
                        return -2;
                    }
                    break;

                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// DriveFormat - Formats a logical storage drive
        /// </summary>
        /// <param name="drive">Drive to format</param>
        /// <returns>Error code (negatove number) or zero if successful</returns>
        public static int DriveFormat(Drive drive)
        {
            // Only the file log can be formatted; any other drive returns -1 with no change.
            switch (drive)
            {
                case Drive.FILELOG:
                    DriveFileLog.Format();
                    break;

                default:
                    return -1;
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Restores the chosen backup volume; only the config and energy backups are accepted, any
        /// other drive returns -1, and exceptions are not caught here.
        /// </summary>
        public static int DriveRestore(Drive drive)
        {
            switch (drive)
            {
                case Drive.BAK_CONFIG:
                    DriveConfigBackup.VolumeRestore();
                    break;
                case Drive.BAK_ENERGY:
                    DriveEnergyBackup.VolumeRestore();
                    break;

                default:
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Backup direction of DriveRestore, with the same accepted drives, the same -1 for others
        /// and no exception handling.
        /// </summary>
        public static int DriveBackup(Drive drive)
        {
            switch (drive)
            {
                case Drive.BAK_CONFIG:
                    DriveConfigBackup.VolumeBackup();
                    break;
                case Drive.BAK_ENERGY:
                    DriveEnergyBackup.VolumeBackup();
                    break;

                default:
                    return -1;
            }
            return 0;
        }

        #region Extra functions

        #region ZipFiles
        // ***** ZIP FUNCTIONS *****
        public static int WriteXmlToZip(Drive drive, string path, string fileName, MemoryStream XmlDataStream)
        {
            // Uses the current local time as the stamp, which only affects the name when the drive
            // is the file log.
            return WriteXmlToZip(drive, path, fileName, DateTime.Now, XmlDataStream);
        }

        /// <summary>
        /// Adds the XML header, zips the result as a single entry named "&lt;name&gt;.xml" and
        /// stores it as "&lt;name&gt;.xml.zip"; for the file log the name first gains
        /// ".&lt;stamp&gt;", e.g. "Energy" becomes "Energy.&lt;stamp&gt;.xml.zip". Returns
        /// FileWrite's result, or -1 after logging if any step throws.
        /// </summary>
        public static int WriteXmlToZip(Drive drive, string path, string fileName, DateTime fileTime, MemoryStream XmlDataStream)
        {
            int rc = -1;

            try
            {
                // Only for FileLog - add a timestamp to the filename
                if (drive == Drive.FILELOG)
                    fileName += "." + FileTimeStamp(fileTime);

                MemoryStream XmlHeaderStream = XML.AddXmlHeader(XmlDataStream, fileName);
                MemoryStream ZipStream = Zip.ZipStream(XmlHeaderStream, fileName + ".xml");
                // GetBuffer returns the stream's whole internal array, which can be longer than
                // the data, so the length written comes from ZipStream.Length rather than the
                // array size.
                rc = GetDrive(drive).FileWrite(path, fileName + ".xml.zip", ZipStream.GetBuffer(), 0, (int) ZipStream.Length);
            }
            catch (Exception e)
            {
                LogEx("WriteXmlToZip", e.Message, drive, path, fileName);
            }
            return rc;
        }

        /// <summary>
        /// Expects the name as stored, including ".zip"; the entry name comes from removing every
        /// ".zip", so "Energy.&lt;stamp&gt;.xml.zip" unpacks the entry "Energy.&lt;stamp&gt;.xml"
        /// written by WriteXmlToZip. rc holds FileRead's result even if unzipping then throws, and
        /// XmlDataStream is replaced only when unzipping succeeds.
        /// </summary>
        public static int ReadXmlFromZip(Drive drive, string path, string fileName, ref MemoryStream XmlDataStream)
        {
            int rc = -1;
            try
            {
                byte[] ZipBuffer;
                // MAX_READ_SIZE is the size limit passed to every FileRead call in this class.
                rc = GetDrive(drive).FileRead(path, fileName, out ZipBuffer, 0, MAX_READ_SIZE);
                MemoryStream ZipStream = new MemoryStream(ZipBuffer) ;
                string xmlFileName = fileName.Replace(".zip", "");
                XmlDataStream = Zip.UnzipStream(ZipStream, xmlFileName);
            }
            catch (Exception e)
            {
                LogEx("ReadXmlFromZip", e.Message, drive, path, fileName);
            }
            return rc;
        }
        #endregion

        #region XML FUNCTIONS
        // ***** XML FUNCTIONS *****
        public static int WriteXml(Drive drive, string path, string fileName, MemoryStream XmlDataStream)
        {
            int rc = -1;
            try
            {
                // The write below drops exactly three leading bytes, the size of a UTF-8 byte
                // order mark, with the length taken from Length rather than the buffer size; the
                // zipped writer keeps the whole stream.
                MemoryStream XmlHeaderStream = XML.AddXmlHeader(XmlDataStream, fileName);
                // Skip the leading byte order mark
                rc = GetDrive(drive).FileWrite(path, fileName + ".xml", XmlHeaderStream.GetBuffer(), 3, (int)XmlHeaderStream.Length - 3);
            }
            catch (Exception e)
            {
                LogEx("WriteXml", e.Message, drive, path, fileName);
            }
            return rc;
        }

        // ***** XML FUNCTIONS *****
        public static int ReadXml(Drive drive, string path, string fileName, ref MemoryStream XmlDataStream)
        {
            // Appends ".xml" to the name, matching WriteXml, and wraps the raw bytes in a new
            // stream with no header processing; XmlDataStream is replaced only when the read does
            // not throw.
            int rc = -1;
            try
            {
                byte[] DataBuffer;
                rc = GetDrive(drive).FileRead(path, fileName + ".xml", out DataBuffer, 0, MAX_READ_SIZE);
                XmlDataStream = new MemoryStream(DataBuffer);
            }
            catch (Exception e)
            {
                LogEx("ReadXml", e.Message, drive, path, fileName);
            }
            return rc;
        }

        // ***** XML FUNCTIONS *****
        public static int ReadXmlAnySuffix(Drive drive, string path, string fileName, ref MemoryStream XmlDataStream)
        {
            // Unlike ReadXml the name is used exactly as given, so the caller supplies any
            // extension.
            int rc = -1;
            try
            {
                byte[] DataBuffer;
                rc = GetDrive(drive).FileRead(path, fileName, out DataBuffer, 0, MAX_READ_SIZE);
                XmlDataStream = new MemoryStream(DataBuffer);
            }
            catch (Exception e)
            {
                LogEx("ReadXmlAnySuffix", e.Message, drive, path, fileName);
            }
            return rc;
        }
        #endregion

        #region Add files to zip
        /// <summary>
        /// Resolves zipPath on zipDrive to a full path, creates that folder if missing, then zips
        /// the listed full file names into zipFileName there. Any exception, including one from an
        /// unmapped drive, is logged and gives false.
        /// </summary>
        public static bool PutFilesToZip(string[] FullFileNames, Drive zipDrive, string zipPath, string zipFileName)
        {
            try
            {
                string zipFilePath = cDirectory.GetFullPath(zipDrive, zipPath);
                if (!Directory.Exists(zipFilePath))
                    Directory.CreateDirectory(zipFilePath);
                cFileZip.PutFilesToZip(FullFileNames, zipFilePath + @"\" + zipFileName);
            }
            catch (Exception e)
            {
                LogEx("FM:PutFilesToZip", "Zip of " + zipFileName + " failed: " + e.Message, zipDrive);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same steps as the overload above, with compressionLevel and a true flag passed on to
        /// cFileZip.
        /// </summary>
        public static bool PutFilesToZip(string[] FullFileNames, Drive zipDrive, string zipPath, string zipFileName, int compressionLevel)
        {
            try
            {
                string zipFilePath = cDirectory.GetFullPath(zipDrive, zipPath);
                if (!Directory.Exists(zipFilePath))
                    Directory.CreateDirectory(zipFilePath);
                cFileZip.PutFilesToZip(FullFileNames, zipFilePath + @"\" + zipFileName, true, compressionLevel);
            }
            catch (Exception e)
            {
                LogEx("FM:PutFilesToZip", "Zip of " + zipFileName + " failed: " + e.Message, zipDrive);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Both locations are resolved to full paths first, so the archive and the output folder
        /// may be on different drives; any failure is logged against the zip drive and gives false.
        /// </summary>
        public static bool UnzipFiles(Drive zipDrive, string zipPath, string zipFileName, Drive outDrive, string outPath)
        {
            try
            {
                string zipFileFullName = cFile.GetFullName(zipDrive, zipPath, zipFileName);
                string zipOutputPath = cDirectory.GetFullPath(outDrive, outPath);
                cFileZip.UnzipFiles(zipFileFullName, zipOutputPath);
            }
            catch (Exception e)
            {
                LogEx("UnZipFiles", "UnZip of " + zipFileName + " failed: " + e.Message, zipDrive);
                return false;
            }
            return true;
        }
        #endregion
        #endregion


        #region Internal class for handling drive utilities
        //----------------------------------------------------------
        // Same information is accessible via IDrive.VolumeWriteLock
        //----------------------------------------------------------
        internal class cVolumeInfo
        {
            /// <summary>
            /// The assignment expression yields the assigned value, so this returns true once the
            /// lock is set; an unmapped drive throws on the null from GetDrive and gives false
            /// after logging.
            /// </summary>
            public static bool Lock(Drive drive)
            {
                try
                {
                    return GetDrive(drive).VolumeWriteLock = true;
                }
                catch (Exception e)
                {
                    LogEx("cVolumeInfo.Lock", e.Message, drive);
                }
                return false;
            }
            /// <summary>
            /// A VolumeReady code of zero means ready; any other code or an exception gives false.
            /// </summary>
            public static bool IsReady(Drive drive)
            {
                try
                {
                    return (GetDrive(drive).VolumeReady == 0);
                }
                catch (Exception e)
                {
                    LogEx("cVolumeInfo.IsReady", e.Message, drive);
                }
                return false;
            }
            /// <summary>
            /// True only when the write lock is clear; exceptions give false, so an unreadable
            /// drive counts as not writeable.
            /// </summary>
            public static bool IsWriteable(Drive drive)
            {
                try
                {
                    return (GetDrive(drive).VolumeWriteLock == false);
                }
                catch (Exception e)
                {
                    LogEx("cVolumeInfo.IsWriteable", e.Message, drive);
                }
                return false;
            }
            /// <summary>
            /// -1 signals failure here and in UsedMem and FreeMem, after the exception is logged.
            /// </summary>
            public static long TotalMem(Drive drive)
            {
                try
                {
                    return GetDrive(drive).VolumeCapacity;
                }
                catch (Exception e)
                {
                    LogEx("cVolumeInfo.TotalMem", e.Message, drive);
                }
                return -1;
            }
            public static long UsedMem(Drive drive)
            {
                try
                {
                    return GetDrive(drive).VolumeUsedMem;
                }
                catch (Exception e)
                {
                    LogEx("cVolumeInfo.UsedMem", e.Message, drive);
                }
                return -1;
            }
            /// <summary>
            /// Multiplies before dividing to keep integer precision: 750 used of 1000 capacity
            /// gives 75000 / 1000 = 75. A zero capacity throws DivideByZeroException, which is
            /// logged and gives -1.
            /// </summary>
            public static int UsedMemPercentage(Drive drive)
            {
                try
                {
                    return (int)(GetDrive(drive).VolumeUsedMem * 100 / GetDrive(drive).VolumeCapacity);
                }
                catch (Exception e)
                {
                    LogEx("cVolumeInfo.UsedMem", e.Message, drive);
                }
                return -1;
            }
            public static long FreeMem(Drive drive)
            {
                try
                {
                    return GetDrive(drive).VolumeFreeMem;
                }
                catch (Exception e)
                {
                    LogEx("cVolumeInfo.FreeMem", e.Message, drive);
                }
                return -1;
            }
        }// cVolumeInfo
        #endregion


        #region Class handling files in a file system
        //----------------------------------------------------------
        // Filenames are relative to the fileManager, 
        // hence not including the drive designator prefix 
        //----------------------------------------------------------
        public class cFile
        {
            /// <summary>
            /// Platform call into the Windows CE core library; SetLastError lets a caller read the
            /// Win32 error with Marshal.GetLastWin32Error after a false return.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "SetFileAttributes", SetLastError = true)]
            public static extern bool SetFileAttributes(
                string fileName,
                uint dwAttributes);

            /// <summary>
            /// Joins the drive's full folder path and the file name with a backslash; GetRootPath
            /// has no guard, so an unmapped drive throws from here.
            /// </summary>
            public static string GetFullName(Drive drive, string path, string fileName)
            {
                return cDirectory.GetFullPath(drive, path) + @"\" + fileName;
            }

            /// <summary>
            /// FileExists returns 0 when the file is present; any other code and any exception both
            /// give false.
            /// </summary>
            public static bool Exists(Drive drive, string path, string name)
            {
                try
                {
                    return GetDrive(drive).FileExists(path, name) == 0;
                }
                catch (Exception e)
                {
                    LogEx("cFile.Exists", e.Message, drive, path, name);
                }
                return false;
            }

            public static long Size(Drive drive, string path, string fileName)
            {
                try
                {
                    return GetDrive(drive).FileSize(path, fileName);
                }
                catch (Exception e)
                {
                    LogEx("cFile.Size", e.Message, drive, path, fileName);
                }
                return -1;
            }

            /// <summary>
            /// File system drives are read through OpenNETCF on the full path and the file log asks
            /// its own drive; the backup drives fall through the switch, and they and any error
            /// return DateTime.MinValue.
            /// </summary>
            public static DateTime GetCreationTime(Drive drive, string path, string fileName)
            {
                try
                {
                    switch (drive)
                    {
                        case Drive.IPSM:
                        case Drive.TEMP:
                        case Drive.SDCARD:
                        case Drive.USBMEM:
                            return OpenNETCF.IO.FileEx.GetCreationTime(GetFullName(drive, path, fileName));
                        case Drive.FILELOG:
                            return DriveFileLog.FileTime(path, fileName);
                    }
                }
                catch (Exception e)
                {
                    LogEx("cFile.GetCreationTime", e.Message, drive, path, fileName);
                }
                return DateTime.MinValue;
            }

            /// <summary>
            /// Only the file system drives are handled; the file log and the backups return false
            /// without a change.
            /// </summary>
            public static bool SetCreationTime(Drive drive, string path, string fileName, DateTime FileTime)
            {
                try
                {
                    switch (drive)
                    {
                        case Drive.IPSM:
                        case Drive.TEMP:
                        case Drive.SDCARD:
                        case Drive.USBMEM:
                            OpenNETCF.IO.FileEx.SetCreationTime(GetFullName(drive, path, fileName), FileTime); 
                            return true;
                    }
                }
                catch (Exception e)
                {
                    LogEx("cFile.SetCreationTime", e.Message, drive, path, fileName);
                }
                return false;
            }

            /// <summary>
            /// data is set to an empty array first so the out parameter has a value even if the
            /// read throws before assigning it; rc is FileRead's result, or -1 on exception.
            /// </summary>
            public static int Read(Drive drive, string path, string file, out byte[] data)
            {
                int rc = -1;
                data = new byte[0];
                try
                {
                    rc = GetDrive(drive).FileRead(path, file, out data, 0, MAX_READ_SIZE);
                }
                catch (Exception e)
                {
                    LogEx("cFile.Read", e.Message, drive, path, file);
                }
                return rc;
            }

            /// <summary>
            /// Writes the whole array from offset 0.
            /// </summary>
            public static int Write(Drive drive, string path, string file, byte[] data)
            {
                return Write(drive, path, file, data, 0, data.Length);
            }

            /// <summary>
            /// Returns -11 when the volume is write-locked, -1 when free space is below length
            /// (after logging) or on exception, otherwise FileWrite's result. The space check
            /// compares against length alone, so 500 bytes free allows a 500-byte write.
            /// </summary>
            public static int Write(Drive drive, string path, string file, byte[] data, int offset, int length)
            {
                int rc = -1;
                try
                {
                    if (GetDrive(drive).VolumeWriteLock)
                    {
                        return -11;
                    }
                    else if (GetDrive(drive).VolumeFreeMem >= length)
                    {
                        rc = GetDrive(drive).FileWrite(path, file, data, offset, length);
                    }
                    else
                    {
                        LogEx("cFile.Write", "Volume out of space",  drive, path, file);
                    }
                }
                catch (Exception e)
                {
                    LogEx("cFile.Write", e.Message, drive, path, file);
                }
                return rc;
            }

            /// <summary>
            /// Same lock, space and return codes as Write, but FileAppend adds the bytes to the end
            /// of the file.
            /// </summary>
            public static int Append(Drive drive, string path, string file, byte[] data, int offset, int length)
            {
                int rc = -1;
                try
                {
                    if (GetDrive(drive).VolumeWriteLock)
                    {
                        return -11;
                    }
                    else if (GetDrive(drive).VolumeFreeMem >= length)
                    {
                        rc = GetDrive(drive).FileAppend(path, file, data, offset, length);
                    }
                    else
                    {
                        LogEx("cFile.Write", "Volume out of space", drive, path, file);
                    }
                }
                catch (Exception e)
                {
                    LogEx("cFile.Append", e.Message, drive, path, file);
                }
                return rc;
            }

            /// <summary>
            /// ASCII encoding gives one byte per character, so s.Length equals the byte count;
            /// characters outside ASCII are encoded as a '?' byte.
            /// </summary>
            public static int AppendAsciiString(Drive drive, string path, string file, String s)
            {
                byte[] data = System.Text.Encoding.ASCII.GetBytes(s);
                return Append(drive, path, file, data, 0, s.Length);
            } 

            /// <summary>
            /// Returns -11 when write-locked, otherwise FileDelete's result, or -1 on exception.
            /// </summary>
            public static int Delete(Drive drive, string path, string name)
            {
                int rc = -1;
                try
                {
                    if (GetDrive(drive).VolumeWriteLock)
                    {
                        return -11;
                    }
                    rc = GetDrive(drive).FileDelete(path, name);
                }
                catch (Exception e)
                {
                    LogEx("cFile.Delete", e.Message, drive, path, name);
                }
                return rc;
            }

            /// <summary>
            /// Reads the whole source into memory under the MAX_READ_SIZE limit and writes it
            /// through Write, so the destination's lock and space checks apply; the write runs only
            /// when the read returned 0, and the result is the first nonzero code from these steps.
            /// </summary>
            public static int Copy(Drive driveSrc, string pathSrc, string fileSrc,
                                    Drive driveDest, string pathDest, string fileDest)
            {
                int rc = -1;
                try
                {
                    byte[] b;
                    rc = Read(driveSrc, pathSrc, fileSrc, out b);
                    if (rc == 0)
                        rc = Write(driveDest, pathDest, fileDest, b);
                }
                catch { }
                return rc;
            }

            /// <summary>
            /// The source is deleted only when the copy returned 0, so a failed copy leaves the
            /// source in place; a failed delete leaves both files and returns Delete's code.
            /// </summary>
            public static int Move(Drive driveSrc, string pathSrc, string fileSrc,
                                    Drive driveDest, string pathDest, string fileDest)
            {
                int rc = -1;
                try
                {
                    rc = Copy(driveSrc, pathSrc, fileSrc, driveDest, pathDest, fileDest);
                    if (rc == 0)
                        rc = Delete(driveSrc, pathSrc, fileSrc);
                }
                catch { }
                return rc;
            }
        }// cFile
        #endregion


        #region Class handling directories in a filesystem
        //----------------------------------------------------------
        // Foldernames are relative to the fileManager, 
        // hence not including the drive designator prefix 
        //----------------------------------------------------------
        public class cDirectory
        {
            /// <summary>
            /// Request text for this class's GetFiles logging, separate from the outer class's
            /// field of the same name.
            /// </summary>
            static string debugMsg = string.Empty;

            public static string GetRootPath(Drive drive)
            {
                return GetDrive(drive).VolumeRoot;
            }

            /// <summary>
            /// Adds a backslash only when the path lacks one, so "data" and "\data" both give the
            /// drive root followed by "\data".
            /// </summary>
            public static string GetFullPath(Drive drive, string path)
            {
                if(path.StartsWith("\\"))
                    return GetRootPath(drive) + path;
                else
                    return GetRootPath(drive) + @"\" + path;
            }

            public static bool SplitFullPath(string FullPath, ref Drive drive, ref string path)
            {
                return false;
            }


            /// <summary>
            /// A DirectoryExists code of 0 means present; other codes and exceptions give false.
            /// </summary>
            public static bool Exists(Drive drive, string path)
            {
                try
                {
                    return GetDrive(drive).DirectoryExists(path) == 0;
                }
                catch (Exception e)
                {
                    LogEx("cDirectory.Exists", e.Message, drive, path);
                }
                return false;
            }

            /// <summary>
            /// Returns -11 when the volume is write-locked, otherwise DirectoryCreate's result, or
            /// -1 on exception.
            /// </summary>
            public static int Create(Drive drive, string path)
            {
                int rc = -1;
                try
                {
                    if (GetDrive(drive).VolumeWriteLock)
                    {
                        return -11;
                    }
                    rc = GetDrive(drive).DirectoryCreate(path);
                }
                catch (Exception e)
                {
                    LogEx("cDirectory.Create", e.Message, drive, path);
                }
                return rc;
            }

            /// <summary>
            /// Same lock check and return codes as Create, using DirectoryDelete.
            /// </summary>
            public static int Delete(Drive drive, string path)
            {
                int rc = -1;
                try
                {
                    if (GetDrive(drive).VolumeWriteLock)
                    {
                        return -11;
                    }
                    rc = GetDrive(drive).DirectoryDelete(path);
                }
                catch (Exception e)
                {
                    LogEx("cDirectory.Delete", e.Message, drive, path);
                }
                return rc;
            }

            /// <summary>
            /// Both the exception text and the request are logged on failure, and an empty array is
            /// returned rather than null.
            /// </summary>
            public static string[] GetFiles(Drive drive, string path)
            {
                debugMsg = string.Format("Dir: {0}/{1}", drive, path);

                try
                {
                    return GetDrive(drive).DirectoryGetFiles(path);
                }
                catch (Exception e)
                {
                    LogEx("cDirectory.GetFiles", e.Message, drive, path);
                    LogEx("cDirectory.GetFiles", debugMsg, drive);
                }
                return new String[0];

            }
            /// <summary>
            /// searchPattern is handed to the drive unchanged; failures are handled as in the
            /// overload above.
            /// </summary>
            public static string[] GetFiles(Drive drive, string path, String searchPattern)
            {
                debugMsg = string.Format("Dir: {0}/{1}", drive, path);

                try
                {
                    return GetDrive(drive).DirectoryGetFiles(path, searchPattern);
                }
                catch (Exception e)
                {
                    LogEx("cDirectory.GetFiles", e.Message, drive, path);
                    LogEx("cDirectory.GetFiles", debugMsg, drive);
                }
                return new String[0];
            }

            /// <summary>
            /// Prefixes each returned name with the folder's full name from cPathInfo and a
            /// backslash, so "a.xml" becomes "&lt;full folder&gt;\a.xml"; the drive's array is
            /// changed in place and returned, or an empty array on error.
            /// </summary>
            public static string[] GetFilesFullName(Drive drive, string path)
            {
                try
                {
                    string [] files = GetDrive(drive).DirectoryGetFiles(path);

                    for (int i = 0; i < files.Length; i++)
                    {
                        cPathInfo fileInfo = new cPathInfo(drive, path);
                        files[i] = string.Format("{0}\\{1}", fileInfo.FullName, files[i]);
                    }
                    return files;
                }
                catch (Exception e)
                {
                    LogEx("cDirectory.GetFiles", e.Message, drive, path);
                }
                return new String[0];
            }
        }// cDirectory
        #endregion
    }
    #endregion

    #region Class handling file system volumes
    /// <summary>
    /// Instance wrapper bound to one Drive that exposes the nested static checks as members; each
    /// property read queries the drive again, so no value is cached.
    /// </summary>
    public class cVolumeInfo
    {
        private Drive _drive;

        public cVolumeInfo(Drive Drive)
        {
            _drive = Drive;
        }
        
        public bool Lock()
        {
            return cFileManager.cVolumeInfo.Lock(_drive);
        }
        
        public bool IsReady
        {
            get { return cFileManager.cVolumeInfo.IsReady(_drive);} 
        }

        public bool IsWriteable
        { 
            get { return cFileManager.cVolumeInfo.IsWriteable(_drive);} 
        }
        
        public long TotalMem
        { 
            get { return cFileManager.cVolumeInfo.TotalMem(_drive);} 
        }
        
        public long UsedMem
        { 
            get { return cFileManager.cVolumeInfo.UsedMem(_drive);} 
        }

        public int UsedMemPercentage
        { 
            get { return cFileManager.cVolumeInfo.UsedMemPercentage(_drive);} 
        }
        
        public long FreeMem
        { 
            get { return cFileManager.cVolumeInfo.FreeMem(_drive);} 
        }
    }// cVolumeInfo
    #endregion
}
