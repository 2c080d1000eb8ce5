/*
 * Builds a zip of one month's recorded data files for HTTP download. ExportGetHttpDownloadFile
 * parses the month and picks the source folder: external memory when enabled and ready, otherwise
 * the public FTP data folder. GetAvailableFiles then walks the month's dates to find the
 * directories to search. For each existing directory, GetValidFilesFromDir collects the files that
 * match the GetFileNamePattern wildcard into a SortedList keyed by full path. These depend on the
 * CSV or XML recording settings. The list is zipped into a buffer directory, read back into the
 * caller's byte array, and the zip is deleted.
 */
using System;
using System.Collections;

using nFileManager;

namespace nWebBox.Export
{
    public class HttpDownload
    {
        private const Drive BufferDrive = Drive.PermanentStorage_1;
        private const string BufferDirectoryName = "Http_Download";


        public static void GetAvailableFiles(Drive drive, string path, DateTime startDate, DateTime endDate, ref SortedList fileList )
        {
            string directory = string.Empty;
            // By default the loop steps one month, so from the 1st of a month to the 1st of the
            // next it runs once. Day-of-year CSV names and XML folders are per day, so they step
            // one day and run once per day of the month.
            int startDateCounterSteping = 0;
            int monthsCounterSteping = 1;

            if (nWebExchange.cWebExchange.Recording_CsvUsage)
            {
                if (ExportCSV.FileNameFormat == "JJJ-YYYY.csv")
                {
                    startDateCounterSteping = 1;
                    monthsCounterSteping = 0;
                }
            }
            else if (nWebExchange.cWebExchange.Recording_XmlUsage)
            {
                startDateCounterSteping = 1;
                monthsCounterSteping = 0;
            }

            while (startDate < endDate)
            {
                if (nWebExchange.cWebExchange.Recording_CsvUsage)
                {
                    // CSV files live in one folder per year. With neither CSV nor XML set,
                    // directory stays empty and the base path itself is searched.
                    directory = startDate.ToString("yyyy");
                }
                else if (nWebExchange.cWebExchange.Recording_XmlUsage)
                {
                    // In a custom DateTime format, a backslash escapes the next character, so this
                    // yields a year folder containing a year-month-day folder.
                    directory = startDate.ToString("yyyy\\\\yyyy-MM-dd");
                }

                string dir = string.Format("{0}\\{1}", path, directory);

                if (cFileManager.cDirectory.Exists(drive, dir))
                {
                    GetValidFilesFromDir(drive, dir, startDate, ref fileList);
                }

                // Only one of the two steps is nonzero, so each pass advances by exactly one day
                // or one month.
                startDate = startDate.AddDays(startDateCounterSteping);
                startDate = startDate.AddMonths(monthsCounterSteping);
            }
        }


        public static void GetValidFilesFromDir(Drive drive, string path, DateTime date, ref SortedList fileList)
        {
            string filePattern = GetFileNamePattern(date);
            string[] filesInDir = cFileManager.GetDrive(drive).DirectoryGetFiles(path, filePattern);

            cPathInfo pathInfo;
            string fullName;

            foreach (string file in filesInDir)
            {
                // The day-of-year pattern matches every day of the year, so such CSV files are
                // also filtered by their three-digit prefix. int.Parse throws if that prefix is
                // not numeric.
                if (!nWebExchange.cWebExchange.Recording_CsvUsage 
                    || ExportCSV.FileNameFormat != "JJJ-YYYY.csv" 
                    || int.Parse(file.Substring(0, 3)) == date.DayOfYear)
                {
                    pathInfo = new cPathInfo(drive, path);
                    fullName = string.Format("{0}\\{1}", pathInfo.FullName, file );

                    // Assigning through the indexer overwrites an existing key, so a file found
                    // again is not listed twice.
                    fileList[fullName] = date.ToString("yyyyMM");
                }
            }
        }


