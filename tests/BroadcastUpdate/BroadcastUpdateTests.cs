using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using RENMENO.Update.Packager;
using Tests.WebBox;
using Xunit;

namespace Tests.BroadcastUpdate
{
    public class BroadcastUpdateTests
    {
        /// <summary>
        /// A description (*.bu!) with the package (.up2) for SUSy id 129 is put into the SD card's
        /// BU folder; one with the firmware for the inverters' SUSy id 128 is uploaded as a zip
        /// through the page's form. Through the page they are queued and started; the first waits
        /// for its time, is frozen and resumed, the second is stopped while it sends its firmware;
        /// a third, queued behind it, stays pending. The inverters hold the first firmware and
        /// nothing of the second.
        /// </summary>
        [Fact]
        public void QueuedUpdateStartsAtItsTimeAndTheInvertersOfItsSusyIdHoldTheFirmware()
        {
            using (Plant plant = new Plant(2)) {
                plant.StartInverters("2001", "2002");
                Assert.True(plant.StartWebBox(), plant.Output);
                web = new Browser(plant);
                web.Get("/home.htm");
                web.Post("/login", "Password=renmeno&ButtonLogin=Login");
                // The telegrams wait for the bus between the master's requests, which follow one
                // another until the plant is detected: the update is queued on a detected plant.
                string log = "";
                for (int i = 0; i < 60 && !((log = web.Get("/wb_eventlog.htm")).Contains("SIMINV01:2001 is online") && log.Contains("SIMINV01:2002 is online")); i++)
                    Thread.Sleep(1000);
                string bu = Path.Combine(plant.Root, "SDMMC", "BU"), upload = Path.Combine(plant.Root, "upload");
                Directory.CreateDirectory(bu);
                Directory.CreateDirectory(upload);
                byte[] firmware = new byte[1000];
                new Random(20).NextBytes(firmware);
                Package(upload, "inverter.up2", 128, firmware);
                Package(bu, "other.up2", 129, new byte[2000]);
                DateTime start = DateTime.Parse(DateTime.Now.AddSeconds(10).ToString("s"));
                File.WriteAllText(Path.Combine(upload, "inverter.bu!"), "<Updates version=\"2.0\">" + Update("SIMINV01", 128, "inverter.up2", "1.2", 3, start) + "</Updates>");
                File.WriteAllText(Path.Combine(bu, "other.bu!"), "<Updates version=\"2.0\">" + Update("OTHER", 129, "other.up2", "1.3", 20, start) + "</Updates>");
                new FastZip().CreateZip(Path.Combine(plant.Root, "inverter.zip"), upload, false, @"\.(bu!|up2)$");

                Assert.Equal(new[] { "OTHER|1.3|HIGH" }, Rows(Page("BCheckBU=x"), "PendUpds").Select(r => string.Join("|", r.Take(3))));
                Upload(plant, "inverter.zip", File.ReadAllBytes(Path.Combine(plant.Root, "inverter.zip")));
                string page = Page(null);
                Assert.Equal(new[] { "SIMINV01|1.2|HIGH", "OTHER|1.3|HIGH" }, Rows(page, "PendUpds").Select(r => string.Join("|", r.Take(3))));
                Assert.Equal("---", Rows(page, "RunUpd")[0][0]);
                Assert.Equal("WAITING", Rows(Page("BInvokeBU=x"), "RunUpd")[0][8]);
                Wait(r => r[8] == "RUNNING");
                Assert.True(DateTime.Now >= start, "started before its time");
                Assert.Equal("FREEZED", Rows(Page("BFreezeBU=x"), "RunUpd")[0][8]);
                string progress = Rows(Page(null), "RunUpd")[0][7];
                Thread.Sleep(1500);
                Assert.Equal(progress, Rows(Page(null), "RunUpd")[0][7]);
                Assert.Equal("RUNNING", Rows(Page("BResumeBU=x"), "RunUpd")[0][8]);
                Wait(r => r[0] == "OTHER" && r[8] == "RUNNING" && r[7] != "0 %");
                Package(bu, "third.up2", 130, new byte[1000]);
                File.WriteAllText(Path.Combine(bu, "third.bu!"), "<Updates version=\"2.0\">" + Update("THIRD", 130, "third.up2", "1.4", 3, start) + "</Updates>");
                Assert.Equal(new[] { "THIRD|1.4|HIGH" }, Rows(Page("BCheckBU=x"), "PendUpds").Select(r => string.Join("|", r.Take(3))));
                Page("BStopBU=x");
                Wait(r => r[0] == "---");
                page = Page(null);
                Assert.Equal(new[] { "THIRD|1.4|HIGH" }, Rows(page, "PendUpds").Select(r => string.Join("|", r.Take(3))));
                Assert.Equal(new[] { "OTHER|CANCELED", "SIMINV01|FINISHED" }, Rows(page, "ExecUpds").Select(r => r[0] + "|" + r[7]));
                Assert.Equal("3/3", Rows(page, "ExecUpds")[1][6]);

                // Whole blocks of 128 bytes, the last filled with 0xFF as the package holds it.
                byte[] held = firmware.Concat(Enumerable.Repeat((byte)0xFF, 24)).ToArray();
                Assert.Equal(held, File.ReadAllBytes(Path.Combine(plant.Root, "inverters", "bu_2001.bin")));
                Assert.Equal(held, File.ReadAllBytes(Path.Combine(plant.Root, "inverters", "bu_2002.bin")));
            }
        }

