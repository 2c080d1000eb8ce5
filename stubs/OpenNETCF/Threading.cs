// Stand-in for OpenNETCF.Threading.EventWaitHandle (named kernel events of the device) and for
// OpenNETCF.Diagnostics.Process.Start/ProcessStartInfo: the events are those of OpenNETCF.Win32.Core
// (so that Core.WaitForMultipleObjects waits on their Handle), the processes those of
// System.Diagnostics.
using System;
using OpenNETCF.Win32;

namespace OpenNETCF.Threading
{
    public enum EventResetMode { AutoReset, ManualReset }

    public class EventWaitHandle
    {
        public readonly IntPtr Handle;

        public EventWaitHandle(bool initialState, EventResetMode mode, string name) { Handle = Core.CreateEvent(mode == EventResetMode.ManualReset, initialState, name); }

        public bool Set() { return Core.SetEvent(Handle); }
    }
}

namespace OpenNETCF.Diagnostics
{
    public class ProcessStartInfo
    {
        public string FileName, Arguments;
        public bool UseShellExecute;

        public ProcessStartInfo(string fileName) { FileName = fileName; }
    }

    public partial class Process
    {
        System.Diagnostics.Process process;

        public static Process Start(ProcessStartInfo info)
        {
            return new Process { process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(info.FileName, info.Arguments) { UseShellExecute = info.UseShellExecute }) };
        }

        public bool WaitForExit(int milliseconds) { return process.WaitForExit(milliseconds); }
        public int ExitCode { get { return process.ExitCode; } }
    }
}
