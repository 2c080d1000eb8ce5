using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Tests.WebBox;
using Xunit;

namespace Tests.Rpc
{
    public class RpcTests
    {
        const string Both = "{\"devices\":[{\"key\":\"SIMINV01:2001\"},{\"key\":\"SIMINV01:2002\"}]}";
        const string Inverter = "{\"device\":\"SIMINV01:2001\"}";
        const string EventLog = "{\"device\":\"SIMINV01:2001\",\"index\":2}";

        /// <summary>
        /// JSON-RPC and its bin data, on one start of the WebBox with the two simulated inverters: every
        /// JSON-RPC procedure over UDP answers with the plant's and the inverters' data, SetParameter
        /// with the installer password's MD5 writes Plimit (a wrong password writes nothing), SetLimit
        /// takes a P limit of type 0, GetBInfo/GetBin read the inverter's event log, SetBin of a
        /// read-only area and an unknown procedure get the code's errors, SetBin writes the inverter's
        /// memory area and GetBin reads the bytes back, a write past the area's end is refused; /rpc
        /// answers as UDP does (a numeric id comes back as a plain null). The error and event logs
        /// requested on the recording page end up in the event log with the devices' own times.
        /// </summary>
        [Fact]
        public void AnswersEveryProcedureAndFetchesTheDeviceLogs()
        {
            using (Plant plant = new Plant(2, "Security_InstallerPassword", "install")) {
                plant.StartInverters("2001", "2002");
                Assert.True(plant.StartWebBox(), plant.Output);
                string installer = Md5("install");
                Assert.NotNull(Until(plant, "GetProcessData", Both, null, "\"SIMINV01:2001\",\"channels\":\\[[^\\]]*\"Pac\",\"value\":\"1\\d{3}\".*\"SIMINV01:2002\",\"channels\":\\[[^\\]]*\"Pac\",\"value\":\"1\\d{3}\"", 120));
                Assert.Matches("\"GriPwr\",\"value\":\"[2-9]\\d{3}\"", Rpc(plant, "GetPlantOverview", null, null));
                string devices = Rpc(plant, "GetDevices", null, null);
                Assert.Matches("\"key\":\"SIMINV01:2001\".*\"key\":\"SIMINV01:2002\".*\"totalDevicesReturned\":2", devices);
                Assert.Contains("\"SIMINV01:2002\":[\"Error\",\"E-Total\",\"Pac\",\"Status\"]", Rpc(plant, "GetProcessDataChannels", "{\"device\":\"SIMINV01:2002\"}", null));
                Assert.Contains("\"SIMINV01:2001\":[\"Plimit\"]", Rpc(plant, "GetParameterChannels", Inverter, null));

                string plimit = "{\"devices\":[{\"key\":\"SIMINV01:2001\",\"channels\":[{\"meta\":\"Plimit\",\"value\":\"500\"}]}]}";
                Assert.NotNull(Until(plant, "GetParameter", "{\"devices\":[{\"key\":\"SIMINV01:2001\"}]}", installer, "\"value\":\"5000\"", 60));
                Assert.Contains("\"value\":\"5000\"", Rpc(plant, "SetParameter", plimit, Md5("wrong")));
                Assert.Contains("\"value\":\"500\"", Rpc(plant, "SetParameter", plimit, installer));
                Assert.Contains("\"value\":\"500\"", Rpc(plant, "GetParameter", "{\"devices\":[{\"key\":\"SIMINV01:2001\"}]}", installer));
                string limits = "{\"devices\":[{\"key\":\"SIMINV01:2001\",\"channels\":[{\"meta\":\"HWAddress\",\"value\":\"00:01\"},{\"meta\":\"LimitType\",\"value\":\"0\"},"
                    + "{\"meta\":\"PLimitL1\",\"value\":\"80\"},{\"meta\":\"PLimitL2\",\"value\":\"80\"},{\"meta\":\"PLimitL3\",\"value\":\"80\"}]}]}";
                Assert.Matches("\"result\":\\{\"devices\":.*\"PLimitL3\"", Rpc(plant, "SetLimit", limits, installer));

                // The inverter logged its start and the write of Plimit (event log), and the limit below its Pac (error log).
                string areas = Rpc(plant, "GetBInfo", Inverter, null);
                Assert.Matches("\"name\":\"EvtLog\",\"size\":32,\"mode\":0,\"index\":2", areas);
                Assert.Matches("\"name\":\"ErrLog\",\"size\":22,\"mode\":0,\"index\":1", areas);
                Assert.Contains("\"status\":\"pending\"", Rpc(plant, "GetBin", EventLog, null));
                string log = Until(plant, "GetBin", EventLog, null, "\"data\":\"([^\"]*)\"", 30);
                byte[] events = Convert.FromBase64String(Regex.Match(log, "\"data\":\"([^\"]*)\"").Groups[1].Value);
                Assert.Equal(new[] { 401, 402, 500 }, new int[] { BitConverter.ToUInt16(events, 14), BitConverter.ToUInt16(events, 30), BitConverter.ToInt32(events, 22) });
                Assert.Contains("\"message\":\"SetBin: Mode not supported.\"", Rpc(plant, "SetBin", "{\"device\":\"SIMINV01:2001\",\"index\":2,\"start\":0,\"size\":3,\"data\":\"AAAA\"}", null));
                Assert.DoesNotContain("error", Rpc(plant, "BinAbort", null, null));
                Assert.DoesNotContain("error", Rpc(plant, "ClearCache", null, null));
                Assert.Contains("\"status\":\"pending\"", Rpc(plant, "GetBin", EventLog, null));
                Assert.Equal(log, Until(plant, "GetBin", EventLog, null, "\"data\"", 30));
                string memory = "{\"device\":\"SIMINV01:2001\",\"index\":4,\"start\":8,\"size\":3";
                Assert.NotNull(Until(plant, "SetBin", memory + ",\"data\":\"AQID\"}", null, "\"result\":\\{\"SIMINV01:2001\"", 30));
                Assert.NotNull(Until(plant, "GetBin", memory + "}", null, "\"data\":\"AQID\"", 30));
                Assert.NotNull(Until(plant, "SetBin", memory.Replace("\"start\":8", "\"start\":62") + ",\"data\":\"AQID\"}", null, "SetBin: size out of range.", 30));
                Assert.Contains("\"error\":{\"message\":\"Not supported procedure: NoSuchProc\"}", Rpc(plant, "NoSuchProc", null, null));

                string http = new Browser(plant).Post("/rpc", "RPC=" + Uri.EscapeDataString("{\"version\":\"1.0\",\"proc\":\"GetDevices\",\"id\":\"1\",\"format\":\"JSON\"}"));
                Assert.Equal(devices, Compact(http.Substring(http.IndexOf("\r\n\r\n") + 4)));
                http = new Browser(plant).Post("/rpc", "RPC=" + Uri.EscapeDataString("{\"version\":\"1.0\",\"proc\":\"GetDevices\",\"id\":7,\"format\":\"JSON\"}"));
                Assert.Matches("\"id\":null[,}]", Compact(http));

                Assert.NotNull(Until(plant, "GetBinStatus", null, null, "\"status\":\"idle\"", 30));
                new Browser(plant).Get("/wb_recording.ajax?code=BGetErrorLog");
                BinDone(plant);
                new Browser(plant).Get("/wb_recording.ajax?code=BGetEventLog");
                BinDone(plant);
                Assert.True(plant.StopWebBox(), plant.Output);

                string wbLog = plant.PublicEvents();
                Assert.Matches("<EventType>Error</EventType>\\s*<AccessLevel>USER</AccessLevel>\\s*<Category>Device</Category>\\s*<Device>SIMINV01:2001</Device>\\s*"
                    + "<Module>Bin2Log</Module>\\s*<MessageCode>501</MessageCode>\\s*<MessageArgs>\\d+\\|1\\|0\\|500</MessageArgs>", wbLog);
                Assert.Matches("<Device>SIMINV01:2001</Device>\\s*<Module>Bin2Log</Module>\\s*<MessageCode>402</MessageCode>\\s*<MessageArgs>500</MessageArgs>", wbLog);
                Assert.Matches("<Device>SIMINV01:2002</Device>\\s*<Module>Bin2Log</Module>\\s*<MessageCode>401</MessageCode>", wbLog);
                Assert.DoesNotMatch("<Device>SIMINV01:2002</Device>\\s*<Module>Bin2Log</Module>\\s*<MessageCode>50", wbLog);
                Assert.Matches("<MessageCode>21003</MessageCode>\\s*<MessageArgs>80\\|00:01\\|80\\|80</MessageArgs>", wbLog);
            }
        }

