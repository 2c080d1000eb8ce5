using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests.WebBox
{
    public class WebBoxTests
    {
        /// <summary>
        /// `mono nWebBox.exe` (README) on a fresh device root, in a network namespace of its own
        /// (Plant); the scheduler's minute event stores the daily energy at the mean interval (one
        /// minute); Ctrl+C shuts it down through MainClass.WebBoxShutDown. Then a changed and a
        /// damaged Config.xml in the import folder.
        /// </summary>
        [Fact]
        public void StartsRunsTheSchedulerAndShutsDownCleanly()
        {
            using (Plant plant = new Plant(1)) {
                string stored = Path.Combine(plant.Root, "Temp", "BACKUP", "Config", "Config.xml");
                string import = Path.Combine(plant.Root, "Temp", "config", "Config.xml");
                string energy = Path.Combine(plant.Root, "Temp", "BACKUP", "Energy", "Daily.xml");

                Assert.True(plant.StartWebBox(), plant.Output);
                for (int i = 0; i < 100 && !File.Exists(energy); i++)
                    Thread.Sleep(1000);
                Assert.True(plant.StopWebBox(), plant.Output);
                Assert.True(File.Exists(energy));
                string config = File.ReadAllText(stored);
                Assert.Contains("<Key>NativeSettings_TimezoneKey</Key>", config);
                Assert.True(File.Exists(Path.Combine(plant.Root, "IPSM", "private", "Config.xml.zip")));
                string events = plant.PublicEvents();
                Assert.Contains("<MessageCode>10000</MessageCode>", events);
                Assert.Contains("<MessageCode>10002</MessageCode>", events);

                Directory.CreateDirectory(Path.GetDirectoryName(import));
                File.WriteAllText(import, Regex.Replace(config, "(NativeSettings_Plantname</Key>\\s*)<Value />", "$1<Value>My plant</Value>"));
                Assert.True(plant.StartWebBox(), plant.Output);
                Assert.True(plant.StopWebBox(), plant.Output);
                Assert.Contains("<Value>My plant</Value>", File.ReadAllText(stored));

                Directory.CreateDirectory(Path.GetDirectoryName(import));
                File.WriteAllText(import, "<WebBox><Config><Key>NativeSettings_Plantname");
                Assert.True(plant.StartWebBox(), plant.Output);
                Assert.True(plant.StopWebBox(), plant.Output);
                Assert.DoesNotContain("My plant", File.ReadAllText(stored));
                Assert.Contains("<Key>NativeSettings_TimezoneKey</Key>", File.ReadAllText(stored));
            }
        }
    }
}
