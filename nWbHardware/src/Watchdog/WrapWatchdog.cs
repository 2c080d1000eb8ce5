/*
 * Declares the coredll.dll entry points and Win32 constants that WatchdogTask uses to open the
 * watchdog device, send it control codes and close it.
 */
using System;
using System.Runtime.InteropServices;

namespace nWbHardware.Watchdog
{
    unsafe class WrapWatchdog
    {
        ///*  create device        */
        [DllImport("coredll.dll", SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName,
            uint dwDesiredAccess,
            uint dwShareMode,
            IntPtr lpSecurityAttributes,
            uint dwCreationDisposition,
            uint dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        /// <summary>
        /// Share-mode flags for CreateFile; WatchdogTask opens with write sharing only.
        /// </summary>
        private const uint FILE_SHARE_READ = 0x00000001;
        public const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint FILE_SHARE_DELETE = 0x00000004;
        /// <summary>
        /// With OPEN_EXISTING, CreateFile fails instead of creating anything when no device of that
        /// name exists.
        /// </summary>
        public const uint OPEN_EXISTING = 3;
        /// <summary>
        /// Access rights combined with OR as the requested access.
        /// </summary>
        public const uint GENERIC_READ = (0x80000000);
        public const uint GENERIC_WRITE = (0x40000000);
        private const uint FILE_FLAG_NO_BUFFERING = 0x20000000;

        ///*   device manager       */

        private const uint FILE_READ_ATTRIBUTES = 0x0080;
        private const uint FILE_WRITE_ATTRIBUTES = 0x0100;
        private const uint ERROR_INSUFFICIENT_BUFFER = 122;
        ///*    close device        */
        [DllImport("coredll.dll", SetLastError = true)]
        public extern static Int32 CloseHandle(IntPtr hObject);

        ///* Read and write  device */
        [DllImport("coredll.dll", SetLastError = true)]
        public extern static Boolean DeviceIoControl(IntPtr _deviceHandle,
            UInt32 dwIoControlCode, // operation code
            IntPtr lpInBuffer,		// input data buffer
            UInt32 nInBufferSize,	// size of input data buffer
            [Out]IntPtr lpOutBuffer,  // output data buffer
            UInt32 nOutBufferSize,	// size of output data buffer
            ref UInt32 lpBytesReturned,  // byte count
            IntPtr lpOverlapped);	// overlapped information

        /// <summary>
        /// The other imports set SetLastError, which lets Marshal.GetLastWin32Error return their
        /// failure code, as WatchdogTask.Open does.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern Int32 GetLastError();

    }
}
