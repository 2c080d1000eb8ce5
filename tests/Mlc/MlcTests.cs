/*
 * Three tests each start a new MlcPlant in a using block and question it only while that block is
 * open. Two of them go through the web server with MlcPlant.Get: the login pages and parameter
 * pages in one, the JSON RPC in the other. The third sends UDP datagrams from a loopback socket to
 * the matrix port and the detection port. The Rpc helper builds every version 1.0 request, so only
 * the version test builds its request by hand.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Mlc
{
    /// <summary>
    /// The RENMENO Mlc library as its example serves it, on the plant of the ODB server stand-in:
    /// a logger and the inverters 0080:77359401 and 0080:77359402.
    /// </summary>
    public class MlcTests
    {
        [Fact]
        public void WebUiShowsThePlantSavesAParameterAndLocksAfterFourWrongPasswords()
        {
            using (new MlcPlant())
            {
                // Before any login, the plant page answers with the login page.
                Assert.Contains("<title>Login</title>", MlcPlant.Get("/culture/plant.dml"));

                // With the password 0000 the login answers with the plant itself. Singleline lets
                // .* run across lines. "1[0-5]\d0" takes 1000 to 1590 ending in 0, e.g. 1230, and
                // "2[0-5]\d0" takes 2000 to 2590, so each power stays with its own inverter.
                string page = MlcPlant.Get("/login?Userlevels=Guest&password=0000");
                Assert.Matches(new Regex("0080:77359401.*Inverter 1.*Power: <span class=\"value\">1[0-5]\\d0</span>.*" +
                                         "0080:77359402.*Inverter 2.*Power: <span class=\"value\">2[0-5]\\d0</span>", RegexOptions.Singleline), page);

                // The '+' in the query stands for a space. The page must show the new name of the
                // second device and still "Inverter 1" for the first, so the save touched only the
                // keyed device.
                page = MlcPlant.Get("/culture/plant.dml?__deviceKey=0080:77359402&5800_00821E00=South+roof&__saveButton=Save");
                Assert.Contains("value=\"South roof\"", page);
                Assert.Contains("value=\"Inverter 1\"", page);
                // "%of" is no valid percent escape, because o is not a hex digit, so the name must
                // come back with the percent sign kept as written.
                page = MlcPlant.Get("/culture/plant.dml?__deviceKey=0080:77359402&5800_00821E00=Roof+50%off&__saveButton=Save");
                Assert.Contains("value=\"Roof 50%off\"", page);

                // After logout, the plant page again asks for a login.
                Assert.Contains("Logged out", MlcPlant.Get("/logout"));
                Assert.Contains("<title>Login</title>", MlcPlant.Get("/culture/plant.dml"));

                // Four wrong passwords in a row must give these four messages in this order, the
                // last one announcing the lock.
                foreach (string message in new[] { "invalidPassword", "invalidPassword2", "invalidPassword1", "invalidPasswordLock" })
                    Assert.Contains(">" + message + "<", MlcPlant.Get("/login?Userlevels=Guest&password=wrong"));
                // Once locked, even the right password is refused and the login page stays.
                page = MlcPlant.Get("/login?Userlevels=Guest&password=0000");
                Assert.Contains(">invalidPasswordLock<", page);
                Assert.Contains("<title>Login</title>", page);
            }
        }

        [Fact]
        public void JsonRpcReturnsThePlantAndErrors()
        {
            using (new MlcPlant())
            {
                // [^}]* keeps each meta and its value inside the same JSON object. The grid power
                // must be a positive whole number and the state must be Ok.
                Assert.Matches("\"meta\":\"GriPwr\",[^}]*\"value\":\"[1-9]\\d*\".*\"meta\":\"OpStt\",[^}]*\"value\":\"Ok\"", Rpc("GetPlantOverview", null));
                // The device list must come back exactly, with null channels and children and a
                // count of 2.
                Assert.Contains("{\"devices\":[{\"channels\":null,\"children\":null,\"key\":\"0080:77359401\",\"name\":\"Inverter 1\"}," +
                                "{\"channels\":null,\"children\":null,\"key\":\"0080:77359402\",\"name\":\"Inverter 2\"}],\"totalDevicesReturned\":2}",
                                Rpc("GetDevices", null));
                Assert.Contains("{\"0080:77359401\":[\"Upv-Ist\",\"Fac\",\"Pac\",\"h-Total\",\"E-Total\"]}",
                                Rpc("GetProcessDataChannels", "{\"device\":\"0080:77359401\"}"));
                // The id of the request, here "9", comes back in the answer.
                Assert.Contains("\"id\":\"9\"", Rpc("GetProcessDataChannels", "{\"device\":\"0080:77359401\"}", "9"));
                // The order is fixed: the Fac of the first device (49.99) comes before the Fac of
                // the second (49.98), each followed by its own key.
                Assert.Matches("\"meta\":\"Fac\",[^}]*\"value\":\"49.99\".*\"key\":\"0080:77359401\".*\"meta\":\"Fac\",[^}]*\"value\":\"49.98\".*\"key\":\"0080:77359402\"",
                               Rpc("GetProcessData", "{\"devices\":[{\"key\":\"0080:77359401\",\"channels\":[\"Fac\"]},{\"key\":\"0080:77359402\",\"channels\":[\"Fac\"]}]}"));
                // Asking for one device must leave the other device out, and the answer must carry
                // id 8.
                string one = Rpc("GetProcessData", "{\"devices\":[{\"key\":\"0080:77359402\",\"channels\":[\"E-Total\"]}]}", "8");
                Assert.Matches("\"meta\":\"E-Total\".*\"key\":\"0080:77359402\".*\"id\":\"8\"", one);
                Assert.DoesNotContain("0080:77359401", one);

                Assert.Contains("{\"error\":\"Unknown proc!\"", Rpc("GetWeather", null));
                // The request is written out because Rpc always sends version 1.0.
                Assert.Contains("{\"error\":\"Version is not supported\"", MlcPlant.Get("/rpc?RPC=" + Uri.EscapeDataString(
                    "{\"version\":\"2.0\",\"proc\":\"GetDevices\",\"id\":\"7\",\"format\":\"JSON\"}")));
            }
        }

        [Fact]
        public void MatrixResponderAndDiscoveryAnswer()
        {
            using (new MlcPlant())
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The 10 second timeout makes Receive throw instead of hanging when no answer
                // comes.
                udp.Client.ReceiveTimeout = 10000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                udp.Send(new byte[] { 1, 2, 3, 4, 0, 0, 7, 0 }, 8, new IPEndPoint(IPAddress.Loopback, MlcPlant.MatrixPort));
                byte[] reply = udp.Receive(ref from);
                // Only the first 8 bytes are compared. Bytes 0 to 3 and byte 6 come back as sent,
                // byte 5 becomes 0x22 and byte 7 becomes 0x64.
                Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0x22, 7, 0x64 }, new ArraySegment<byte>(reply, 0, 8));
                Assert.Equal(40, reply.Length);
                // Bytes 8 to 11 are read as a big-endian 32-bit value; for example 00 00 0B B8
                // gives 3000, the lower bound.
                int power = reply[8] << 24 | reply[9] << 16 | reply[10] << 8 | reply[11];
                Assert.InRange(power, 3000, 4180);
                // Bytes 24 and 25 are read as a big-endian 16-bit value that must be 650, e.g.
                // 0x02 0x8A.
                Assert.Equal(650, reply[24] << 8 | reply[25]);

                byte[] scan = Encoding.UTF8.GetBytes("WB20_IP_SCAN");
                udp.Send(scan, scan.Length, new IPEndPoint(IPAddress.Loopback, MlcPlant.DetectionPort));
                string info = Encoding.UTF8.GetString(udp.Receive(ref from));
                Assert.Contains("<Name>Plant logger</Name>", info);
                Assert.Contains("<SerialNumber>150000001</SerialNumber><SUSyId>125</SUSyId>", info);
            }
        }

        /// <summary>
        /// Builds the version 1.0 request and escapes it for the query string. The param part is
        /// left out when param is null. For example, Rpc("GetDevices", null) sends
        /// {"version":"1.0","proc":"GetDevices","id":"7","format":"JSON"}.
        /// </summary>
        static string Rpc(string proc, string param, string id = "7")
        {
            return MlcPlant.Get("/rpc?RPC=" + Uri.EscapeDataString("{\"version\":\"1.0\",\"proc\":\"" + proc + "\",\"id\":\"" + id + "\",\"format\":\"JSON\"" +
                                                                   (param == null ? "" : ",\"param\":" + param) + "}"));
        }
    }
}
