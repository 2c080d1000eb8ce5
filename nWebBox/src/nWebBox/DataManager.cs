/*
 * Exports the Mean.* files from the FTP volume's public area and archives new event log entries,
 * writing exports either to the SD card or to a size-capped public folder on flash, all on a
 * background thread. SyncVolumes starts at most one SyncFiles thread. That thread may rebuild the
 * list of months that have exports, then calls SyncEventLog, then runs ExportMean against the
 * chosen target. Each Use* or ExportExternal setter that changes a value bumps _exportCfgCnt. The
 * thread compares it with _usedExportCfgCnt, which cancels a running export and forces a full
 * re-export. Every access to the shared _availableFiles list locks on that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using nFileManager;
using nFileIO;
using nWebBox.Export;

namespace nWebBox {
    // Processes export files for CSV
    public class DataManager {

        /// <summary>
        /// Relative paths on Drive.Flash. Only FTP_TEMP_PUB is used in this class, as the export
        /// target when the SD card is not used.
        /// </summary>
        public const String FTP_TEMP_ROOT = "\\FTP";
        public const String FTP_TEMP_PUB = "\\FTP\\public";
        public const String FTP_TEMP_PRV = "\\FTP\\private";

        /// <summary>
        /// Size cap for the flash export folder: 4194304 bytes is 4 × 1024 × 1024. When it is
        /// exceeded, SyncFiles trims the folder to nine tenths of this value.
        /// </summary>
        private const Int64 InternalFtpMemSize = 4194304;

        #region Workflow ---------------------------------------------------------------------------

        /// <summary>
        /// Returns at once and leaves the export work to a background thread. If Initialized is
        /// false, or a thread from an earlier call is still running, the call does nothing.
        /// timeStamp is not read here.
        /// </summary>
        public static void SyncVolumes(DateTime timeStamp, System.Collections.Hashtable execTimes) {
            if (!Initialized) {
                return;
            }

            // TickCount is in milliseconds, so execTimes receives only the time spent launching
            // the thread, not the time the export takes.
            Int32 start = System.Environment.TickCount;

            // Only one thread to update files on different volumes
            lock (typeof(cFileManager)) {
                // exportThread is non-null while a run is in progress. SyncFiles sets it back to
                // null as its last step, which lets the next call start a new run.
                if (null != exportThread) {
                    return;
                }

                // Priority is set after Start, so the thread may begin at normal priority for a
                // short time.
                exportThread = new Thread(SyncFiles);
                exportThread.Start();
                exportThread.Priority = ThreadPriority.BelowNormal;
            }

            // execTimes is optional; when given, its "SyncVolumes" entry is overwritten on every
            // call that passes the lock.
            if (null != execTimes) {
                execTimes["SyncVolumes"] = (System.Environment.TickCount - start);
            }
        }   // public static void SyncVolumes(DateTime timeStamp, System.Collections.Hashtable execTimes)

        /// <summary>
        /// The body of the background run. It decides the target, optionally rebuilds the month
        /// list, archives logs, exports, then logs timing and size. Any exception is logged and
        /// ends the run. exportThread is still cleared afterwards, so later runs can start.
        /// </summary>
        private static void SyncFiles() {
            try {
                Int32 start = System.Environment.TickCount;

                // Check if we should export to the SD card ("DATA"-folder)
                Boolean syncSdCard = DataManager.UseSdCard
                    && cFileManager.Volumes[Drive.SD_MMC].IsReady
                    && cFileManager.Volumes[Drive.SD_MMC].IsWriteable
                    && 32768 < cFileManager.Volumes[Drive.SD_MMC].FreeMem;

                // Get new file list for sync
                if (UpdateFileList) {
                    // The SD card is chosen only if UseSdCard is set and the card is ready,
                    // writeable and has more than 32768 free. Otherwise the flash public folder is
                    // scanned.
                    Drive expDrive;
                    String expRootPath;

                    if (syncSdCard) {
                        expDrive = Drive.SD_MMC;
                        expRootPath = cFileManager.PathSdmmcRoot;
                    } else {
                        expDrive = Drive.Flash;
                        expRootPath = FTP_TEMP_PUB;
                    }

                    // Clear file list for later sync
                    lock (_availableFiles) {
                        // Also done by the UpdateFileList setter. Clearing again here drops
                        // entries that exports in the meantime may have added before the rescan.
                        _availableFiles.Clear();
                    }

                    // Get start/end time to scan
                    DateTime startDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddYears(-1);
                    // The scan runs from day 1 of the current month one year back up to the end of
                    // today. With monthly steps that covers 13 loop passes, for example from the
                    // first of last year's month through the current month.
                    DateTime endDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);

                    // Search in DATA directory for available files and write export registry
                    RegisterAvailableMonth(expDrive, expRootPath, startDate, endDate);

                    // Cleared only after a successful scan. If RegisterAvailableMonth throws, the
                    // flag stays set and the next run rescans.
                    UpdateFileList = false;
                    nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Information,
                        nWbLogging.cEventLog.AccessLevel.Free,
                        "DataManager",
                        "WebBox",
                        "UpdateFileList",
                        evt.FreeString,
                        "Update file list finished after {0}ms.",
                        Environment.TickCount - start);
                }   // if (UpdateFileList)

                // Archive new event log entries
                SyncEventLog();

                // Export new zip files to temporary volume / sdcard
                Int64 diskSize = 0;
                // Only the SD branch needs LockSDMMC. If the lock fails (no device ID, or the card
                // is absent, write-protected, in error or full), no export happens in this run.
                // The event log is still archived above.
                if (syncSdCard) {
                    if (LockSDMMC()) {

                        // Any exception inside the SD export is swallowed, so that UnlockSDMMC
                        // still runs and the LED state is refreshed.
                        try {
                            // Check config version
                            if (_exportCfgCnt != _usedExportCfgCnt) {
                                // Acknowledges the configuration change before exporting. A setter
                                // called during ExportMean bumps the counter again, which makes
                                // ExportMean stop and the next run repeat this block.
                                _usedExportCfgCnt = _exportCfgCnt;

                                // Read old values
                                ExportInfo.ReadSdCardInfoFile(Drive.SD_MMC, cFileManager.PathSdmmcRoot, "config.xml");

                                // Write new values
                                ExportInfo.WriteSdCardInfoFile(Drive.SD_MMC, cFileManager.PathSdmmcRoot, "config.xml");

                                // With the time reset, every mean file newer than
                                // DateTime.MinValue qualifies again in ExportMean. The
                                // per-exporter LastExportFiletime values are left untouched on
                                // this branch.
                                _lastExportFiletime = DateTime.MinValue;    // Export all

                                // Requests a rescan on the next run. Setting it also clears the
                                // current month list at once.
                                UpdateFileList = true;

                                nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Information,
                                    nWbLogging.cEventLog.AccessLevel.Free,
                                    "DataManager",
                                    "WebBox",
                                    "UpdateFileList",
                                    evt.FreeString,
                                    "Export config changed: rescan file list");
                            }

                            // Create CSV exports
                            ExportMean(Drive.SD_MMC, cFileManager.PathSdmmcRoot);
                            // config.xml is rewritten after every SD export, not only after a
                            // configuration change.
                            ExportInfo.WriteSdCardInfoFile(Drive.SD_MMC, cFileManager.PathSdmmcRoot, "config.xml");
                            // Reports the whole card's used memory, unlike the flash branch, which
                            // reports only the export folder's size.
                            diskSize = cFileManager.Volumes[Drive.SD_MMC].UsedMem;
                        } catch {
                            // Silent: card is locked
                        }
                        // Runs whether or not the export succeeded, because the catch above
                        // absorbs errors.
                        UnlockSDMMC();
                    }

                } else {
                    // Check config version
                    if (_exportCfgCnt != _usedExportCfgCnt) {
                        // On flash, a configuration change resets both exporters' own last times
                        // and the local one, then deletes the old export folder. ExportMean
                        // recreates the folder and rebuilds it from scratch.
                        _usedExportCfgCnt = _exportCfgCnt;

                        // Setting these to MinValue makes ExportMean take the branch that lists
                        // every Mean.* file, not just yesterday's and today's.
                        nWebBox.Export.ExportCSV.LastExportFiletime = DateTime.MinValue;    // Export all
                        nWebBox.Export.ExportXml.LastExportFiletime = DateTime.MinValue;
                        _lastExportFiletime = DateTime.MinValue;    // Export all
                        // Delete previous exports to force a full re-export
                        cFileManager.cDirectory.Delete(Drive.Flash, FTP_TEMP_PUB);
                    }

                    // Create CSV exports
                    ExportMean(Drive.Flash, FTP_TEMP_PUB);
                    // Measured after exporting. For example, 5000000 bytes exceeds 4194304, so
                    // files are removed until the total drops below 3774873, the integer result of
                    // 4194304 × 9 / 10.
                    diskSize = GetDirTreeSize(Drive.Flash, FTP_TEMP_PUB);
                    if (diskSize > InternalFtpMemSize) {
                        ReduceMemory(Drive.Flash, FTP_TEMP_PUB, InternalFtpMemSize * 9 / 10);
                    }
                }

                // Log stats
                String diskType = syncSdCard ? "SD-CARD" : "TEMP";
                // Duration of the whole run in milliseconds, including the scan and the event log
                // archiving.
                nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Information,
                    nWbLogging.cEventLog.AccessLevel.Free,
                    "DataManager",
                    "WebBox",
                    "SyncFiles",
                    evt.FreeString,
                    "SyncFiles to {0} needs {1}ms.",
                    diskType,
                    Environment.TickCount - start);
                nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Information,
                    nWbLogging.cEventLog.AccessLevel.Free,
                    "DataManager",
                    "WebBox",
                    "SyncFiles",
                    evt.FreeString,
                    "Drive {0} contains {1}Bytes.",
                    diskType,
                    diskSize);

            } catch (Exception ex) {
                // Only the message text is logged. The run ends, but exportThread is still reset
                // below.
                nWbLogging.cEventLog.Exception("DataManager:SyncFiles", ex.Message);
            }

            // Cleared outside the lock that SyncVolumes uses to test and set it.
            exportThread = null;
        }   // private static void SyncFiles()

        #endregion ---------------------------------------------------------------------------------

        #region SD-CARD ----------------------------------------------------------------------------

        // Only processes ran "SYNC" are allowed to access the SD-CARD!
        public static Boolean LockSDMMC() {

            // Without a device ID there is no folder name to create on the card, so the card is
            // treated as unavailable.
            if (cFileManager.DeviceID == String.Empty) return false;

            String deviceID = cFileManager.DeviceID;

            // SdmmcState sets the LED to reflect the fill level. The short blink below then
            // overrides it for the duration of the lock.
            if (SdmmcState()) {
                // set sdcard LED to "SHORT BLINK"
                MainClass.LEDS[nHardware.LedId.SdCard].Blink(nHardware.LedState.ShortBlink);

                // wait 5 sec. for potential transport process
                System.Threading.Thread.Sleep(5000);

                // check existence of directory with deviceID of WebBox and create it if not
                if (!cFileManager.cDirectory.Exists(Drive.SD_MMC, deviceID)) {
                    // Each device gets a folder named by its device ID at the card root, created
                    // on first use.
                    cFileManager.cDirectory.Create(Drive.SD_MMC, deviceID);
                }

                // The 5 second wait makes every successful lock take at least that long. SyncFiles
                // calls this from its background thread.
                return true;
            }

            return false;
        }
        /// <summary>
        /// Waits one second, then re-evaluates the card so the LED changes from the lock's short
        /// blink back to the state for the current fill level. The returned flag is ignored.
        /// </summary>
        public static void UnlockSDMMC() {
            System.Threading.Thread.Sleep(1000);
            SdmmcState();
        }

        // Check or set LED state and return if the card is writeable
        public static Boolean SdmmcState() {
            cVolumeInfo cvi = cFileManager.Volumes[Drive.SD_MMC];

            // For the no-card and write-protect cases, _extMemUsedPercent is not updated and keeps
            // its last value.
            if (!(cvi.IsReady)) {
                // No card
                MainClass.LEDS[nHardware.LedId.SdCard].State = nHardware.LedState.Off;
                return false;
            }

            if (nHardware.cHardware.SDCard.IsLocked()) {
                // Write-Protected
                MainClass.LEDS[nHardware.LedId.SdCard].State = nHardware.LedState.HeavyBlink;
                return false;
            }

            // A negative percentage is treated as a card error. It is stored, so a later recovery
            // to 90 or more counts as a transition and raises an event.
            Int32 used = cvi.UsedMemPercentage;
            if (used < 0) {
                // Serious Problem with SD Card
                MainClass.LEDS[nHardware.LedId.SdCard].State = nHardware.LedState.HeavyBlink;
                DataManager._extMemUsedPercent = used;
                return false;
            } else if (99 <= used) {
                // SD-Card full (for CSV "DATA"-folder)
                MainClass.LEDS[nHardware.LedId.SdCard].State = nHardware.LedState.HeavyBlink;

                // Generate event on transition
                if (DataManager._extMemUsedPercent < 99) {
                    // Raised only when the previous stored level was below 99. For example, 97
                    // then 99 logs once, and a following 99 or 100 logs nothing. The sizes are
                    // converted from bytes to whole MiB by integer division.
                    nWbLogging.cEventLog.User.Warning(evt.FullExtSDCard,
                        cvi.TotalMem / 1024 / 1024,
                        cvi.FreeMem / 1024 / 1024);
                }
                DataManager._extMemUsedPercent = used;
                return false;
            } else if (90 <= used) {
                // Warn indicator for 90%
                MainClass.LEDS[nHardware.LedId.SdCard].State = nHardware.LedState.ShortBlink;

                // Generate event on transition
                if (DataManager._extMemUsedPercent < 90) {
                    // Transition rule as above at 90. For example, 85 then 91 logs once, and 92
                    // next time logs nothing. A drop from 99 to 95 also logs nothing, since the
                    // stored 99 is not below 90.
                    nWbLogging.cEventLog.User.Information(evt.LowFreeSpaceExtSDCard,
                        cvi.TotalMem / 1024 / 1024,
                        cvi.FreeMem / 1024 / 1024);
                }
                DataManager._extMemUsedPercent = used;
                return true;
            } else if (used < 90) {
                // Normal use
                DataManager._extMemUsedPercent = used;
                // The normal state uses a light blink. Because the level is stored, the 90 and 99
                // events can fire again after usage falls back below 90.
                MainClass.LEDS[nHardware.LedId.SdCard].State = nHardware.LedState.LightBlink;
                return true;
            }
            return false;
        }

        #endregion ---------------------------------------------------------------------------------

        #region Common Directory Handlers ----------------------------------------------------------

        /// <summary>
        /// Size in bytes of the whole folder tree below rootPath on the given drive. The drive root
        /// and the relative path are passed to FatIO separately.
        /// </summary>
        static Int64 GetDirTreeSize(Drive drive, String rootPath) {
            return FatIO.DirectorySize(nFileManager.cFileManager.cDirectory.GetRootPath(drive), rootPath);
        }

        /// <summary>
        /// Unlike GetDirTreeSize, this passes one concatenated path. The list holds full paths,
        /// which ReduceMemory strips back to relative names.
        /// </summary>
        static ArrayList GetDirTreeContent(Drive drive, String rootPath) {
            return FatIO.DirectoryTreeContent(nFileManager.cFileManager.cDirectory.GetRootPath(drive) + rootPath);
        }

        /// <summary>
        /// Deletes files under rootPath in ascending order of their full path strings, recomputing
        /// nothing. The starting size minus each deleted file's size is tracked until it falls
        /// below maxCapacity. If the tree is already under the cap, nothing is deleted.
        /// </summary>
        private static void ReduceMemory(Drive drive, String rootPath, Int64 maxCapacity) {
            Int64 size = FatIO.DirectorySize(nFileManager.cFileManager.cDirectory.GetRootPath(drive), rootPath);
            ArrayList list = GetDirTreeContent(drive, rootPath);

            // Delete the oldest files until the size is below maxCapacity
            list.Sort();

            for (int i = 0; i < list.Count; i++) {
                if (size < maxCapacity) break;
                // Removing the full folder prefix turns the listed full path into the name
                // relative to rootPath that FileSize and Delete expect.
                String file = ((String)list[i]).Replace(cFileManager.cDirectory.GetFullPath(drive, rootPath), String.Empty);
                Int64 s = FatIO.FileSize(cFileManager.cDirectory.GetRootPath(drive), rootPath, file);
                cFileManager.cFile.Delete(drive, rootPath, file);
                // The size is read before deleting, because it cannot be read afterwards.
                size -= s;
            }
        }

        #endregion ---------------------------------------------------------------------------------

        #region EventLog ---------------------------------------------------------------------------

        /// <summary>
        /// Writes new private and new public event log entries as zipped XML to the FTP volume. It
        /// holds the same type lock as SyncVolumes, so it does not run while a new thread is being
        /// started.
        /// </summary>
        public static void SyncEventLog() {
            lock (typeof(cFileManager)) {
                //Zip the private events that occured since last zip.
                // Write it to public/private area
                MemoryStream privateEvents = new MemoryStream();
                // Start, get new entries, then Done only when the count is positive. With no new
                // entries the archive is never marked done.
                nWbLogging.cEventLog.PrivateEventsArchiveStart();
                // Whether developer entries are included is decided by SendDeveloperLog at the
                // time of each call.
                Int32 privateEventsCount = nWbLogging.cEventLog.PrivateEventsGetNewXml(privateEvents, nWebExchange.cWebExchange.SendDeveloperLog);
                if (0 < privateEventsCount) {
                    // Written under \private with the name given as is. The public log below goes
                    // to \public under "Log".
                    cFileManager.WriteXmlToZip(Drive.Ftp, "\\private", "Log.RENMENO", privateEvents);
                    nWbLogging.cEventLog.PrivateEventsArchiveDone();
                }

                //Zip the public events that occured since last zip.
                // Write it to public/private area
                MemoryStream publicEvents = new MemoryStream();
                nWbLogging.cEventLog.PublicEventsArchiveStart();
                Int32 publicEventsCount = nWbLogging.cEventLog.PublicEventsGetNewXml(publicEvents);
                if (0 < publicEventsCount) {
                    cFileManager.WriteXmlToZip(Drive.Ftp, "\\public", "Log", publicEvents);
                    nWbLogging.cEventLog.PublicEventsArchiveDone();
                }
            }
        }
        #endregion ---------------------------------------------------------------------------------

        #region CSV Export -------------------------------------------------------------------------

        // Create CSV exports and save them on volume
        private static void ExportMean(Drive expDrive, String expRootPath) {
            // Needed on flash after SyncFiles deletes the folder on a configuration change.
            if (!cFileManager.cDirectory.Exists(expDrive, expRootPath)) {
                cFileManager.cDirectory.Create(expDrive, expRootPath);
            }

            ArrayList meanFiles = new ArrayList();

            // Check export range
            if ((UseExportCSV && nWebBox.Export.ExportCSV.LastExportFiletime.AddDays(1) < DateTime.Now)
                || (UseExportXML && nWebBox.Export.ExportXml.LastExportFiletime.AddDays(1) < DateTime.Now)) {
                // The full listing is used when an enabled exporter has not reached a file time
                // within the last day, for example after a reset to MinValue. Otherwise only
                // yesterday's and today's files are listed, matched by their yyyyMMdd prefix.
                String[] files = cFileManager.cDirectory.GetFiles(Drive.Ftp, "\\public", "Mean.*");
                meanFiles.AddRange(files);
            } else {
                String[] yesterdayFiles = cFileManager.cDirectory.GetFiles(Drive.Ftp, "\\public",
                    "Mean." + DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)).ToString("yyyyMMdd") + "*");
                meanFiles.AddRange(yesterdayFiles);
                String[] todayFiles = cFileManager.cDirectory.GetFiles(Drive.Ftp, "\\public",
                    "Mean." + DateTime.Now.ToString("yyyyMMdd") + "*");
                meanFiles.AddRange(todayFiles);
            }

            // Convert new mean files to csv
            meanFiles.Sort();
            // Counts failures over the whole call and is never reset on success. The sixth failure
            // ends the loop.
            int lastFailed = 0;
            foreach (String f in meanFiles) {
                // A setter on another thread changed the configuration. The remaining files are
                // left for the next run, which sees the changed counter.
                if (_exportCfgCnt != _usedExportCfgCnt) {
                    // Config value changed => export cancelled
                    break;
                }

                // Result code: -1 means no exporter ran for this file, 0 means failure and 1 means
                // success. When both formats are enabled, the XML result overwrites the CSV
                // result.
                int res = -1;

                // Check time range
                String[] pathParts = f.Split('.');
                // Assumes the name has a dot-separated timestamp after the Mean prefix, for
                // example Mean.<stamp>.
                DateTime fileTime = cFileManager.ParseFileTimeStamp(pathParts[1]);

                // _lastExportFiletime is shared by both formats. Each exporter also keeps its own
                // LastExportFiletime, and a file is skipped per exporter if that exporter has
                // already passed it.
                if (fileTime <= _lastExportFiletime) {
                    // No need to process
                } else {
                    // Create Export
                    if (UseExportCSV) {
                        // A stored time later than now is pulled back to now, so files stamped up
                        // to the current time can still be exported.
                        if (nWebBox.Export.ExportCSV.LastExportFiletime > DateTime.Now) {
                            nWebBox.Export.ExportCSV.LastExportFiletime = DateTime.Now;
                        }
                        if (nWebBox.Export.ExportCSV.LastExportFiletime < fileTime) {
                            // The int result feeds the same 1/0 check as the XML path below.
                            res = ExportCSV.ExportMeanZip2Csv(Drive.Ftp, "\\public", f,
                                expDrive, expRootPath);
                        }
                    }
                    if (UseExportXML) {
                        if (nWebBox.Export.ExportXml.LastExportFiletime > DateTime.Now) {
                            nWebBox.Export.ExportXml.LastExportFiletime = DateTime.Now;
                        }
                        if (nWebBox.Export.ExportXml.LastExportFiletime < fileTime) {
                            if (ExportXml.ExportMeanZip(Drive.Ftp, "\\public", f,
                                expDrive, expRootPath)) {
                                res = 1;
                            } else {
                                res = 0;
                            }
                        }
                    }

                    // Check for success
                    if (1 == res) {
                        // Save filetime for the exported file
                        RegisterFileTime(fileTime);
                        // Only successes advance the shared time. A failed or skipped file does
                        // not move it, so a later run retries anything newer than the last
                        // success.
                        _lastExportFiletime = fileTime;

                        // Give way
                        System.Threading.Thread.Sleep(100);
                    } else if (0 == res) {
                        // Failed -> Check recent fails
                        if (++lastFailed > 5) break;
                    }
                }
            }   // foreach (String f in meanFiles)
        }   // private static void ExportMean(Drive expDrive, String expRootPath)

        #endregion ---------------------------------------------------------------------------------

        #region Available File List ----------------------------------------------------------------

        // Store new registry
        private static void RegisterAvailableMonth(Drive drive, String path, DateTime startDate, DateTime endDate) {
            // Walks the scan range day by day or month by month, looks for export folders under
            // <path>\DATA and registers the months that contain matching files.
            String name = String.Empty;
            Int32 daysToAdd = 0;
            Int32 monthsToAdd = 1;

            // Check export format
            if (UseExportCSV) {
                // CSV in this file name format is scanned daily. Any other CSV format is scanned
                // monthly, and XML-only export is scanned daily. With neither enabled, the
                // defaults step monthly and the name stays empty.
                if ("JJJ-YYYY.csv" == ExportCSV.FileNameFormat) {
                    daysToAdd = 1;
                    monthsToAdd = 0;
                }
            } else if (UseExportXML) {
                daysToAdd = 1;
                monthsToAdd = 0;
            }

            // Calculate directory name
            while (startDate < endDate) {
                // Format the name of the folder to use in the path
                if (UseExportCSV) {
                    name = startDate.ToString("yyyy");
                } else if (UseExportXML) {
                    // In a custom date format the doubled backslash produces one literal
                    // backslash, giving a year folder followed by a yyyy-MM-dd subfolder.
                    name = startDate.ToString(@"yyyy\\yyyy-MM-dd");
                }

                // For CSV the folder is per year, so with monthly steps the same year folder is
                // checked again for each month, each time with that month's date pattern.
                String CurrentMonthPath = String.Format(@"{0}\DATA\{1}", path, name);
                if (cFileManager.cDirectory.Exists(drive, CurrentMonthPath)) {
                    GetValidFilesFromDir(drive, CurrentMonthPath, startDate);
                }

                // Step to the next day or month
                startDate = startDate.AddDays(daysToAdd);
                // Exactly one of these two steps is non-zero, so the loop always advances and ends
                // once startDate passes endDate.
                startDate = startDate.AddMonths(monthsToAdd);
            }
        }
        /// <summary>
        /// Lists files in one folder that match the download pattern for date, and registers date's
        /// month once per accepted file. Repeats are harmless because RegisterFileTime ignores
        /// known months.
        /// </summary>
        private static void GetValidFilesFromDir(Drive drive, String path, DateTime date) {
            String pattern = HttpDownload.GetFileNamePattern(date);

            // Only the first three characters of each returned name are checked below.
            String[] arrFullNames = cFileManager.GetDrive(drive).DirectoryGetFiles(path, pattern);
            foreach (String fileName in arrFullNames) {
                if (UseExportCSV
                    && "JJJ-YYYY.csv" == ExportCSV.FileNameFormat
                    && Int32.Parse(fileName.Substring(0, 3)) != date.DayOfYear) {
                        continue;
                }
                RegisterFileTime(date);
            }
        }

        /// <summary>
        /// Adds the file's month as a yyyyMM key, then prunes keys outside the window from one year
        /// ago to the current month. The keys are fixed-width digit strings, so string comparison
        /// orders them by time.
        /// </summary>
        private static void RegisterFileTime(DateTime fileTime) {
            lock (_availableFiles) {
                String yyyyMM = fileTime.ToString("yyyyMM");
                if (!_availableFiles.Contains(yyyyMM)) _availableFiles.Add(yyyyMM);

                String yyyyMMMax = System.DateTime.Now.ToString("yyyyMM");
                String yyyyMMMin = System.DateTime.Now.AddYears(-1).ToString("yyyyMM");

                // Iterates backwards so RemoveAt does not shift entries that are still to be
                // checked.
                for (Int32 idx = _availableFiles.Count - 1; 0 <= idx; idx--) {
                    if (_availableFiles[idx].CompareTo(yyyyMMMin) < 0
                        || _availableFiles[idx].CompareTo(yyyyMMMax) > 0) {

                        _availableFiles.RemoveAt(idx);
                    }
                }
            }
        }

        #endregion ---------------------------------------------------------------------------------

        #region Mutator-methods of static properties -----------------------------------------------

        /// <summary>
        /// Callers can only set this flag. SyncVolumes reads it and does nothing until it is true.
        /// </summary>
        public static Boolean Initialized {
            private get { return _Initialized; }
            set { _Initialized = value; }
        }

        /// <summary>
        /// Returns a sorted copy taken under the lock, so callers never see the list being changed
        /// by the export thread. The array is empty while a rescan is pending.
        /// </summary>
        public static String[] AvailableFiles {
            get {
                String[] ret;
                // Access shared value
                lock (_availableFiles) {
                    ret = new String[_availableFiles.Count];

                    _availableFiles.Sort();
                    _availableFiles.CopyTo(ret);
                }

                return ret;
            }
        }

        /// <summary>
        /// Setting it to true also empties the month list at once. Setting it to false only clears
        /// the flag.
        /// </summary>
        private static Boolean UpdateFileList {
            get { return _updateFileList; }
            set {
                if (value) {
                    lock (_availableFiles) {
                        _availableFiles.Clear();
                    }
                }

                _updateFileList = value;
            }
        }

        /// <summary>
        /// Like the other configuration setters below, it acts only on a real change. It bumps
        /// _exportCfgCnt, which cancels a running ExportMean and triggers a full re-export on the
        /// next run, and it requests a rescan of the month list.
        /// </summary>
        public static Boolean UseSdCard {
            private get {
                return _useSdCard;
            }
            set {
                if (_useSdCard != value) {
                    _exportCfgCnt++;
                    _useSdCard = value;
                    UpdateFileList = true;
                }
            }
        }

        public static Boolean UseExportCSV {
            private get {
                return _exportCSV;
            }
            set {
                if (_exportCSV != value) {
                    _exportCfgCnt++;
                    _exportCSV = value;
                    UpdateFileList = true;
                }
            }
        }

        public static Boolean UseExportXML {
            private get {
                return _exportXML;
            }
            set {
                if (_exportXML != value) {
                    _exportCfgCnt++;
                    _exportXML = value;
                    UpdateFileList = true;
                }
            }
        }

        /// <summary>
        /// Write-only. The stored value is not read in this class, but a change still forces
        /// re-export and a rescan through the counter and flag.
        /// </summary>
        public static Boolean ExportExternal {
            set {
                if (_exportExternal != value) {
                    _exportCfgCnt++;
                    _exportExternal = value;
                    UpdateFileList = true;
                }
            }
        }

        #endregion ---------------------------------------------------------------------------------

        #region Private Static Fields ---------------------------------------------------------------------

        /// <summary>
        /// Percentage of used space on external memory
        /// </summary>
        private static Int32 _extMemUsedPercent = 0;

        /// <summary>
        /// WebBox configuration registry values
        /// </summary>
        private static Boolean _exportXML = false;
        /// <summary>
        /// These are read by the private getters. Changes made through the setters are what bump
        /// _exportCfgCnt.
        /// </summary>
        private static Boolean _exportCSV = false;
        private static Boolean _useSdCard = false;
        private static Boolean _exportExternal = false;

        /// <summary>
        /// Last registered value for last modified date in the last exported file
        /// </summary>
        private static DateTime _lastExportFiletime = DateTime.MinValue;

        /// <summary>
        /// Flag to recognize changes in export configuration - increments on each UseXXX property change
        /// </summary>
        private static Int32 _exportCfgCnt = 0;

        /// <summary>
        /// _exportCfgCnt value recognized by export thread
        /// </summary>
        private static Int32 _usedExportCfgCnt = 0;

        /// <summary>
        /// Requests a rescan of the available file list
        /// </summary>
        private static Boolean _updateFileList = true;

        /// <summary>
        /// Months (yyyyMM) with available export files
        /// </summary>
        private static readonly List<String> _availableFiles = new List<String>();

        /// <summary>
        /// Backing field for Initialized. It defaults to false, so no sync runs until a caller sets
        /// it.
        /// </summary>
        private static Boolean _Initialized = false;

        #endregion ---------------------------------------------------------------------------------
        /// <summary>
        /// Non-null from thread creation in SyncVolumes until SyncFiles finishes. It is read and
        /// set under the type lock in SyncVolumes, but cleared without it.
        /// </summary>
        private static Thread exportThread = null;
    }   // public class DataManager
}
