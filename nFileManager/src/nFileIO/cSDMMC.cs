/*
 * Presents a memory card root as a drive. File and directory calls hand the root to FatIO under
 * lock(this), and calls that change the card are refused while the write-lock flag is set. These
 * are write, append, file delete, directory create and directory delete. Capacity and free space
 * are not cached between uses: each volume property queries the card through OpenNETCF's
 * StorageCard before returning. Off Windows CE the root is prefixed with the hardware root path.
 */
using System;
using OpenNETCF.WindowsCE;
using OpenNETCF.IO;


namespace nFileIO
{
    public class cSDMMC : IDrive
    {
        /// <summary>
        /// Last figures from GetFreeSpace; they start at zero and keep their old values when a
        /// query fails.
        /// </summary>
        private long _Capacity;
        private long _FreeMemory;
        private bool _WriteLock;
        private string _DriveRoot = "";

        #region cSDMMC Constructor Method

        public cSDMMC(string DriveRoot)
        {
            _DriveRoot = DriveRoot;
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                _DriveRoot = nHardware.cHardware.RootPath + _DriveRoot;
            }

            cVolume Volume = new cVolume();
        }

        #endregion
        #region cSDMMC Properties

        public string VolumeRoot { get { return _DriveRoot; } }
        /// <summary>
        /// Each property makes its own card query, so capacity and free space read one after the
        /// other can come from different moments.
        /// </summary>
        public long VolumeCapacity { get { GetFreeSpace(); return _Capacity; } }
        /// <summary>
        /// Used is derived rather than queried: TotalBytes of 1,000,000,000 and TotalFreeBytes of
        /// 400,000,000 give 600,000,000.
        /// </summary>
        public long VolumeUsedMem { get { GetFreeSpace(); return (_Capacity - _FreeMemory); } }
        public long VolumeFreeMem { get { GetFreeSpace(); return _FreeMemory; } }
        public int VolumeReady { get { return DirectoryExists(""); } }
        /// <summary>
        /// Set under the same lock the changing calls hold while checking it, so the flag cannot
        /// change between a check and its FatIO call.
        /// </summary>
        public bool VolumeWriteLock { get { return _WriteLock; } set { lock (this) { _WriteLock = value; } } }
        #endregion
        #region cSDMMC Private Method
        
        private bool GetFreeSpace()
        {
            try
            {
                // Capacity and free space come from one query, so within one refresh they agree
                // with each other.
                StorageCard.DiskFreeSpace DiskSpace = StorageCard.GetDiskFreeSpace(_DriveRoot);
                _Capacity = DiskSpace.TotalBytes;
                _FreeMemory = DiskSpace.TotalFreeBytes;
            }
            catch
            {
                // On failure the previous figures stay in place; the properties ignore this result
                // and return them anyway.
                return false;
            }
            
            return true;
        }
        #endregion
        #region cSDMMC Public Method

        public int FileExists(string path, string fileName)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileExists(_DriveRoot, path, fileName);
            }
            return ret;
        }
        /// <summary>
        /// Reads, sizes, existence checks and listings are not gated by the write lock.
        /// </summary>
        public int FileRead(string path, string fileName, out byte[] data, int offset, int count)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileRead(_DriveRoot, path, fileName, out data, offset, count);
            }
            return ret;
        }

        public int FileWrite(string path, string fileName, byte[] data, int offset, int count)
        {
            int ret;
            lock (this)
            {
                // -4 is the refusal code for a write-locked volume, and FatIO is not called.
                // Append, file delete, directory create and directory delete check the same flag.
                if (_WriteLock)
                {
                    ret = -4;
                }
                else
                {
                    ret = FatIO.FileWrite(_DriveRoot, path, fileName, data, offset, count);
                }
            }


            return ret;
        }

        public int FileAppend(string path, string fileName, byte[] data, int offset, int count)
        {
            int ret;
            lock (this)
            {
                if (_WriteLock)
                {
                    ret = -4;
                }
                else
                {
                    ret = FatIO.FileAppend(_DriveRoot, path, fileName, data, offset, count);
                }
            }


            return ret;
        }

        public int FileDelete(string path, string fileName)
        {
            int ret;
            lock (this)
            {
                if (_WriteLock)
                {
                    ret = -4;
                }
                else
                {
                    ret = FatIO.FileDelete(_DriveRoot, path, fileName);
                }
            }
            return ret;
        }

        public long FileSize(string path, string fileName)
        {
            long ret;
            lock (this)
            {
                ret = FatIO.FileSize(_DriveRoot, path, fileName);
            }
            return ret;
        }

        /// <summary>
        /// VolumeReady calls this with an empty path and returns its status code for the root.
        /// </summary>
        public int DirectoryExists(string path)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.DirectoryExists(_DriveRoot, path);
            }
            return ret;
        }

        public int DirectoryCreate(string path)
        {
            int ret;
            lock (this)
            {
                if (_WriteLock)
                {
                    ret = -4;
                }
                else
                {
                    ret = FatIO.DirectoryCreate(_DriveRoot, path);
                }
            }
            return ret;
        }

        public int DirectoryDelete(string path)
        {
            int ret;
            lock (this)
            {
                if (_WriteLock)
                {
                    ret = -4;
                }
                else
                {
                    ret = FatIO.DirectoryDelete(_DriveRoot, path);
                }
            }

            return ret;
        }

        /// <summary>
        /// Listing shares the lock with the changing calls, so it never interleaves with a write,
        /// append or delete made through this object.
        /// </summary>
        public string[] DirectoryGetFiles(string path)
        {
            string[] FileNames;
            lock (this)
            {
                FileNames = FatIO.DirectoryGetFiles(_DriveRoot, path);
            }

            return FileNames;
        }

        public string[] DirectoryGetFiles(string path, string searchPattern)
        {
            string[] FileNames;

            lock (this)
            {
                FileNames = FatIO.DirectoryGetFiles(_DriveRoot, path, searchPattern);
            }

            return FileNames;
        }
        #endregion
        #region cSDMMC Nested Class

        public class cVolume
        {
            public cVolume()
            {
            }
        }
        #endregion
    }
}
