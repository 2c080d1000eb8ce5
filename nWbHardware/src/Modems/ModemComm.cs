using System;
using System.IO.Ports;
using System.Text;

namespace nWbHardware.Modems
{
    public enum SpecialChar : byte { lf = 0x0A, cr = 0x0D, ctrl_z = 0x1A }

    /// <summary>
    /// The AT command channel to the modem on COM1.
    /// </summary>
    public class ModemComm
    {
        public const string PortName = "COM1";
        const int DefaultTimeout = 2000;
        SerialPort port;

        public void PortInit(Comm.BaudRates baudRate)
        {
            port = new SerialPort(PortName, (int)baudRate, Parity.None, 8, StopBits.One);
            port.Encoding = Encoding.ASCII;
            port.Open();
        }

        public void PortClose()
        {
            if (port != null)
                port.Close();
            port = null;
        }

        public int Query(string cmd, out string response)
        {
            return Query(cmd, out response, DefaultTimeout);
        }

        /// <summary>
        /// Sends the command with a carriage return and collects the reply until one of the
        /// terminators (OK and ERROR when none are given) or the timeout. Returns NoError when a
        /// terminator other than ERROR ended the reply.
        /// </summary>
        public int Query(string cmd, out string response, int timeout, params string[] terminators)
        {
            if (terminators == null || terminators.Length == 0)
                terminators = new string[] { "OK", "ERROR" };
            StringBuilder reply = new StringBuilder();
            port.DiscardInBuffer();
            port.Write(cmd + (char)SpecialChar.cr);
            DateTime end = DateTime.Now.AddMilliseconds(timeout);
            while (DateTime.Now < end) {
                if (port.BytesToRead > 0)
                    reply.Append(port.ReadExisting());
                else
                    System.Threading.Thread.Sleep(20);
                response = reply.ToString();
                if (response.IndexOf("ERROR") >= 0)
                    return -1;
                foreach (string terminator in terminators)
                    if (response.IndexOf(terminator) >= 0)
                        return (int)FlashIt.CommonError.NoError;
            }
            response = reply.ToString();
            return -1;
        }

        /// <summary>
        /// Splits the first "+XXX: a,b,c" line of a reply into its fields.
        /// </summary>
        public string[] ParseResponse(string response)
        {
            foreach (string line in (response ?? "").Split('\r', '\n')) {
                int colon = line.IndexOf(':');
                if (line.StartsWith("+") && colon > 0)
                    return line.Substring(colon + 1).Trim().Split(',');
            }
            return new string[0];
        }
    }
}

namespace FlashIt
{
    public enum CommonError { NoError = 0 }
}
