using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Tests.WebBox;
using Xunit;

namespace Tests.WebServer
{
    public class WebServerTests
    {
        /// <summary>
        /// The web server of the running WebBox (two simulated inverters) over HTTP, as a browser
        /// uses it: the frameset; the home page with the plant's power and energy and the login form;
        /// login with the user password of the configuration (sid cookie, level raised: an installer
        /// page is served), a page above the level gives the home frameset, logout; after a wrong
        /// password, a reload and a login every page of the menu opens; an unknown page gives the
        /// error page with 404; a header line given twice is answered; four wrong passwords lock the
        /// login (15 minutes), also against the right password.
        /// </summary>
        [Fact]
        public void ServesTheHomePagesLoginLogoutLockAndErrors()
        {
            using (Plant plant = new Plant(2)) {
                plant.StartInverters("2001", "2002");
                Assert.True(plant.StartWebBox(), plant.Output);
                Browser web = new Browser(plant);

                Assert.Contains("<frame name=\"mainFrame\" src=\"home_frameset.htm\">", web.Get("/"));
                string ajax = "";
                for (int i = 0; i < 60 && !Regex.IsMatch(ajax, "\"Power\":\"[1-9]"); i++, Thread.Sleep(2000))
                    ajax = web.Get("/home.ajax");
                Assert.Matches("\r\n\r\n\\{\"Items\":\\[\\{\"Power\":\"[1-9][0-9.]* k?W\"\\},\\{\"DailyYield\":\"[0-9.]+ [kM]?Wh\"\\},\\{\"TotalYield\":\"[1-9][0-9.]* [kM]?Wh\"\\}\\]\\}$", ajax);
                string home = web.Get("/home.htm");
                Assert.Matches("id=\"Power\">[1-9][0-9.]* k?W<", home);
                Assert.Matches("id=\"TotalYield\">[1-9][0-9.]* [kM]?Wh<", home);
                Assert.Contains("<form method=\"post\" action=\"login\"", home);
                string sid = web.Sid;
                Assert.Matches("^[0-9a-f-]{36}$", sid);
                Assert.Contains("src=\"home_menue.htm\"", web.Get("/wb_system_menue.htm"));

                string config = File.ReadAllText(Path.Combine(plant.Root, "Temp", "BACKUP", "Config", "Config.xml"));
                string password = Regex.Match(config, "<Key>Security_UserPassword</Key>\\s*<Value>([^<]+)</Value>").Groups[1].Value;
                Assert.Contains("src=\"plant_devices_menue.htm\"", web.Post("/login", "Password=" + password + "&ButtonLogin=Login"));
                Assert.Contains("<form method=\"post\" action=\"logout\"", web.Get("/home.htm"));
                Assert.Equal(sid, web.Sid);
                Assert.Contains("<td class=\"level2_selected\"><a href=\"wb_system_fs.htm\" target=\"mainFrame\">", web.Get("/wb_system_menue.htm"));
                Assert.Contains("src=\"home_menue.htm\"", web.Get("/service.htm"));
                Assert.Contains("src=\"home_menue.htm\"", web.Post("/logout", "ButtonLogin=Logout"));
                Assert.Contains("<form method=\"post\" action=\"login\"", web.Get("/home.htm"));

                // A wrong password, a reload and the right password: every page of the menu opens
                web.Post("/login", "Password=wrong&ButtonLogin=Login");
                web.Get("/home.htm");
                web.Post("/login", "Password=" + password + "&ButtonLogin=Login");
                string pages = web.Get("/wb_system_menue.htm");
                foreach (Match link in Regex.Matches(pages, "href=\"(?!home_)([^\"]+)\" target=\"mainFrame\""))
                    pages += web.Get("/" + link.Groups[1].Value);
                Assert.DoesNotContain("src=\"home_menue.htm\"", pages);
                web.Post("/logout", "ButtonLogin=Logout");

                string missing = web.Get("/missing.htm");
                Assert.StartsWith("HTTP/1.1 404 ", missing);
                Assert.Contains("<h1>404 NotFound</h1>", missing);
                Assert.Contains("<form method=\"post\" action=\"login\"", plant.Http("GET /home.htm HTTP/1.1\r\nHost: 127.0.0.1:8080\r\n"
                    + "Accept: text/html\r\nAccept: */*\r\nConnection: close\r\n\r\n"));

                for (int i = 0; i < 4; i++)
                    web.Post("/login", "Password=wrong&ButtonLogin=Login");
                home = web.Get("/home.htm");
                Assert.Contains("Try again in 15 minutes.", home);
                Assert.Contains("Disabled=\"disabled\"", home);
                web.Post("/login", "Password=" + password + "&ButtonLogin=Login");
                Assert.Contains("src=\"home_menue.htm\"", web.Get("/wb_system_menue.htm"));
            }
        }
    }
}
