/*
 * Wraps native Windows CE calls from the WbCeTools library and CoreDll for three tasks: refreshing
 * a service, restarting a network adapter, and reloading a driver. The refresh and restart
 * wrappers turn any nonzero native status into an exception. ReloadPortDriver first calls
 * ReadActiveDriver, which looks up the driver's handle and registry key under the active-driver
 * registry branch. It then deactivates the driver through that handle and activates it again from
 * the key.
 */
using System;
using System.Runtime.InteropServices;

using OpenNETCF.Win32;

using nHardware;

namespace nWbCeTools
{
    public class WbCeTools
    {
        private const uint INVALID_HANDLE_VALUE = 0xFFFFFFFF;
        private const uint INIFINITE = 0xFFFFFFFF;

        [DllImport("WbCeTools", EntryPoint = "RefreshService", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint _RefreshService(
            string ServiceName
            );

        [DllImport("WbCeTools", EntryPoint = "RestartNetworkAdapter", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint _RestartNetworkAdapter(
            string AdapterName
            );

        [DllImport("CoreDll.dll")]
        private static extern int DeactivateDevice(
            IntPtr hHandle
            );

        [DllImport("CoreDll.dll")]
        private static extern int CloseHandle(IntPtr hHandle);

        [DllImport("CoreDll.dll")]
        private static extern IntPtr ActivateDevice(string lpszDevKey, int dwClientInfo);

        [DllImport("CoreDll.dll")]
        private static extern int GetLastError();

        /// <summary>
        /// This either returns true on status 0 or throws an exception whose message carries the
        /// status code, so it never returns false.
        /// </summary>
        public static bool RefreshService(string ServiceName)
        {
            uint dwStatus = 257;

            dwStatus = _RefreshService(ServiceName);

            if (dwStatus == 0)
            {
                return true;
            }
            else
            {
                throw new Exception(string.Format("Refresh {0} failed ({1})", ServiceName, dwStatus));
            }
        }


        /// <summary>
        /// Uses the same contract as RefreshService: true on 0, otherwise an exception with the
        /// adapter name and status.
        /// </summary>
        public static bool RestartNetworkAdapter(string AdapterName)
        {
            uint dwStatus = 257;

            dwStatus = _RestartNetworkAdapter(AdapterName);

            if (dwStatus == 0)
            {
                return true;
            }
            else
            {
                throw new Exception(string.Format("Restart {0} failed ({1})", AdapterName, dwStatus));
            }
        }


        /// <summary>
        /// Handle and DriverKey are reset first. When not on a WebBox, the method returns true with
        /// Handle 0 and an empty key.
        /// </summary>
        public static bool ReadActiveDriver(string Name, ref uint Handle, ref string DriverKey)
        {
            Handle = 0;
            DriverKey = string.Empty;

            if (!cHardware.IsWebBox)
            {
                return true;
            }

            try
            {
                RegistryKey DriversActive = Registry.LocalMachine;
                DriversActive = DriversActive.OpenSubKey(@"\Drivers\Active");

                RegistryKey drv;
                string[] activeKeys = DriversActive.GetSubKeyNames();
                // Every subkey is checked, so when several entries have the same Name, the last
                // match wins.
                foreach (string drvKey in activeKeys)
                {
                    drv = DriversActive.OpenSubKey(drvKey);

                    if (Name == (string) drv.GetValue("Name", "unknown"))
                    {
                        // If Hnd is missing, the string default cannot be cast to uint. The
                        // exception ends the scan and is swallowed below.
                        Handle = (uint) drv.GetValue("Hnd", "unknown");
                        DriverKey = (string) drv.GetValue("Key", "unknown");
                    }
                    drv.Close();
                }
                DriversActive.Close();
            }
            catch
            {
                ;
            }

            // The result depends only on a nonzero handle having been found, even when an
            // exception stopped the scan early.
            if (Handle > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public static void ReloadPortDriver(string port)
        {
            uint Handle = 0;
            IntPtr Hnd = IntPtr.Zero;
            string DriverKey = string.Empty;

            if (ReadActiveDriver(port, ref Handle, ref DriverKey))
            {
                Hnd = (IntPtr) Handle;
                DeactivateDevice(Hnd);
                IntPtr driverHandle = ActivateDevice(DriverKey, 0);
                // ActivateDevice reports failure as -1, the invalid handle value, and only a real
                // handle is closed.
                if (driverHandle.ToInt32() != -1)
                {
                    CloseHandle(driverHandle);
                }
            }
        }
    }
}
