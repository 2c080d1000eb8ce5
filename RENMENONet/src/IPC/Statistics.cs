/*
 * Keeps process-wide counters for connections, requests, responses, read errors and authentication
 * outcomes. Each counter is raised by its own static method. Clear resets all of them together,
 * and ToString formats them into a grouped, aligned text report. The counters are plain static
 * UInt32 fields, so every caller in the process shares one set of values.
 */
using System;

namespace RENMENO.Net.IPC
{
	public static class Statistics
	{
        /// <summary>
        /// Counters below are reported by ToString under the labels shown there, not in this field
        /// order.
        /// </summary>
        private static UInt32 _onConnect = 0;

        private static UInt32 _onDisconnect = 0;

        private static UInt32 _onEventSend = 0;

        private static UInt32 _onReadHeaderError = 0;

        private static UInt32 _onReadMessageError = 0;

        /// <summary>
        /// Reported as requests that could not be handled because the protocol was unknown.
        /// </summary>
        private static UInt32 _onRequestHandleFailed = 0;

        private static UInt32 _onRequestHandled = 0;

        /// <summary>
        /// Counts requests that were received and enqueued, as the report labels it.
        /// </summary>
        private static UInt32 _onRequestReceived = 0;

        private static UInt32 _onRequestSend = 0;

        private static UInt32 _onRequestSendFailed = 0;

        /// <summary>
        /// Reported as responses that were stored.
        /// </summary>
        private static UInt32 _onResponseHandled = 0;

		/// <summary>
		/// Reported as responses ignored because of an id mismatch.
		/// </summary>
		private static UInt32 _onResponseIgnored = 0;

        private static UInt32 _onResponseReceived = 0;

        private static UInt32 _onResponseSend = 0;
        
        private static UInt32 _onResponseSendFailed = 0;

        private static UInt32 _onAuthentication = 0;

        private static UInt32 _onAuthenticationFailed = 0;

        /// <summary>
        /// Zeroes all seventeen counters. A new counter must be added here and in ToString as well
        /// as getting its own increment method.
        /// </summary>
        public static void Clear()
		{
			_onConnect = 0;
			_onDisconnect = 0;
			_onEventSend = 0;
			_onReadHeaderError = 0;
			_onReadMessageError = 0;
			_onRequestHandleFailed = 0;
			_onRequestHandled = 0;
			_onRequestReceived = 0;
			_onRequestSend = 0;
            _onRequestSendFailed = 0;
			_onResponseHandled = 0;
			_onResponseIgnored = 0;
			_onResponseReceived = 0;
			_onResponseSend = 0;
			_onResponseSendFailed= 0;
			_onAuthentication = 0;
			_onAuthenticationFailed = 0;
		}

        /// <summary>
        /// Each On method below adds one to its own counter only. In an unchecked context a UInt32
        /// counter wraps to zero after 4,294,967,295.
        /// </summary>
        public static void OnConnect()
		{
			_onConnect++;
		}

        public static void OnDisconnect()
		{
			_onDisconnect++;
		}

        public static void OnEventSend()
		{
			_onEventSend++;
		}

        public static void OnReadHeaderError()
		{
			_onReadHeaderError++;
		}

        public static void OnReadMessageError()
		{
			_onReadMessageError++;
		}

        public static void OnRequestHandleFailed()
		{
			_onRequestHandleFailed++;
		}

        public static void OnRequestHandled()
		{
			_onRequestHandled++;
		}

        public static void OnRequestReceived()
		{
			_onRequestReceived++;
		}

        public static void OnRequestSend()
		{
			_onRequestSend++;
		}

        public static void OnRequestSendFailed()
		{
			_onRequestSendFailed++;
		}

        public static void OnResponseHandled()
		{
			_onResponseHandled++;
		}

        public static void OnResponseIgnored()
		{
			_onResponseIgnored++;
		}

        public static void OnResponseReceived()
		{
			_onResponseReceived++;
		}

        public static void OnResponseSend()
		{
			_onResponseSend++;
		}

        public static void OnResponseSendFailed()
		{
			_onResponseSendFailed++;
		}

        public static void OnAuthentication()
		{
			_onAuthentication++;
		}

        public static void OnAuthenticationFailed()
		{
			_onAuthenticationFailed++;
		}

		/// <summary>
		/// Declared static, so it is called as Statistics.ToString() and takes no instance. Lines
		/// are grouped into blocks separated by an extra newline. Labels are padded to a common
		/// column so the values line up. Numbers are formatted with the invariant culture so the
		/// text does not change with the machine's locale.
		/// </summary>
		public static String ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Connections from clients                        : {0}\n", _onConnect));
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Disconnections of clients                       : {0}\n\n", _onDisconnect));

            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Sending request was successful                  : {0}\n", _onRequestSend));
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Sending request has failed                      : {0}\n", _onRequestSendFailed));
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Requests send as event                          : {0}\n\n", _onEventSend));

            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Request was received and enqueued               : {0}\n", _onRequestReceived));
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Request was handled                             : {0}\n", _onRequestHandled));
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Request could not be handled (protocol unknown) : {0}\n\n", _onRequestHandleFailed));

            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Response was send                               : {0}\n", _onResponseSend));
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Response could not be send                      : {0}\n\n", _onResponseSendFailed));

            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Response was received                           : {0}\n", _onResponseReceived));
            sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Response was stored                             : {0}\n", _onResponseHandled));
			sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Response was ignored (id mismatch)              : {0}\n\n", _onResponseIgnored));

			// Header and message read failures are grouped together, separate from the request and
			// response counts.
			sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Message header was corrupted                    : {0}\n", _onReadHeaderError));
			sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Message could not be read                       : {0}\n\n", _onReadMessageError));

			sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Authentication succeeded                        : {0}\n", _onAuthentication));
			sb.Append(String.Format(global::System.Globalization.CultureInfo.InvariantCulture, "Authentication failed                           : {0}\n\n", _onAuthenticationFailed));
         
            // Only plain newlines are used, so the report has the same line breaks on every
            // platform.
            return sb.ToString();
		}
	}
}
