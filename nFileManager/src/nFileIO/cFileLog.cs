using System;
using System.Collections;

namespace nFileIO
{

    /// <summary>
    /// This class implements a filesystem in log structure. It uses the RawFileDisk class
    /// to handle hardware dependancies. The filesystem is flat, because
    /// there can only be one virtual folder where all files are stored.
    /// </summary>	
    public class cFileLog : IDrive
    {

        /// <summary>
        /// Universal folders
        /// Supported folder names are as follows:
        ///	\all		All files	
        ///	\all\new	Files that are neither archived nor deleted	
        ///	\private	Private files that are not deleted
        ///	\public	Files that are neither private nor deleted
        /// </summary>
        public const string VFOLDER_PUBLIC = @"\public";
        public const string VFOLDER_PRIVATE = @"\private";
        public const string VFOLDER_ALL = @"\all";
        public const string VFOLDER_ALLNEW = @"\all\new";

        private uint RAWBLOCK_FIRST;		// flash memory block identifier of the flash memory
        private uint RAWBLOCK_LAST;	// flash memory block identifier of the flash memory
        private uint DISK_CNT;         // number of raw disks

        private struct FileDirItem
        {
            public uint DiskNo;
            public RawFileDisk.FileDetails FileDetails;
        }

        private RawFileDisk[] FileDisk;

        /// <summary>
        /// This property is used to simulate a file system lock
        /// </summary>
        private bool IsLocked;

        private bool _WriteLock;

        /// <summary>
        /// This is the global index that this class is using to
        /// quickly react and handle file system queries
        /// </summary>
        private System.Collections.Hashtable fdl;

        private int ActualWriteDiskNo = -1;

        /// <summary>
        /// This constructor generates an new hashed and indexed 
        /// multidisk log file system on a raw flash memory block.
        /// The first write uses the first empty disk (or the last disk if none is empty)
        /// until it is full and then continues with the next disk.
        /// Whenever the write disk changes, the disk after it is formatted.
        /// </summary>
        /// <param name="FlashBlockStart">First raw flash block of the file log</param>
        /// <param name="FlashBlockEnd">Last raw flash block of the file log</param>
        public cFileLog(uint FlashBlockStart, uint FlashBlockEnd)
        {
            RAWBLOCK_FIRST = FlashBlockStart;
            RAWBLOCK_LAST = FlashBlockEnd;
            // One raw disk per flash block, so a range of 4..7 gives four disks; an end below the
            // start wraps the unsigned subtraction.
            DISK_CNT = (uint)(FlashBlockEnd - FlashBlockStart + 1);
            FileDisk = new RawFileDisk[DISK_CNT];
            InitFileLog();
        }

        /// <summary>
        /// This function is needed for the generating the file log only
        /// </summary>
        private void InitFileLog()
        {
            lock (typeof(cFileLog))
            {
                fdl = new Hashtable();

                for (uint i = 0; i < DISK_CNT; i++)
                {
                    // Every disk shares the same identifier string, so each one is told apart only
                    // by its flash block number.
                    FileDisk[i] = new RawFileDisk(RAWBLOCK_FIRST + i, "FILELOG-0101");
                    // The index is filled from what is already on flash, so files written before a
                    // restart stay reachable by name.
                    fdlAddFileDisk(i);
                }
            }
        }

