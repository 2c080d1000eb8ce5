using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.CSharp;
using nFileManager;
using nWbSUSy;
using nWbZipLib;
using Xunit;

namespace Tests.Portal
{
    public class PortalTests
    {
        /// <summary>
        /// WbSUSy in update mode WWW asks the portal stand-in (loopback) for a packet newer than
        /// its version, downloads, confirms and installs it; with none on offer it installs nothing.
        /// </summary>
        [Fact]
        public void WbSUSyInModeWwwInstallsThePacketThePortalOffers()
        {
            string portal = Program.NewRoot(), bin = Tests.WebBox.Plant.CopyOfBin();
            int port = FreePort();
            File.WriteAllText(Path.Combine(bin, "WbSUSy.exe.config"), "<configuration><appSettings><add key=\"updateMode\" value=\"WWW\" />"
                + "<add key=\"currentVersion\" value=\"1.51.0.F\" /><add key=\"dhcp\" value=\"True\" /><add key=\"plantId\" value=\"P1\" />"
                + "<add key=\"webServiceUrl\" value=\"http://127.0.0.1:" + port + "/MelroBexWebBoxBaseService/MelroBexWebBoxBaseService.asmx\" />"
                + "</appSettings></configuration>");
            Directory.CreateDirectory(Path.Combine(portal, "updates"));
            File.WriteAllBytes(Path.Combine(portal, "updates", "PACKET_1.52.0.F.upd"), Packet("APP_test.zip"));
            Process standIn = StandIn(portal, port);
            try {
                string updated = Update(bin), current;
                Assert.True(File.Exists(updated + "/Temp/APP_test.zip/installed"));
                Assert.StartsWith("0 PACKET 1.52.0.RELEASE", File.ReadAllText(Path.Combine(portal, "downloaded.txt")));

                File.Delete(Path.Combine(portal, "updates", "PACKET_1.52.0.F.upd"));
                current = Update(bin);
                Assert.False(File.Exists(current + "/IPSM/Install.log"));
                Assert.Single(File.ReadAllLines(Path.Combine(portal, "downloaded.txt")));
                Assert.Equal(2, File.ReadAllLines(Path.Combine(portal, "calls.txt")).Count(call => call.EndsWith("RequestUpdateListBySusy")));
            }
            finally {
                Program.Stop(standIn);
            }
        }

