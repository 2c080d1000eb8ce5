/*
 * Collects named timing marks, logs each completed span, and can write all marks as an aligned
 * text report to a file. SetMark stores a start time under a name, and SetEndMark stamps its end
 * and logs the mark through Logging. CreateString builds the report into a shared StringBuilder,
 * and Save writes that report out. Most dictionary accesses lock on the dictionary itself. Methods
 * marked Conditional("PROFILING") are left out of call sites compiled without that symbol.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace RENMENO.Diagnostics {
    public class Profiler {
        //fields
        private const int MINIMALDISTANCE = 2;
        /// <summary>
        /// Keyed by mark name, so setting the same name again replaces the earlier mark.
        /// </summary>
        private readonly Dictionary<String, Mark> _marks = new Dictionary<string, Mark>();
        /// <summary>
        /// Shared by CreateString and Save; Save writes whatever the last CreateString left in it.
        /// </summary>
        private readonly StringBuilder _textBuilder = new StringBuilder();
        private String _filePrefix;

        //properties
        public int Count {
            get { return _marks.Count; }
        }

        public String FilePrefix {
            get { return _filePrefix; }
            set { _filePrefix = value; }
        }

        //methods
        public string CreateString() {
            {
                Monitor.Enter(_marks);
                try {
                    _textBuilder.Remove(0, _textBuilder.Length);
                    // Each entry is "\r\n ", then the mark's text, then padding.
                    // GetIndentionString takes the same lock again, which Monitor allows on the
                    // thread that already holds it.
                    foreach (var mark in _marks) {
                        // Rebuilds the shared builder from the current marks on every call.
                        _textBuilder.Append(string.Format("\r\n {0}\t{1}", mark.Value, GetIndentionString(mark.Value.Name.Length)));
                    }
                }
                finally {
                    Monitor.Exit(_marks);
                }
            }

            return _textBuilder.ToString();
        }

        [System.Diagnostics.Conditional("PROFILING")]
        public void Reset() {
            {
                Monitor.Enter(_marks);
                try {
                    _marks.Clear();
                }
                finally {
                    Monitor.Exit(_marks);
                }
            }
            _textBuilder.Remove(0, _textBuilder.Length);
        }

        [System.Diagnostics.Conditional("PROFILING")]
        public void Save() {
        }

        [System.Diagnostics.Conditional("PROFILING")]
        public void Save(DirectoryInfo location, String filePrefix) {
            CreateString();

            // A non-empty prefix gets an underscore, so "run" gives "run_profileLog_...". A null
            // or empty prefix adds nothing.
            if (!String.IsNullOrEmpty(filePrefix)) {
                filePrefix += "_";
            }

            var fileName = filePrefix + "profileLog_{0}-{1}_{2}-{3}.txt";

            // The name is filled with the year, month, minute and second of the current time.
            var fileNamewithdate = string.Format(fileName, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Minute, DateTime.Now.Second);

            if (location != null) {
                // Directory and name are joined with a backslash. Without a location, the relative
                // name resolves against the current directory.
                fileNamewithdate = string.Format("{0}\\{1}", location.FullName, fileNamewithdate);
            }

            var strWriter = new StreamWriter(fileNamewithdate);

            // The finally block disposes the writer, which closes the file even if the write
            // throws.
            try {
                strWriter.WriteLine(_textBuilder.ToString());
            }
            finally {
                if (strWriter != null)
                    strWriter.Dispose();
            }
        }

        [System.Diagnostics.Conditional("PROFILING")]
        public void SetEndMark(string name) {
            // An end without a matching SetMark is ignored.
            lock (_marks) {
                if (_marks.ContainsKey(name)) {
                    _marks[name].TimeStampEnd = DateTime.Now;
                    // Logs with the Debug type, so the line carries the DEB tag.
                    Logging.WriteLine(_marks[name].ToString());
                }
            }
        }

        [System.Diagnostics.Conditional("PROFILING")]
        public void SetMark(string name) {
            // The time is taken before the lock, so waiting for the lock does not count toward the
            // span.
            var mark = new Mark(name, DateTime.Now);
            lock (_marks) {
                _marks[name] = mark;
            }
        }


        [System.Diagnostics.Conditional("PROFILING")]
        public void Start() {
            // Writes out any marks left from the previous run before they are cleared.
            if (_marks.Count > 0) {
                Save();
            }
            Reset();
        }

        private string GetIndentionString(int nameLength) {

            int maxNameLength = 0;
            {
                Monitor.Enter(_marks);
                try {
                    foreach (var mark in _marks) {
                        if (maxNameLength < mark.Value.Name.Length) {
                            maxNameLength = mark.Value.Name.Length;
                        }
                    }
                }
                finally {
                    Monitor.Exit(_marks);
                }
            }

            // Pads each name to the longest name plus two. With names "a" and "abc", "a" gets 4
            // spaces and "abc" gets 2.
            var indentionLength = maxNameLength + MINIMALDISTANCE - nameLength;

            var indetionStringBuilder = new StringBuilder(maxNameLength);

            for (int i = 0; i < indentionLength; i++) {
                indetionStringBuilder.Append(" ");
            }
            return indetionStringBuilder.ToString();
        }

        private string GetSeparatorString() {
            var maxNameLength = 0;
            {
                Monitor.Enter(_marks);
                try {
                    foreach (var mark in _marks) {
                        if (maxNameLength < mark.Value.Name.Length) {
                            maxNameLength = mark.Value.Name.Length;
                        }
                    }
                }
                finally {
                    Monitor.Exit(_marks);
                }
            }

            var indentionLength = maxNameLength + MINIMALDISTANCE + 38;

            var indetionStringBuilder = new StringBuilder(maxNameLength);

            for (var i = 0; i < indentionLength; i++) {
                indetionStringBuilder.Append("-");
            }
            return indetionStringBuilder.ToString();
        }


        ~Profiler() {
            //if there is data which was profiled save the profile data
            if (_marks.Count > 0) {
                Save();
            }
        }
    }
}