        public static string GetFileNamePattern(DateTime date)
        {
            string fileNamePattern = "*.*";

            if (nWebExchange.cWebExchange.Recording_CsvUsage)
            {
                // Only the first dash-separated token decides the layout, e.g. a format starting
                // "DD-" gives "??-MM-yyyy" with the date's month and year filled in, then "*.csv".
                string[] fileNameFormatElements = ExportCSV.FileNameFormat.Split('-');
                
                if (fileNameFormatElements[0] == "YYYY")
                {
                    fileNamePattern = date.ToString("yyyy-MM-??");
                }
                else if (fileNameFormatElements[0] == "DD")
                {
                    fileNamePattern = date.ToString("??-MM-yyyy");
                }
                else if (fileNameFormatElements[0] == "MM")
                {
                    fileNamePattern = date.ToString("MM-??-yyyy");
                }
                else if (fileNameFormatElements[0] == "JJJ")
                {
                    fileNamePattern = date.ToString("???-yyyy");
                }

                fileNamePattern += "*.csv";
            }

            // This runs after the CSV branch, so when XML recording is set it replaces any CSV
            // pattern.
            if (nWebExchange.cWebExchange.Recording_XmlUsage)
            {
                fileNamePattern = "*.xml.zip";
            }

            return fileNamePattern;
        }


        public static string ExportGetHttpDownloadFile(string targetMonth, ref byte[] file)
        {

            cPathInfo directory;

            string bufferDrive = string.Empty;

            string filename = string.Empty;

            SortedList fileList = new SortedList();

            try
            {
                // targetMonth must start with four year digits followed by two month digits.
                // Shorter or non-numeric input throws and is logged below.
                int year = int.Parse(targetMonth.Substring(0, 4));
                int month = int.Parse(targetMonth.Substring(4, 2));

                DateTime startDate = new DateTime(year, month, 1);
                DateTime endDate = startDate.AddMonths(1);

                if (nWebExchange.cWebExchange.ExtMemUsage && cFileManager.Volumes[Drive.ExtMem_2].IsReady)
                {
                    directory = new cPathInfo(Drive.ExtMem_2, string.Format("{0}\\DATA", cFileManager.PathSdmmcRoot));
                    bufferDrive = "SDMMC";
                }
                else
                {
                    directory = new cPathInfo(Drive.PermanentStorage_1, string.Format("{0}\\DATA", "\\FTP\\public"));
                    // bufferDrive is used only in the log message.
                    bufferDrive = "FTP_TEMP_PUB";
                }

                GetAvailableFiles(directory.Drive, directory.Path, startDate, endDate, ref fileList);
                
                // With no matching files, no zip is made, file is left unchanged and an empty name
                // is returned.
                if( fileList.Count > 0 )
                {
                    string[] zipFileList = new String[fileList.Count];
                    fileList.Keys.CopyTo( zipFileList, 0 );

                    // Creating or emptying the buffer directory ensures it holds only the zip
                    // built here.
                    if (!cFileManager.cDirectory.Exists(Drive.PermanentStorage_1, BufferDirectoryName))
                    {
                        cFileManager.cDirectory.Create(Drive.PermanentStorage_1, BufferDirectoryName);
                    }
                    else
                    {
                        cFileManager.cFile.Delete(Drive.PermanentStorage_1, BufferDirectoryName, "*.*");
                    }

                    cPathInfo destination = new cPathInfo(Drive.PermanentStorage_1, BufferDirectoryName);

                    // The month is not zero-padded, so month 3 ends the name in "-3.zip".
                    filename = string.Format("{0}-{1}-{2}.zip", Info.cWebBox.HW_SerialNo, year, month);

                    cFileManager.PutFilesToZip(zipFileList, destination.Drive, destination.Path, filename, 1);
                                     
                    long size = cFileManager.cFile.Size(Drive.PermanentStorage_1, destination.Path, filename);

                    if (size > 0)
                    {
                        file = new byte[size];

                        cFileManager.cFile.Read(Drive.PermanentStorage_1, BufferDirectoryName, filename, out file);

                        // The zip is deleted once its bytes are in memory, which leaves the buffer
                        // directory empty again.
                        cFileManager.cFile.Delete(Drive.PermanentStorage_1, BufferDirectoryName, filename);
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are only logged. If the failure comes after the name was built, that name
                // is still returned.
                nWbLogging.cEventLog.Developer.Information("WebBox", "SYSTEM",
                    String.Format("cWebExchange:ExportGetHttpDownloadFile() from {0}", bufferDrive), evt.WebBox_NotLocalized_99999, exc.Message);
            }

            return filename;
        }
    }
}
