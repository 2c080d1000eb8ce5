// Stands in for the device's ODB2 server: serves the plant on 127.0.0.1, port 30101 or the first
// argument, until it is stopped.
using System;
using System.Net;
using System.Net.Sockets;
using RENMENO.Net.IPC;
using RENMENO.Net.RemoteOdb2;

namespace OdbServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : ODB2._Odb2Port;
            var plant = new Plant();
            var server = new Server();
            new OdbService(server, plant);
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
            socket.Listen(16);
            server.SetServerSocket(socket);
            Console.WriteLine("ODB server on 127.0.0.1:" + port);
            plant.Run();
        }
    }
}