        /// <summary>
        /// The portal page's actions in the running WebBox: with the stand-in stopped each one
        /// logs its failure; against the stand-in register, upload, channel list, time, profile and
        /// language update, device locator on and off; then the application update, which hands
        /// over to WbSUSy, which downloads and installs the packet the stand-in offers.
        /// </summary>
        [Fact]
        public void PortalActionsOfThePagesReachThePortal()
        {
            string later = DateTime.Now.AddHours(2).ToString("HH:mm"), later2 = DateTime.Now.AddHours(3).ToString("HH:mm");
            using (WebBoxWithPortal box = new WebBoxWithPortal("PortalSettings_UploadStartTime", later, "PortalSettings_UploadEndTime", later2,
                "PortalSettings_UpdateStartTime", later, "PortalSettings_UpdateEndTime", later2)) {
                File.WriteAllBytes(box.Offer("PROFILE_1.06.0.F"), Upd("PROFILES", Zip("Requirements.xml", "<Requirements />", "p.zip",
                    Zip("profiles.zip", Zip("profiles.xml", File.ReadAllText(Path.Combine(Program.Bin, "wwwroot/profiles/profiles.xml")).Replace("minor=\"0\"", "minor=\"6\""))))));
                File.WriteAllBytes(box.Offer("LANGUAGE-EN_9.00.0.F"), Upd("WWW_EN", Zip("Requirements.xml", "<Requirements />", "w.zip", Zip("www_en.zip", Zip("home.htm", "new")))));
                box.Start(false);
                string[] buttons = { "wb_info.htm BRegister=1", "wb_info.htm BUpload=1", "wb_info.htm BUploadChLists=1", "wb_info.htm BTimeSync=1",
                    "wb_info.htm BUpdateProfiles=1", "wb_info.htm BUpdateLanguages=1", "wb_portal.htm BRegisterSunnyDNS=1&SunnyDnsPW=secret" };
                foreach (string button in buttons)
                    box.Post(button.Split(' ')[0], button.Split(' ')[1]);

                box.StartStandIn();
                foreach (string button in buttons)
                    box.Post(button.Split(' ')[0], button.Split(' ')[1]);
                Assert.Contains("serial=2000123", File.ReadAllText(Directory.GetFiles(Path.Combine(box.Portal, "plants")).Single()));
                Assert.Contains(Directory.GetFiles(Path.Combine(box.Portal, "upload", "2000123")), f => Path.GetFileName(f).StartsWith("Mean."));
                Assert.Contains("name=\"SIMINV01@WEBBOX\"", File.ReadAllText(Path.Combine(box.Portal, "devicetypes", "SIMINV01.xml"), Encoding.Unicode));
                Assert.Contains("GetUtcNow", File.ReadAllText(Path.Combine(box.Portal, "calls.txt")));
                Assert.Contains("minor=\"6\"", File.ReadAllText(Path.Combine(box.Root, "Temp/wwwroot/profiles/profiles.xml")));
                Assert.True(File.Exists(Path.Combine(box.Root, "IPSM/web/www_en.zip")));
                Assert.Contains("password=secret", File.ReadAllText(Path.Combine(box.Portal, "devicelocator", "2000123.txt")));
                box.Post("wb_portal.htm", "BDeRegisterSunnyDNS=1&SunnyDnsPW=secret");
                Assert.False(File.Exists(Path.Combine(box.Portal, "devicelocator", "2000123.txt")));

                File.WriteAllBytes(box.Offer("APPLICATION_9.00.0.F"), new byte[1]);
                File.WriteAllBytes(box.Offer("PACKET_9.00.0.F"), Packet("APP_portal.zip"));
                box.Post("wb_info.htm", "BUpdateApp=1");
                Assert.True(box.WaitUntilOnlyStandInRuns(90));
                Assert.Contains("<add key=\"updateMode\" value=\"WWW\" />", File.ReadAllText(Path.Combine(box.Bin, "WbSUSy.exe.config")));
                Assert.Contains("2000123 PACKET 9.00.0.RELEASE", File.ReadAllText(Path.Combine(box.Portal, "downloaded.txt")));
                Assert.True(File.Exists(Path.Combine(box.Root, "Temp/APP_portal.zip/installed")));

                // The failures of the first round, each logged by the action (profile and language
                // update fail alike in their update check).
                string[] failures = Regex.Matches(Program.PublicEvents(box.Root), "<Module>(\\w+)</Module>\\s*<MessageCode>(1400[0157]|14014)<")
                    .Cast<Match>().Select(m => m.Groups[2].Value + " " + m.Groups[1].Value).Distinct().OrderBy(f => f).ToArray();
                Assert.Equal(new[] { "14000 Register", "14001 TimeSync", "14001 UploadChList", "14005 Upload", "14007 CheckForUpdates", "14014 DeviceLocator" }, failures);
            }
        }

        /// <summary>
        /// The daily upload: with its window starting now, the WebBox uploads its new files at
        /// the next minute on its own.
        /// </summary>
        [Fact]
        public void DailyUploadTaskUploadsInItsWindow()
        {
            using (WebBoxWithPortal box = new WebBoxWithPortal("PortalSettings_UploadStartTime", DateTime.Now.ToString("HH:mm"),
                "PortalSettings_UploadEndTime", DateTime.Now.AddHours(1).ToString("HH:mm"),
                "PortalSettings_UpdateStartTime", DateTime.Now.AddHours(2).ToString("HH:mm"), "PortalSettings_UpdateEndTime", DateTime.Now.AddHours(3).ToString("HH:mm"))) {
                box.Start(true);
                string upload = Path.Combine(box.Portal, "upload", "2000123");
                Func<bool> uploaded = () => Directory.Exists(upload) && Directory.GetFiles(upload, "Mean.*").Length > 0;
                for (int i = 0; i < 150 && !uploaded(); i++)
                    Thread.Sleep(1000);
                Assert.True(uploaded());
            }
        }

        /// <summary>
        /// Runs WbSUSy of the given program folder on a new device root.
        /// </summary>
        static string Update(string bin)
        {
            string root = Program.NewRoot();
            Directory.CreateDirectory(Path.Combine(root, "Temp"));
            Program.Run(root, Path.Combine(bin, "WbSUSy.exe"), "");
            return root;
        }

