/*
 * Lets named tasks drive the WDD1: watchdog device while keeping a shared table of their deadlines
 * for diagnosis. Each instance opens its own device handle and adds its name to the static
 * _taskList, with the last trigger time and a timeout in seconds. StartTask sends the timeout, and
 * Trigger refreshes the entry and signals the device. StopTask, DeleteTask and Close remove the
 * entry, and Dump and GetTimeoutTask read the table to list tasks or name an expired one.
 * StartTask should come before Trigger, because Trigger records the timeout that StartTask stored.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace nWbHardware.Watchdog
{
    unsafe class WatchdogTask: nHardware.IWatchdog
    {
        private readonly string _name;
        private int _triggerTime;
        private readonly IntPtr _deviceHandle = IntPtr.Zero;
		private bool useWatchdog = true;

        /// <summary>
        /// Shared by all instances and keyed by task name, so two tasks with the same name share
        /// one entry. Each value holds a DateTime and an int timeout.
        /// </summary>
        private static readonly SortedList<string, object[]> _taskList = new SortedList<string, object[]>();

        public WatchdogTask(string name)
        {
            _name = name;
            // A fresh entry has DateTime.MinValue and 0 seconds, so GetTimeoutTask reports it as
            // expired until StartTask or Trigger stamps it.
            _taskList[_name] = new object[] { DateTime.MinValue, 0 };

            if (useWatchdog)
            {
                // If opening fails, the exception leaves the constructor, but the entry added
                // above stays in the list.
                _deviceHandle = Open();
            }
        }
        /// <summary>
        /// Returns a dump of the watchdog tasklist
        /// </summary>
        public static string Dump()
        {
            string dump = string.Format("watchdog tasklist: {0} tasks at {1}", WatchdogTask._taskList.Count, DateTime.Now);

            foreach (KeyValuePair<string, object[]> timeout in _taskList)
            {
                dump += string.Format("\r\n  {0:S16} {2:###} sec: {1}", timeout.Key, (DateTime)timeout.Value[0], (int)timeout.Value[1]);
            }
            return dump;
        }
        /// <summary>
        /// returns the task name that has expired
        /// </summary>
        public static string GetTimeoutTask()
        {
            string name = "unknown";
            foreach (KeyValuePair<string, object[]> timeout in _taskList)
            {
                // A task counts as expired once now is past its last stamp plus its timeout. The
                // first such entry in name order wins, and unknown is returned when none has
                // expired.
                if (DateTime.Now > ((DateTime)timeout.Value[0]).AddSeconds((int)timeout.Value[1]))
                {
                    name = timeout.Key;
                    break;
                }
            }

            return name;
        }
        private static IntPtr Open()
        {
            // A handle of -1 means failure, and the exception message then carries the Win32 error
            // number.
            IntPtr h = WrapWatchdog.CreateFile("WDD1:", WrapWatchdog.GENERIC_READ | WrapWatchdog.GENERIC_WRITE, WrapWatchdog.FILE_SHARE_WRITE /*shared*/, IntPtr.Zero, WrapWatchdog.OPEN_EXISTING, 0, IntPtr.Zero);
            /* check for no error */
            if ((int)h == -1)
            {
                // failed to open device
                throw new Exception(Marshal.GetLastWin32Error().ToString());
            }
            return h;
        }

        public void Close()
        {
            _taskList.Remove(_name);
            if (useWatchdog)
            {
                WrapWatchdog.CloseHandle(_deviceHandle);
            }
        }

        /// Trigger the watchdog
        /// @return  =0 trigger failed
        ///     =1 trigger successed
        public bool Trigger()
        {
			bool ret = true;
            // Before StartTask the stored timeout is 0, so this entry counts as expired right
            // after being stamped.
            _taskList[_name] = new object[] { DateTime.Now, _triggerTime };

            if (useWatchdog)
            {
                UInt32 BytesReturned = 0;
                ret = WrapWatchdog.DeviceIoControl(_deviceHandle, (UInt32)2, IntPtr.Zero, 0, IntPtr.Zero, 0, ref BytesReturned, IntPtr.Zero);
            }
			return ret;
        }

        // Start the watchdog on the specified task
        // @param uiTime: watchdog timeout 
        // @return  =0 watchdog start failed
        //          =1 watchdog start successed
        public bool StartTask(int uiTime)
        {
            bool ret = true;
            _triggerTime = uiTime;
            _taskList[_name] = new object[] { DateTime.Now, _triggerTime };

			if(useWatchdog)
			{
				UInt32 BytesReturned = 0;

				// The timeout reaches the device as a 4-byte integer in unmanaged memory, which is
				// freed right after the call.
				IntPtr t_timeout = Marshal.AllocHGlobal(4);
				Marshal.WriteInt32(t_timeout, uiTime);
				ret = WrapWatchdog.DeviceIoControl(_deviceHandle, (UInt32)0, t_timeout, 4, IntPtr.Zero, 0, ref BytesReturned, IntPtr.Zero);
				Marshal.FreeHGlobal(t_timeout);
			}
			return ret;
        }


        // Stop the watchdog on the specified task
        // @return  =0 watchdog stop failed
        //          =1 watchdog stop successed
        // 
        public bool StopTask()
        {
            bool ret = true;
            // The entry is dropped even if the device call then fails.
            _taskList.Remove(_name);
            if (useWatchdog)
            {
                UInt32 BytesReturned = 0;
                ret = WrapWatchdog.DeviceIoControl(_deviceHandle, (UInt32)1, IntPtr.Zero, 0, IntPtr.Zero, 0, ref BytesReturned, IntPtr.Zero);
            }

            return ret;
        }


        // delete request to the watchdog on the specified task
        // @return  =0 watchdog delete failed
        //          =1 watchdog delete successed
        // 
        public bool DeleteTask()
        {
            bool ret = true;
            _taskList.Remove(_name);

            if (useWatchdog)
            {
                UInt32 BytesReturned = 0;
                ret = WrapWatchdog.DeviceIoControl(_deviceHandle, (UInt32)3, IntPtr.Zero, 0, IntPtr.Zero, 0, ref BytesReturned, IntPtr.Zero);
            }
            return ret;

        }
    }
}
