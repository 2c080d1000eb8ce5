/*
 * Small debug helpers. WriteLine prints formatted text to the console under a lock on the Debug
 * type, WriteToErrorfile appends a timestamped entry with the base exception to a fixed error
 * file, and ReadLine and Log return or write nothing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace nDebug
{
	public class Debug
	{
		public Debug() {}
    static internal string DebName = "unknown";

    internal static void WriteToErrorfile(string source, Exception ex)
    {
      StreamWriter sr = new StreamWriter("\\ipsm\\run\\error.txt", true);
      sr.WriteLine();
      sr.WriteLine("#### " + DateTime.Now.ToString("s") + " ####");
      sr.WriteLine("Thread: " + source);
      sr.WriteLine(ex.GetBaseException());
      sr.Close();
    }

		/// <summary>
		/// Calls to this method are dropped from builds that don't define DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		internal static void WriteLine(string format, params object[] args)
		{
      lock(typeof(Debug))
      {
        string msg = string.Format(format, args);
        Console.WriteLine(msg);
      }
		}

		internal static string ReadLine()
		{
      return "";
		}

		internal static void Log(string format, params object[] args)
		{
      lock(typeof(Debug))
      {
      }
		}

  }
}
