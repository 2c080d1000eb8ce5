using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using nFileManager;
using Tests.WebBox;
using Xunit;

namespace Tests.Ftp
{
    public class FtpTests
    {
        /// <summary>
        /// FTP push: Debian's FTP server (pyftpdlib, user wb/secret, loopback of the WebBox's
        /// namespace); the daily upload, its window starting in two minutes (after the first mean
        /// values), pushes the Mean/Log files as a zip into the configured path. The FTP test
        /// button of the portal page uploads a zip of Info.xml, removes its local copy and reports
        /// success; with a wrong password it reports the server's refusal.
        /// </summary>
        [Fact]
        public void PushesTheFilesAndTheTestButtonReports()
        {
            using (Plant plant = new Plant(1, "PortalSettings_PortalUse", "False", "UploadSettings_FTPPushUse", "True",
                "UploadSettings_FTPPushServerUrl", "127.0.0.1", "UploadSettings_FTPPushServerPort", "2121",
                "UploadSettings_FTPPushServerAuthenticationUse", "True", "UploadSettings_FTPPushServerAuthenticationUser", "wb",
                "UploadSettings_FTPPushServerAuthenticationPassword", "secret", "UploadSettings_FTPPushServerPath", "/plant/data",
                "PortalSettings_UploadStartTime", DateTime.Now.AddMinutes(2).ToString("HH:mm"), "PortalSettings_UploadEndTime", DateTime.Now.AddHours(1).ToString("HH:mm"))) {
                string server = Program.NewRoot(), data = Path.Combine(server, "plant", "data");
                Directory.CreateDirectory(data);
                plant.Network.Start(plant.Network.WebBox, server, "/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d " + server + " -u wb -P secret");
                plant.StartInverters("2001");
                Assert.True(plant.StartWebBox(), plant.Output);

                Func<string[]> zips = () => Directory.GetFiles(data, "wb0.*.zip").Select(File.ReadAllText).ToArray();
                for (int i = 0; i < 240 && !zips().Any(z => z.Contains("Mean.")); i++)
                    Thread.Sleep(1000);
                Assert.Contains(zips(), z => z.Contains("Mean.") && z.Contains("Info.xml"));

                Browser web = new Browser(plant);
                web.Post("/login", "Password=renmeno&ButtonLogin=Login");
                string test = "BFTPTest=1&RadioButtonFTPPushUsage=on&RadioButtonFTPPushServerAuthenticationUsage=on&FTPPushServerAuthenticationPassword=";
                // A push at once after the daily one sends no file twice.
                Thread.Sleep(1000);
                web.Post("/wb_info.htm", "BFtpUploadNow=1");
                string[] pushed = zips().SelectMany(z => Regex.Matches(z, @"(Mean|Log)\.\d{8}_\d{6}").Cast<Match>().Select(m => m.Value).Distinct()).ToArray();
                Assert.Equal(pushed.Distinct(), pushed);
                int before = zips().Length;
                // The zips are named by the second: the test zip must not replace the pushed one.
                Thread.Sleep(1000);
                Assert.Contains("FTP test successful: 1 package(s) uploaded", web.Post("/wb_portal.htm", test + "secret"));
                Assert.Equal(before + 1, zips().Length);
                Assert.Contains(zips(), z => z.Contains("Info.xml") && !z.Contains("Mean."));
                Assert.Empty(Directory.GetFiles(plant.Root, "Info.xml", SearchOption.AllDirectories));

                Assert.Contains("FTP test failed: 530 Authentication failed.", web.Post("/wb_portal.htm", test + "wrong"));
                Assert.Equal(before + 1, zips().Length);

                string page = web.Get("/wb_portal.htm");
                Assert.Contains("Value=\"/plant/data\"", page);
                Assert.Contains("Value=\"2121\"", page);
                string save = "BSave=1&UploadStartHour=1&UploadEndHour=2&PlantName=";
                page = web.Post("/wb_portal.htm", save + "Shed&DeviceMonitoringEMailAddress=alarm@@example&FTPPushServerPort=70000");
                Assert.Contains("Value=\"2121\"", page);
                web.Post("/wb_portal.htm", save + "Garage&DeviceMonitoringEMailAddress=a@example.org;b@example.org");

                Assert.True(plant.StopWebBox(), plant.Output);
                Assert.True(plant.StartWebBox(), plant.Output);
                web.Post("/login", "Password=renmeno&ButtonLogin=Login");
                page = web.Get("/wb_portal.htm");
                Assert.Contains("Value=\"Garage\"", page);
                Assert.Contains("Value=\"a@example.org;b@example.org\"", page);
            }
        }

