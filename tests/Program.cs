using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the programs of the build as their users do, on a device root folder of the test's own.
    /// </summary>
    static class Program
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public static string NewRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "wbtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            return root;
        }

        public static Process Start(string root, string program, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(Bin, program) + " " + args);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["WEBBOX_ROOT"] = root;
            return Process.Start(info);
        }

        public static string Run(string root, string program, string args)
        {
            using (Process p = Start(root, program, args)) {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        public static void Stop(Process p)
        {
            if (!p.HasExited)
                p.Kill();
            p.WaitForExit();
            p.Dispose();
        }

        /// <summary>
        /// Runs a static method in an application domain of its own, so that the device classes
        /// open the given root afresh and let it go afterwards.
        /// </summary>
        public static object OnDevice(string root, CrossAppDomainDelegate work)
        {
            Environment.SetEnvironmentVariable("WEBBOX_ROOT", root);
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ShadowCopyFiles = "false";
            AppDomain domain = AppDomain.CreateDomain("device", null, setup);
            try {
                domain.DoCallBack(work);
                return domain.GetData("result");
            }
            finally {
                AppDomain.Unload(domain);
            }
        }
    
        /// <summary>
        /// The public events of the flash event log under the root, as the portal upload gets them.
        /// </summary>
        public static string PublicEvents(string root)
        {
            return (string)OnDevice(root, ReadPublicEvents);
        }

        static void ReadPublicEvents()
        {
            MemoryStream xml = new MemoryStream();
            nWbLogging.cEventLog.PublicEventsGetNewXml(xml);
            AppDomain.CurrentDomain.SetData("result", System.Text.Encoding.UTF8.GetString(xml.ToArray()));
        }
    }
}