        static string Md5(string password)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(password))).Replace("-", "");
        }

        static string Compact(string json)
        {
            return json == null ? "" : Regex.Replace(json, "\\s*\\n\\s*", "");
        }

        static string Rpc(Plant plant, string proc, string parameters, string passwd)
        {
            return Compact(plant.Rpc(proc, parameters, passwd));
        }

        /// <summary>Asks every second until the answer matches, at most seconds long; the answer, or null.</summary>
        static string Until(Plant plant, string proc, string parameters, string passwd, string pattern, int seconds)
        {
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(1000)) {
                string answer = Rpc(plant, proc, parameters, passwd);
                if (Regex.IsMatch(answer, pattern))
                    return answer;
            }
            return null;
        }

        /// <summary>
        /// Waits until the master's bin status (GetBinStatus) went to "reading" and then stayed out of
        /// it for 10 s (longer than a poll pass, so both inverters are done).
        /// </summary>
        static void BinDone(Plant plant)
        {
            DateTime? reading = null;
            for (DateTime end = DateTime.Now.AddSeconds(90); reading == null || DateTime.Now < reading.Value.AddSeconds(10); Thread.Sleep(250)) {
                Assert.True(DateTime.Now < end, "bin data not done");
                if (Rpc(plant, "GetBinStatus", null, null).Contains("\"status\":\"reading\""))
                    reading = DateTime.Now;
            }
        }
    }
}