        /// <summary>
        /// Device monitoring with e-mail, SMS and escalation: the inverter has reported the
        /// status Error since 25 hours ago (the newest Mean file, which primes the alarming at the
        /// start) and still does; its first alarm went out before the WebBox's restart (the alarm
        /// log in the flash). At the next mean interval the escalation after 24 hours goes out as
        /// e-mail (portal stand-in) and SMS (modem stand-in), the first alarm is not repeated. The
        /// e-mail test button of the portal page sends a test e-mail.
        /// </summary>
        [Fact]
        public void AlarmsAnInverterErrorByEMailAndSmsAndEscalates()
        {
            using (Plant plant = new Plant(1, "NativeSettings_Plantname", "Roof", "PortalSettings_PortalUse", "False", "PortalSettings_PortalServer", "http://127.0.0.1:8089",
                "DeviceMonitoring_Use", "True", "DeviceMonitoring_EscalationUse", "True", "DeviceMonitoring_EMailUse", "True", "DeviceMonitoring_EMailAddress", "alarm@example.org",
                "DeviceMonitoring_SMSUse", "True", "DeviceMonitoring_SMSNumber", "+4917012345", "Modem_GsmPin", "1234",
                "PortalSettings_UploadStartTime", DateTime.Now.AddHours(2).ToString("HH:mm"), "PortalSettings_UploadEndTime", DateTime.Now.AddHours(3).ToString("HH:mm"))) {
                string portal = Program.NewRoot(), mail = Path.Combine(portal, "mail"), sms = Path.Combine(plant.Root, "sms.txt");
                Process standIn = plant.Network.Start(plant.Network.WebBox, portal, "mono " + Path.Combine(Program.Bin, "PortalServer.exe") + " " + portal + " 8089");
                standIn.StandardOutput.ReadLine();
                Program.OnDevice(plant.Root, WriteAlarmSinceYesterday);
                Directory.CreateDirectory(Path.Combine(plant.Root, "inverters"));
                File.WriteAllText(Path.Combine(plant.Root, "inverters", "error_2001"), "");
                plant.StartInverters("2001");
                Environment.SetEnvironmentVariable("WEBBOX_MODEM", "nHardware.ModemPC, Modem");
                try {
                    Assert.True(plant.StartWebBox(), plant.Output);
                }
                finally {
                    Environment.SetEnvironmentVariable("WEBBOX_MODEM", null);
                }

                Func<string[]> mails = () => Directory.Exists(mail) ? Directory.GetFiles(mail).OrderBy(f => f).Select(File.ReadAllText).ToArray() : new string[0];
                for (int i = 0; i < 150 && !(File.Exists(sms) && mails().Length > 0); i++)
                    Thread.Sleep(1000);
                string since = DateTime.Now.AddHours(-25).ToString("dd.MM.yyyy");
                Assert.True(File.Exists(sms));
                Assert.StartsWith("+4917012345\tWebBox alarm\nRoof\nSN:0\n\n" + since, File.ReadAllText(sms));
                Assert.Contains("SIMINV01:2001\nError >24h: Error Riso\n", File.ReadAllText(sms));
                string alarm = Assert.Single(mails());
                Assert.Contains("To=alarm@example.org", alarm);
                Assert.Contains("Subject=Roof: 1 device(s) in error", alarm);
                Assert.Contains(since, alarm);
                Assert.Contains("SIMINV01:2001\nDevice error for more than 24 hours: Error Riso", alarm);

                Browser web = new Browser(plant);
                web.Post("/login", "Password=renmeno&ButtonLogin=Login");
                Assert.Contains("Test e-mail sent: e-mail sent", web.Post("/wb_portal.htm", "BEmailTest=1&RadioButtonDeviceMonitoringUsage=on&RadioButtonDeviceMonitoringEMailUsage=on"));
                Assert.Contains("Subject=WebBox test e-mail: Roof", mails().Last());
                Assert.Single(File.ReadAllLines(sms), line => line.StartsWith("+49"));
            }
        }

        /// <summary>
        /// A Mean file of 25 hours ago in the file log: inverter 2001 with Status Error and Error Riso;
        /// in the alarm log its alarm, sent by SMS and e-mail (flags Detected, OkSendSMS1st,
        /// OkSendMail1st).
        /// </summary>
        static void WriteAlarmSinceYesterday()
        {
            DateTime time = DateTime.Now.AddHours(-25);
            string rows = "";
            foreach (string channel in new[] { "Status 2", "Error 1" }) {
                string value = channel.Split(' ')[1];
                rows += "<MeanPublic><Key>SIMINV01:2001:" + channel.Split(' ')[0] + "</Key><First>" + value + "</First><Last>" + value + "</Last><Min>" + value
                    + "</Min><Max>" + value + "</Max><Mean>" + value + "</Mean><Base>1</Base><Period>1</Period><TimeStamp>" + time.ToString("s") + "</TimeStamp></MeanPublic>";
            }
            // As the archives write it: after the preamble of UTF-8.
            MemoryStream xml = new MemoryStream();
            byte[] bytes = Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(rows)).ToArray();
            xml.Write(bytes, 0, bytes.Length);
            cFileManager.WriteXmlToZip(Drive.Ftp, "\\public", "Mean", time, xml);
            new nWebBox.Diagnostic.AlarmLog(73).AddLog("SIMINV01:2001|" + 0x202001 + "|1|" + time.ToString("s") + "|" + time.AddMinutes(1).ToString("s") + "#");
        }
    }
}
