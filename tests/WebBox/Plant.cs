using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using nFileManager;

namespace Tests
{
    /// <summary>
    /// Two network namespaces of the test joined by a veth pair: WebBox (10.77.0.1/24) and Plant
    /// (10.77.0.2/24). What broadcasts (the bus master, the simulated inverters, the WebBox) runs
    /// only in them; Dispose ends what still runs there and removes them.
    /// </summary>
    sealed class NetworkPair : IDisposable
    {
        public const string WebBoxAddress = "10.77.0.1";
        static int count;
        public readonly string WebBox, Plant;

        public NetworkPair()
        {
            string name = "wb" + Process.GetCurrentProcess().Id + "n" + Interlocked.Increment(ref count);
            WebBox = name + "m";
            Plant = name + "i";
            Ip("netns add " + WebBox, "netns add " + Plant, "-n " + WebBox + " link add wbm type veth peer name wbi netns " + Plant,
               "-n " + WebBox + " addr add " + WebBoxAddress + "/24 dev wbm", "-n " + WebBox + " link set wbm up", "-n " + WebBox + " link set lo up",
               "-n " + Plant + " addr add 10.77.0.2/24 dev wbi", "-n " + Plant + " link set wbi up", "-n " + Plant + " link set lo up");
        }

        /// <summary>
        /// Runs the command line in the namespace on the device root (MONO_IOMAP, WEBBOX_ROOT, working
        /// folder), with standard input and output redirected.
        /// </summary>
        public Process Start(string ns, string root, string command)
        {
            ProcessStartInfo info = new ProcessStartInfo("ip", "netns exec " + ns + " " + command);
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = root;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["WEBBOX_ROOT"] = root;
            return Process.Start(info);
        }

        /// <summary>
        /// Runs work on a thread that has entered the namespace, so that the sockets it opens are made there.
        /// </summary>
        public void Inside(string ns, ThreadStart work)
        {
            Thread inside = new Thread(() => {
                int fd = open("/var/run/netns/" + ns, 0);
                setns(fd, 0x40000000);  // CLONE_NEWNET
                close(fd);
                work();
            });
            inside.Start();
            inside.Join();
        }

        public void Dispose()
        {
            foreach (string ns in new[] { WebBox, Plant }) {
                using (Process pids = Process.Start(new ProcessStartInfo("ip", "netns pids " + ns) { UseShellExecute = false, RedirectStandardOutput = true }))
                    foreach (string pid in pids.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        try { Process.GetProcessById(int.Parse(pid)).Kill(); } catch (ArgumentException) { }
            }
            Thread.Sleep(500);
            Ip("netns del " + WebBox, "netns del " + Plant);
        }

        public static void Ip(params string[] commands)
        {
            foreach (string command in commands)
                using (Process ip = Process.Start("ip", command))
                    ip.WaitForExit();
        }

        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int setns(int fd, int nstype);
        [DllImport("libc")] static extern int close(int fd);
    }
}

namespace Tests.WebBox
{
    /// <summary>
    /// A plant on a NetworkPair: `mono nWebBox.exe` (in a terminal of its own, so that Ctrl+C shuts
    /// it down as the README says) on a fresh device root in the WebBox namespace, `Inverters.exe`
    /// in the other. The constructor installs the data files and the settings the plant needs
    /// (RenmenoDataMaster_Interface ETHERNET, LAN address 10.77.0.1/24, the device count, mean
    /// interval 1 minute, web server port 8080) into the code's import folder Temp/config; further
    /// pairs of keys and values override them.
    /// </summary>
    sealed class Plant : IDisposable
    {
        public readonly string Root = Program.NewRoot();
        readonly NetworkPair net = new NetworkPair();
        readonly StringBuilder output = new StringBuilder();
        Process webBox, inverters;

