/*
 * Presents one folder as a drive: every file and directory call passes the folder root to FatIO
 * under lock(this), and calls that change content then recompute the volume figures. Off Windows
 * CE the root is prefixed with the hardware root path. Capacity comes from one of two sources.
 * With a limit given to the constructor, used space is measured as the folder's size. Otherwise
 * the whole drive's figures apply, which FatIO supplies on Windows CE and which the one-argument
 * constructor presets elsewhere.
 */
using System;


namespace nFileIO
{
    public class cFAT : IDrive
    {
        private long _DriveCapacity;
        private long _DriveFreeMemory;
        private long _DriveAvailable;

        /// <summary>
        /// Set by the constructor; zero or below selects the drive figures instead.
        /// </summary>
        private long _LimitCapacity;
        private long _Capacity;
        private long _UsedMemory;
        private long _FreeMemory;
        private bool _WriteLock;

        private string _DriveRoot = "";

        #region cFAT Counstructor Method

        public cFAT (string DriveRoot, long Capacity, bool SupportSubfolder)
        {
            _DriveRoot = DriveRoot;
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                _DriveRoot = nHardware.cHardware.RootPath + _DriveRoot;
            }

            _LimitCapacity = Capacity;            
            FatInit();
        }

        /// <summary>
        /// Off Windows CE the drive figures stay at zero here, so a Capacity of zero or less
        /// reports zero capacity, zero used and zero free.
        /// </summary>
        public cFAT(string DriveRoot, long Capacity)
        {
            _DriveRoot = DriveRoot;
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                _DriveRoot = nHardware.cHardware.RootPath + _DriveRoot;
            }

            _LimitCapacity = Capacity;            
            FatInit();
        }


        /// <summary>
        /// With no limit, off Windows CE the drive is treated as 10 * 1024 * 1024 = 10,485,760
        /// bytes of capacity and free space. Nothing updates these fields there, so used stays 0
        /// whatever is written.
        /// </summary>
        public cFAT(string DriveRoot)
        {
            _DriveRoot = DriveRoot;
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                _DriveRoot = nHardware.cHardware.RootPath + _DriveRoot;
                _DriveCapacity = 10 * 1024 * 1024;
                _DriveFreeMemory = 10 * 1024 * 1024;
                _DriveAvailable = 10 * 1024 * 1024;
            }
            FatInit();
        }

        private void FatInit()
        {            
            // The volume is created only when the root has a backslash after its first character:
            // "\Temp\BACKUP\x" qualifies, while "\Storage" (last backslash at index 0) does not.
            // The figures are computed either way.
            if (_DriveRoot.LastIndexOf(@"\") > 0)
            {
                VolumeCreate();
            }
            CalculateContent();
        }
        #endregion
        #region cFAT Private Method
        /// <summary>
        /// With a limit, used is the folder's size and free is the limit minus it: a limit of
        /// 1,000,000 and a folder of 250,000 give free 750,000, and a folder larger than the limit
        /// gives a negative free value. Without a limit, used is drive capacity minus drive free.
        /// An exception returns false and leaves whatever was assigned before it.
        /// </summary>
        private bool CalculateContent()
        {
            try
            {
                // Only Windows CE asks FatIO for live drive figures; elsewhere the preset or zero
                // values are used.
                if (Environment.OSVersion.Platform == PlatformID.WinCE)
                {
                    FatIO.GetFreeSpace(_DriveRoot, ref _DriveCapacity, ref _DriveFreeMemory, ref _DriveAvailable);
                }
                if (_LimitCapacity > 0)
                {
                    _Capacity = _LimitCapacity;
                    _UsedMemory = FatIO.DirectorySize(_DriveRoot);
                    _FreeMemory = _Capacity - _UsedMemory;
                }
                else
                {
                    _Capacity = _DriveCapacity;
                    _UsedMemory = _DriveCapacity - _DriveFreeMemory;
                    _FreeMemory = _DriveFreeMemory;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion
        #region cFAT Properties

        public string VolumeRoot { get { return _DriveRoot; } }
        public long VolumeCapacity { get { return _Capacity; } }
        public long VolumeUsedMem { get { return _UsedMemory; } }
        public long VolumeFreeMem { get { return _FreeMemory; } }
        /// <summary>
        /// Reports the status code of DirectoryExists on the root rather than a boolean.
        /// </summary>
        public int VolumeReady { get { return DirectoryExists(""); } }
        public bool VolumeWriteLock { get { return _WriteLock; } set { lock (this) { _WriteLock = value; } } }
		#endregion
		#region cFAT Public Method
        private int VolumeCreate()
        {
            int ret;
            lock (this)
            {			   
                ret = FatIO.VolumeCreate(_DriveRoot);
                CalculateContent();
            }
            return ret;
        }
        public int FileExists(string path, string fileName)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileExists(_DriveRoot, path, fileName);
            }
            return ret;
        }

        public int FileRead(string path, string fileName, out byte[] data, int offset, int count)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileRead(_DriveRoot, path, fileName, out data, offset, count);
            }
            return ret;
        }

        /// <summary>
        /// Overload outside IDrive, without offset or count, used by cBackup to copy files to and
        /// from flash.
        /// </summary>
        public int FileRead(string path, string fileName, out byte[] data)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileRead(_DriveRoot, path, fileName, out data);
            }
            return ret;
        }

        public int FileWrite(string path, string fileName, byte[] data, int offset, int count)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileWrite(_DriveRoot, path, fileName, data, offset, count);
                // Recomputed inside the lock so the figures match the folder as this write left
                // it; append and both deletes do the same.
                CalculateContent();
            }
            return ret;
        }

        public int FileAppend(string path, string fileName, byte[] data, int offset, int count)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileAppend(_DriveRoot, path, fileName, data, offset, count);
                CalculateContent();
            }
            return ret;
        }

        public int FileDelete(string path, string fileName)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.FileDelete(_DriveRoot, path, fileName);
                CalculateContent();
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

        public int DirectoryExists(string path)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.DirectoryExists(_DriveRoot, path);
            }
            return ret;
        }

        /// <summary>
        /// Unlike the other changing calls, this does not refresh the figures; they catch up at the
        /// next write, append or delete.
        /// </summary>
        public int DirectoryCreate(string path)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.DirectoryCreate(_DriveRoot, path);
            }
            return ret;
        }

        public int DirectoryDelete(string path)
        {
            int ret;
            lock (this)
            {
                ret = FatIO.DirectoryDelete(_DriveRoot, path);
                CalculateContent();
            }
            return ret;
        }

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
    }
}
