using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests.Mlc
{
    /// <summary>
    /// The ODB server stand-in and the Mlc example, run in a network namespace of the test's own
    /// with only loopback (the discovery service joins a multicast group, which must stay off the
    /// machine's network). The calling thread, and so the programs it starts and the sockets it
    /// makes, is in that namespace until Dispose.
    /// </summary>
    sealed class MlcPlant : IDisposable
    {
        public const int WebPort = 18080, MatrixPort = 34266, DetectionPort = 34267;
        const int OdbPort = 31101, CloneNewNet = 0x40000000;

        [DllImport("libc", SetLastError = true)]
        static extern int setns(int fd, int nstype);

        readonly string _name = "wbmlc" + Guid.NewGuid().ToString("N").Substring(0, 8);
        readonly FileStream _home = File.OpenRead("/proc/thread-self/ns/net");
        readonly string _root = Program.NewRoot();
        readonly Process _odb, _example;

        public MlcPlant()
        {
            Ip("netns add " + _name);
            Ip("-n " + _name + " link set lo up multicast on");
            Ip("-n " + _name + " -6 route add multicast ff00::/8 dev lo table local");
            try
            {
                using (FileStream ns = File.OpenRead("/var/run/netns/" + _name))
                    Enter(ns);
                _odb = Start("OdbServer.exe", OdbPort.ToString(), "ODB server on");
                _example = Start("RENMENOMlcExample.exe", WebPort + " " + OdbPort + " " + DetectionPort, "Web UI on port");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            if (_example != null)
                Program.Stop(_example);
            if (_odb != null)
                Program.Stop(_odb);
            Enter(_home);
            _home.Dispose();
            Ip("netns del " + _name);
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// One HTTP request to the web server, which closes the connection after its answer.
        /// </summary>
        public static string Get(string pathAndQuery)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, WebPort);
                byte[] request = Encoding.ASCII.GetBytes("GET " + pathAndQuery + " HTTP/1.1\r\nHost: 127.0.0.1:" + WebPort + "\r\n\r\n");
                client.GetStream().Write(request, 0, request.Length);
                return new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
            }
        }

        Process Start(string program, string args, string readyLine)
        {
            Process p = Program.Start(_root, program, args);
            var started = new ManualResetEvent(false);
            p.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains(readyLine)) started.Set(); };
            p.BeginOutputReadLine();
            bool ready = started.WaitOne(30000);
            if (!ready)
                Program.Stop(p);
            Assert.True(ready, program + " did not start");
            return p;
        }

        static void Enter(FileStream ns)
        {
            Assert.Equal(0, setns((int)ns.SafeFileHandle.DangerousGetHandle(), CloneNewNet));
        }

        static void Ip(string args)
        {
            using (Process p = Process.Start("ip", args))
                p.WaitForExit();
        }
    }
}
