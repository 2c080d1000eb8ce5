using System;
using System.Collections;
using System.IO;
using System.Net;

using nWbHardware.Flash;
using nWbHardware.Led;
using nWbHardware.Modems;
using nWbHardware.Services;
using nWbHardware.Watchdog;

namespace nHardware
{
    /// <summary>
    /// Hands out the hardware of the device. Off the device (IsWebBox false) it hands out the PC
    /// classes of this part, with the root folder and the identity taken from the WEBBOX_*
    /// environment settings (see the README).
    /// </summary>
    public static class cHardware
    {
        static IFlash flash;
        static ILeds leds;
        static FtpService ftp;
        static IModem modem;
        static string hostName;

        internal static string Setting(string name, string preset)
        {
            string value = Environment.GetEnvironmentVariable("WEBBOX_" + name);
            return String.IsNullOrEmpty(value) ? preset : value;
        }

        public static bool IsWebBox { get { return Environment.OSVersion.Platform == PlatformID.WinCE; } }

        /// <summary>
        /// Prefix of every drive path: the file system root on the device, a folder here.
        /// </summary>
        public static string RootPath { get { return IsWebBox ? "" : Setting("ROOT", GetCurrentDir() + "/root"); } }

        public static string GetCurrentDir() { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); }

        public static string SerialNumber { get { return Setting("SERIAL", "0"); } }
        public static uint SUSyId { get { return uint.Parse(Setting("SUSYID", "0")); } }
        public static string DeviceName { get { return Setting("TYPE", "WebBox"); } }
        public static string Revision { get { return Setting("REVISION", "0"); } }
        public static string OSVersion { get { return Setting("OSVERSION", "0.0.0"); } }
        public static bool DhcpEnabled { get { return bool.Parse(Setting("DHCP", "false")); } }
        public static string HostName { get { return hostName ?? Dns.GetHostName(); } set { hostName = value; } }

        public static IFlash GetFlash()
        {
            lock (typeof(cHardware)) {
                if (flash == null)
                    flash = IsWebBox ? (IFlash)new cFlashWb() : new cFlashPc(RootPath + "/flash.bin");
                return flash;
            }
        }

        public static ILeds Led { get { lock (typeof(cHardware)) { return leds ?? (leds = new LedsPC()); } } }

        public static FtpService Ftp { get { lock (typeof(cHardware)) { return ftp ?? (ftp = new FtpService()); } } }

        public static IIpAdapter Ethernet { get { return new nWbHardware.Comm.Ethernet(); } }

        public static IWatchdog CreateWatchdog(string name) { return new WatchdogTask(name); }

        /// <summary>
        /// The modem the device settings name (WEBBOX_MODEM: a modem class of this part, e.g.
        /// MdmMTSmcGF1, or an assembly-qualified type name), or null when none is fitted.
        /// </summary>
        public static IModem GetModem()
        {
            lock (typeof(cHardware)) {
                string name = Setting("MODEM", "");
                if (modem == null && name != "")
                    modem = (IModem)Activator.CreateInstance(Type.GetType("nWbHardware.Modems." + name) ?? Type.GetType(name, true), true);
                return modem;
            }
        }

        public static IComDevices GetComDevices() { return new ComDevices(); }

        /// <summary>
        /// The lock switch of the SD card slot.
        /// </summary>
        public static class SDCard
        {
            public static bool IsLocked() { return nWbHardware.Gpio.IsActive(nWbHardware.Gpio.Port.SD_LOCK); }
        }

        /// <summary>
        /// Restarts the device; here the program ends. The reset empties the device's TEMP drive (a
        /// RAM drive); here that is a folder that outlives the reset, so the update packets WbSUSy
        /// unwrapped into it (*.zip) are deleted, and the next update finds only its own.
        /// </summary>
        public static void Reset()
        {
            foreach (string packet in Directory.Exists(RootPath + "/Temp") ? Directory.GetFiles(RootPath + "/Temp", "*.zip") : new string[0])
                File.Delete(packet);
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// The serial devices of the device, from the setting WEBBOX_COMDEVICES: entries
    /// "Id=type;baudrate;port" separated by '|' (e.g. "SbeamComDev=SBEAMPB;1200;COM2"). Without
    /// a MODEM entry, the modem of WEBBOX_MODEM is the MODEM device (on COM1 at 115200 baud).
    /// </summary>
    class ComDevices : IComDevices
    {
        readonly Hashtable devices = new Hashtable();

        public ComDevices()
        {
            foreach (string entry in cHardware.Setting("COMDEVICES", "").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) {
                string[] idAndValues = entry.Split('=');
                string[] values = idAndValues[1].Split(';');
                ComDeviceId id = (ComDeviceId)Enum.Parse(typeof(ComDeviceId), idAndValues[0]);
                devices[id] = new ComDevice(id, values[0], values[1], values[2]);
            }
            if (devices[ComDeviceId.MODEM] == null && cHardware.GetModem() != null)
                devices[ComDeviceId.MODEM] = new ComDevice(ComDeviceId.MODEM, cHardware.GetModem().UserInfo, "115200", "COM1");
        }

        public ComDevice this[ComDeviceId id] { get { return (ComDevice)devices[id]; } }
    }
}
