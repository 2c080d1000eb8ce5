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
            using (NetworkPair net = new NetworkPair()) {
                Process inverters = net.Start(net.Plant, Program.NewRoot(), "mono " + Path.Combine(Program.Bin, "Inverters.exe") + " 2001 2002"),
                    webBox = net.Start(net.WebBox, Program.NewRoot(), "mono " + Path.Combine(Program.Bin, "Inverters.exe") + " master 10.77.0.1 2 4000 6000");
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
        }
    }
}
