/*
 * Appends one CSV row per zipped log of mean values to an export file per day, keeping every
 * export setting and the current target file name in static fields shared by all calls.
 * ExportMeanZip2Csv takes the log time from the zip name and decides whether a new file name is
 * needed, which happens when the settings hash changes, the day changes or no name is set yet. It
 * skips logs that are not at least one minute newer than the kept file's creation time, then reads
 * the XML from the zip and passes it to WriteMean2Csv. WriteMean2Csv matches the parsed records
 * against the sorted channel selection, builds the row in memory, adds header lines when the file
 * is new, and appends the result. The setters check values against their lists and ignore unknown
 * ones without raising an error.
 */
using System;
using System.IO;
using System.Collections;
using nWbLogging;
using nFileManager;
using nWebExchange;
using nDataBase;

namespace nWebBox.Export
{
    public class ExportCSV
    {
        #region FileName
        /// <summary>
        /// Placeholders replaced by FileNameString: JJJ is the day of the year padded to three
        /// digits (day 7 becomes 007), YYYY is the year, MM is the month and DD is the day of the
        /// month.
        /// </summary>
        public static string[] FileNameFormats =
            {
                "MM-DD-YYYY.csv",
                "DD-MM-YYYY.csv",
                "YYYY-MM-DD.csv",
                "JJJ-YYYY.csv"
            };
        public static string FileNameFormatDefault = FileNameFormats[2];
        #endregion

        #region CSV ColumSorting
        /// <summary>
        /// Values accepted by the ColumnSorting setter; the chosen value is part of CsvConfigHash,
        /// so changing it starts a new export file.
        /// </summary>
        public static string[] ColumnSortings =
            {
                "Device:Channel",
                "Channel:Device",
            };
        #endregion

        /// <summary>
        /// Defaults for the export settings; changing any of them changes CsvConfigHash, so the
        /// next export picks a new file name.
        /// </summary>
        private static string _numericFormat = CsvWriter.NumericStyles[1];
        private static string _timeStampFormat = CsvWriter.TimeStampStyles[0];
        private static string _fileNameFormat = FileNameFormats[2];
        private static string _columnSorting = ColumnSortings[0];
        private static CsvWriter.EndOfLineStyle _endOfLineStyle = CsvWriter.EndOfLineStyle.Unix;
        private static CsvWriter.SeparatorStyle _columnSeparator = CsvWriter.SeparatorStyle.Comma;
        private static bool _writeColumnHeader = true;
        private static bool _writeStatChanNumeric = true;

        /// <summary>
        /// Names of the XML child nodes read from each MeanPublic record; their order sets the
        /// indices used in WriteMean2Csv: 0 is the key, 1 the mean, 2 the last value and 3 the time
        /// stamp.
        /// </summary>
        private enum ColName { Key, Mean, Last, TimeStamp };

        /// <summary>
        /// File that rows are currently appended to; an empty value forces a new name on the next
        /// export.
        /// </summary>
        private static string _usedCsvFilename = string.Empty;
        public static string UsedCsvFilename
        {
            get { return _usedCsvFilename; }
            set { _usedCsvFilename = value; }
        }

        /// <summary>
        /// Settings hash stored when the current file was chosen; a mismatch with CsvConfigHash
        /// forces a new file name, so rows with a different layout do not go into an old file.
        /// </summary>
        private static int _usedCsvConfigHash = 0;
        public static int UsedCsvConfigHash
        {
            get { return _usedCsvConfigHash; }
            set { _usedCsvConfigHash = value; }
        }

        /// <summary>
        /// Time stamp of the previously exported zip; comparing its date with the next zip's date
        /// detects a change of day.
        /// </summary>
        private static DateTime _lastExportFiletime = DateTime.MinValue;
        public static DateTime LastExportFiletime
        {
            get { return _lastExportFiletime; }
            set { _lastExportFiletime = value; }
        }

        /// <summary>
        /// Adds up the hash codes of every setting and of every "device:channel" name in the
        /// current selection. The selection is read from the database each time, so adding or
        /// removing devices or channels also changes the hash and leads to a new file.
        /// </summary>
        private static int CsvConfigHash
        {
            get
            {
                int hash = 0;

                hash += _numericFormat.GetHashCode();
                hash += _timeStampFormat.GetHashCode();
                hash += _fileNameFormat.GetHashCode();
                hash += _columnSorting.GetHashCode();
                hash += _endOfLineStyle.GetHashCode();
                hash += _columnSeparator.GetHashCode();
                hash += _writeColumnHeader.GetHashCode();
                hash += _writeStatChanNumeric.GetHashCode();

                string[] statChanNames = MeanChannelSelection;

                foreach (string name in statChanNames)
                {
                    hash += name.GetHashCode();
                }

                return hash;
            }
        }

