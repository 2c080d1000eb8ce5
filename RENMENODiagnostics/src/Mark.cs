/*
 * Holds a named start time and an end time that is set later, and formats the span between them in
 * whole milliseconds.
 */
using System;

namespace RENMENO.Diagnostics {
    public class Mark {
        private readonly string _name;
        private readonly DateTime _timeStamp;
        private DateTime _timeStampEnd;

        public Mark(string name, DateTime timeStamp) {
            _name = name;
            _timeStamp = timeStamp;
        }

        public string Name {
            get { return _name; }
        }

        public DateTime TimeStamp {
            get { return _timeStamp; }
        }

        public DateTime TimeStampEnd {
            get { return _timeStampEnd; }
            set { _timeStampEnd = value; }
        }

        public override string ToString() {
            // For example, a span of 1234.6 ms gives "1235 ms\tname". If the end was never set, it
            // stays default(DateTime) and the figure is large and negative.
            return string.Format("{1} ms\t{0}", _name, Math.Round(TimeStampEnd.Subtract(TimeStamp).TotalMilliseconds, 0));
        }
    }
}
