/*
 * Subscribes two handlers to the cEventLog events and opens serial ports for debug and event
 * output. On WebBox hardware each USB port is opened only if it is reported available; elsewhere
 * the debug port comes from the configuration. The static port fields are shared by Start, Stop
 * and the write helpers. Each write helper falls back to the console when its port is null, closed
 * or throws. Start must run before the ports exist, and Stop closes whatever Start opened.
 */
using System;

namespace nDebug
{
    /// <summary>
    /// Provides access to the serial ports used for printing debug and
    /// event messages.
    /// </summary>
    public class Debug
    {
        /// <summary>
        /// Provides access to serial port for printing debug messages.
        /// </summary>
        public static nWbHardware.Comm.RS232Port DebugMsgPort = null;
        /// <summary>
        /// Assigned only on WebBox hardware; on other machines it stays null, so event output goes
        /// to the console.
        /// </summary>
        public static nWbHardware.Comm.RS232Port EventMsgPort = null;
        internal static string DebName = "unknown";

		// register Debug Listener
		public static void Start()
		{
            // Handlers are attached before any port is opened, so events raised during port setup
            // are still delivered to the handlers.
            nWbLogging.cEventLog.EvNewEvent      += new nWbLogging.cEventLog.EventItem(EvtMsg);
            nWbLogging.cEventLog.EvNewDebugMsg   += new nWbLogging.cEventLog.EventItem(DebMsg);
            if(nHardware.cHardware.IsWebBox)
            {
                if(nWebBox.Info.cHwCom.USBDEB_Available)
                {
                    Console.WriteLine("### DebugMsgPort: "+ nWebBox.Info.cHwCom.USBDEB_Port);
                    DebugMsgPort  = new nWbHardware.Comm.RS232Port(nWebBox.Info.cHwCom.USBDEB_Port,"115200;8;N;1");
                    DebugMsgPort.Open();
                }
                if(nWebBox.Info.cHwCom.USBEVT_Available)
                {
                    Console.WriteLine("### EventMsgPort: " + nWebBox.Info.cHwCom.USBEVT_Port);
                    EventMsgPort = new nWbHardware.Comm.RS232Port(nWebBox.Info.cHwCom.USBEVT_Port,"115200;8;N;1");
                    EventMsgPort.Open();
                }
            }
            else
            {
                // A port is opened only when the configured value starts with "COM"; any other
                // value leaves DebugMsgPort null.
                string USBDEB = nWebBox.MainClass.Config.Get(nWebBox.Config.CfgKey.Debug_Port);
                if(USBDEB.StartsWith("COM"))
                {
                    try
                    {
                        DebugMsgPort = new nWbHardware.Comm.RS232Port(nWebBox.MainClass.Config.Get(nWebBox.Config.CfgKey.Debug_Port),"115200;8;N;1");
                        // Failures are swallowed. If the constructor throws, the field stays null;
                        // if Open throws, the field holds a port that is not open, which Stop and
                        // the write helpers detect through IsOpen.
                        DebugMsgPort.Open();
                    }
                    catch
                    {}
                }
            }
		}

		// unregister Debug Listener
		public static void Stop()
		{
            // A new delegate for the same static method compares equal to the one added in Start,
            // so this removes the earlier subscription.
            nWbLogging.cEventLog.EvNewEvent -= new nWbLogging.cEventLog.EventItem(EvtMsg);
            nWbLogging.cEventLog.EvNewDebugMsg -= new nWbLogging.cEventLog.EventItem(DebMsg);
			if ((DebugMsgPort != null) && (DebugMsgPort.IsOpen()))
			{
				DebugMsgPort.Close();
				Console.WriteLine("### DebugMsgPort closed");
			}
			if ((EventMsgPort != null) &&  (EventMsgPort.IsOpen()))
			{
				EventMsgPort.Close();
				Console.WriteLine("### EventMsgPort closed");
			}            
		}

		// Format Debug Information
		public static  void DebMsg(nWbLogging.cEventLog.Event OneEvent)
		{
			// Locking on the Debug type serialises this formatting with EvtMsg and the Write
			// methods, which take the same lock.
			lock (typeof(Debug))
			{
				string Head = $"---  {OneEvent.TimeStamp.ToString("s")}  ---";
				string Dev = $"{OneEvent.EventType} {OneEvent.Device} {OneEvent.Category}";
				// The arguments are pipe-separated and fill the numbered placeholders. For
				// example, Message "Value {0} of {1}" with MessageArgs "3|7" formats to "Value 3
				// of 7". A placeholder index beyond the split count makes string.Format throw.
				string[] MsgArgs = OneEvent.MessageArgs.Split('|');

				string MsgBody = string.Format(OneEvent.Message, MsgArgs);
			}
		}

		// Format Eventlog Information
		public static  void EvtMsg(nWbLogging.cEventLog.Event OneEvent)
		{
			lock (typeof(Debug))
			{
				string Head = $"---  {OneEvent.TimeStamp.ToString("s")}  ---";
				string Mod = $"{OneEvent.Module}";
				string Msg = $"{OneEvent.Message} {OneEvent.MessageArgs}";
			}
		}
			
		/// <summary>
		/// Calls to Conditional("DEBUG") methods are removed from builds without the DEBUG symbol.
		/// The CR LF pair is sent as a second write after the text.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		static private void EventWriteLineSerial(string s)
		{
			try
			{
				if ((EventMsgPort != null) && (EventMsgPort.IsOpen()))
				{
					EventMsgPort.Send(System.Text.Encoding.ASCII.GetBytes(s));
					EventMsgPort.Send(new byte[]{0x0d, 0x0a});
				}                
				else
					Console.WriteLine(s);
			}
			catch
			{
				Console.WriteLine(s);
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		static private void DebugWriteLineTcp(string s)
		{
		}

		/// <summary>
		/// Unlike DebugWriteLineSerial, this sends no line terminator, so successive calls run
		/// together on one line.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		static private void DebugWriteSerial(string s)
		{
			try
			{
				if ((DebugMsgPort != null) && (DebugMsgPort.IsOpen()))
					DebugMsgPort.Send(System.Text.Encoding.ASCII.GetBytes(s));
				else
					Console.Write(s);
			}
			catch
			{
				Console.Write(s);
			}

		}

		[System.Diagnostics.Conditional("DEBUG")]
		static private void DebugWriteLineSerial(string s)
		{
			try
			{
				if ((DebugMsgPort != null) && (DebugMsgPort.IsOpen()))
				{
					DebugMsgPort.Send(System.Text.Encoding.ASCII.GetBytes(s));
					DebugMsgPort.Send(new byte[]{0x0d, 0x0a});
				}
				else
					Console.WriteLine(s);
			}
			catch
			{
				Console.WriteLine(s);
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		static internal void Write(string format, params object[] args)
		{
			lock(typeof(Debug))
			{
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		static internal void WriteLine(string format, params object[] args)
		{
			lock(typeof(Debug))
			{
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		static internal void WriteLine(string s)
		{
			lock(typeof(Debug))
			{
			}
		}

		static internal string ReadLine()
		{
			return "";
		}
    }
}
