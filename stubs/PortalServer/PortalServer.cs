// Stands in for the portal's web services that the WebBox (nPortalExchange.cPortalExchange) and
// the update program WbSUSy call: the WebBox base service (registration, time, update lists and
// downloads, device types), the data and alarm managers and the device locator. SOAP 1.1 over
// HTTP on one port; every service answers on any path. The contracts are the WebBox's own client
// classes (nWbRas.dll and the two files linked into this build), read by reflection, so requests
// and answers are (de)serialised as the clients expect.
//
// Usage: PortalServer.exe <folder> [port] [address]   (defaults 8080, 127.0.0.1)
// The folder holds the state:
//   plants/<plant id>.txt           registrations (serial number, MAC, user, plant name, ...)
//   upload/<serial>/<file>          files uploaded to the data manager
//   mail/<time>.txt                 e-mails handed to the alarm manager
//   devicetypes/<type>.xml          device types registered
//   devicelocator/<serial>.txt      device-locator registrations (removed on deregistration)
//   updates/<IDENTIFIER>_<version>.upd   binaries offered, e.g. PACKET_1.52.0.F.upd, PROFILE_1.06.0.F.upd,
//                                   LANGUAGE-DE_1.01.0.F.upd (version as the WebBox writes it)
//   downloaded.txt                  downloads confirmed (UpdateDownloaded)
//   calls.txt                       every operation called, one line each
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Serialization;
using nPortalExchange;
using nWebBox.MelroBex.RegisterI2;
using nWebBox.MelroBex.SunnyDNS;

namespace PortalServer
{
	class PortalServer
	{
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		// Return codes of the portal (nPortalExchange.WebBoxReturnCodes): 0 is OK.
		const int ParameterError = 8, CrcError = 10;
		static string dir;
		static readonly Dictionary<string, MethodInfo> operations = new Dictionary<string, MethodInfo>();

		static void Main(string[] args)
		{
			if (args.Length < 1) {
				Console.WriteLine("usage: PortalServer.exe <folder> [port] [address]");
				return;
			}
			dir = Path.GetFullPath(args[0]);
			int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
			IPAddress address = args.Length > 2 ? IPAddress.Parse(args[2]) : IPAddress.Loopback;
			foreach (Type service in new Type[] { typeof(MelroBexWebBoxBaseService), typeof(DataManagerWebService), typeof(AlarmManagerWebService), typeof(DeviceLocatorWebService) })
				foreach (MethodInfo m in service.GetMethods()) {
					SoapDocumentMethodAttribute soap = Soap(m);
					if (soap != null)
						operations[soap.RequestNamespace + " " + (string.IsNullOrEmpty(soap.RequestElementName) ? MessageName(m) : soap.RequestElementName)] = m;
				}
			TcpListener listener = new TcpListener(address, port);
			listener.Start();
			Console.WriteLine("Portal stand-in on http://{0}:{1}/, folder {2}", address, port, dir);
			while (true)
				ThreadPool.QueueUserWorkItem(Serve, listener.AcceptTcpClient());
		}

		static SoapDocumentMethodAttribute Soap(MethodInfo m)
		{
			return (SoapDocumentMethodAttribute)Attribute.GetCustomAttribute(m, typeof(SoapDocumentMethodAttribute));
		}

		static string MessageName(MethodInfo m)
		{
			WebMethodAttribute web = (WebMethodAttribute)Attribute.GetCustomAttribute(m, typeof(WebMethodAttribute));
			return web != null && !string.IsNullOrEmpty(web.MessageName) ? web.MessageName : m.Name;
		}

