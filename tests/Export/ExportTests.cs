using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Tests.WebBox;
using Xunit;

namespace Tests.Export
{
    public class ExportTests
    {
        /// <summary>
        /// The export and the recording page, one WebBox with two simulated inverters, CSV and XML export
        /// and the raw recorder on, an SD card (the SDMMC folder), mean interval one minute:
        /// - under SDMMC/&lt;DeviceID&gt;/DATA/&lt;year&gt; (DeviceID: type and serial number, WebBox0) the CSV
        ///   of the day with the configured separator (comma) and column sorting (device, then channel),
        ///   a row for each mean interval, and the mean zips in the day's folder;
        /// - record files per device under SDMMC/WebBox0/Recorder;
        /// - /wb_recording.htm shows the stored export formats and the month; the page stores CSV only and
        ///   the interval 5; the download of the month is a zip holding the day's CSV, a month without data
        ///   gives the page; after a restart the page shows the stored values.
        /// </summary>
        [Fact]
        public void ExportsToTheSdCardRecordsAndDownloadsTheMonth()
        {
            using (Plant plant = new Plant(2, "ExportCsv_Usage", "true", "ExportXml_Usage", "true", "ExportCsv_ColumnSeparator", "Comma",
                "ExportCsv_ColumnSorting", "Device:Channel", "Export_Data1Recorder", "true", "Security_InstallerPassword", "inst")) {
                string card = Path.Combine(plant.Root, "SDMMC", "WebBox0");
                Directory.CreateDirectory(Path.Combine(plant.Root, "SDMMC"));
                plant.StartInverters("2001", "2002");
                Assert.True(plant.StartWebBox(), plant.Output);

                DateTime now = DateTime.Now;
                string data = Path.Combine(card, "DATA", now.ToString("yyyy"));
                string csvFile = Path.Combine(data, now.ToString("yyyy-MM-dd") + ".csv");
                Regex full = new Regex("^\\d\\d:(\\d\\d)(,[^,\r]+){8}\r$", RegexOptions.Multiline);
                string csv = "";
                for (int i = 0; i < 200 && full.Matches(csv).Count < 2; i++, Thread.Sleep(1000))
                    csv = File.Exists(csvFile) ? File.ReadAllText(csvFile) : "";
                Assert.StartsWith("CSV-Export,Version: 1.01,Separator: Comma\r\n\r\n,SIMINV01,SIMINV01,SIMINV01,SIMINV01,SIMINV01,SIMINV01,SIMINV01,SIMINV01\r\n"
                    + ",2001,2001,2001,2001,2002,2002,2002,2002\r\nTimeStamp,Error,E-Total,Pac,Status,Error,E-Total,Pac,Status\r\n", csv);
                // One row per mean interval: the rows follow minute by minute.
                int[] minutes = Regex.Matches(csv, "^\\d\\d:(\\d\\d),", RegexOptions.Multiline).Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToArray();
                Assert.True(minutes.Length >= 2, csv);
                for (int i = 1; i < minutes.Length; i++)
                    Assert.True((minutes[i - 1] + 1) % 60 == minutes[i], csv);
                string[] zips = Directory.GetFiles(Path.Combine(data, now.ToString("yyyy-MM-dd")), "Mean.*.xml.zip");
                Assert.NotEmpty(zips);
                string mean = Unzip(File.ReadAllBytes(zips.Max()), Path.GetFileNameWithoutExtension(zips.Max()));
                Assert.Contains("<Key>SIMINV01:2001:Pac</Key>", mean);
                Assert.Contains("<Key>SIMINV01:2002:Pac</Key>", mean);
                foreach (string device in new[] { "SIMINV01#2001", "SIMINV01#2002" })
                    Assert.NotEmpty(Directory.GetFiles(Path.Combine(card, "Recorder", device), "*.rec", SearchOption.AllDirectories));

                Browser web = new Browser(plant);
                web.Post("/login", "Password=inst&ButtonLogin=Login");
                string page = web.Get("/wb_recording.htm");
                Assert.Contains("Value=\"csv\" checked>", page);
                Assert.Contains("Value=\"xml\" checked>", page);
                Assert.Contains("<option Value=\"" + now.ToString("yyyyMM") + "\" selected>" + now.ToString("MM/yyyy") + "</option>", page);
                Assert.Contains("Value=\"xml\">", Post(plant, web, "Averaging=5&RadioButtonFileFormat=csv&BSave=Save"));
                Assert.Matches("<Key>Export_Data1Recorder</Key>\\s*<Value>[Tt]rue</Value>", File.ReadAllText(Path.Combine(plant.Root, "Temp", "BACKUP", "Config", "Config.xml")));

                byte[] answer = plant.HttpBytes(Request(web, "DownloadMonth=" + now.ToString("yyyyMM") + "&BDownload=Download"));
                string head = Encoding.ASCII.GetString(answer).Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None)[0];
                Assert.Contains("Content-Type: application/x-compressed", head);
                Assert.Contains("filename=0-" + now.Year + "-" + now.Month + ".zip", head);
                byte[] zip = answer.Skip(head.Length + 4).ToArray();
                Assert.StartsWith(csv, Unzip(zip, now.ToString("yyyy-MM-dd") + ".csv"));
                Assert.Contains("name=\"DownloadMonth\"", Post(plant, web, "DownloadMonth=201901&BDownload=Download"));

                Assert.True(plant.StopWebBox(), plant.Output);
                Assert.True(plant.StartWebBox(), plant.Output);
                web.Post("/login", "Password=inst&ButtonLogin=Login");
                page = web.Get("/wb_recording.htm");
                Assert.Contains("<option Value=\"5\" selected>", page);
                Assert.Contains("Value=\"csv\" checked>", page);
                Assert.Contains("Value=\"xml\">", page);
            }
        }

        /// <summary>A form posted from the recording page itself (its Referer), as the browser sends it.</summary>
        static string Request(Browser web, string form)
        {
            return "POST /wb_recording.htm HTTP/1.1\r\nHost: 127.0.0.1:8080\r\nCookie: sid=" + web.Sid
                + "\r\nReferer: http://127.0.0.1:8080/wb_recording.htm\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: "
                + form.Length + "\r\nConnection: close\r\n\r\n" + form;
        }

        static string Post(Plant plant, Browser web, string form)
        {
            return plant.Http(Request(web, form));
        }

        /// <summary>The entry of the zip whose name ends with name, as text.</summary>
        static string Unzip(byte[] zip, string name)
        {
            using (ZipFile file = new ZipFile(new MemoryStream(zip))) {
                ZipEntry entry = file.Cast<ZipEntry>().First(e => e.Name.EndsWith(name));
                return new StreamReader(file.GetInputStream(entry)).ReadToEnd();
            }
        }
    }
}
