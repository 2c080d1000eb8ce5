using System;
using nWbLogging;

namespace nWbProtocolStack
{
	/// <summary>
	/// Messages of the protocol stack
	/// </summary>
	public class Messages
	{
		/// <summary>
		/// Exceptions and debug messages reported here are dropped.
		/// </summary>
		public static void Exception(string source, string msgFormat, params object[] msgArgs)
		{
		}

        public static void DebugMsg(string source, string msgFormat, params object[] msgArgs)
        {
        }
		
    }
}
