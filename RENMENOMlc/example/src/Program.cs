/*
 * Starts a local plant server in a fixed order: connect to the ODB2 server and open a session,
 * read the device list, then start the web component, the matrix interface and the discovery
 * responder. All three share one AccessHandler, which reads through that session. The first device
 * of the list supplies the serial number and SusyId for the matrix and the discovery answer, and
 * the logger's nameplate parameter supplies the name. Main then sleeps forever, so the process
 * keeps serving until it is stopped.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Data.Odb.Types;
using RENMENO.Diagnostics;
using RENMENO.Mlc.Interfaces.Matrix;
using RENMENO.Mlc.Web;
using RENMENO.Net.RemoteOdb2;
using RENMENO.Web.Server;
using Session = RENMENO.Net.RemoteOdb2.Session;

namespace RENMENO.Mlc.Example
{
    /// <summary>
    /// Serves the plant of an ODB2 server on 127.0.0.1: the web UI of MlcExample/www next to the
    /// program and JSON-RPC on /rpc, the matrix responder on UDP 34266 and the answer to the
    /// discovery datagram. Arguments: web port (8080), ODB2 server port (30101), discovery port
    /// (34267).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Arguments are positional and parsed with int.Parse, so a non-numeric one ends the
            // program with a FormatException; to set the discovery port, all three must be given.
            int webPort = args.Length > 0 ? int.Parse(args[0]) : 8080;
            int odbPort = args.Length > 1 ? int.Parse(args[1]) : ODB2._Odb2Port;
            int detectionPort = args.Length > 2 ? int.Parse(args[2]) : 34267;
            Logging.AddTextWriter(Console.Out);
            Logging.ProductCode = "MLC";

            // The session must be open before anything else, since GetDeviceList and every
            // AccessHandler call use Session.SessionID; OpenSession runs only if Connect
            // succeeded.
            if (!ODB2.Connect("127.0.0.1", odbPort) || Session.OpenSession() != 0)
            {
                Console.WriteLine("No ODB2 server on port " + odbPort);
                Environment.Exit(1);
            }
            ushort[] susyIds;
            uint[] serialNumbers;
            ODB2.Instance.GetDeviceList(Session.SessionID, out susyIds, out serialNumbers);
            var accessHandler = new AccessHandler();

            var webComponent = new WebComponent(webPort, 0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MlcExample", "www"), accessHandler);
            // Nothing in the library turns the web UI on.
            webComponent.SiteManager.Enabled = true;
            webComponent.Start();

            // The first device of the list is the logger itself.
            MatrixController.RunModBusInterface(Consumer.Public, accessHandler, susyIds[0], serialNumbers[0]);

            var systemInformation = new SystemInformation
                {
                    Ipv4Address = "127.0.0.1",
                    Ipv6Address = "::1",
                    Name = accessHandler.GetParameter(new OdbAddress(0x5800, LriDef.NameplateLocation6800))[0].ValueString,
                    SerialNumber = serialNumbers[0].ToString(),
                    SusyId = susyIds[0].ToString()
                };
            new DetectionService(detectionPort, systemInformation).Listen();

            Console.WriteLine("Web UI on port {0}, matrix on UDP {1}, discovery on UDP {2}", webPort, (int)UdpPort.Public, detectionPort);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    [XmlRoot("SystemInfo")]
    public class SystemInformation : IDetectionSystemInformation
    {
        [XmlElement("IPv4Address")]
        public string Ipv4Address { get; set; }

        [XmlElement("IPv6Address")]
        public string Ipv6Address { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("SerialNumber")]
        public string SerialNumber { get; set; }

        [XmlElement("SUSyId")]
        public string SusyId { get; set; }

        public string ToXml()
        {
            var text = new StringWriter();
            // The writer is disposed before the StringWriter is read, so its output is flushed;
            // with the declaration omitted, the text starts directly with the SystemInfo element.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                new XmlSerializer(typeof(SystemInformation)).Serialize(writer, this);
            return text.ToString();
        }
    }
}