        #region FileName
        public static string FileNameFormat
        {
            get { return _fileNameFormat; }
            // An unknown format leaves the previous format unchanged.
            set { if (StringArrayContains(FileNameFormats, value)) _fileNameFormat = value; }
        }
        /// <summary>
        /// Linear search using case-sensitive string equality, so "yyyy-mm-dd.csv" does not match
        /// "YYYY-MM-DD.csv".
        /// </summary>
        private static bool StringArrayContains(string[] stringArray, string member)
        {
            foreach (string s in stringArray) if (s.Equals(member)) return true;
            return false;
        }
        #endregion

        #region Numeric Style
        public static string[] NumericFormats
        {
            get { return CsvWriter.NumericStyles; }
        }

        public static string NumericFormat
        {
            get { return _numericFormat; }
            // Only the strings listed by CsvWriter.NumericStyles are accepted; any other value
            // keeps the current style.
            set { if (StringArrayContains(CsvWriter.NumericStyles, value)) _numericFormat = value; }
        }
        #endregion

        #region Time Stamp Style
        public static string[] TimeStampFormats
        {
            get { return CsvWriter.TimeStampStyles; }
        }

        public static string TimeStampFormat
        {
            get { return _timeStampFormat; }
            set { if (StringArrayContains(CsvWriter.TimeStampStyles, value)) _timeStampFormat = value; }
        }
        #endregion

        #region End of Line Style
        public static string[] EndOfLineTags
        {
            get { return OpenNETCF.EnumEx.GetNames(typeof(CsvWriter.EndOfLineStyle)); }
        }

        public static string EndOfLineTag
        {
            get { return _endOfLineStyle.ToString(); }
            set
            {
                // A name that does not parse raises an exception, which is swallowed here, so the
                // previous end-of-line style stays in effect.
                try { _endOfLineStyle = (CsvWriter.EndOfLineStyle)OpenNETCF.EnumEx.Parse(typeof(CsvWriter.EndOfLineStyle), value); }
                catch { }
            }
        }
        #endregion

        #region Column Separator Style
        public static string[] ColumnSeparators
        {
            get { return OpenNETCF.EnumEx.GetNames(typeof(CsvWriter.SeparatorStyle)); }
        }

        public static string ColumnSeparator
        {
            get { return _columnSeparator.ToString(); }
            set
            {
                // As with EndOfLineTag, a name that cannot be parsed leaves the separator
                // unchanged.
                try { _columnSeparator = (CsvWriter.SeparatorStyle)OpenNETCF.EnumEx.Parse(typeof(CsvWriter.SeparatorStyle), value); }
                catch { }
            }
        }
        #endregion

        #region Column Sorting
        public static string ColumnSorting
        {
            get { return _columnSorting; }
            set { if (StringArrayContains(ColumnSortings, value)) _columnSorting = value; }
        }
        #endregion

        #region Column Header
        /// <summary>
        /// The header is written only when the target file does not exist yet, so switching this on
        /// does not add a header to a file that is already in use.
        /// </summary>
        public static bool WriteColumnHeader
        {
            get { return _writeColumnHeader; }
            set { _writeColumnHeader = value; }
        }
        #endregion

        #region Statistic Channel Style
        /// <summary>
        /// When true, every value is written as a number; when false, status channels with an info
        /// string may be written as text such as "1: b".
        /// </summary>
        public static bool WriteStatChanNumeric
        {
            get { return _writeStatChanNumeric; }
            set { _writeStatChanNumeric = value; }
        }
        #endregion

        #region Channel Selection
        /// <summary>
        /// Builds "devKey:channelName" for every MEAN channel of every device in the database and
        /// sorts the result. This order sets the column order of the CSV, and the same strings are
        /// used as keys to look up XML records.
        /// </summary>
        public static string[] MeanChannelSelection
        {
            get
            {
                ArrayList chList = new ArrayList();

                string[] datKeys = cDataBase.DeviceKeys();

                foreach (string devKey in datKeys)
                {
                    string[] channelNames = cDataBase.ChannelNames(new cDataBase.cDeviceInfo(devKey).FullTypeName, DatType.MEAN);

                    foreach (string chName in channelNames) chList.Add(devKey + ":" + chName);
                }
                chList.Sort();

                return (string[])chList.ToArray(typeof(string));
            }
        }
        