		/// <summary>
		/// One HTTP request per connection: request line, headers, body of Content-Length bytes.
		/// </summary>
		static void Serve(object state)
		{
			try {
				using (TcpClient client = (TcpClient)state)
				using (NetworkStream net = client.GetStream()) {
					int length = 0;
					string line = ReadLine(net);
					while ((line = ReadLine(net)).Length > 0) {
						if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
							length = int.Parse(line.Substring(15).Trim());
						if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase))
							Send(net, "HTTP/1.1 100 Continue\r\n\r\n");
					}
					byte[] body = new byte[length];
					for (int read = 0; read < length; )
						read += net.Read(body, read, length - read);
					string status = "200 OK";
					byte[] answer;
					try {
						answer = Answer(body, ((IPEndPoint)client.Client.RemoteEndPoint).Address);
					}
					catch (Exception ex) {
						if (ex is TargetInvocationException)
							ex = ex.InnerException;
						Console.WriteLine("fault: {0}", ex.Message);
						status = "500 Internal Server Error";
						answer = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs
							+ "\"><soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message)
							+ "</faultstring></soap:Fault></soap:Body></soap:Envelope>");
					}
					Send(net, "HTTP/1.1 " + status + "\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
					net.Write(answer, 0, answer.Length);
				}
			}
			catch (Exception ex) {
				Console.WriteLine("connection: {0}", ex.Message);
			}
		}

		static string ReadLine(Stream s)
		{
			StringBuilder line = new StringBuilder();
			for (int b = s.ReadByte(); b >= 0 && b != '\n'; b = s.ReadByte())
				if (b != '\r')
					line.Append((char)b);
			return line.ToString();
		}

		static void Send(Stream s, string text)
		{
			byte[] b = Encoding.ASCII.GetBytes(text);
			s.Write(b, 0, b.Length);
		}

		/// <summary>
		/// Reads the call in the SOAP body with the mapping of the client method it names, runs it
		/// and writes its result the way the client method reads it.
		/// </summary>
		static byte[] Answer(byte[] request, IPAddress caller)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(new MemoryStream(request));
			XmlElement call = null;
			foreach (XmlNode body in doc.DocumentElement.ChildNodes)
				if (body.LocalName == "Body")
					foreach (XmlNode node in body.ChildNodes)
						if (call == null && node is XmlElement)
							call = (XmlElement)node;
			MethodInfo m;
			if (call == null || !operations.TryGetValue(call.NamespaceURI + " " + call.LocalName, out m))
				throw new NotSupportedException("unknown operation " + (call == null ? "" : call.LocalName));

			ParameterInfo[] parameters = m.GetParameters();
			XmlReflectionMember[] input = new XmlReflectionMember[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
				input[i] = new XmlReflectionMember { MemberName = parameters[i].Name, MemberType = parameters[i].ParameterType, XmlAttributes = new XmlAttributes(parameters[i]) };
			XmlReflectionImporter importer = new XmlReflectionImporter();
			XmlSerializer reader = XmlSerializer.FromMappings(new XmlMapping[] { importer.ImportMembersMapping(call.LocalName, call.NamespaceURI, input, true) })[0];
			object[] values = (object[])reader.Deserialize(new XmlNodeReader(call));

			object result;
			lock (operations) {
				string name = m.DeclaringType.Name + "." + MessageName(m);
				File.AppendAllText(Path.Combine(Directory.CreateDirectory(dir).FullName, "calls.txt"), DateTime.Now.ToString("s") + " " + name + Environment.NewLine);
				result = Handle(name, values, caller);
			}

			SoapDocumentMethodAttribute soap = Soap(m);
			XmlReflectionMember output = new XmlReflectionMember { MemberName = MessageName(m) + "Result", MemberType = m.ReturnType, XmlAttributes = new XmlAttributes(m.ReturnTypeCustomAttributes) };
			XmlSerializer writer = XmlSerializer.FromMappings(new XmlMapping[] { importer.ImportMembersMapping(
				string.IsNullOrEmpty(soap.ResponseElementName) ? MessageName(m) + "Response" : soap.ResponseElementName, soap.ResponseNamespace, new XmlReflectionMember[] { output }, true) })[0];
			MemoryStream answer = new MemoryStream();
			XmlTextWriter xml = new XmlTextWriter(answer, new UTF8Encoding(false));
			xml.WriteStartDocument();
			xml.WriteStartElement("soap", "Envelope", SoapNs);
			xml.WriteStartElement("soap", "Body", SoapNs);
			writer.Serialize(xml, new object[] { result });
			xml.WriteEndElement();
			xml.WriteEndElement();
			xml.Flush();
			return answer.ToArray();
		}

		static object Handle(string operation, object[] v, IPAddress caller)
		{
			switch (operation) {
				// (deviceClass, version, mac, serial, user, plant, plant name, language, key...)
				case "MelroBexWebBoxBaseService.RegisterWebBox1":
					Write("plants/" + Safe((string)v[5]) + ".txt", Lines("serial", v[3], "mac", Mac(v[2]), "user", v[4], "name", v[6],
						"deviceClass", v[0], "version", v[1], "language", v[7]));
					return new WebBoxServiceResult { ReturnCode = 0, IP = caller.GetAddressBytes(), Description = "registered" };
				case "MelroBexWebBoxBaseService.GetUtcNow":
					return DateTime.UtcNow.ToString("s");
				// (plant, user, mac, serial, SUSy id or device class, installed binaries)
				case "MelroBexWebBoxBaseService.RequestUpdateListBySusy":
				case "MelroBexWebBoxBaseService.RequestUpdateListBySerial":
					return new UpdateListResultI2 { ReturnCode = 0, BinaryI2VersionList = Offered((BinaryI2[])v[5] ?? new BinaryI2[0]) };
				// (plant, user, mac, serial, SUSy id or device class, identifier, version, from, count)
				case "MelroBexWebBoxBaseService.GetUpdateBySusy":
				case "MelroBexWebBoxBaseService.GetUpdateBySerial":
					return Block((string)v[5], (BinaryVersion)v[6], (int)v[7], (int)v[8]);
				// (plant, user, mac, serial, SUSy id or device class, identifier, version)
				case "MelroBexWebBoxBaseService.UpdateDownloaded":
				case "MelroBexWebBoxBaseService.UpdateDownloaded1":
					BinaryVersion bv = (BinaryVersion)v[6];
					File.AppendAllText(Path.Combine(dir, "downloaded.txt"), string.Format("{0} {1} {2}.{3:00}.{4}.{5}{6}", v[3], v[5],
						bv.MajorVersion, bv.MinorVersion, bv.BuildNumber, bv.Revision, Environment.NewLine));
					return new UpdateDownloadResult { ReturnCode = 0 };
				// (device type, version, mac, user, data, crc, key...)
				case "MelroBexWebBoxBaseService.RegisterDeviceType":
					byte[] data = (byte[])v[4] ?? new byte[0];
					if (Crc(data) != (ushort)v[5])
						return new WebBoxServiceResult { ReturnCode = CrcError, Description = "CRC error" };
					Write("devicetypes/" + Safe((string)v[0]) + ".xml", data);
					return new WebBoxServiceResult { ReturnCode = 0, IP = caller.GetAddressBytes() };
				// (serial, mac, user, plant, file name, data)
				case "DataManagerWebService.ReceiveData":
					Write("upload/" + Safe((string)v[0]) + "/" + Safe((string)v[4]), (byte[])v[5] ?? new byte[0]);
					return new WebBoxServiceResult { ReturnCode = 0, IP = caller.GetAddressBytes() };
				// (serial, mac, user, plant, e-mail address, subject, body)
				case "AlarmManagerWebService.ReceiveData":
					if (string.IsNullOrEmpty((string)v[4]))
						return new WebBoxServiceResult { ReturnCode = ParameterError, Description = "no e-mail address" };
					Write("mail/" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt", Lines("From", v[0], "To", v[4], "Subject", v[5]) + Environment.NewLine + v[6]);
					return new WebBoxServiceResult { ReturnCode = 0, IP = caller.GetAddressBytes() };
				// (serial, port, information, password, key)
				case "DeviceLocatorWebService.Register":
					string located = Path.Combine(dir, "devicelocator/" + Safe((string)v[0]) + ".txt");
					if (File.Exists(located) && Value(located, "password") != (string)v[3])
						return new DeviceLocatorResult { returnCode = DeviceLocatorReturnCode.PasswordIncorrect };
					Write("devicelocator/" + Safe((string)v[0]) + ".txt", Lines("port", v[1], "information", v[2], "password", v[3], "address", caller));
					return new DeviceLocatorResult { returnCode = DeviceLocatorReturnCode.SuccessfullyRegistered };
				// (serial, password, key)
				case "DeviceLocatorWebService.DeRegister":
					string registered = Path.Combine(dir, "devicelocator/" + Safe((string)v[0]) + ".txt");
					if (!File.Exists(registered))
						return new DeviceLocatorResult { returnCode = DeviceLocatorReturnCode.DeviceNotRegistered };
					if (Value(registered, "password") != (string)v[1])
						return new DeviceLocatorResult { returnCode = DeviceLocatorReturnCode.PasswordIncorrect };
					File.Delete(registered);
					return new DeviceLocatorResult { returnCode = DeviceLocatorReturnCode.SuccessfullyDeRegistered };
			}
			throw new NotSupportedException(operation + " is not served by the stand-in");
		}

		/// <summary>
		/// The binaries of updates/ the device does not have: a newer version of one it names, or
		/// one of a kind it names that it does not have at all (LANGUAGE-DE when it has LANGUAGE-EN).
		/// </summary>
		static BinaryI2[] Offered(BinaryI2[] installed)
		{
			List<BinaryI2> offered = new List<BinaryI2>();
			foreach (BinaryI2 b in Binaries()) {
				bool kind = false, newer = false, named = false;
				foreach (BinaryI2 have in installed) {
					kind |= Kind(have.Identifier) == Kind(b.Identifier);
					if (have.Identifier == b.Identifier) {
						named = true;
						newer |= Key(b.BinaryVersion).CompareTo(Key(have.BinaryVersion ?? Version(have.Version))) > 0;
					}
				}
				if (named ? newer : kind) {
					b.Device = installed[0].Device;
					offered.Add(b);
				}
			}
			return offered.ToArray();
		}

		static UpdateResultI2 Block(string identifier, BinaryVersion version, int from, int count)
		{
			foreach (BinaryI2 b in Binaries())
				if (b.Identifier == identifier && Key(b.BinaryVersion) == Key(version)) {
					byte[] file = File.ReadAllBytes(Path.Combine(dir, "updates", b.Path));
					count = Math.Max(0, Math.Min(count, file.Length - from));
					byte[] block = new byte[count];
					Array.Copy(file, from, block, 0, count);
					return new UpdateResultI2 { ReturnCode = 0, Update = block, FromAdress = from, ByteCount = count, BinaryI2 = b };
				}
			return new UpdateResultI2 { ReturnCode = ParameterError, Description = "no binary " + identifier };
		}

		static List<BinaryI2> Binaries()
		{
			List<BinaryI2> list = new List<BinaryI2>();
			string updates = Path.Combine(dir, "updates");
			if (Directory.Exists(updates))
				foreach (string file in Directory.GetFiles(updates, "*.upd")) {
					string name = Path.GetFileNameWithoutExtension(file);
					int cut = name.LastIndexOf('_');
					if (cut > 0)
						list.Add(new BinaryI2 { Identifier = name.Substring(0, cut), Version = name.Substring(cut + 1), BinaryVersion = Version(name.Substring(cut + 1)),
							Length = (int)new FileInfo(file).Length, Path = Path.GetFileName(file) });
				}
			return list;
		}

		static string Kind(string identifier)
		{
			return identifier.Split('-')[0];
		}

		/// <summary>
		/// "1.52.0.F" (revision as letter or number, as RENMENOVersion writes and reads it).
		/// </summary>
		static BinaryVersion Version(string text)
		{
			string[] p = (text ?? "").Split('.');
			BinaryVersion v = new BinaryVersion();
			int.TryParse(p[0], out v.MajorVersion);
			if (p.Length > 1) int.TryParse(p[1], out v.MinorVersion);
			if (p.Length > 2) int.TryParse(p[2], out v.BuildNumber);
			byte n;
			char letter = p.Length > 3 && p[3].Length > 0 ? (byte.TryParse(p[3], out n) ? (char)n : char.ToUpper(p[3][0])) : ' ';
			v.Revision = letter == 'A' ? BINARYREVISION.ALPHA : letter == 'B' ? BINARYREVISION.BETA : letter == 'F' ? BINARYREVISION.RELEASE
				: letter == 'S' ? BINARYREVISION.SPECIAL : letter == 'T' || letter == 'X' ? BINARYREVISION.EXPERIMENTAL : BINARYREVISION.NOREV;
			return v;
		}

		static long Key(BinaryVersion v)
		{
			return (((long)v.MajorVersion * 1000 + v.MinorVersion) * 1000 + v.BuildNumber) * 10 + (int)v.Revision;
		}

		/// <summary>
		/// CRC-16 (polynomial 0x8408, start 0xFFFF) as the WebBox computes it over the device type.
		/// </summary>
		static ushort Crc(byte[] data)
		{
			ushort crc = 0xFFFF;
			foreach (byte d in data) {
				crc ^= d;
				for (int i = 0; i < 8; i++)
					crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
			}
			return crc;
		}

		static string Lines(params object[] pairs)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < pairs.Length; i += 2)
				text.AppendFormat("{0}={1}{2}", pairs[i], pairs[i + 1], Environment.NewLine);
			return text.ToString();
		}

		static string Value(string file, string name)
		{
			foreach (string line in File.ReadAllLines(file))
				if (line.StartsWith(name + "="))
					return line.Substring(name.Length + 1);
			return null;
		}

		static string Mac(object mac)
		{
			return mac == null ? "" : BitConverter.ToString((byte[])mac);
		}

		static string Safe(string name)
		{
			return string.Join("_", (name ?? "").Split(Path.GetInvalidFileNameChars()));
		}

		static void Write(string name, string text)
		{
			Write(name, Encoding.UTF8.GetBytes(text));
		}

		static void Write(string name, byte[] data)
		{
			string path = Path.Combine(dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
		}
	}
}
