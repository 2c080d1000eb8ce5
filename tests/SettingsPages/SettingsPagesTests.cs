using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Tests.WebBox;
using Xunit;

namespace Tests.SettingsPages
{
    public class SettingsPagesTests
    {
        /// <summary>
        /// The WebBox settings pages over HTTP, logged in as installer, against the running
        /// WebBox. Each page shows the stored settings; a changed value is shown and, after a
        /// shutdown from the info page and a new start, read back from Config.xml; invalid values
        /// (IP address 300.1.1.1, port 70000, unconfirmed or mismatched password) are refused and
        /// nothing is stored. The event log pages through its events; the info page shows the
        /// device identity; the factory defaults restore the default settings and end the program.
        /// </summary>
        [Fact]
        public void ShowStoreAndRefuseSettingsAndEndTheProgram()
        {
            using (Plant plant = new Plant(1, "NativeSettings_Operator", "Meier", "NativeSettings_DaylightSaving", "true")) {
                plant.Device = "WEBBOX_SERIAL=2130012345 WEBBOX_REVISION=B1";
                Assert.True(plant.StartWebBox(), plant.Output);
                Browser web = new Browser(plant);
                web.Get("/home.htm");
                Assert.Contains("src=\"wb_system_menue.htm\"", web.Post("/login", "Password=" + Stored(plant, "Security_InstallerPassword") + "&ButtonLogin=Login"));

                // System: operator name
                Assert.Contains("name=\"OperatorName\" Value=\"Meier\"", web.Get("/wb_system.htm"));
                Assert.Contains("name=\"OperatorName\" Value=\"Schulze\"", web.Post("/wb_system.htm", "Language=en&OperatorName=Schulze&BSave=Save"));

                // Date and time: the form of the system page opens it, its form posts to the settings frameset
                Assert.Contains("action=\"wb_datetime_fs.htm\"", web.Get("/wb_system.htm"));
                string page = web.Get("/wb_datetime.htm");
                Assert.Contains("name=\"RadioButtonObserveDaylightSaving\" Value=\"on\" checked", page);
                Assert.Contains("<option Value=\"" + DateTime.Now.Year + "\" selected>", page);
                Assert.Matches("<option Value=\"-?[0-9]+\" selected>", page.Substring(page.IndexOf("name=\"TimeZone\"")));
                string zone = Regex.Matches(page.Substring(page.IndexOf("name=\"TimeZone\"")), "<option Value=\"(-?[0-9]+)\"")[3].Groups[1].Value;
                DateTime time = DateTime.Now.AddHours(-2);
                web.Post("/wb_settings_fs.htm", string.Format("RadioButtonObserveDaylightSaving=off&DateMonth={0:MM}&DateDay={0:dd}&DateYear={0:yyyy}&TimeHour={0:%H}&TimeMinute={0:mm}&TimeZone={1}&BSaveDateTime=Save", time, zone));
                web.Get("/wb_system.htm");
                page = web.Get("/wb_datetime.htm");
                Assert.Contains("name=\"RadioButtonObserveDaylightSaving\" Value=\"off\" checked", page);
                Assert.Contains("<option Value=\"" + zone + "\" selected>", page);

                // Network: refused values, then a change confirmed on wb_network_changed.htm (which logs out)
                page = web.Get("/wb_network.htm");
                Assert.Contains("name=\"IpAddr\" Value=\"10.77.0.1\"", page);
                Assert.Contains("name=\"WebserverPort\" Value=\"8080\"", page);
                string network = "RadioButtonDhcp=off&IpAddr={0}&SubnetMask=255.255.255.0&Gateway={1}&DnsIpAddr=0.0.0.0&StaticNatPortHttp=80"
                    + "&WebserverPort={2}&WebservicePort=80&RadioButtonModbus=off&ModbusPort=502&";
                page = web.Post("/wb_network.htm", string.Format(network, "300.1.1.1", "0.0.0.0", "70000") + "BSave=Save");
                Assert.Contains("The IP address 300.1.1.1 is invalid.", page);
                Assert.Contains("name=\"WebserverPort\" Value=\"8080\"", page);
                Assert.Contains("action=\"wb_network.htm\"", page);
                page = web.Post("/wb_network.htm", string.Format(network, "10.77.0.1", "10.77.0.254", "8080") + "BSave=Save");
                Assert.Contains("action=\"wb_network_changed.htm\"", page);
                Assert.Contains("name=\"Gateway\" Value=\"10.77.0.254\"", page);
                Assert.Contains("reachable at", web.Post("/wb_network_changed.htm", string.Format(network, "10.77.0.1", "10.77.0.254", "8080") + "BConfirm=Confirm"));
                Assert.Contains("src=\"home_menue.htm\"", web.Get("/wb_network.htm"));
                web.Post("/login", "Password=" + Stored(plant, "Security_InstallerPassword") + "&ButtonLogin=Login");
                Assert.Contains("name=\"Gateway\" Value=\"10.77.0.254\"", web.Get("/wb_network.htm"));

                // Security: the installer's password, unconfirmed and mismatched refused, then changed
                string security = "RadioButtonFtpServer=off&RadioButtonExtMem=on&BSave=Save&InstPwd=Wb7Secure9";
                Assert.Contains("name=\"RadioButtonFtpServer\" Value=\"r\" checked", web.Get("/wb_security.htm"));
                Assert.Contains("Please confirm the password", web.Post("/wb_security.htm", security));
                Assert.Contains("The passwords do not match", web.Post("/wb_security.htm", security + "&InstPwdConfirm=Wb7Secure8"));
                Assert.NotEqual("Wb7Secure9", Stored(plant, "Security_InstallerPassword"));
                page = web.Post("/wb_security.htm", security + "&InstPwdConfirm=Wb7Secure9");
                Assert.Contains("The password is changed.", page);
                Assert.Contains("name=\"RadioButtonFtpServer\" Value=\"off\" checked", page);

                // Files: the CSV settings post to the recording page, which tells them by the referer
                Assert.Contains("name=\"RadioButtonColumnHeaders\" Value=\"on\" checked", web.Get("/wb_files.htm"));
                string files = "RadioButtonColumnHeaders=off&RadioButtonCsvEol=1&CsvFilenameFormat=2&CsvSeparator=1&CsvNumberFormat=1&CsvTimestampFormat=0&RadioButtonCsvStatChanNumeric=off&BSave=Save";
                plant.Http("POST /wb_recording.htm HTTP/1.1\r\nHost: 127.0.0.1:8080\r\nCookie: sid=" + web.Sid + "\r\nReferer: http://127.0.0.1:8080/wb_files.htm"
                    + "\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: " + files.Length + "\r\nConnection: close\r\n\r\n" + files);
                Assert.Contains("name=\"RadioButtonColumnHeaders\" Value=\"off\" checked", web.Get("/wb_files.htm"));

                // Event log: newest first, twenty a page (of equal events in one second the log keeps one:
                // ten logins and logouts a second apart and the events of the start make two pages)
                for (int i = 0; i < 10; i++, Thread.Sleep(1000)) {
                    web.Post("/logout", "ButtonLogin=Logout");
                    web.Post("/login", "Password=Wb7Secure9&ButtonLogin=Login");
                }
                page = web.Get("/wb_eventlog.htm");
                Assert.Equal(20, Regex.Matches(page, "<td class=\"tdcol0\">").Count);
                Assert.Contains("Login of 127.0.0.1 as ", page);
                Assert.Contains("<b>1</b>", page);
                Assert.DoesNotContain("System start", page);
                Assert.Contains("System start", web.Get("/wb_eventlog.htm?Page=last"));
                Assert.Contains("<b>1</b>", web.Get("/wb_eventlog.htm?Page=first"));
                Assert.Contains("<b>2</b>", web.Get("/wb_eventlog.htm?Page=next"));

                // Info: identity; shutdown after its confirmation
                page = web.Get("/wb_info.htm");
                Assert.Contains(">WebBox-B1-2130012345<", page);
                Assert.Matches(">([0-9A-F]{2}-){5}[0-9A-F]{2}<", page);
                Assert.Contains("name=\"BSystemShutDown\"", page);
                page = web.Post("/wb_info.htm", "BSystemShutDown=Shut+down");
                Assert.Contains("The WebBox will shut down. Please confirm.", page);
                Assert.Contains("<form method=\"post\" action=\"wb_systemshutdown.htm\">\r\n<input class=\"input-submit-large\" type=\"submit\" name=\"BConfirmShutDown\"", page);
                Assert.Contains("The WebBox shuts down.", web.Post("/wb_systemshutdown.htm", "BConfirmShutDown=Confirm"));
                Assert.True(plant.WebBoxEnded(60000), plant.Output);

                Assert.Equal("Schulze", Stored(plant, "NativeSettings_Operator"));
                Assert.Equal(zone, Stored(plant, "NativeSettings_TimezoneKey"));
                Assert.Equal("false", Stored(plant, "NativeSettings_DaylightSaving").ToLower());
                Assert.Equal("10.77.0.254", Stored(plant, "NetworkSettings_Gateway"));
                Assert.Equal("10.77.0.1", Stored(plant, "NetworkSettings_IpAddr"));
                Assert.Equal("8080", Stored(plant, "NetworkSettings_WebserverPort"));
                Assert.Equal("Wb7Secure9", Stored(plant, "Security_InstallerPassword"));
                Assert.Equal("false", Stored(plant, "ExportCsv_WriteColumnHeader").ToLower());

                // Restart: the pages show the stored values; factory defaults end the program
                Assert.True(plant.StartWebBox(), plant.Output);
                web.Get("/home.htm");
                web.Post("/login", "Password=Wb7Secure9&ButtonLogin=Login");
                Assert.Contains("name=\"OperatorName\" Value=\"Schulze\"", web.Get("/wb_system.htm"));
                Assert.Contains("name=\"Gateway\" Value=\"10.77.0.254\"", web.Get("/wb_network.htm"));
                Assert.Contains("name=\"RadioButtonCsvEol\" Value=\"1\" checked", web.Get("/wb_files.htm"));
                page = web.Post("/wb_info.htm", "BFactoryDefaults=Restore");
                Assert.Contains("<form method=\"post\" action=\"setting_factory_defaults.htm\">\r\n<input class=\"input-submit-large\" type=\"submit\" name=\"BConfirmFactoryDefaults\"", page);
                Assert.Contains("The factory defaults are restored", web.Post("/setting_factory_defaults.htm", "BConfirmFactoryDefaults=Confirm"));
                Assert.True(plant.WebBoxEnded(60000), plant.Output);
                Assert.Equal("", Stored(plant, "NativeSettings_Operator"));
                Assert.Equal("0.0.0.0", Stored(plant, "NetworkSettings_Gateway"));
                Assert.Equal("80", Stored(plant, "NetworkSettings_WebserverPort"));
                Assert.Equal("renmeno", Stored(plant, "Security_InstallerPassword"));
            }
        }

        /// <summary>A value of the WebBox's stored Config.xml.</summary>
        static string Stored(Plant plant, string key)
        {
            string config = File.ReadAllText(Path.Combine(plant.Root, "Temp", "BACKUP", "Config", "Config.xml"));
            return Regex.Match(config, "<Key>" + key + "</Key>\\s*<Value>([^<]*)</Value>").Groups[1].Value;
        }
    }
}
