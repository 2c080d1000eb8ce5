using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using nWbLogging;
using nWebBox;
using Xunit;

namespace Tests.WebBox
{
    public class WebBoxTests
    {
        /// <summary>
        /// J8: the program's Main on a fresh device root (in an application domain of its own, so that
        /// the test sees the scheduler and shuts down through MainClass.WebBoxShutDown as the program's
        /// own callers do); then a changed and a damaged Config.xml in the import folder.
        /// </summary>
        [Fact]
        public void StartsRunsTheSchedulerAndShutsDownCleanly()
        {
            string root = Program.NewRoot();
            // The data files, installed as the README's start command does.
            foreach (string file in Directory.GetFiles(Path.Combine(Program.Bin, "wwwroot"), "*", SearchOption.AllDirectories)) {
                string target = Path.Combine(root, "Temp", file.Substring(Program.Bin.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string stored = Path.Combine(root, "Temp", "BACKUP", "Config", "Config.xml");
            string import = Path.Combine(root, "Temp", "config", "Config.xml");

            Assert.Equal(true, Program.OnDevice(root, RunAMinute));
            string config = File.ReadAllText(stored);
            Assert.Contains("<Key>NativeSettings_TimezoneKey</Key>", config);
            Assert.True(File.Exists(Path.Combine(root, "IPSM", "private", "Config.xml.zip")));
            string events = (string)Program.OnDevice(root, ReadPublicEvents);
            Assert.Contains("<MessageCode>10000</MessageCode>", events);
            Assert.Contains("<MessageCode>10002</MessageCode>", events);

            Directory.CreateDirectory(Path.GetDirectoryName(import));
            File.WriteAllText(import, Regex.Replace(config, "(NativeSettings_Plantname</Key>\\s*)<Value />", "$1<Value>My plant</Value>"));
            Assert.Equal(true, Program.OnDevice(root, Run));
            Assert.Contains("<Value>My plant</Value>", File.ReadAllText(stored));

            Directory.CreateDirectory(Path.GetDirectoryName(import));
            File.WriteAllText(import, "<WebBox><Config><Key>NativeSettings_Plantname");
            Assert.Equal(true, Program.OnDevice(root, Run));
            Assert.DoesNotContain("My plant", File.ReadAllText(stored));
            Assert.Contains("<Key>NativeSettings_TimezoneKey</Key>", File.ReadAllText(stored));
        }

        static void RunAMinute() { Run(true); }

        static void Run() { Run(false); }

        static void Run(bool aMinute)
        {
            Thread main = new Thread(() => MainClass.Main(new string[0]));
            main.Start();
            while (MainClass.Scheduler == null && main.IsAlive)
                Thread.Sleep(100);
            ManualResetEvent minute = new ManualResetEvent(!aMinute);
            MainClass.Scheduler.EvTimerMinute += (time, execTimes) => minute.Set();
            bool seen = minute.WaitOne(130000);
            MainClass.WebBoxShutDown("Test", "J8");
            AppDomain.CurrentDomain.SetData("result", seen && main.Join(10000));
        }

        static void ReadPublicEvents()
        {
            MemoryStream xml = new MemoryStream();
            cEventLog.PublicEventsGetNewXml(xml);
            AppDomain.CurrentDomain.SetData("result", System.Text.Encoding.UTF8.GetString(xml.ToArray()));
        }
    }
}
