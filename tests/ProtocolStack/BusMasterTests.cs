using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests.ProtocolStack
{
    public class BusMasterTests
    {
        /// <summary>
        /// The master (WebBox 10.77.0.1) and the simulated inverters broadcast, so each runs in a
        /// network namespace of this test, joined by a veth pair; both go away afterwards.
        /// </summary>
        [Fact]
        public void MasterOverUdpDetectsTwoInvertersPollsThemAndWritesTheParameter()
        {
            string master = "wb" + Process.GetCurrentProcess().Id + "m", plant = "wb" + Process.GetCurrentProcess().Id + "i";
            try {
                Ip("netns add " + master, "netns add " + plant, "-n " + master + " link add wbm type veth peer name wbi netns " + plant,
                   "-n " + master + " addr add 10.77.0.1/24 dev wbm", "-n " + master + " link set wbm up", "-n " + master + " link set lo up",
                   "-n " + plant + " addr add 10.77.0.2/24 dev wbi", "-n " + plant + " link set wbi up", "-n " + plant + " link set lo up");
                Process inverters = InNamespace(plant, "2001 2002"), webBox = InNamespace(master, "master 10.77.0.1 2 4000 6000");
                string output;
                try {
                    output = webBox.StandardOutput.ReadToEnd();
                }
                finally {
                    Program.Stop(webBox);
                    Program.Stop(inverters);
                }
                Assert.Contains("SIMINV01:2001", output.Split('\n').Single(line => line.StartsWith("devices ")));
                Assert.Contains("SIMINV01:2002", output.Split('\n').Single(line => line.StartsWith("devices ")));
                Assert.Contains("channels SIMINV01 Pac[W] E-Total[kWh] Status[Mpp|Stop|Error] Plimit[W]", output);
                Assert.True(output.Split('\n').Where(line => line.StartsWith("spot SIMINV01:2001 Pac=")).Distinct().Count() >= 2, output);
                Assert.Contains("msg SetParameter_failed__Valid_range_is______ 0 5000 W", output);
                Assert.Contains("parameter SIMINV01:2001 Plimit=4000", output);
                Assert.Contains("parameter SIMINV01:2002 Plimit=4000", output);
            }
            finally {
                Ip("netns del " + master, "netns del " + plant);
            }
        }

        static void Ip(params string[] commands)
        {
            foreach (string command in commands)
                using (Process ip = Process.Start("ip", command))
                    ip.WaitForExit();
        }

        static Process InNamespace(string ns, string args)
        {
            string root = Program.NewRoot();
            ProcessStartInfo info = new ProcessStartInfo("ip", "netns exec " + ns + " mono " + Path.Combine(Program.Bin, "Inverters.exe") + " " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["WEBBOX_ROOT"] = root;
            return Process.Start(info);
        }
    }
}
