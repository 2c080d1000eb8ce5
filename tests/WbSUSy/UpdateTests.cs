using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CSharp;
using nWbSUSy;
using nWbZipLib;
using Xunit;

namespace Tests.WbSUSy
{
    public class UpdateTests
    {
        [Fact]
        public void PacketFromSdCardInstalledOnlyWhenTheDeviceMeetsItsRequirements()
        {
            string ok = Update("<RequiredSW>1.00.0</RequiredSW>"), unmet = Update("<RequiredHWMin>A1</RequiredHWMin>"), empty = Update(null);

            Assert.True(File.Exists(ok + "/Temp/APP_test.zip/installed"));     // Update.exe ran in its unzipped package
            Assert.Equal("NK-IMAGE", Encoding.ASCII.GetString(File.ReadAllBytes(ok + "/flash.bin"), 16 + 8 * 128 * 1024, 8));   // OS image from flash block 8
            Assert.Equal(new[] { "OS_2.00.0.zip", "PACKET.zip", "APP_test.zip" }, File.ReadAllLines(ok + "/IPSM/Install.log").Select(l => l.Split(' ')[0]));
            string events = Program.PublicEvents(ok);
            Assert.Contains("Update done.", events);
            File.Delete(ok + "/SDMMC/UPDATE/PACKET.UPD");
            Assert.Contains("PACKET2.zip", File.ReadAllText(Update("<RequiredSW>1.00.0</RequiredSW>", ok, "PACKET2") + "/IPSM/Install.log"));   // a second packet after the first
            string longer = Update("<RequiredSW>1.00.0</RequiredSW>", null, "PACKET2");
            File.Delete(longer + "/SDMMC/UPDATE/PACKET2.UPD");
            Assert.Contains("PACKET.zip", File.ReadAllText(Update("<RequiredSW>1.00.0</RequiredSW>", longer) + "/IPSM/Install.log"));   // a packet whose name is part of an installed one's

            Assert.False(File.Exists(unmet + "/IPSM/Install.log") || File.Exists(empty + "/IPSM/Install.log"));   // nothing installed
            Assert.Contains("<MessageCode>10008</MessageCode>", Program.PublicEvents(unmet));
        }

        /// <summary>
        /// Runs WbSUSy (its shipped config: EXTERNAL_MEMORY) on a new root (or the given one) whose SD
        /// card holds in \UPDATE a packet with the given requirement, or nothing (null).
        /// </summary>
        static string Update(string requirement, string root = null, string name = "PACKET")
        {
            root = root ?? Program.NewRoot();
            string dir = Directory.CreateDirectory(root + "/packet").FullName + "/";
            Directory.CreateDirectory(root + "/SDMMC/UPDATE");
            if (requirement != null) {
                File.WriteAllText(dir + "nk.bin", "NK-IMAGE");
                File.WriteAllText(dir + "Requirements.xml", "<Requirements>" + requirement + "</Requirements>");
                new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = dir + "Update.exe" },
                    "class U { static void Main(string[] a) { System.IO.File.WriteAllText(a[0] + \"/installed\", \"\"); } }");
                cFileZip.PutFilesToZip(new[] { dir + "nk.bin" }, dir + "OS_2.00.0.zip");
                cFileZip.PutFilesToZip(new[] { dir + "Update.exe" }, dir + "APP_test.zip");
                cFileZip.PutFilesToZip(new[] { dir + "Requirements.xml", dir + "OS_2.00.0.zip", dir + "APP_test.zip" }, dir + "packet.zip");
                // .upd: header, length of the (empty) packet name, the zip
                File.WriteAllBytes(root + "/SDMMC/UPDATE/" + name + ".UPD", new UpdateFileHeader(1000).ToByteArray().Concat(new byte[2]).Concat(File.ReadAllBytes(dir + "packet.zip")).ToArray());
            }
            Program.Run(root, "WbSUSy.exe", "");
            return root;
        }
    }
}
