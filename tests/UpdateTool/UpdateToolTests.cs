using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using nWbSUSy;
using nWbZipLib;
using Tests.WebBox;
using Xunit;

namespace Tests.UpdateTool
{
    /// <summary>
    /// The update tool (stubs/UpdateTool) in the Plant namespace commands the device in the WebBox
    /// namespace over SSP and SUSy 2.0 (UDP 24272).
    /// </summary>
    public class UpdateToolTests
    {
        /// <summary>
        /// A wrong password is refused and the WebBox keeps running; the installer password
        /// opens the secure port of SUSy: the WebBox (started in its terminal, as the README does)
        /// writes WbSUSy.exe.config (mode SUSY), ends, and WbSUSy answers the tool in its place.
        /// </summary>
        [Fact]
        public void InstallerPasswordOpensTheSecurePortAndTheWebBoxHandsOverToWbSUSy()
        {
            string bin = Plant.CopyOfBin(), config = Path.Combine(bin, "WbSUSy.exe.config");
            using (Plant plant = new Plant(1, "Security_InstallerPassword", "sesame")) {
                NetworkPair net = plant.Network;
                // WbSUSy answers GET_DEVICE to 255.255.255.255: that needs a route.
                NetworkPair.Ip("-n " + net.WebBox + " route add default dev wbm");
                Assert.True(plant.StartWebBox(bin));

                Assert.Contains("refused WRONG_PWD", Tool(net, bin, "10.77.0.1", "wrong"));
                Assert.NotNull(plant.Rpc("GetPlantOverview", null));
                Assert.Contains("value=\"EXTERNAL_MEMORY\"", File.ReadAllText(config));

                Assert.Contains("open\nexit 0", Tool(net, bin, "10.77.0.1", "sesame"));
                Assert.True(plant.WebBoxEnded(90000));
                string written = File.ReadAllText(config);
                Assert.Contains("<add key=\"updateMode\" value=\"SUSY\" />", written);
                Assert.Contains("<add key=\"installerPwd\" value=\"sesame\" />", written);
                Assert.Contains("open\nexit 0", Tool(net, bin, "10.77.0.1", "sesame"));
            }
        }

        /// <summary>
        /// `mono WbSUSy.exe` in mode SUSY takes the packet the tool downloads through its secure
        /// port, installs it and resets on the tool's reset command.
        /// </summary>
        [Fact]
        public void WbSUSyInModeSusyInstallsThePacketOfTheToolAndResets()
        {
            string bin = Plant.CopyOfBin(), root = Program.NewRoot();
            File.WriteAllText(Path.Combine(bin, "WbSUSy.exe.config"), "<configuration><appSettings><add key=\"updateMode\" value=\"SUSY\" />"
                + "<add key=\"currentVersion\" value=\"1.51.0.F\" /><add key=\"dhcp\" value=\"True\" /><add key=\"installerPwd\" value=\"sesame\" />"
                + "</appSettings></configuration>");
            Directory.CreateDirectory(Path.Combine(root, "Temp"));
            string packet = Packet("PACKET", "APP_tool.zip");
            using (NetworkPair net = new NetworkPair()) {
                // WbSUSy listens on 0.0.0.0 and answers GET_DEVICE to 255.255.255.255: that needs a route.
                NetworkPair.Ip("-n " + net.WebBox + " route add default dev wbm");
                Process wbSUSy = net.Start(net.WebBox, root, "mono " + Path.Combine(bin, "WbSUSy.exe"));

                string output = Tool(net, bin, "10.77.0.1", "sesame", packet);
                Assert.Contains("downloaded", output);
                Assert.EndsWith("reset\nexit 0", output);
                Assert.True(wbSUSy.WaitForExit(90000));
            }
            Assert.True(File.Exists(Path.Combine(root, "Temp/APP_tool.zip/installed")));
            string events = Program.PublicEvents(root);
            Assert.Contains("Update done.", events);
        }

        /// <summary>
        /// Runs the tool in the Plant namespace: its output and exit code.
        /// </summary>
        static string Tool(NetworkPair net, string bin, params string[] args)
        {
            using (Process tool = net.Start(net.Plant, Program.NewRoot(), "mono " + Path.Combine(bin, "UpdateTool.exe") + " " + string.Join(" ", args))) {
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                return output.Replace("\r", "") + "exit " + tool.ExitCode;
            }
        }

        /// <summary>
        /// An update packet file (.upd: header, length and name of the packet, zip) holding the
        /// requirements and an application zip whose Update.exe marks its folder as installed.
        /// </summary>
        static string Packet(string name, string appZip)
        {
            string dir = Program.NewRoot() + "/";
            new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = dir + "Update.exe" },
                "class U { static void Main(string[] a) { System.IO.File.WriteAllText(a[0] + \"/installed\", \"\"); } }");
            File.WriteAllText(dir + "Requirements.xml", "<Requirements><RequiredSW>1.00.0</RequiredSW></Requirements>");
            cFileZip.PutFilesToZip(new[] { dir + "Update.exe" }, dir + appZip);
            cFileZip.PutFilesToZip(new[] { dir + "Requirements.xml", dir + appZip }, dir + "packet.zip");
            File.WriteAllBytes(dir + name + ".upd", new UpdateFileHeader(10000000).ToByteArray().Concat(BitConverter.GetBytes((ushort)name.Length))
                .Concat(Encoding.ASCII.GetBytes(name)).Concat(File.ReadAllBytes(dir + "packet.zip")).ToArray());
            return dir + name + ".upd";
        }
    }
}
