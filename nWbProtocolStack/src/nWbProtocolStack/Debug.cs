/*
 * Writes formatted debug lines to the console, only from builds whose callers define DEBUG.
 */
using System;
using nWbLogging;

namespace nWbProtocolStack
{
	/// <summary>
	/// Used for Debugging
	/// </summary>
	public class Debug
	{
        #region methods

		[System.Diagnostics.Conditional("DEBUG")]
        public static void WriteLine(string format, params object[] args)
        {
						// Locking on the type serializes formatting and writing across threads.
						lock(typeof(Debug))
						{
							string DebugString = String.Format(format, args);
							Console.WriteLine(DebugString);
						}
        }
		#endregion methods
    }
}