        /// <summary>An update package of 008 with one transaction for the SUSy id.</summary>
        static void Package(string folder, string name, int susyId, byte[] firmware)
        {
            string bin = Path.Combine(folder, name + ".bin"), xml = Path.Combine(folder, name + ".xml");
            File.WriteAllBytes(bin, firmware);
            File.WriteAllText(xml, "<updatepackage vendor=\"SMA:\" major=\"1\" minor=\"0\" build=\"0\" revision=\"0\">"
                + "<transaction level=\"1\" time=\"300\" mode=\"0\" password=\"\" susyid=\"0x" + susyId.ToString("X") + "\" sn=\"0xFFFFFFFF\" routing=\"0\">"
                + "<fwchk blkfirst=\"0\" blklast=\"" + ((firmware.Length + 127) / 128 - 1) + "\" device=\"0\" delay=\"10\">"
                + "<firmware sourcefile=\"" + bin + "\" /></fwchk></transaction></updatepackage>");
            UpdatePackagerControl packager = new UpdatePackagerControl();
            Assert.Equal(0, packager.LoadXml(xml));
            Assert.Equal(0, packager.SaveUp2(Path.Combine(folder, name)));
        }

        static string Update(string type, int susyId, string file, string version, int cycles, DateTime start)
        {
            return "<Update><TargetDeviceClass>Inverter</TargetDeviceClass><TargetDeviceType>" + type + "</TargetDeviceType>"
                + "<TargetSusyID>" + susyId + "</TargetSusyID><BinaryFile>" + file + "</BinaryFile><Version>" + version + "</Version>"
                + "<StartTime>" + start.ToString("s") + "</StartTime><BaudRate>115200</BaudRate><InhibitTime>250</InhibitTime>"
                + "<MaxSegmentSize>1024</MaxSegmentSize><MaxCycles>" + cycles + "</MaxCycles><InterCycleGap>1</InterCycleGap>"
                + "<Priority>HIGH</Priority></Update>";
        }

        Browser web;

        /// <summary>The page after posting the button (null: without), searching online off.</summary>
        string Page(string button)
        {
            return button == null ? web.Get("/plant_devices_bu.htm") : web.Post("/plant_devices_bu.htm", button);
        }

        /// <summary>The page's upload form posted as a browser does: its inputs in their order, the file input with the file.</summary>
        void Upload(Plant plant, string name, byte[] content)
        {
            string form = Regex.Match(Page(null), "<form[^>]*id=\"BUFileUpload\".*?</form>", RegexOptions.Singleline).Value, body = "";
            foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
                body += "--BuBoundary\r\nContent-Disposition: form-data; name=\"" + Regex.Match(input.Value, "name=\"([^\"]*)").Groups[1].Value + "\""
                    + (input.Value.Contains("type=\"file\"") ? "; filename=\"" + name + "\"\r\nContent-Type: application/zip\r\n\r\n" + Encoding.GetEncoding(28591).GetString(content)
                    : "\r\n\r\n" + Regex.Match(input.Value, "value=\"([^\"]*)").Groups[1].Value) + "\r\n";
            body += "--BuBoundary--\r\n";
            plant.Http("POST /plant_devices_bu.htm HTTP/1.1\r\nHost: 127.0.0.1:8080\r\nCookie: sid=" + web.Sid + "\r\nContent-Type: multipart/form-data; boundary=BuBoundary\r\nContent-Length: "
                + body.Length + "\r\nConnection: close\r\n\r\n" + body);
        }

        /// <summary>The cells of the rows of the page's table (RunUpd, PendUpds, ExecUpds).</summary>
        static string[][] Rows(string page, string table)
        {
            Match body = Regex.Match(page, "<table[^>]*id=\"" + table + "\".*?<tbody>(.*?)</tbody>", RegexOptions.Singleline);
            Assert.True(body.Success, page);
            return Regex.Matches(body.Groups[1].Value, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
                .Select(row => Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Cast<Match>()
                    .Select(cell => cell.Groups[1].Value).ToArray()).ToArray();
        }

        /// <summary>Waits (30 s at most) until the running update is as wanted.</summary>
        void Wait(Func<string[], bool> wanted)
        {
            string[] running = null;
            for (int i = 0; i < 60 && !wanted(running = Rows(Page(null), "RunUpd")[0]); i++)
                Thread.Sleep(500);
            Assert.True(wanted(running), string.Join("|", running));
        }
    }
}