        /// <summary>
        /// This function is used to add a RawFile's content to the index
        /// </summary>
        /// <param name="diskNo">RawFile part of this FileLog</param>
        private void fdlAddFileDisk(uint diskNo)
        {
            System.Collections.Hashtable fdl2;
            // The lock object is the index itself, so a caller that already holds it can enter
            // again on the same thread.
            lock (fdl2 = fdl)
            {
                string[] files = FileDisk[diskNo].Files();	// Get all files on that disk

                foreach (string f in files)
                {
                    // Call file info for every file on that disk
                    try
                    {
                        RawFileDisk.FileDetails info = new RawFileDisk.FileDetails();
                        if (FileDisk[diskNo].FileInfo(f, ref info) == 0)
                        {
                            // Generate a new directory record in index for that file 
                            FileDirItem fdi = new FileDirItem();
                            fdi.DiskNo = diskNo; // store file's disk identifier
                            fdi.FileDetails = info; // store file's directory
                            // Hashtable.Add throws on a duplicate key; the catch below drops the
                            // second copy, so the disk scanned first keeps the entry.
                            fdl.Add(f, fdi);	// Rawfiles are stored case sensitive
                        }
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// This function is used to remove a RawFile's content from the index
        /// </summary>
        /// <param name="diskNo">RawFile part of this FileLog</param>
        private void fdlRemoveFileDisk(uint diskNo)
        {
            lock (typeof(cFileLog))
            {
                // The name list is taken from the index before the inner lock, so removing entries
                // does not change a collection being enumerated.
                string[] files = DirectoryGetFiles(""); // get all files from index

                System.Collections.Hashtable fdl2;
                lock (fdl2 = fdl)
                {
                    foreach (string f in files)
                    {
                        try
                        {
                            // Every file name that is stored in the index
                            if (fdl.ContainsKey(f))
                            {
                                // Look for the file's volume with diskNo.
                                // Remove the record in the index with file's 
                                // directory stored in the deleted raw file.
                                uint v = ((FileDirItem)fdl[f]).DiskNo;
                                // Only entries recorded for this disk are dropped; a name stored
                                // on another disk stays indexed.
                                if (v == diskNo) fdl.Remove(f);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reload the index entries of one disk of the indexed and hashed multidisk log file system
        /// </summary>
        /// <param name="diskNo"></param>
        private void fdlRefreshFileDisk(uint diskNo)
        {
            System.Collections.Hashtable fdl2;
            lock (fdl2 = fdl)
            {
                try
                {
                    // Remove must come before add, otherwise Hashtable.Add would throw for every
                    // name still indexed on this disk and the new details would not be picked up.
                    fdlRemoveFileDisk(diskNo);
                    fdlAddFileDisk(diskNo);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Remove all files from the index and synchronize it compeletly with the disks
        /// </summary>
        private void fdlRefreshFileDisk()
        {
            System.Collections.Hashtable fdl2;
            lock (fdl2 = fdl)
            {
                // Clearing first means the per-disk remove step finds nothing left, and the
                // rebuild comes only from the disks.
                fdl.Clear();

                for (uint i = 0; i < DISK_CNT; i++)
                {
                    fdlRefreshFileDisk(i);
                }
            }
        }

        /// <summary>
        /// Get the actual disk number that is used to write the next file in memory
        /// </summary>
        /// <param name="datLen"></param>
        /// <param name="UseDiskNo"></param>
        /// <returns></returns>
        private int GetActualDiskNo(int datLen, ref uint UseDiskNo)
        {
            // Adds 66 bytes to the data length for each file's space beyond its data, so a 100
            // byte file needs 166 free bytes on the write disk.
            datLen += 66;


            // The write disk is chosen once, on the first write after construction.
            if (ActualWriteDiskNo < 0)
            {
                ActualWriteDiskNo = 0;

                // Find best memory for first query result
                for (int i = 0; i < DISK_CNT; i++)
                {
                    // Stops at the first empty disk; if disks 0 and 1 hold data and disk 2 is
                    // empty, writing starts on disk 2. If no disk is empty, the last disk is used.
                    if (FileDisk[i].MemUsed == 0) break;
                    ActualWriteDiskNo = i;
                }
            }

            // Moves on to the next disk while the current one has too little room. A length that
            // fits on no disk would keep this loop running forever; FileWrite limits the count
            // before calling here.
            while (FileDisk[ActualWriteDiskNo].MemFree < datLen)	/// do while flash mem block is full
            {
                ActualWriteDiskNo = ((ActualWriteDiskNo + 1) % ((int)DISK_CNT));
                // The disk after the new write disk is wiped in advance, so one empty disk always
                // lies ahead of the writes. With 4 disks, moving to disk 3 formats disk 0, and its
                // files leave the index.
                uint i = ((uint)(ActualWriteDiskNo + 1)) % DISK_CNT;
                FileDisk[i].Format();
                // Files on the wiped disk are removed from the index so no lookup points at erased
                // flash.
                fdlRefreshFileDisk(i);
            }

            UseDiskNo = (uint)ActualWriteDiskNo;
            return 0;
        }


        /// <summary>
        /// The managers virtualized file system root.
        /// </summary>
        /// <returns>Virtualized file system root because folder Drive.root is the basis to any file</returns>
        public string VolumeRoot { get { return ""; } }

        /// <summary>
        /// Tests whether the file log is ready for access
        /// </summary>
        /// <returns>0 if so, -1 if the file system is locked</returns>
        public int VolumeReady
        {
            get
            {
                if (IsLocked) return -1;
                return 0;
            }
        }

        /// <summary>
        /// Number of files stored on all disks
        /// </summary>
		public uint VolumeFileCount
        {
            get
            {
                uint cnt = 0;
                for (int i = 0; i < DISK_CNT; i++)
                    cnt += FileDisk[i].FileCount;
                return cnt;
            }
        }

        /// <summary>
        /// This property is used to get the used memory summed up over all disks
        /// </summary>
        /// <returns>Used memory of all disks in bytes</returns>
        public int VolumeFileSize
        {
            get
            {
                int sz = 0;
                for (int i = 0; i < DISK_CNT; i++)
                    sz += (int)FileDisk[i].MemUsed;
                return sz;
            }
        }

        /// <summary>
        /// Use this property to inquire how much space is used in total 
        /// on the flash memory.
        /// </summary>
        /// <returns>Used bytes of the actual write disk plus the total size
        /// of every other disk that holds new data</returns>
        public long VolumeUsedMem
        {
            get
            {
                long ret = 0;
                for (int i = 0; i < DISK_CNT; i++)
                {
                    // On the write disk only the bytes already written count as used.
                    if (i == ActualWriteDiskNo)
                        ret += FileDisk[i].HasNewData ? FileDisk[i].MemUsed : 0;
                    else
                        ret += FileDisk[i].HasNewData ? FileDisk[i].MemTotal : 0;
                }
                return ret;
            }
        }

        /// <summary>
        /// Use this property to find out how much flash memory you have
        /// </summary>
        /// <returns>Total size of all disks but one</returns>
        public long VolumeCapacity
        {
            get
            {
                // One disk is left out because the disk after the write disk is always kept
                // formatted. This assumes every disk has the size of disk 0.
                return (DISK_CNT - 1) * FileDisk[0].MemTotal;
            }
        }

        /// <summary>
        /// Use this property to find out how much space is still left on the flash memory
        /// </summary>
        public long VolumeFreeMem
        {
            get
            {
                // Can go below zero, because VolumeUsedMem counts whole disks and can add up to
                // more than the capacity.
                return VolumeCapacity - VolumeUsedMem;
            }
        }

        /// <summary>
        /// Get or Set the volume into readonly mode
        /// </summary>
        public bool VolumeWriteLock
        {
            get { return _WriteLock; }
            set
            {
                lock (typeof(cFileLog))
                {
                    _WriteLock = value;
                    // While the write lock is set, FileWrite returns -20; reads are not affected.
                }
            }
        }


        /// <summary>
        /// Test whether a file exists
        /// </summary>
        /// <param name="path">Virtual folder type; not used</param>
        /// <param name="fileName">File to test for; case sensitive</param>
        /// <returns>0 if the file exists in the index, otherwise -1</returns>
        public int FileExists(string path, string fileName)
        {
            lock (typeof(cFileLog))
            {
                // Works even while the file system is locked, and the path is ignored.
                if (fdl.ContainsKey(fileName)) return 0;
                return -1;
            }
        }

        /// <summary>
        /// Read out a file from a given folder
        /// </summary>
        /// <param name="path">Please insert any of the cFileLog virtual folder constants</param>
        /// <param name="fileName">Name of the file</param>
        /// <param name="data">Reference to byte array to read</param>
        /// <param name="offset">Start position in file</param>
        /// <param name="count">Lenth of data that is read from file</param>
        /// <returns></returns>
        public int FileRead(string path, string fileName, out byte[] data, int offset, int count)
        {
            data = new byte[0];
            // The out array is set first, so it is empty and not null on every early return.
            if (IsLocked) return -20;

            lock (typeof(cFileLog))
            {
                int res = -1;
                try
                {
                    if (fdl.ContainsKey(fileName))
                    {
                        uint v = ((FileDirItem)fdl[fileName]).DiskNo;
                        // Offset and count are not used; the whole file is read. The result is -1
                        // when the name is not in the index.
                        res = FileDisk[v].FileRead(fileName, out data);
                    }
                }
                catch
                {
                    res = -10;
                }
                return res;
            }
        }

        /// <summary>
        /// Write a file directly to the file system disks.
        /// Because data in log file system has a limited size, you may
        /// only write a limited chunk of data.
        /// This file will be stored in a raw disk with enough free memory.
        /// </summary>
        /// <param name="path">Virtual folder type; VFOLDER_PRIVATE marks the file as private</param>
        /// <param name="fileName">File to write; Filenames are always case sensitive</param>
        /// <param name="data">Data to write</param>
        /// <param name="offset">Position inside data where the file contents begin</param>
        /// <param name="count">Length of the data to be written. If it is too big
        /// the function will return an error statement.</param>
        /// <returns>Result of the raw disk write, -1 if the file already exists,
        /// -20 if the file system is locked, -30 if the data is too big, -10 on any other error</returns>
        public int FileWrite(string path, string fileName, byte[] data, int offset, int count)
        {
            if (IsLocked || _WriteLock) return -20;
            // The size limit is checked before the lock, and 66 bytes of each file's space are
            // kept within DISK_DAT_SIZE.
            if (count>(RawFileDisk.DISK_DAT_SIZE - 66)) return -30;

            lock (typeof(cFileLog))
            {
                int res = 0;
                uint DiskNo = 0;
                try
                {
                    // Names must be unique across all disks, because the index has one entry per
                    // name.
                    if (fdl.ContainsKey(fileName)) res = -1;
                    if (res == 0)
                    {
                        GetActualDiskNo(count, ref DiskNo);
                        // The caller's array is passed as is only when it holds exactly the file;
                        // otherwise the slice is copied to a new array.
                        if (offset == 0 && count == data.Length)
                        {
                            res = FileDisk[DiskNo].FileWrite(fileName, data);
                        }
                        else
                        {
                            byte[] t = new byte[count];
                            Array.Copy(data, offset, t, 0, count);
                            res = FileDisk[DiskNo].FileWrite(fileName, t);
                        }

                        if (path == VFOLDER_PRIVATE)
                        {
                            // This result replaces the write result, so a failed write can be
                            // hidden by a later private flag result.
                            res = FileDisk[DiskNo].FileSetPrivateFlag(fileName);
                        }
                    }
                }
                catch
                {
                    res = -10;
                }
                // Runs even after an error, so the index matches the disk that was written; on a
                // duplicate name DiskNo stays 0 and disk 0 is rescanned.
                fdlRefreshFileDisk(DiskNo);

                return res;
            }
        }

        /// <summary>
        /// Append data to end of file
        /// </summary>
        /// <param name="path">path of virtual folder where the data should be appended</param>
        /// <param name="fileName">Filename that wil be appended with data; case sensitive</param>
        /// <param name="data">Data block to append</param>
        /// <param name="offset">Position in file of data</param>
        /// <param name="count">Length of data to append</param>
        /// <returns>Result of function is error -30 because method not supported by RawFile</returns>
        public int FileAppend(string path, string fileName, byte[] data, int offset, int count)
        {
            return -30; // Method not supported
        }

        /// <summary>
        /// RawFile specific; Set the archiveflag inside of a file
        /// so that it is not treated as new in any way.
        /// </summary>
        /// <param name="fileName">Filename of file where to set the archiveflag in directory; case sensitive</param>
        /// <returns>-20 if the file system is locked, -10 if the file is not found or on error, otherwise -1</returns>
        public int SetArchiveFlag(string fileName)
        {
            if (IsLocked) return -20;

            lock (typeof(cFileLog))
            {
                int res = -1;
                uint DiskNo = 0;
                try
                {
                    // An unknown name makes the cast of null throw, which is turned into -10
                    // below.
                    DiskNo = ((FileDirItem)fdl[fileName]).DiskNo;
                    FileDisk[DiskNo].FileSetArchiveFlag(fileName);
                }
                catch
                {
                    res = -10;
                }

                // The index is refreshed so the archive flag is seen by the \all\new listing.
                fdlRefreshFileDisk(DiskNo);

                return res;
            }
        }

        /// <summary>
        /// Test the length of a file
        /// </summary>
        /// <param name="path">virtual folder string or blank if no special folder is suitable</param>
        /// <param name="fileName">File to test for its length</param>
        /// <returns>-20 if the file system is locked, 0 if the file is not found,
        /// otherwise the filelength in bytes.
		/// </returns>
        public long FileSize(string path, string fileName)
        {
            if (IsLocked) return -20;

            lock (typeof(cFileLog))
            {
                try
                {
                    // Reads the details cached in the index, not from flash; they are up to date
                    // only as of the last refresh of that disk.
                    RawFileDisk.FileDetails info = (RawFileDisk.FileDetails)((FileDirItem)fdl[fileName]).FileDetails;
                    return info.DataLength;
                }
                catch { }

                // A missing file and an empty file both return 0.
                return 0;
            }
        }

        /// <summary>
        /// Get the time of the last modification for a certain file
        /// </summary>
        /// <param name="path">virtual folder string or blank if no special folder is suitable</param>
        /// <param name="fileName">File to test for</param>
        /// <returns>Timestamp of the file, or DateTime.MinValue if the file is not found
        /// or the file system is locked.
		/// </returns>
        public DateTime FileTime(string path, string fileName)
        {
            if (IsLocked) return System.DateTime.MinValue;

            lock (typeof(cFileLog))
            {
                try
                {
                    RawFileDisk.FileDetails info = (RawFileDisk.FileDetails)((FileDirItem)fdl[fileName]).FileDetails;
                    return info.Timestamp;
                }
                catch { }

                return System.DateTime.MinValue;
            }
        }

        /// <summary>
        /// Delete a file that is accessable from a virtual file system folder
        /// </summary>
        /// <param name="path">path can be any virtual folder path</param>
        /// <param name="fileName">Name of the file to delete</param>
        /// <returns>-20 if the file system is locked, -10 if the file is not found
        /// or on error, otherwise -1.</returns>
        public int FileDelete(string path, string fileName)
        {
            if (IsLocked) return -20;

            lock (typeof(cFileLog))
            {
                int res = -1;
                uint DiskNo = 0;

                try
                {
                    // If the name is unknown, DiskNo stays 0 and disk 0 is refreshed anyway.
                    DiskNo = ((FileDirItem)fdl[fileName]).DiskNo;
                    FileDisk[DiskNo].FileDelete(fileName);
                }
                catch
                {
                    res = -10;

                }
                // The refresh after deleting removes the name only if the disk no longer lists it;
                // a disk that keeps it with a delete flag keeps it indexed.
                fdlRefreshFileDisk(DiskNo);

                return res;
            }
        }

        /// <summary>
        /// This function test whether a folder exists
        /// Essentially always -1 because of no folder support
        /// </summary>
        /// <param name="path"></param>
        /// <returns>Always -1</returns>
        public int DirectoryExists(string path)
        {
            return -1;
        }

        /// <summary>
        /// This function will create a new folder
        /// Essentially always -1 because of no folder support
        /// </summary>
        /// <param name="path"></param>
        /// <returns>-1 - You did a wrong file access method, this one has no folders at all :(</returns>
        public int DirectoryCreate(string path)
        {
            return -1;
        }

        /// <summary>
        /// This function will delete the specified folder
        /// Essentially always -1 because of no folder support
        /// </summary>
        /// <param name="path"></param>
        /// <returns>-1 - You did a wrong file access method, this one has no folders at all :(</returns>
        public int DirectoryDelete(string path)
        {
            return -1;
        }

        /// <summary>
        /// Get all filenames for a virtual file system folder
        /// </summary>
        /// <param name="virtualFolder">please insert any of the embedded virtual folder paths</param>
        /// <returns>array of all files in virtual folder</returns>
        public string[] DirectoryGetFiles(string virtualFolder)
        {
            return DirectoryGetFiles(virtualFolder, string.Empty);
        }


        /// <summary>
        /// Test for simple wildcard match 
        /// </summary>
        /// <param name="fileName">filename that is being tested</param>
        /// <param name="searchPattern">pattern to test the filename against</param>
        /// <returns>true or false according to a very simple match test with *</returns>
        private bool FitsPattern(string fileName, string searchPattern)
        {
            // An empty pattern matches every name.
            if (searchPattern == string.Empty) return true;	// Select all

            // Only one leading or one trailing star is understood; a star anywhere else is matched
            // as plain text. "*" alone matches every name.
            if (searchPattern.StartsWith("*")) return fileName.EndsWith(searchPattern.Substring(1)); // Select all with Filter
            if (searchPattern.EndsWith("*")) return fileName.StartsWith(searchPattern.Substring(0, searchPattern.Length - 1));
            return fileName == searchPattern;
        }

        /// <summary>
        /// Get all filenames for a virtual file system folder
        /// </summary>
        /// <param name="virtualFolder">please insert any of the embedded virtual folder paths</param>
        /// <param name="searchPattern">Insert a search string with a leading or trailing * character to
        /// define which files you request. e.g. "*ege.doc" will return 
        /// all filenames with ege.doc at the end.
        /// </param>
        /// <returns>array of all files in virtual folder</returns>
        public string[] DirectoryGetFiles(string virtualFolder, string searchPattern)
        {
            lock (typeof(cFileLog))
            {
                string[] res = null;
                System.Collections.ArrayList al = new System.Collections.ArrayList();

                System.Collections.Hashtable fdl2;
                lock (fdl2 = fdl)
                {
                    switch (virtualFolder)
                    {
                        // New means neither archived nor deleted.
                        case VFOLDER_ALLNEW:
                            foreach (DictionaryEntry f in fdl)
                            {
                                if ((!((FileDirItem)f.Value).FileDetails.ArchiveFlag)
                                    && (!((FileDirItem)f.Value).FileDetails.DeleteFlag)
                                    && (FitsPattern((string)f.Key, searchPattern))) al.Add((string)f.Key);
                            }
                            break;

                        // The empty and backslash roots list every indexed file, including deleted
                        // ones.
                        case "":
                        case "\\":
                        case VFOLDER_ALL:
                            foreach (DictionaryEntry f in fdl)
                            {
                                if (FitsPattern((string)f.Key, searchPattern)) al.Add((string)f.Key);
                            }
                            break;

                        case VFOLDER_PRIVATE:
                            foreach (DictionaryEntry f in fdl)
                            {
                                if ((((FileDirItem)f.Value).FileDetails.PrivateFlag)
                                    && (!((FileDirItem)f.Value).FileDetails.DeleteFlag)
                                    && (FitsPattern((string)f.Key, searchPattern))) al.Add((string)f.Key);
                            }
                            break;

                        case VFOLDER_PUBLIC:
                            foreach (DictionaryEntry f in fdl)
                            {
                                if ((!((FileDirItem)f.Value).FileDetails.PrivateFlag)
                                    && (!((FileDirItem)f.Value).FileDetails.DeleteFlag)
                                    && (FitsPattern((string)f.Key, searchPattern))) al.Add((string)f.Key);
                            }
                            // An unknown folder name matches no case and returns an empty array.
                            break;
                    }
                }

                // Convert and catch errors
                try { res = (string[])al.ToArray(typeof(string)); }
                catch { res = new string[0]; }

                return res;
            }
        }

        /// <summary>
        /// This method will lock all access to the filesystem on an accessor level
        /// </summary>
		public void Lock() 
		{
            lock (typeof(cFileLog))
            {
                IsLocked = true;
            }
		}

        /// <summary>
        /// This method will unlock all access to the filesystem on an accessor level
        /// </summary>
		public void UnLock() 
		{
            lock (typeof(cFileLog))
            {
                if (IsLocked) {
                    IsLocked = false;
                    // The whole index is rebuilt from flash after unlocking, because the disks may
                    // have changed while the lock was held.
                    InitFileLog();  // Refresh
                }
            }
		}

        /// <summary>
        /// This function formats completely the file system in all virtual folders
        /// </summary>
        public void Format()
        {
            lock (typeof(cFileLog))
            {
                // The index is cleared before the disks are wiped. ActualWriteDiskNo is kept, so
                // writing carries on at the same disk.
                fdl.Clear();
                for (uint i = 0; i < DISK_CNT; i++) FileDisk[i].Format();
            }
        }
    }
}
