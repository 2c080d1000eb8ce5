// Stand-in for OpenNETCF.ToolHelp (thread list of a process), OpenNETCF.Diagnostics.Process (id of
// the current process) and the registry value kinds of OpenNETCF.Win32: hands on to
// System.Diagnostics.Process and Microsoft.Win32.
using System;

namespace OpenNETCF.ToolHelp
{
    public class ThreadEntry
    {
        public static ThreadEntry[] GetThreads(uint processID)
        {
            ThreadEntry[] threads = new ThreadEntry[System.Diagnostics.Process.GetProcessById((int)processID).Threads.Count];
            for (int i = 0; i < threads.Length; i++)
                threads[i] = new ThreadEntry();
            return threads;
        }
    }
}

namespace OpenNETCF.Diagnostics
{
    public partial class Process
    {
        public static int GetCurrentProcessID() { return System.Diagnostics.Process.GetCurrentProcess().Id; }
    }
}

namespace OpenNETCF.Win32
{
    public enum RegistryValueKind
    {
        DWord = Microsoft.Win32.RegistryValueKind.DWord
    }

    public static class RegistryKeyValues
    {
        public static void SetValue(this RegistryKey key, string name, object value, RegistryValueKind kind) { key.SetValue(name, value); }
    }
}
