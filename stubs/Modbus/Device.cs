// Stand-in for the Modbus library's slave base (Modbus.Device.ModbusSlave) with its Modbus/TCP
// transport: accepts masters on a TcpListener, reads each frame (MBAP header: transaction id,
// protocol id 0, length, unit id; then the protocol data unit), hands the request to ApplyRequest
// of the derived slave and sends its answer back under the same transaction id and unit id.
// A request it cannot read, or one the slave fails on, gets the exception response.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Modbus.Message;

namespace Modbus.Device
{
    public abstract class ModbusSlave : IDisposable
    {
        private TcpListener listener;
        private readonly List<TcpClient> masters = new List<TcpClient>();
        private readonly object requestLock = new object();

        /// <summary>Starts serving.</summary>
        public abstract void Listen();

        /// <summary>The response to a request; null when the slave has none.</summary>
        protected abstract IModbusMessage ApplyRequest(IModbusMessage request);

        /// <summary>Starts the listener and serves every master that connects, each on a thread of its own.</summary>
        protected void ListenTcp(TcpListener tcpListener)
        {
            listener = tcpListener;
            listener.Start();
            Thread accept = new Thread(AcceptMasters);
            accept.IsBackground = true;
            accept.Name = "ModbusTcpSlave";
            accept.Start();
        }

        /// <summary>The answer (protocol data unit) to the request of one frame.</summary>
        protected byte[] Answer(byte unitId, byte[] pdu)
        {
            byte exceptionCode;
            try
            {
                IModbusMessage request = ModbusMessageFactory.CreateRequest(unitId, pdu);
                IModbusMessage response;
                lock (requestLock)
                    response = ApplyRequest(request);
                if (response != null)
                    return response.ProtocolDataUnit;
                exceptionCode = 4;
            }
            catch (NotSupportedException) { exceptionCode = 1; }
            catch (ArgumentOutOfRangeException) { exceptionCode = 2; }
            catch (FormatException) { exceptionCode = 3; }
            catch (Exception) { exceptionCode = 4; }
            return new SlaveExceptionResponse(unitId, pdu[0], exceptionCode).ProtocolDataUnit;
        }

        private void AcceptMasters()
        {
            while (true)
            {
                TcpClient master;
                try
                {
                    master = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;     // listener stopped
                }
                lock (masters)
                    masters.Add(master);
                Thread serve = new Thread(() => Serve(master));
                serve.IsBackground = true;
                serve.Start();
            }
        }

        private void Serve(TcpClient master)
        {
            try
            {
                NetworkStream stream = master.GetStream();
                byte[] header = new byte[7];
                while (Read(stream, header))
                {
                    int length = (header[4] << 8) | header[5];
                    if (header[2] != 0 || header[3] != 0 || length < 2 || length > 254)
                        break;      // not Modbus/TCP: drop the connection
                    byte[] pdu = new byte[length - 1];
                    if (!Read(stream, pdu))
                        break;
                    byte[] answer = Answer(header[6], pdu);
                    byte[] frame = new byte[7 + answer.Length];
                    Array.Copy(header, frame, 4);
                    frame[4] = (byte)((answer.Length + 1) >> 8);
                    frame[5] = (byte)(answer.Length + 1);
                    frame[6] = header[6];
                    answer.CopyTo(frame, 7);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                // connection closed by either side
            }
            finally
            {
                lock (masters)
                    masters.Remove(master);
                master.Close();
            }
        }

        private static bool Read(NetworkStream stream, byte[] buffer)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int n = stream.Read(buffer, done, buffer.Length - done);
                if (n <= 0)
                    return false;
                done += n;
            }
            return true;
        }

        /// <summary>Stops listening and closes the connections of all masters.</summary>
        public virtual void Dispose()
        {
            if (listener != null)
                listener.Stop();
            lock (masters)
            {
                foreach (TcpClient master in masters)
                    master.Close();
                masters.Clear();
            }
        }
    }
}
