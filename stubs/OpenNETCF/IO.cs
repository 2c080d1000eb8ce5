// Stand-in for OpenNETCF.IO.FileEx (file times) and OpenNETCF.WindowsCE.StorageCard (free space
// of a memory card): hands on to System.IO.File and System.IO.DriveInfo.
using System;
using System.IO;

namespace OpenNETCF.IO
{
    public static class FileEx
    {
        public static DateTime GetCreationTime(string fileName) { return File.GetCreationTime(fileName); }
        // Linux keeps no creation time that can be set: Mono reads it as the older of the change and
        // the write time, so the write time is set too, and the time set is read back.
        public static void SetCreationTime(string fileName, DateTime time) { File.SetCreationTime(fileName, time); File.SetLastWriteTime(fileName, time); }
    }
}

namespace OpenNETCF.WindowsCE
{
    public static class StorageCard
    {
        public struct DiskFreeSpace
        {
            public long TotalBytes, TotalFreeBytes;
        }

        /// <summary>
        /// The space of the file system that holds the folder; throws if the folder is missing.
        /// </summary>
        public static DiskFreeSpace GetDiskFreeSpace(string directoryName)
        {
            if (!Directory.Exists(directoryName))
                throw new DirectoryNotFoundException(directoryName);
            string path = Path.GetFullPath(directoryName);
            DriveInfo drive = null;
            foreach (DriveInfo d in DriveInfo.GetDrives())
                if (path.StartsWith(d.RootDirectory.FullName) && (drive == null || d.RootDirectory.FullName.Length > drive.RootDirectory.FullName.Length))
                    drive = d;
            return new DiskFreeSpace { TotalBytes = drive.TotalSize, TotalFreeBytes = drive.TotalFreeSpace };
        }
    }
}
