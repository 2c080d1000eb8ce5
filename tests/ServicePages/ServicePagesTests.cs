using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Tests.WebBox;
using Xunit;

namespace Tests.ServicePages
{
    public class ServicePagesTests
    {
        /// <summary>
        /// The modem, service, debugger and developer pages of the running WebBox with the
        /// modem stand-in, the link test on localhost and the portal stand-in (as proxy, for the
        /// portal time of the modem test); service and developer passwords from the settings. Each
        /// settings page shows the stored values and stores a changed one (Config.xml); the modem
        /// page refuses an invalid dial-in address with its message, the developer page a malformed
        /// SolTrk version (silently: the page has no message). The modem test shows each step up to
        /// "passed" and, run anew from the modem page without the portal, fails at the portal's time
        /// with its message; the signal test shows the stand-in's operator and varying strength; the
        /// debugger's ajax call gives the newest debug messages as JSON.
        /// </summary>
        [Fact]
        public void ModemServiceDebuggerAndDeveloperPages()
        {
            using (Plant plant = new Plant(0, "Modem_IspPhone", "*99***1#", "Modem_IspId", "wap", "Modem_IspPw", "secret",
                "Modem_GsmPin", "1234", "Modem_GprsApn", "internet.example")) {
                string portal = Program.NewRoot();
                Process standIn = plant.Network.Start(plant.Network.WebBox, portal, "mono " + Path.Combine(Program.Bin, "PortalServer.exe") + " " + portal + " 8089");
                standIn.StandardOutput.ReadLine();
                plant.Device = "WEBBOX_MODEM=nHardware.ModemPC,Modem WEBBOX_DIALCHECK=localhost http_proxy=http://127.0.0.1:8089"
                    + " WEBBOX_SERVICEPASSWORD=service WEBBOX_DEVELOPERPASSWORD=developer";
                Assert.True(plant.StartWebBox(), plant.Output);
                Browser web = new Browser(plant);
                string config = Path.Combine(plant.Root, "Temp", "BACKUP", "Config", "Config.xml");
                web.Post("/login", "Password=renmeno&ButtonLogin=Login");

                string modem = web.Get("/wb_modem.htm");
                Assert.Contains("value=\"*99***1#\"", modem);
                Assert.Contains("value=\"internet.example\"", modem);
                modem = web.Post("/wb_modem.htm", "IspUserName=web&StaticIPAddrStart=192.168.0.300&BSave=Save");
                Assert.Contains("The first IP address for dial-in is not a valid IP address", modem);
                Assert.Contains("value=\"web\"", modem);
                Assert.Contains("value=\"192.168.0.168\"", modem);
                Assert.Matches("<Key>Modem_IspId</Key>\\s*<Value>web</Value>", File.ReadAllText(config));

                string test = ModemTest(web);
                Assert.Contains("The modem test passed.", test);
                Assert.Equal(5, Regex.Matches(test, ">passed<").Count);

                HashSet<string> strengths = new HashSet<string>();
                string signal = "";
                for (int i = 0; i < 5; i++, Thread.Sleep(1000)) {
                    signal = web.Get("/wb_modem_signaltest.htm");
                    strengths.Add(Regex.Match(signal, "Signal strength:&nbsp;</td>\\s*<td class=\"signal-text\">([0-9]+)<").Groups[1].Value);
                }
                Assert.Contains("Stand-in GSM", signal);
                Assert.True(strengths.Count > 1 && strengths.All(s => int.Parse(s) >= 10), string.Join(" ", strengths));

                // Back on the modem page, the test runs anew: without the portal it fails at its last step.
                web.Get("/wb_modem.htm");
                Program.Stop(standIn);
                test = ModemTest(web);
                Assert.Contains("The modem test failed:<br>The portal's time could not be read.", test);
                Assert.Equal(4, Regex.Matches(test, ">passed<").Count);
                Assert.Matches("Time of the portal:</td>\\s*<td class=\"td1\">failed<", test);

                web.Post("/logout", "ButtonLogin=Logout");
                web.Post("/login", "Password=service&ButtonLogin=Login");
                string box = "<input[^>]*name=\"CheckboxTestPortal\"[^>]*";
                string service = web.Get("/service.htm");
                Assert.Matches(box + ">", service);
                Assert.DoesNotMatch(box + "checked", service);
                Assert.Matches(box + " checked>", web.Post("/service.htm", "CheckboxTestPortal=on&BSave=Save"));
                Assert.Matches("<Key>Developer_UseTestsystem</Key>\\s*<Value>True</Value>", File.ReadAllText(config));

                Assert.Contains("debugger.ajax", web.Get("/debugger.htm"));
                web.Get("/debugger.ajax");
                web.Get("/wb_modem_test.htm");
                string debug = web.Get("/debugger.ajax");
                Assert.Matches("\"Messages\":\\[.*\"[0-9T:-]+ -\\\\tDebug\\\\tWebBox\\\\tRAS Current state: SyncPortalTime\"", debug);

                web.Post("/logout", "ButtonLogin=Logout");
                web.Post("/login", "Password=developer&ButtonLogin=Login");
                string developer = web.Get("/developer.htm");
                Assert.Contains("Value=\"0.00\"", developer);
                Assert.Contains("Value=\"2.05\"", web.Post("/developer.htm", "RadioButtonFtdiAdapter=on&LatestSolTrkVer=2.05&BSave=Save"));
                Assert.Contains("Value=\"2.05\"", web.Post("/developer.htm", "RadioButtonFtdiAdapter=on&LatestSolTrkVer=2.5x&BSave=Save"));
                Assert.Matches("<Key>Plant_LastSpreadedSolTrkVersion</Key>\\s*<Value>2.05</Value>", File.ReadAllText(config));
            }
        }

        /// <summary>
        /// The modem test page, reloaded until the test has passed or failed.
        /// </summary>
        static string ModemTest(Browser web)
        {
            string page = web.Get("/wb_modem_test.htm");
            for (int i = 0; i < 60 && !page.Contains("test-passed") && !page.Contains("test-failed"); i++, Thread.Sleep(1000))
                page = web.Get("/wb_modem_test.htm");
            return page;
        }
    }
}
