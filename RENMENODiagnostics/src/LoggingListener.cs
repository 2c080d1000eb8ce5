/*
 * A trace listener that writes Debug output to a file or to a given TextWriter, and flushes after
 * each write so the text reaches its target at once.
 */
using System.Diagnostics;
using System.IO;

namespace RENMENO.Diagnostics {
    public class LoggingListener : TraceListener {

        private TextWriter _textWriter;

        public LoggingListener(string fileName) {
            // StreamWriter creates the file, or overwrites it if it already exists.
            _textWriter = new StreamWriter(fileName);
        }

        public LoggingListener(TextWriter textWriter) {
            _textWriter = textWriter;
        }

        public TextWriter TextWriter {
            get { return _textWriter; }
        }

        public override void Write(string message) {
            TextWriter.Write(message);
            TextWriter.Flush();
        }

        public override void WriteLine(string message) {
            TextWriter.WriteLine(message);
            TextWriter.Flush();
        }
    }
}