        /// <summary>
        /// One column of a row. An empty Value means the log had no record for the channel, and
        /// StatString marks Value as text to write as is instead of parsing it as a decimal.
        /// </summary>
        private struct ExportChannel
        {
            public string DevType;
            public uint DevSerNo;
            public string ChannelName;
            public string ChannelUnit;
            public DateTime TimeStamp;
            public string Value;
            public bool StatString;
        }
        #endregion

        #region WriteMean2Csv
        /// <summary>
        /// Returns -1 when no selected channel has a record, so nothing is written, and -2 after a
        /// logged exception; otherwise it returns the result of cFile.Append.
        /// </summary>
        private static int WriteMean2Csv(Drive drive, string path, string fileName, string[] selChNames, MemoryStream xmlDataStream)
        {
            int nRet = -1;

            try
            {
                string parentNodeFilter = "MeanPublic";
                string[] childNodeFilter =
                    {
                        ColName.Key.ToString(),
                        ColName.Mean.ToString(),
                        ColName.Last.ToString(), 
                        ColName.TimeStamp.ToString()
                    };
                ArrayList xmlParseList = new ArrayList();
                ArrayList selChannelList = new ArrayList();
                DateTime recordDateTime = new DateTime();
                bool timeStampDefined = false;

                // Fills xmlParseList with one string array per record, with the fields in
                // childNodeFilter order.
                ImportXml.ParseXml(xmlDataStream, parentNodeFilter, childNodeFilter, ref xmlParseList);

                Hashtable htXmlKeys = new Hashtable();

                // Indexes records by key; Hashtable.Add throws on a duplicate key, and the outer
                // catch turns that into -2.
                for (int i = 0; i < xmlParseList.Count; i++)
                {
                    htXmlKeys.Add(((string[])xmlParseList[i])[0], i);
                }

                foreach (string selChName in selChNames)
                {
                    ExportChannel channel = new ExportChannel();

                    // Splits the selected name into device type, serial number and channel name,
                    // which are used for the unit lookup and the header rows.
                    cDataBase.SplitChDatKey(selChName, out channel.DevType, out channel.DevSerNo, out channel.ChannelName);
                    channel.ChannelUnit = cDataBase.ChannelUnit(channel.DevType, channel.ChannelName);
                    channel.StatString = false;

                    if (htXmlKeys.ContainsKey(selChName))
                    {
                        string[] stat = (string[])xmlParseList[(int)htXmlKeys[selChName]];

                        if (_writeStatChanNumeric)
                        {
                            // In numeric mode, channels that can be divided take the mean
                            // (stat[1]) and all others take the last value (stat[2]).
                            if (cDataBase.ChannelDivideable(channel.DevType, channel.ChannelName))
                            {
                                channel.Value = stat[1];
                            }
                            else
                            {
                                channel.Value = stat[2];
                            }
                        }
                        else
                        {
                            string infoString = string.Empty;
                            // For a STATUS channel, the info string is split on '|'. With the info
                            // "a|b|c" and a last value of 1, the cell becomes "1: b" and is
                            // written as text. A value outside the list, or an empty info string,
                            // falls back to the raw last value. A last value that is not an
                            // integer makes Convert.ToInt32 throw, and the method returns -2.
                            ValType valType = cDataBase.GetCSVChannelInfo(channel.DevType, channel.ChannelName, out infoString);

                            if (valType == ValType.ANALOG)
                            {
                                channel.Value = stat[1];
                            }
                            else if (valType == ValType.STATUS)
                            {
                                if (infoString != string.Empty)
                                {
                                    string[] vString = infoString.Split('|');
                                    int iVal = Convert.ToInt32(stat[2]);

                                    if (iVal < vString.Length)
                                    {
                                        channel.Value = iVal.ToString() + ": " + vString[iVal];
                                        channel.StatString = true;
                                    }
                                    else
                                    {
                                        channel.Value = stat[2];
                                    }
                                }
                                else
                                {
                                    channel.Value = stat[2];
                                }
                            }
                            else
                            {
                                channel.Value = stat[2];
                            }
                        }
                        // The row's time stamp is the one from the last matched channel in
                        // selection order, since each match overwrites recordDateTime.
                        channel.TimeStamp = DateTime.Parse(stat[3]);
                        recordDateTime = channel.TimeStamp;
                        timeStampDefined = true;
                    }
                    else
                    {
                        // A channel with no record in this log still gets a column, which is
                        // written empty so the columns stay aligned.
                        channel.Value = string.Empty;
                        channel.TimeStamp = DateTime.MinValue;
                    }
                    selChannelList.Add(channel);
                }

                // When no selected channel matched, nothing is written and -1 is returned.
                if (timeStampDefined)
                {
                    MemoryStream csvDataStream = new MemoryStream();
                    CsvWriter csvWriter = new CsvWriter(csvDataStream);

                    csvWriter.Separator = _columnSeparator;
                    csvWriter.EndOfLine = _endOfLineStyle;
                    csvWriter.NumericStyle = _numericFormat;
                    csvWriter.TimeStampStyle = _timeStampFormat;

                    // For a new file this writes three info cells, ends the line and adds a blank
                    // line. It then writes four rows for device type, serial number, channel name
                    // and unit. Their first cells are empty, empty, "TimeStamp" and the time stamp
                    // format, matching the time stamp column of the data rows.
                    if (_writeColumnHeader && !cFileManager.cFile.Exists(drive, path, fileName))
                    {
                        csvWriter.WriteString("CSV-Export");
                        csvWriter.WriteString("Version: 1.01");
                        csvWriter.WriteString("Separator: " + csvWriter.Separator);
                        csvWriter.WriteNewLine();
                        csvWriter.WriteNewLine();

                        csvWriter.WriteString(string.Empty);
                        foreach (ExportChannel channel in selChannelList) csvWriter.WriteString(channel.DevType);
                        csvWriter.WriteNewLine();

                        csvWriter.WriteString(string.Empty);
                        foreach (ExportChannel channel in selChannelList) csvWriter.WriteString(channel.DevSerNo.ToString());
                        csvWriter.WriteNewLine();

                        csvWriter.WriteString("TimeStamp");
                        foreach (ExportChannel channel in selChannelList) csvWriter.WriteString(channel.ChannelName);
                        csvWriter.WriteNewLine();

                        csvWriter.WriteString(_timeStampFormat);
                        foreach (ExportChannel channel in selChannelList) csvWriter.WriteString(channel.ChannelUnit);
                        csvWriter.WriteNewLine();
                    }

                    // Each data row starts with the time stamp cell, followed by one cell per
                    // selected channel.
                    csvWriter.WriteTimeStamp(recordDateTime);

                    foreach (ExportChannel channel in selChannelList)
                    {
                        try
                        {
                            // An empty value skips the writes and falls through to WriteSeparator,
                            // giving an empty cell. A Decimal.Parse failure, for example under the
                            // current culture's decimal separator, is caught and also ends in an
                            // empty cell. The continue skips that separator after a successful
                            // write.
                            if (channel.Value != string.Empty)
                            {
                                if (channel.StatString)
                                {
                                    csvWriter.WriteString(channel.Value);
                                }
                                else
                                {
                                    csvWriter.WriteDecimal(Decimal.Parse(channel.Value));
                                }
                                continue;
                            }
                        }
                        catch { }

                        csvWriter.WriteSeparator();
                    }
                    csvWriter.WriteNewLine();

                    // GetBuffer can return more bytes than were written, so only the stream Length
                    // is appended.
                    nRet = cFileManager.cFile.Append(drive, path, fileName, csvDataStream.GetBuffer(), 0, (int)csvDataStream.Length);
                }
                else
                {
                    nRet = -1;
                }
            }
            catch (Exception ex)
            {
                cEventLog.Exception("DataManager:ExportCsv", ex.Message, new object[] { drive, path, fileName });
                // Any exception while parsing or writing is logged with the target location, and
                // the caller receives -2.
                nRet = -2;
            }
            return nRet;
        }
        #endregion

