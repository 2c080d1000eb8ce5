using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests.WebBox
{
    public class PlantDataTests
    {
        const string Devices = "{\"devices\":[{\"key\":\"SIMINV01:2001\"},{\"key\":\"SIMINV01:2002\"}]}";

        /// <summary>
        /// The WebBox (interface ETHERNET) detects the two simulated inverters, stores the plant
        /// file and their channel list, and polls them: Pac in cDataBase (JSON-RPC GetProcessData)
        /// changes. Inverter 2002 stopped: after the master's offline time (10 minutes) it is offline
        /// in the database (no value) and the event log says so (12006). Inverter 2001 restarted (it
        /// answers from address 0): the master's search gives it its address again and reads it.
        /// </summary>
        [Fact]
        public void FindsPollsAndLosesTheInverters()
        {
            using (Plant plant = new Plant(2)) {
                plant.StartInverters("2001", "2002");
                Assert.True(plant.StartWebBox(), plant.Output);
                string first = Pac(plant, "2001", pac => pac != "" && !string.IsNullOrEmpty(Pac(plant, "2002", null, 0)), 120);
                Assert.NotNull(first);
                Assert.NotNull(Pac(plant, "2001", pac => pac != "" && pac != first, 60));

                plant.StopInverters();
                plant.StartInverters("2001");
                Assert.NotNull(Pac(plant, "2002", pac => pac == "", 900));
                string stale = Pac(plant, "2001", null, 0);
                Assert.NotNull(Pac(plant, "2001", pac => pac != "" && pac != stale, 120));
                Assert.True(plant.StopWebBox(), plant.Output);

                string data = Path.Combine(plant.Root, "IPSM", "data");
                Assert.Contains("SIMINV01:2002", File.ReadAllText(Path.Combine(data, "PVCOM.xml")));
                Assert.True(File.Exists(Path.Combine(data, "cinfo", "SIMINV01.cinfo")));
                Assert.Matches("<MessageCode>12006</MessageCode>\\s*<MessageArgs>SIMINV01\\|2002</MessageArgs>", plant.PublicEvents());
            }
        }

        /// <summary>
        /// At the mean interval (one minute) cArchives writes the mean values of both inverters
        /// (\public\Mean zip of the file log; the CSV export follows it), and Daily.xml holds each
        /// inverter's energy of the day.
        /// </summary>
        [Fact]
        public void StoresMeanValuesAndDailyEnergy()
        {
            using (Plant plant = new Plant(2)) {
                plant.StartInverters("2001", "2002");
                Assert.True(plant.StartWebBox(), plant.Output);
                string csv = Path.Combine(plant.Root, "Temp", "FTP", "public", "DATA", DateTime.Now.ToString("yyyy"), DateTime.Now.ToString("yyyy-MM-dd") + ".csv");
                for (int i = 0; i < 240 && !(File.Exists(csv) && File.ReadAllText(csv).Contains(";2001;2001;2001;2002;")); i++)
                    Thread.Sleep(1000);
                // An inverter found late can have been read once only: wait for a second reading of each.
                foreach (string serial in new[] { "2001", "2002" }) {
                    string first = Pac(plant, serial, pac => pac != "", 60);
                    Assert.NotNull(Pac(plant, serial, pac => pac != "" && pac != first, 60));
                }
                Assert.True(plant.StopWebBox(), plant.Output);

                string mean = plant.Archives("Mean");
                Assert.Contains("SIMINV01:2001:Pac", mean);
                Assert.Contains("SIMINV01:2002:Pac", mean);
                string daily = File.ReadAllText(Path.Combine(plant.Root, "Temp", "BACKUP", "Energy", "Daily.xml"));
                foreach (string serial in new[] { "2001", "2002" }) {
                    Match day = Regex.Match(daily, "<Key>SIMINV01:" + serial + "@" + DateTime.Now.ToString("yyyy:MM:dd")
                        + "</Key>.*?<StartValue>([0-9.]+)</StartValue>\\s*<EndValue>([0-9.]+)</EndValue>", RegexOptions.Singleline);
                    Assert.True(day.Success, daily);
                    Assert.True(decimal.Parse(day.Groups[2].Value, CultureInfo.InvariantCulture) > decimal.Parse(day.Groups[1].Value, CultureInfo.InvariantCulture), daily);
                }
            }
        }

        /// <summary>
        /// Asks GetProcessData every 5 s until the Pac value of the inverter meets until (null: at
        /// once), at most seconds long; the value ("" when the device is offline), null if never.
        /// </summary>
        static string Pac(Plant plant, string serial, Predicate<string> until, int seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); ; Thread.Sleep(5000)) {
                Match pac = Regex.Match(plant.Rpc("GetProcessData", Devices) ?? "", "\"key\":\"SIMINV01:" + serial
                    + "\",\\s*\"channels\":\\s*\\[[^\\]]*?\"name\":\"Pac\",\\s*\"value\":\"([^\"]*)\"");
                if (pac.Success && (until == null || until(pac.Groups[1].Value)))
                    return pac.Groups[1].Value;
                if (until == null || DateTime.Now > end)
                    return null;
            }
        }
    }
}
