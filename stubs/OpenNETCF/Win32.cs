// Stand-in for OpenNETCF.Win32 (registry and kernel events of the device): hands on to
// Microsoft.Win32.Registry and System.Threading wait handles.
using System;
using System.Collections.Generic;
using System.Threading;

namespace OpenNETCF.Win32
{
    public static class Registry
    {
        public static readonly RegistryKey LocalMachine = new RegistryKey(Microsoft.Win32.Registry.LocalMachine);
    }

    public class RegistryKey
    {
        readonly Microsoft.Win32.RegistryKey key;

        internal RegistryKey(Microsoft.Win32.RegistryKey key) { this.key = key; }

        public RegistryKey CreateSubKey(string name) { return new RegistryKey(key.CreateSubKey(name.TrimStart('\\'))); }
        public void SetValue(string name, object value) { key.SetValue(name, value); }
        public object GetValue(string name) { return key.GetValue(name); }
        public object GetValue(string name, object defaultValue) { return key.GetValue(name, defaultValue); }
        public RegistryKey OpenSubKey(string name) { Microsoft.Win32.RegistryKey sub = key.OpenSubKey(name.TrimStart('\\')); return sub == null ? null : new RegistryKey(sub); }
        public string[] GetSubKeyNames() { return key.GetSubKeyNames(); }
        public void Close() { key.Close(); }
    }

    /// <summary>
    /// The device's clock. On this machine the program must not set the machine's clock: the new
    /// time is not applied (the caller logs it).
    /// </summary>
    public static class DateTimeEx
    {
        public static bool SetLocalTime(DateTime time) { return false; }
    }

    public static class Core
    {
        public enum Wait { Object0 = 0, Abandoned = 0x80, Timeout = 0x102, Failed = -1 }

        static readonly Dictionary<IntPtr, NamedEvent> events = new Dictionary<IntPtr, NamedEvent>();

        /// <summary>
        /// The events live only in this process's dictionary, unlike Windows kernel events, which
        /// other processes open by the same name. A repeated name returns the very same handle,
        /// where Windows would return a new handle to the existing event.
        /// </summary>
        public static IntPtr CreateEvent(bool manualReset, bool initialState, string name)
        {
            lock (events) {
                foreach (KeyValuePair<IntPtr, NamedEvent> e in events)
                    if (name != null && e.Value.EventName == name)
                        return e.Key;
                IntPtr handle = new IntPtr(events.Count + 1);
                events[handle] = new NamedEvent(initialState, manualReset ? EventResetMode.ManualReset : EventResetMode.AutoReset, name);
                return handle;
            }
        }

        public static bool SetEvent(IntPtr handle)
        {
            NamedEvent e;
            lock (events) {
                if (!events.TryGetValue(handle, out e))
                    return false;
            }
            return e.Set();
        }

        /// <summary>
        /// Waits on the events made by CreateEvent; a handle that is none of them fails the wait.
        /// </summary>
        public static Wait WaitForMultipleObjects(IntPtr[] handles, bool waitAll, int timeout)
        {
            WaitHandle[] waitHandles = new WaitHandle[handles.Length];
            lock (events) {
                for (int i = 0; i < handles.Length; i++) {
                    NamedEvent e;
                    if (!events.TryGetValue(handles[i], out e))
                        return Wait.Failed;
                    waitHandles[i] = e;
                }
            }
            if (waitAll)
                return WaitHandle.WaitAll(waitHandles, timeout) ? Wait.Object0 : Wait.Timeout;
            int index = WaitHandle.WaitAny(waitHandles, timeout);
            return index == WaitHandle.WaitTimeout ? Wait.Timeout : (Wait)index;
        }

        class NamedEvent : EventWaitHandle
        {
            public readonly string EventName;
            public NamedEvent(bool initialState, EventResetMode mode, string name) : base(initialState, mode) { EventName = name; }
        }
    }
}