        #region FileName Format Strings
        /// <summary>
        /// Fills the placeholders from dtValue. A modi above 0 adds a counter before the extension:
        /// with "JJJ-YYYY.csv", day 7 and modi 2, the result is "007-" plus the year plus
        /// "(2).csv".
        /// </summary>
        private static string FileNameString(DateTime dtValue, int modi)
        {
            string fileName = _fileNameFormat;

            fileName = fileName.Replace("JJJ", dtValue.DayOfYear.ToString("000"));
            fileName = fileName.Replace("YYYY", dtValue.ToString("yyyy"));
            fileName = fileName.Replace("MM", dtValue.ToString("MM"));
            fileName = fileName.Replace("DD", dtValue.ToString("dd"));

            if (modi > 0)
            {
                string strExtension = string.Format("({0}).csv", modi);
                fileName = fileName.Replace(".csv", strExtension);
            }
            return fileName;
        }
        #endregion

        /// <summary>
        /// Export zip-file with mean channels to csv file
        /// </summary>
        /// <param name="drive">Source zip-file path drive</param>
        /// <param name="path">Source zip-file path</param>
        /// <param name="zipFileName">Source zip-file name</param>
        /// <param name="expDrive">Export drive</param>
        /// <param name="expRootPath">Export root path</param>
        /// <returns>
        /// -1 No mean values written
        ///  0 No free file name or file time not set
        ///  1 Success or nothing to do
        /// </returns>
        public static int ExportMeanZip2Csv(Drive drive, string path, string zipFileName, Drive expDrive, string expRootPath)
        {
            // The part after the first dot in the zip name holds the log time; a name without a
            // dot makes strParts[1] throw, and that is not caught here.
            string[] strParts = zipFileName.Split('.');

            DateTime fileDateTime = cFileManager.ParseFileTimeStamp(strParts[1]);

            DateTime fileModDateTime = DateTime.MinValue;

            // Files go to DATA\<year of the log>, below expRootPath when one is given.
            string fileExportPath = "DATA\\" + fileDateTime.ToString("yyyy");

            // reset file name if csv configuration has changed
            bool resetCsvFileName = false;
            // The new hash is stored right away, so only the first export after a settings change
            // resets the name.
            if (UsedCsvConfigHash != CsvConfigHash)
            {
                UsedCsvConfigHash = CsvConfigHash;
                resetCsvFileName = true;
            }

            // reset file name if day has changed
            if (LastExportFiletime.Date != fileDateTime.Date)
            {
                resetCsvFileName = true;
            }

            // Updated before the skip check, so a skipped log still counts as the last day seen.
            LastExportFiletime = fileDateTime;

            if (expRootPath != string.Empty)
            {
                fileExportPath = expRootPath + "\\" + fileExportPath;
            }

            if (UsedCsvFilename == string.Empty)
            {
                resetCsvFileName = true;
            }


            // create csv file name
            if (resetCsvFileName)
            {
                string csvFileName = string.Empty;
                bool fileNameFound = false;

                // Tries the plain name first, then suffixes (1) to (99), and takes the first name
                // that does not exist yet, so an existing file is never reused after a reset.
                for (int i = 0; i <= 99; i++)
                {
                    csvFileName = FileNameString(fileDateTime, i);

                    if (!cFileManager.cFile.Exists(expDrive, fileExportPath, csvFileName))
                    {
                        fileNameFound = true;
                        break;
                    }
                }
                // number of csv file per day exceeded 100
                if (!fileNameFound) return 0;

                // When a new name is chosen, fileModDateTime stays at MinValue, so the log below
                // is always exported.
                UsedCsvFilename = csvFileName;
            }
            else if (cFileManager.cFile.Exists(expDrive, fileExportPath, UsedCsvFilename))
            {
                // When the file is kept, its creation time is the time of the last exported log.
                // Logs less than one minute newer than that are skipped, so the same log is not
                // appended twice; the log of the next one-minute mean interval is appended.
                fileModDateTime = cFileManager.cFile.GetCreationTime(expDrive, fileExportPath, UsedCsvFilename);
                fileModDateTime += new TimeSpan(0, 1, 0);   // to prevent identical filetimes
            }

            // A log is exported only when its time is at least one minute after the kept file's
            // creation time.
            if (fileModDateTime <= fileDateTime)
            {
                MemoryStream xmlDataStream = new MemoryStream();

                if (cFileManager.ReadXmlFromZip(drive, path, zipFileName, ref xmlDataStream) == 0)
                {
                    // The selection is read again here and may differ from the list that was
                    // hashed above if the database changed in between.
                    int iRet = WriteMean2Csv(expDrive, fileExportPath, UsedCsvFilename, MeanChannelSelection, xmlDataStream);

                    switch (iRet)
                    {
                        case -1: return -1;
                        // The file's creation time is set to the log time, so the next call's skip
                        // check compares against this log.
                        case 0:
                            if (cFileManager.cFile.SetCreationTime(expDrive, fileExportPath, UsedCsvFilename, fileDateTime))
                                return 1;
                            else
                                return 0;
                        case 1:
                            // When the name was chosen for this call, it is cleared, so the next
                            // export searches for a free name again.
                            if (resetCsvFileName) UsedCsvFilename = string.Empty;
                            return 1;
                        // Covers -2 from WriteMean2Csv and any other Append result.
                        default:
                            return 0;
                    }
                }
            }
            // Also returned when the log is less than a minute newer than the file or the zip cannot be read.
            return 1;
        }
    }
}