        /// <summary>
        /// An update packet (.upd) as WbSUSy installs it: the requirements and an application zip
        /// whose Update.exe marks its folder as installed.
        /// </summary>
        static byte[] Packet(string appZip)
        {
            string dir = Program.NewRoot() + "/";
            new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = dir + "Update.exe" },
                "class U { static void Main(string[] a) { System.IO.File.WriteAllText(a[0] + \"/installed\", \"\"); } }");
            return Upd("", Zip("Requirements.xml", "<Requirements><RequiredSW>1.00.0</RequiredSW></Requirements>", appZip, Zip("Update.exe", File.ReadAllBytes(dir + "Update.exe"))));
        }

        /// <summary>
        /// The .upd format: header, length and name of the packet, zip.
        /// </summary>
        static byte[] Upd(string name, byte[] zip)
        {
            return new UpdateFileHeader(10000000).ToByteArray().Concat(BitConverter.GetBytes((ushort)name.Length)).Concat(Encoding.ASCII.GetBytes(name)).Concat(zip).ToArray();
        }

        /// <summary>
        /// A zip of (name, content) pairs; content is text or bytes.
        /// </summary>
        static byte[] Zip(params object[] entries)
        {
            string dir = Program.NewRoot() + "/";
            string[] files = new string[entries.Length / 2];
            for (int i = 0; i < files.Length; i++) {
                files[i] = dir + entries[2 * i];
                if (entries[2 * i + 1] is string)
                    File.WriteAllText(files[i], (string)entries[2 * i + 1]);
                else
                    File.WriteAllBytes(files[i], (byte[])entries[2 * i + 1]);
            }
            cFileZip.PutFilesToZip(files, dir + "zip");
            return File.ReadAllBytes(dir + "zip");
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The portal stand-in on 127.0.0.1:port with its state in folder; returns when it listens.
        /// </summary>
        static Process StandIn(string folder, int port)
        {
            Process standIn = Program.Start(folder, "PortalServer.exe", folder + " " + port);
            standIn.StandardOutput.ReadLine();
            return standIn;
        }

        /// <summary>
        /// The WebBox (serial number 2000123, web server on 8080) and the portal stand-in (8089,
        /// the WebBox's PortalSettings_PortalServer) in the WebBox namespace of a NetworkPair, the
        /// WebBox running from a copy of bin/. Its file log holds a Mean file, its flash disk the
        /// channel list of SIMINV01; settings are added to its Config.xml.
        /// </summary>
        sealed class WebBoxWithPortal : IDisposable
        {
            public readonly string Bin = Tests.WebBox.Plant.CopyOfBin(), Root = Program.NewRoot(), Portal = Program.NewRoot();
            readonly NetworkPair net = new NetworkPair();
            Process webBox, standIn;
            string sid = "";

            public WebBoxWithPortal(params string[] settings)
            {
                foreach (string file in Directory.GetFiles(Path.Combine(Bin, "wwwroot"), "*", SearchOption.AllDirectories)) {
                    string target = Path.Combine(Root, "Temp", file.Substring(Bin.Length).TrimStart('/'));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                settings = new[] { "PortalSettings_PortalServer", "http://127.0.0.1:8089", "PortalSettings_OperatorEmail", "op@example.org",
                    "NetworkSettings_IpAddr", NetworkPair.WebBoxAddress, "NetworkSettings_WebserverPort", "8080" }.Concat(settings).ToArray();
                StringBuilder config = new StringBuilder("<WebBox>");
                for (int i = 0; i < settings.Length; i += 2)
                    config.AppendFormat("<Config><Key>{0}</Key><Value>{1}</Value><TimeStamp>2020-01-01T00:00:00</TimeStamp></Config>", settings[i], settings[i + 1]);
                Directory.CreateDirectory(Path.Combine(Root, "Temp", "config"));
                File.WriteAllText(Path.Combine(Root, "Temp", "config", "Config.xml"), config + "</WebBox>");
                // One analog channel Pac [W] (number, type, format WORD, level, name, unit, gain, offset).
                Directory.CreateDirectory(Path.Combine(Root, "IPSM", "data", "cinfo"));
                File.WriteAllBytes(Path.Combine(Root, "IPSM", "data", "cinfo", "SIMINV01.cinfo"), new byte[] { 1, 0x01, 0x08, 1, 0, 0, 0 }
                    .Concat(Encoding.ASCII.GetBytes("Pac".PadRight(16, '\0') + "W".PadRight(8, '\0'))).Concat(BitConverter.GetBytes(1f)).Concat(BitConverter.GetBytes(0f)).ToArray());
                Program.OnDevice(Root, WriteMeanFile);
                Directory.CreateDirectory(Path.Combine(Portal, "updates"));
            }

            static void WriteMeanFile()
            {
                // As the archives write it: after the preamble of UTF-8, in a stream whose buffer is exposed.
                byte[] xml = Encoding.UTF8.GetBytes("\uFEFF<MeanPublic />");
                cFileManager.WriteXmlToZip(Drive.Ftp, "\\public", "Mean", new MemoryStream(xml, 0, xml.Length, false, true));
            }

            /// <summary>
            /// The path of a binary the stand-in offers, e.g. PACKET_9.00.0.F.
            /// </summary>
            public string Offer(string binary)
            {
                return Path.Combine(Portal, "updates", binary + ".upd");
            }

            public void Start(bool withStandIn)
            {
                if (withStandIn)
                    StartStandIn();
                // Its output goes to a file: WbSUSy, which it starts, writes there too after the WebBox ended.
                webBox = net.Start(net.WebBox, Root, "env WEBBOX_SERIAL=2000123 WEBBOX_SERVICEPASSWORD=service sh -c \"exec mono " + Path.Combine(Bin, "nWebBox.exe") + " > webbox.log 2>&1\"");
                for (int i = 0; i < 60 && string.IsNullOrEmpty(Request(null)); i++)
                    Thread.Sleep(1000);
                Post("login", "Password=service");
            }

            public void StartStandIn()
            {
                standIn = net.Start(net.WebBox, Portal, "mono " + Path.Combine(Bin, "PortalServer.exe") + " " + Portal + " 8089");
                standIn.StandardOutput.ReadLine();
            }

            public void StopStandIn()
            {
                Program.Stop(standIn);
            }

            /// <summary>
            /// Posts a form to a page of the WebBox as the logged-in service user, whose info page holds
            /// the profile and language updates.
            /// </summary>
            public string Post(string page, string form)
            {
                string answer = Request("POST /" + page + " HTTP/1.0\r\nHost: 127.0.0.1\r\nCookie: sid=" + sid
                    + "\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " + form.Length + "\r\n\r\n" + form);
                // Each answer names the session id of the next request.
                if (answer.Contains("sid="))
                    sid = answer.Substring(answer.IndexOf("sid=") + 4, 36);
                return answer;
            }

            /// <summary>
            /// After the hand-over to WbSUSy: waits until the WebBox and WbSUSy have ended.
            /// </summary>
            public bool WaitUntilOnlyStandInRuns(int seconds)
            {
                for (int i = 0; i < seconds; i++, Thread.Sleep(1000))
                    using (Process pids = Process.Start(new ProcessStartInfo("ip", "netns pids " + net.WebBox) { UseShellExecute = false, RedirectStandardOutput = true }))
                        if (webBox.HasExited && pids.StandardOutput.ReadToEnd().Trim().Split('\n').Length == 1)
                            return true;
                return false;
            }

            /// <summary>
            /// Sends request to the web server (127.0.0.1:8080 in the namespace); the answer, or
            /// null when nothing listens.
            /// </summary>
            string Request(string request)
            {
                string answer = null;
                net.Inside(net.WebBox, () => {
                    try {
                        using (TcpClient client = new TcpClient("127.0.0.1", 8080)) {
                            byte[] bytes = Encoding.ASCII.GetBytes(request ?? "GET /home.htm HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n");
                            client.GetStream().Write(bytes, 0, bytes.Length);
                            answer = new StreamReader(client.GetStream()).ReadToEnd();
                        }
                    }
                    catch (SocketException) {
                    }
                });
                return answer;
            }

            public void Dispose()
            {
                net.Dispose();
            }
        }
    }
}
