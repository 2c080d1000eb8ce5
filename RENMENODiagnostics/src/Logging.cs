/*
 * Sends log text through System.Diagnostics.Debug to every registered listener, adding a product
 * code and a three-letter type tag. The static constructor turns on auto-flush and fills the tag
 * table before any member runs. WriteLine and WriteMessage format the text and pass it to
 * Debug.WriteLine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RENMENO.Diagnostics
{
    public abstract class Logging
    {
        //static fields
        private static Dictionary<MessageType, string> _prefixes;

        //static field
        private static string _productCode;


        //static constructors
        static Logging() {
            // Makes Debug flush its listeners after each write, so no output waits in a buffer.
            Debug.AutoFlush = true;

            _prefixes = new Dictionary<MessageType, string>();
            _prefixes.Add(MessageType.Information, "INF");
            _prefixes.Add(MessageType.Debug, "DEB");
            _prefixes.Add(MessageType.Error, "ERR");
            _prefixes.Add(MessageType.Warning, "WAR");
        }

        //static properties
        public static string ProductCode {
            get { return _productCode; }
            set { _productCode = value; }
        }

        //static methods
        public static LoggingListener AddFileLogger(string fileName) {
            var listener = new LoggingListener(fileName);
            Debug.Listeners.Add(listener);
            return listener;
        }

        public static LoggingListener AddTextWriter(TextWriter textWriter) {
            var listener = new LoggingListener(textWriter);
            Debug.Listeners.Add(listener);
            return listener;
        }

        public static void AddTraceListener(TraceListener traceListener) {
            Debug.Listeners.Add(traceListener);
        }

        public static void RemoveTraceListener(TraceListener listener) {
            Debug.Listeners.Remove(listener);
        }

        public static void RedirectStandardOut(LoggingListener listener) {
            // Console output then goes to the same writer that this listener uses for Debug
            // output.
            Console.SetOut(listener.TextWriter);
        }

        public static void WriteLine(string message) {
            WriteLine(MessageType.Debug, message);
        }

        public static void WriteLine(MessageType messageType, string message) {
            if (messageType == MessageType.Raw) {
                Debug.WriteLine(message);
            }
            else {
                // For example, ProductCode "ABC", Warning and "disk low" give "ABC_WAR disk low".
                // A null ProductCode joins as empty text, giving "_WAR disk low".
                Debug.WriteLine(ProductCode + "_" + _prefixes[messageType] + " " + message);
            }
        }

        public static void WriteMessage(LogMessage logMessage) {
            // Joins the function and the message as "Function: Message" before the usual code and
            // tag are added.
            WriteLine(logMessage.MessageType, logMessage.Function + ": " + logMessage.Message);
        }
    }
}
