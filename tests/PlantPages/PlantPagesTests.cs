using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Tests.WebBox;
using Xunit;

namespace Tests.PlantPages
{
    public class PlantPagesTests
    {
        /// <summary>
        /// The plant pages of the running WebBox over HTTP, logged in as installer, with two
        /// simulated inverters and a plant of one device: the detection page searches for two, its
        /// frames show the search until both are found and the count is stored; the tree and the
        /// device frames list both with their data; the current values change between two ajax
        /// calls; the parameter frames write Plimit into the inverter (read back on the parameter
        /// page) and refuse a value above its range with the code's message; the plant settings
        /// page stores the plant network's subnet mask.
        /// </summary>
        [Fact]
        public void DetectionTreeDeviceFramesValuesParametersAndSettings()
        {
            using (Plant plant = new Plant(1)) {
                plant.StartInverters("2001", "2002");
                Assert.True(plant.StartWebBox(), plant.Output);
                Browser web = new Browser(plant);
                web.Get("/");
                string config = Path.Combine(plant.Root, "Temp", "BACKUP", "Config", "Config.xml");
                string password = Regex.Match(File.ReadAllText(config), "<Key>Security_InstallerPassword</Key>\\s*<Value>([^<]+)</Value>").Groups[1].Value;
                Assert.DoesNotContain("src=\"home_menue.htm\"", web.Post("/login", "Password=" + password + "&ButtonLogin=Login"));

                // detection
                Assert.Contains("src=\"plant_detection.htm\"", web.Get("/plant_detection_frameset.htm"));
                Assert.Contains("<a href=\"plant_detection_frameset.htm\" target=\"mainFrame\">Detection</a>", web.Get("/plant_detection_menue.htm"));
                Assert.Contains("name=\"NumDevicesToSearch\"", web.Get("/plant_detection.htm"));
                Assert.Contains("src=\"plant_on_detection_topframe.htm\"", web.Post("/plant_on_detection_frameset.htm", "NumDevicesToSearch=2&BStartDetection=Start"));
                Assert.Contains("Searching for 2 devices", web.Get("/plant_on_detection_topframe.htm"));
                string progress = "", bottom = "";
                for (int i = 0; i < 60 && !bottom.Contains("name=\"BOk\""); i++, Thread.Sleep(3000))
                    progress += bottom = web.Get("/plant_on_detection_bottomframe.htm");
                Assert.Contains("name=\"BOk\"", bottom);
                Assert.Contains("2 devices found.", progress);
                Assert.Matches("<Key>RenmenoDataMaster_Devices</Key>\\s*<Value>2</Value>", File.ReadAllText(config));

                // tree and device frames
                string tree = web.Get("/plant_devices_treefrm.htm");
                string script = web.Get("/script/tree.js");
                foreach (string serial in new[] { "2001", "2002" }) {
                    string key = "SIMINV01:" + serial;
                    Assert.Contains("plant_devices_devfrm.htm?DevKey=" + key + "&amp;DevClass=SIMINV01", tree);
                    Assert.Contains(" = insNode(deviceTree, gNode(\"" + key + "\"", script);
                    string device = "", pac = ">Pac</td>\\s*<td[^>]*>[1-9][0-9.,]*</td>\\s*<td[^>]*>k?W</td>";
                    for (int i = 0; i < 30 && !Regex.IsMatch(device, pac); i++, Thread.Sleep(2000))
                        device = web.Get("/plant_devices_devfrm.htm?DevKey=" + key + "&DevClass=SIMINV01");
                    Assert.Contains(">" + key + "</th>", device);
                    Assert.Matches(pac, device);
                }

                Assert.Matches("\\{\"Name\":\"Pac\",\"Value\":\"[1-9]", web.Get("/dev_frm_single.ajax"));
                Assert.Matches(">Power</td>\\s*<td[^>]*>[1-9]", web.Get("/plant_devices_devfrm_webbox.htm?DevKey=WEBBOX:0&DevClass=WEBBOX"));
                Assert.Contains("vSIMINV01_2002 = insNode(vSIMINV01, ", web.Get("/plant_devices_treefrm.htm?group=CLASS") + web.Get("/script/tree.js"));
                string multi = web.Get("/plant_devices_devfrm_multi.htm?DevKey=SIMINV01&DevClass=SIMINV01&group=CLASS") + web.Get("/dev_frm_multi.ajax");
                Assert.Matches("id=\"SIMINV01_colon_2002_Dyn0\">[1-9][0-9.]*&nbsp;k?W<", multi);
                Assert.Matches("\\{\"ID\":\"SIMINV01_colon_2001_Dyn0\",\"Value\":\"[1-9][0-9.]*&nbsp;k?W\"\\}", multi);
                web.Get("/plant_devices_treefrm.htm?group=PARENT");
                Assert.Contains("id=\"SIMINV01_colon_2001_Dyn0\"", web.Get("/plant_devices_devfrm_multi.htm?DevKey=SIMINV01&DevClass=SIMINV01&group=CLASS"));

                // current values and their ajax call
                string key1 = "SIMINV01:2001";
                Assert.Matches("id=\"Pac_Val\">[1-9]", web.Get("/plant_current.htm?DevKey=" + key1 + "&DevClass=SIMINV01"));
                string first = web.Get("/current_values.ajax"), second = first;
                for (int i = 0; i < 30 && (second == first || second.EndsWith("NOT_MODIFIED")); i++, Thread.Sleep(2000))
                    second = web.Get("/current_values.ajax");
                Assert.Matches("\\{\"Name\":\"Pac\",\"Value\":\"[1-9]", second);
                Assert.NotEqual(Regex.Match(first, "\"Pac\",\"Value\":\"[^\"]*").Value, Regex.Match(second, "\"Pac\",\"Value\":\"[^\"]*").Value);
                // a device's test channels are sent even when their timestamp is the one just served for another device
                foreach (string serial in new[] { "2001", "2002" })
                    Assert.Contains("SIMINV01:" + serial + "&nbsp;", web.Get("/test_channels.ajax?DevKey=SIMINV01:" + serial));

                // parameters
                Assert.Matches("value=\"5000\"[^>]*name=\"Plimit\"", web.Get("/plant_parameter.htm?DevKey=" + key1 + "&DevClass=SIMINV01"));
                Assert.Contains("plant_on_param_set_bottomframe.htm", web.Post("/plant_on_param_set_frameset.htm", "Plimit=4000&BSave=Save"));
                Assert.Contains(key1, web.Get("/plant_on_param_set_topframe.htm"));
                Assert.Contains("Plimit set to 4000 W<br />Succeeded.<br />Reading the values of " + key1, SetParameterProgress(web));
                Assert.Matches("value=\"4000\"[^>]*name=\"Plimit\"", web.Get("/plant_parameter.htm?DevKey=" + key1 + "&DevClass=SIMINV01"));
                web.Post("/plant_on_param_set_frameset.htm", "Plimit=6000&BSave=Save");
                web.Get("/plant_on_param_set_topframe.htm");
                Assert.Contains("Plimit: the value is refused, the valid range is 0 to 5", SetParameterProgress(web));
                Assert.Matches("value=\"4000\"[^>]*name=\"Plimit\"", web.Get("/plant_parameter.htm?DevKey=" + key1 + "&DevClass=SIMINV01"));

                // plant settings
                Assert.Contains("src=\"plant_settings.htm\"", web.Get("/plant_settings_fs.htm"));
                Assert.Contains("<option Value=\"ETHERNET\" selected>", web.Get("/plant_settings.htm"));
                Assert.Contains("name=\"PvSubnetMask\" Value=\"255.255.0.0\"", web.Post("/plant_settings.htm", "Interface=ETHERNET&PvSubnetMask=255.255.0.0&BSave=Save"));
                Assert.Matches("<Key>RenmenoDataMaster_IP_SubnetMask</Key>\\s*<Value>255.255.0.0</Value>", File.ReadAllText(config));
            }
        }

        /// <summary>The bottom frame of the parameter setting, reloaded until it offers OK.</summary>
        static string SetParameterProgress(Browser web)
        {
            string bottom = "";
            for (int i = 0; i < 40 && !bottom.Contains("name=\"BOk\""); i++, Thread.Sleep(3000))
                bottom = web.Get("/plant_on_param_set_bottomframe.htm");
            return bottom;
        }
    }
}