        public Plant(int devices, params string[] settings)
        {
            foreach (string file in Directory.GetFiles(Path.Combine(Program.Bin, "wwwroot"), "*", SearchOption.AllDirectories)) {
                string target = Path.Combine(Root, "Temp", file.Substring(Program.Bin.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string[] plant = { "RenmenoDataMaster_Interface", "ETHERNET", "RenmenoDataMaster_Devices", devices.ToString(),
                "NetworkSettings_IpAddr", NetworkPair.WebBoxAddress, "NetworkSettings_SubnetMask", "255.255.255.0",
                "RenmenoDataMaster_IP_SubnetMask", "255.255.255.0", "DataStorage_MeanInterval", "1", "NetworkSettings_WebserverPort", "8080" };
            Configure(plant);
            Configure(settings);
        }

        /// <summary>
        /// Settings (pairs of Config keys and values) the WebBox imports at its next start.
        /// </summary>
        public void Configure(params string[] settings)
        {
            string file = Path.Combine(Root, "Temp", "config", "Config.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string config = File.Exists(file) ? File.ReadAllText(file).Replace("</WebBox>", "") : "<WebBox>";
            for (int i = 0; i + 1 < settings.Length; i += 2)
                config += "<Config><Key>" + settings[i] + "</Key><Value>" + settings[i + 1] + "</Value><TimeStamp>2020-01-01T00:00:00</TimeStamp></Config>\n";
            File.WriteAllText(file, config + "</WebBox>");
        }

        /// <summary>
        /// Starts the WebBox (with the Device settings); true once it answers JSON-RPC (its
        /// communication is up, the rest of the start follows within a moment); from bin/ or the given copy of it.
        /// </summary>
        public bool StartWebBox(string bin = null)
        {
            webBox = net.Start(net.WebBox, Root, "env " + Device + " script -qfec \"exec mono " + Path.Combine(bin ?? Program.Bin, "nWebBox.exe") + "\" /dev/null");
            webBox.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            webBox.BeginOutputReadLine();
            for (int i = 0; i < 30 && !webBox.HasExited; i++)
                if (Rpc("GetPlantOverview", null) != null) {
                    Thread.Sleep(3000);
                    return true;
                }
            return false;
        }

        /// <summary>
        /// Environment of the next StartWebBox: device settings (WEBBOX_* variables of the README,
        /// e.g. "WEBBOX_SERIAL=2130012345 WEBBOX_REVISION=B1") and others (NAME=value ...).
        /// </summary>
        public string Device = "";

        /// <summary>
        /// Waits until the WebBox ends by itself (shutdown or reset from a page); true when it
        /// ended with exit code 0.
        /// </summary>
        public bool WebBoxEnded(int milliseconds)
        {
            bool ended = webBox.WaitForExit(milliseconds) && webBox.ExitCode == 0;
            Program.Stop(webBox);
            return ended;
        }

        /// <summary>
        /// Ctrl+C in the WebBox's terminal; true when it then ended with exit code 0.
        /// </summary>
        public bool StopWebBox()
        {
            webBox.StandardInput.Write('\x03');
            webBox.StandardInput.Flush();
            bool ended = webBox.WaitForExit(60000) && webBox.ExitCode == 0;
            Program.Stop(webBox);
            return ended;
        }

        /// <summary>What the WebBox wrote to its terminal so far.</summary>
        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>Simulated inverters of type SIMINV01, one per serial number.</summary>
        public void StartInverters(params string[] serialNumbers)
        {
            string root = Path.Combine(Root, "inverters");
            Directory.CreateDirectory(root);
            inverters = net.Start(net.Plant, root, "mono " + Path.Combine(Program.Bin, "Inverters.exe") + " " + string.Join(" ", serialNumbers));
        }

        public void StopInverters()
        {
            Program.Stop(inverters);
        }

        /// <summary>
        /// A JSON-RPC request (UDP 34268, UTF-16) from the inverters' namespace, with the password's
        /// MD5 when one is given; the answer, or null after 10 s without one.
        /// </summary>
        public string Rpc(string proc, string parameters, string passwd = null)
        {
            string answer = null;
            net.Inside(net.Plant, () => {
                using (UdpClient client = new UdpClient(34268)) {
                    byte[] request = Encoding.Unicode.GetBytes("{\"version\":\"1.0\",\"proc\":\"" + proc + "\",\"id\":\"1\",\"format\":\"JSON\""
                        + (parameters == null ? "" : ",\"params\":" + parameters) + (passwd == null ? "" : ",\"passwd\":\"" + passwd + "\"") + "}");
                    client.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(NetworkPair.WebBoxAddress), 34268));
                    client.Client.ReceiveTimeout = 10000;
                    try {
                        IPEndPoint from = null;
                        answer = Encoding.Unicode.GetString(client.Receive(ref from));
                    }
                    catch (SocketException) {
                    }
                }
            });
            return answer;
        }

        /// <summary>
        /// A raw HTTP request to the WebBox's web server (127.0.0.1:8080 in its namespace); the
        /// answer read to its end, or null when nothing listens.
        /// </summary>
        public string Http(string request)
        {
            byte[] answer = HttpBytes(request);
            return answer == null ? null : new StreamReader(new MemoryStream(answer)).ReadToEnd();
        }

        /// <summary>Http, the answer as its bytes (a download).</summary>
        public byte[] HttpBytes(string request)
        {
            byte[] answer = null;
            net.Inside(net.WebBox, () => {
                try {
                    using (TcpClient client = new TcpClient("127.0.0.1", 8080)) {
                        byte[] bytes = Encoding.GetEncoding(28591).GetBytes(request);
                        client.GetStream().Write(bytes, 0, bytes.Length);
                        MemoryStream read = new MemoryStream();
                        client.GetStream().CopyTo(read);
                        answer = read.ToArray();
                    }
                }
                catch (SocketException) {
                }
            });
            return answer;
        }

        /// <summary>
        /// The programs of bin/ in a folder of the test's own, for a program that writes next to
        /// itself (the update hand-over writes WbSUSy.exe.config next to WbSUSy.exe).
        /// </summary>
        public static string CopyOfBin()
        {
            string copy = Program.NewRoot();
            foreach (string file in Directory.GetFiles(Program.Bin, "*", SearchOption.AllDirectories)) {
                string target = Path.Combine(copy, file.Substring(Program.Bin.Length).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            return copy;
        }

        /// <summary>The namespaces, for code of a test that runs in them (Inside).</summary>
        public NetworkPair Network
        {
            get { return net; }
        }

        /// <summary>
        /// The XML in the zips \public\&lt;name&gt;.* of the file log (Mean, Log, ...); call it when
        /// the WebBox has stopped.
        /// </summary>
        public string Archives(string name)
        {
            return (string)Program.OnDevice(Root, new ArchiveReader { Name = name }.Read);
        }

        /// <summary>
        /// The public events of the flash event log: those archived into \public\Log zips and the
        /// new ones; call it when the WebBox has stopped.
        /// </summary>
        public string PublicEvents()
        {
            return Archives("Log") + Program.PublicEvents(Root);
        }

        [Serializable]
        sealed class ArchiveReader
        {
            public string Name;

            public void Read()
            {
                StringBuilder xml = new StringBuilder();
                foreach (string file in cFileManager.cDirectory.GetFiles(Drive.Ftp, "\\public", Name + ".*")) {
                    MemoryStream zip = new MemoryStream();
                    cFileManager.ReadXmlFromZip(Drive.Ftp, "\\public", file.Substring(file.LastIndexOfAny(new[] { '\\', '/' }) + 1), ref zip);
                    xml.Append(Encoding.UTF8.GetString(zip.ToArray()));
                }
                AppDomain.CurrentDomain.SetData("result", xml.ToString());
            }
        }

        public void Dispose()
        {
            net.Dispose();
        }
    }
}
