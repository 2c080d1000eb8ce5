using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Tests.WebBox;
using Xunit;

namespace Tests.Modbus
{
    /// <summary>
    /// The WebBox's Modbus interfaces on a plant of two simulated inverters (Pac = 1000 W + their
    /// seconds, E-Total = 5000 kWh + 300 Wh a second, Status Mpp, Plimit 5000 W).
    /// </summary>
    public class ModbusTests
    {
        /// <summary>
        /// Modbus/TCP (cRealModBus on NetworkSettings_ModbusPort), from a client in the WebBox's
        /// namespace: the gateway's device list (unit 1), the WebBox's registers (unit 2) and each
        /// inverter's by its unit id; writing Plimit of one inverter reaches that inverter.
        /// </summary>
        [Fact]
        public void TcpServesTheWebBoxAndEachInverterAndWritesTheParameter()
        {
            using (Plant plant = new Plant(2, "NetworkSettings_ModbusUsage", "true", "NetworkSettings_ModbusPort", "1502")) {
                plant.StartInverters("2001", "2002");
                DateTime started = DateTime.Now;
                Assert.True(plant.StartWebBox(), plant.Output);
                int[] list = null;
                for (int i = 0; i < 60 && (list == null || list.Length != 8 || list[7] == 0xFFFF); i++, Thread.Sleep(2000))
                    list = Read(plant, 1, 42109, 8);
                // Per device: SUSy id (0: RENMENO-NET does not report one), serial number (U32), unit id (3, 4 in the order of detection).
                Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { list[0], list[1], list[4], list[5] });
                int unit2001 = list[2] == 2001 ? list[3] : list[7], unit2002 = list[2] == 2001 ? list[7] : list[3];
                Assert.Equal(new[] { 2001, 2002, 3, 4 }, new[] { Math.Min(list[2], list[6]), Math.Max(list[2], list[6]), Math.Min(unit2001, unit2002), Math.Max(unit2001, unit2002) });

                // The list can be complete before the first poll of both inverters.
                int[] pac = null, power = null, pac2 = null;
                for (int i = 0; i < 30 && (pac == null || pac[1] == 0 || pac2[1] == 0 || power[1] == 0); i++, Thread.Sleep(2000)) {
                    pac = Read(plant, (byte)unit2001, 30775, 2); power = Read(plant, 2, 30775, 2); pac2 = Read(plant, (byte)unit2002, 30775, 2);
                }
                int[] time = Read(plant, 2, 30193, 2), energy = Read(plant, 2, 30517, 4);
                int seconds = (int)(DateTime.Now - started).TotalSeconds;
                Assert.InRange(pac[1], 1000, 1000 + seconds);
                Assert.InRange(power[1], pac[1] + pac2[1] - 20, pac[1] + pac2[1] + 20);
                Assert.InRange(time[0] * 65536L + time[1], (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - 60, (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
                Assert.Equal(new[] { 0, 0 }, Read(plant, (byte)unit2001, 30201, 2));
                int[] total = Read(plant, (byte)unit2001, 30513, 4);
                Assert.InRange(total[2] * 65536L + total[3], 5000000, 5000000 + 300 * seconds);
                Thread.Sleep(5000);
                Assert.True(Read(plant, (byte)unit2001, 30775, 2)[1] > pac[1]);
                int[] later = Read(plant, 2, 30517, 4);
                Assert.True(later[2] * 65536L + later[3] > energy[2] * 65536L + energy[3]);

                Assert.Equal(new[] { 16, 40101 >> 8, 40101 & 0xFF, 0, 2 }, Request(plant, (byte)unit2001, 16, 40101 >> 8, 40101 & 0xFF, 0, 2, 4, 0, 0, 4000 >> 8, 4000 & 0xFF));
                Assert.Equal(new[] { 0, 4000 }, Read(plant, (byte)unit2001, 40101, 2));
                Assert.Equal(new[] { 0, 5000 }, Read(plant, (byte)unit2002, 40101, 2));
            }
        }

        /// <summary>
        /// The UDP responder on port 502 (cModBus), from the plant's namespace: the 8-byte request
        /// (byte 7 = 0x64) gets the plant's power, the day's yield and the total yield (Wh) of the
        /// last minute's refresh; a request of another length or kind gets no answer.
        /// </summary>
        [Fact]
        public void UdpAnswersTheRequestWithPowerAndYield()
        {
            using (Plant plant = new Plant(2)) {
                plant.StartInverters("2001", "2002");
                DateTime started = DateTime.Now;
                Assert.True(plant.StartWebBox(), plant.Output);
                byte[] answer = null;
                for (int i = 0; i < 40 && (answer == null || Dword(answer, 12) == 0); i++, Thread.Sleep(5000))
                    answer = Udp(plant, 0, 1, 0, 0, 0, 6, 1, 0x64);
                int seconds = (int)(DateTime.Now - started).TotalSeconds;
                Assert.NotNull(answer);
                Assert.Equal(new byte[] { 0, 1, 0, 0, 0, 0x29, 1, 0x64 }, new ArraySegment<byte>(answer, 0, 8));
                Assert.InRange(Dword(answer, 8), 2000, 2 * (1000 + seconds));
                Assert.InRange(Dword(answer, 12), 1, 600 * seconds);
                Assert.InRange(Dword(answer, 16), 10000000, 10000000 + 600 * seconds);

                Assert.Null(Udp(plant, 0, 1, 0, 0, 0, 6, 1));
                Assert.Null(Udp(plant, 0, 1, 0, 0, 0, 6, 1, 0x63));
            }
        }

        /// <summary>
        /// Function code 3 on a Modbus/TCP connection of its own in the WebBox's namespace: the
        /// registers, or the exception response.
        /// </summary>
        static int[] Read(Plant plant, byte unit, int address, int count)
        {
            int[] answer = Request(plant, unit, 3, address >> 8, address & 0xFF, 0, count);
            if (answer == null || answer[0] != 3)
                return answer;
            int[] registers = new int[count];
            for (int i = 0; i < count; i++)
                registers[i] = answer[2 + 2 * i] << 8 | answer[3 + 2 * i];
            return registers;
        }

        /// <summary>
        /// One request (function code and data) in an MBAP frame to 127.0.0.1:1502 in the WebBox's
        /// namespace; the answer's function code and data, null when the connection fails.
        /// </summary>
        static int[] Request(Plant plant, byte unit, params int[] pdu)
        {
            int[] answer = null;
            plant.Network.Inside(plant.Network.WebBox, () => {
                try {
                    using (TcpClient client = new TcpClient()) {
                        client.Connect(IPAddress.Loopback, 1502);
                        NetworkStream stream = client.GetStream();
                        byte[] frame = new byte[7 + pdu.Length];
                        frame[0] = 0x12; frame[1] = 0x34; frame[5] = (byte)(pdu.Length + 1); frame[6] = unit;
                        for (int i = 0; i < pdu.Length; i++)
                            frame[7 + i] = (byte)pdu[i];
                        stream.Write(frame, 0, frame.Length);
                        byte[] header = Receive(stream, 7);
                        answer = Array.ConvertAll(Receive(stream, header[5] - 1), b => (int)b);
                    }
                }
                catch (Exception) {
                }
            });
            return answer;
        }

        static byte[] Receive(NetworkStream stream, int length)
        {
            byte[] data = new byte[length];
            for (int done = 0, n; done < length; done += n)
                if ((n = stream.Read(data, done, length - done)) == 0)
                    throw new EndOfStreamException();
            return data;
        }

        /// <summary>
        /// The request to the WebBox's UDP port 502 from port 502 in the plant's namespace (the
        /// answer goes to the sender's address at that port); the answer, null after 3 s without.
        /// </summary>
        static byte[] Udp(Plant plant, params byte[] request)
        {
            byte[] answer = null;
            plant.Network.Inside(plant.Network.Plant, () => {
                using (UdpClient client = new UdpClient(502)) {
                    client.Client.ReceiveTimeout = 3000;
                    client.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(NetworkPair.WebBoxAddress), 502));
                    try {
                        IPEndPoint from = null;
                        answer = client.Receive(ref from);
                    }
                    catch (SocketException) {
                    }
                }
            });
            return answer;
        }

        static long Dword(byte[] data, int index)
        {
            return (long)data[index] << 24 | (long)data[index + 1] << 16 | (long)data[index + 2] << 8 | data[index + 3];
        }
    }
}
