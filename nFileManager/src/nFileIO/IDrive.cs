/*
 * Declares the drive contract that the backup, FAT folder and memory card classes implement: file
 * and directory calls addressed by a path and file name, plus volume figures. Most calls report an
 * int status code; sizes and capacities are longs.
 */
namespace nFileIO
{
    public interface IDrive
    {
        int FileRead(string path, string fileName, out byte[] data, int offset, int count);
        int FileWrite(string path, string fileName, byte[] data, int offset, int count);
        int FileAppend(string path, string fileName, byte[] data, int offset, int count);
        int FileExists(string path, string fileName);
        int FileDelete(string path, string fileName);
        long FileSize(string path, string fileName);

        int DirectoryExists(string path);
        int DirectoryCreate(string path);
        int DirectoryDelete(string path);
        string[] DirectoryGetFiles(string path);
        string[] DirectoryGetFiles(string path, string searchPattern);

        long VolumeCapacity { get; }
        long VolumeUsedMem { get; }
        long VolumeFreeMem { get; }
        int VolumeReady { get; }
        string VolumeRoot { get; }
        bool VolumeWriteLock { get; set; }

    }
}
