/*
 * UdpSock's receiver is tested while its handler is busy: the handler is held on one semaphore
 * pair while ChangeConfig reopens the socket. Datagrams come from separate loopback addresses, so
 * the sender of each frame can be checked.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using nWebBox.Communication;
using Xunit;

namespace Tests.ProtocolStack
{
    public class UdpSockTests
    {
        /// <summary>
        /// A settings save reopens the bus socket (ChangeConfig) while the receive handler is still busy
        /// with a frame: afterwards one receiver is left, which hands on each frame once, one after the
        /// other, with the address of its own sender.
        /// </summary>
        [Fact]
        public void ReopenWhileAFrameIsHandledLeavesOneReceiverThatKeepsTheSenders()
        {
            // A port is found free by binding port 0 and releasing it again. Another process could
            // still take it before Open.
            int port;
            using (UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
            UdpSock sock = new UdpSock("UDP", "127.0.0.1;" + port);
            List<string> frames = new List<string>();
            SemaphoreSlim busy = new SemaphoreSlim(0), release = new SemaphoreSlim(0);
            // The handler records "text@sender", signals busy and then blocks until the test
            // releases it. This keeps a frame in hand as long as the test wants.
            sock.ReceiveEvent += (data, args) => {
                lock (frames)
                    frames.Add(Encoding.ASCII.GetString(data) + "@" + args.IP);
                busy.Release();
                release.Wait();
            };
            Assert.True(sock.Open());
            try
            {
                Send("a", "127.0.0.2", port);
                Assert.True(busy.Wait(5000));
                // The reopen happens while the handler for "a" is still blocked.
                sock.ChangeConfig("127.0.0.1;" + port);
                Thread.Sleep(300);
                release.Release();
                Thread.Sleep(300);
                Send("b", "127.0.0.2", port);
                Assert.True(busy.Wait(5000));
                // "c" is sent while the handler for "b" is blocked. After 500 ms only a and b may
                // be recorded, which shows the frames are handed on one at a time.
                Send("c", "127.0.0.3", port);
                Thread.Sleep(500);
                lock (frames)
                    Assert.Equal(new[] { "a@127.0.0.2", "b@127.0.0.2" }, frames);
                // Two releases: one lets b's handler return, the other lets c's handler pass its
                // Wait at once.
                release.Release(2);
                Assert.True(busy.Wait(5000));
                lock (frames)
                    Assert.Equal(new[] { "a@127.0.0.2", "b@127.0.0.2", "c@127.0.0.3" }, frames);
            }
            finally
            {
                // The extra releases keep any handler from staying blocked while the socket
                // closes.
                release.Release(10);
                sock.Close();
            }
        }

        static void Send(string text, string from, int port)
        {
            // Binding to the given loopback address makes it the sender address the handler sees.
            using (UdpClient sender = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
                sender.Send(Encoding.ASCII.GetBytes(text), text.Length, new IPEndPoint(IPAddress.Loopback, port));
        }
    }
}
