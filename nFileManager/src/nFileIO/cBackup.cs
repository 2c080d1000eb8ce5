/*
 * Keeps a set of files in a working FAT folder under \Temp\BACKUP\ plus the given name, and
 * mirrors that folder onto two raw flash blocks. File calls go straight to the working folder, and
 * nothing reaches flash until VolumeBackup rewrites both blocks from the folder's file list. The
 * constructor calls VolumeRestore, so the folder is refilled from flash, first block first, as
 * soon as the object exists. Directory calls are not passed through.
 */
namespace nFileIO
{
    public class cBackup : IDrive
    {
        uint RAWBLOCK_COPY1;
        uint RAWBLOCK_COPY2;
        
        RawFileDisk BackupCopy1;
        RawFileDisk BackupCopy2;
        cFAT BackupTemp;

        bool IsLocked;
        bool _WriteLock;

        public cBackup(string Name, uint FlashBlock_for_Copy1, uint FlashBlock_for_Copy2)
        {
            RAWBLOCK_COPY1 = FlashBlock_for_Copy1;
            RAWBLOCK_COPY2 = FlashBlock_for_Copy2;

            BackupCopy1 = new RawFileDisk(FlashBlock_for_Copy1, @"BACKUP-A-001");
            BackupCopy2 = new RawFileDisk(FlashBlock_for_Copy2, @"BACKUP-B-001");

            // The folder's capacity limit is the first raw copy's MemTotal, so VolumeCapacity and
            // VolumeFreeMem measure the folder against that size.
            BackupTemp = new cFAT(@"\Temp\BACKUP\" + Name, BackupCopy1.MemTotal);

            // Fills the working folder from flash before any caller reads it; the status code is
            // not kept.
            VolumeRestore();
        }



        #region cBackup Properties
        public string VolumeRoot { get { return ""; } }
        public int VolumeReady { get { return 0; } }
        public uint VolumeFileCount { get { return (uint)BackupTemp.DirectoryGetFiles("").Length; } }
        public int VolumeFileSize { get { int ret =0; ; return ret; } }
        public long VolumeUsedMem { get { return BackupTemp.VolumeUsedMem; } }
        public long VolumeCapacity { get { return BackupTemp.VolumeCapacity; } }
        public long VolumeFreeMem { get { return BackupTemp.VolumeFreeMem; } }
        /// <summary>
        /// Setting the flag either way also sets IsLocked, inside the same lock that Lock and
        /// UnLock use.
        /// </summary>
        public bool VolumeWriteLock { get { return _WriteLock; } set { lock (this) { _WriteLock = value; IsLocked = true; } } }
        #endregion
        #region cBackup Public Method
        public int FileExists(string path, string fileName)
        {
            int ret;
            lock (this)
            {
                ret = BackupTemp.FileExists(path, fileName);
            }
            return ret;
        }
        public int FileRead(string path, string fileName, out byte[] data, int offset, int count)
        {
            return BackupTemp.FileRead(path, fileName, out data, offset, count);
        }

        public int FileWrite(string path, string fileName, byte[] data, int offset, int count)
        {
            return BackupTemp.FileWrite(path, fileName, data, offset, count);
        }

        public int FileAppend(string path, string fileName, byte[] data, int offset, int count)
        {
            return BackupTemp.FileAppend(path, fileName, data, offset, count);
        }

        public int FileDelete(string path, string fileName)
        {
            return BackupTemp.FileDelete(path, fileName);
        }

        public long FileSize(string path, string fileName)
        {
            return BackupTemp.FileSize(path, fileName);
        }

        /// <summary>
        /// Returns -1 for every path without consulting the working folder; DirectoryCreate and
        /// DirectoryDelete do the same.
        /// </summary>
        public int DirectoryExists(string path)
        {
            return -1;
        }

        public int DirectoryCreate(string path)
        {
            return -1;
        }

        public int DirectoryDelete(string path)
        {
            return -1;
        }

        public string[] DirectoryGetFiles(string path)
        {
            return BackupTemp.DirectoryGetFiles(path);
        }

        public string[] DirectoryGetFiles(string path, string searchPattern)
        {
            return BackupTemp.DirectoryGetFiles(path, searchPattern);
        }
        public void Lock()
        {
            lock (this)
            {
                IsLocked = true;
            }
        }

        public void UnLock()
        {
            lock (this)
            {
                if (IsLocked)
                {
                    IsLocked = false;
                }
            }
        }

        /// <summary>
        /// Copy A is formatted and fully rewritten before copy B is touched, so if an exception
        /// stops the run partway, B still holds the previous set while A is being written. Any
        /// exception returns OP_ERROR; NO_ERR comes only after both passes.
        /// </summary>
        public int VolumeBackup()
        {
            try
            {
                // The list is taken once and reused for both passes, so both copies receive the
                // same file set.
                string[] files = BackupTemp.DirectoryGetFiles("");

                BackupCopy1.Format();
                foreach (string file in files)
                {
                    byte[] data;
                    BackupTemp.FileRead("", file, out data);
                    BackupCopy1.FileWrite(file, data);
                }

                BackupCopy2.Format();
                foreach (string file in files)
                {
                    byte[] data;
                    BackupTemp.FileRead("", file, out data);
                    BackupCopy2.FileWrite(file, data);
                }
            }
            catch
            {
                return DriveErrorCode.OP_ERROR;
            }

            return DriveErrorCode.NO_ERR;
        }

        /// <summary>
        /// Copies every readable file from copy A into the folder, then takes from copy B only
        /// names the folder still lacks, so A wins where both hold a name. For example, if A holds
        /// x and y and B holds y and z, the folder gets x and y from A and z from B. Folder files
        /// that neither copy names stay in place. An exception returns OP_ERROR and keeps whatever
        /// was written up to then.
        /// </summary>
        public int VolumeRestore()
        {
            try
            {
                string[] files = BackupCopy1.Files();
                foreach (string file in files)
                {
                    byte[] data;
                    // A file that A cannot read is skipped here; the pass over B can still supply
                    // it if the folder lacks it.
                    if (BackupCopy1.FileRead(file, out data) == DriveErrorCode.NO_ERR)
                    {
                        BackupTemp.FileWrite("", file, data, 0, data.Length);
                    }
                }

                string[] filesB = BackupCopy2.Files();
                foreach (string file in filesB)
                {
                    byte[] data;
                    // Any status other than NO_ERR counts as absent.
                    if (BackupTemp.FileExists("", file) != DriveErrorCode.NO_ERR)
                    {
                        if (BackupCopy2.FileRead(file, out data) == DriveErrorCode.NO_ERR)
                        {
                            BackupTemp.FileWrite("", file, data, 0, data.Length);
                        }
                    }
                }
            }
            catch
            {
                return DriveErrorCode.OP_ERROR;
            }

            return DriveErrorCode.NO_ERR;
        }
        #endregion 

    }
}
