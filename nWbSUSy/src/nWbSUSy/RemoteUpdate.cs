/*
 * Checks an update's XML requirement file against the installed software and hardware versions,
 * downloads update packets from a web service, and sets up the UDP protocol slave that receives
 * updates from lower layers. Downloading runs in a fixed order: a public DownloadUpdate overload
 * asks for the update list and sets fileName, then the private overload sets fileVersion and
 * downloadFile and loops over chunks, and DownloadPacket reads all three fields to fetch and
 * append each chunk. SUSyUpdate builds its stack in the constructor and then blocks a caller in
 * StartListening until StopListening sets a static event. The second namespace holds the
 * XML-serialized result types the web service returns.
 */
using System;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;
using nWbHardware.Configuration;
using nWbRas;
using nWbLogging;
using nHardware;
using nWbProtocolStack;
using nWebBox.MelroBex.RegisterI2;
using OpenNETCF;
using OpenNETCF.Diagnostics;
using nSSP;
using nSUSy2;


namespace nWbSUSy
{
	#region Classes
	public class UpdateDependency
	{
		#region Constructors
		/// <summary>
		/// Always private because this class provides only static methods.
		/// </summary>
		private UpdateDependency()	{}
		#endregion
		#region Static Methods
		/// <summary>
		/// Returns 1 at the first unmet requirement and 0 when the file is missing or every
		/// requirement holds. Example: a RequiredHWMin value newer than hwRevision logs a warning
		/// and returns 1 without reading the rest of the file.
		/// </summary>
		public static int Check(string requireFile, string installedVersion, string hwRevision)
		{
			if (File.Exists(requireFile))
			{
				StreamReader sr = new StreamReader(requireFile);
				XmlTextReader xry = new XmlTextReader(sr);
				HwVersion hwVersion = new HwVersion(hwRevision);
				string element = string.Empty;
				string value = string.Empty;
				while (xry.Read())
				{
					// Depth 1 nodes are the root's child elements, and their name is remembered.
					// Depth 2 nodes are their text content, which is checked against that
					// remembered name. Nodes at any other depth are ignored.
					switch (xry.Depth)
					{
						case 1:
							element = xry.Name; break;
						case 2:
							value = xry.Value;
							switch (element)
							{
								case "RequiredSW" :
									RENMENOVersion require = new RENMENOVersion(value);
									RENMENOVersion installed = new RENMENOVersion(installedVersion);
									// The version types supply their own comparison operators.
									// Only an installed version older than the required one fails
									// the check.
									if (require > installed)
									{
										cEventLog.Installer.Warning("WebBox", "SysUpd", "Update", (evt)0, require.ToString());
										return 1;
									}
									break;
								case "RequiredHWMin":
									HwVersion requireMinVersion = new HwVersion(value);
									if (requireMinVersion > hwVersion)
									{
										cEventLog.Installer.Warning("WebBox", "SysUpd", "Update", evt.SYSTEM_Update_missing_requirement);
										return 1;
									}
									break;
								case "RequiredHWMax":
									HwVersion requireMaxVersion = new HwVersion(value);
									// This is an upper bound. Hardware newer than RequiredHWMax is
									// rejected.
									if (requireMaxVersion < hwVersion)
									{
										cEventLog.Installer.Warning("WebBox", "SysUpd", "Update", evt.SYSTEM_Update_missing_requirement);
										return 1;
									}
									break;
							}
							break;
					}
				}
			}
			return 0;
		}
		#endregion
	}
	public class WebserviceUpdate
	{
		#region Constants
		private const int SUSyHeaderSize = 36;
		/// <summary>
		/// Applied to the portal client in the constructor, so it covers every request made through
		/// this instance.
		/// </summary>
		private const int WebServiceTimeout = 120000;
		#endregion
		#region Delegates
		/// <summary>
		/// packetNo counts from 1, paketSize is the byte count of that chunk, duration is the
		/// elapsed Environment.TickCount difference, and offset is the chunk's position in the
		/// file.
		/// </summary>
		public delegate void ReceivedPacket(object sender, int totalPackets, int packetNo, int paketSize, int duration, int offset);
		#endregion
		#region Attributes
		private ReceivedPacket receivePacket;
		private MelroBexWebBoxBaseService portal;
		private string deviceClass;
		private string hwVersion;
		private string fileName;
		private string fileVersion;
		private string installedPacket;
		private string downloadFile;
		private string downloadPath;
		private Byte[] macAddress;
		#endregion
		#region Events
		/// <summary>
		/// This Event will be called after each packet received.
		/// </summary>
		public event ReceivedPacket ReceivePacketEvent
		{
			#region add
			// Synchronized add and remove accessors lock on the instance, so subscribing from
			// several threads does not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				receivePacket += value;
			}
			#endregion
			#region remove
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				receivePacket -= value;
			}
			#endregion
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Only stores the arguments and creates the portal client. No request is sent until a
		/// DownloadUpdate overload runs.
		/// </summary>
		public WebserviceUpdate(string downloadPath, string deviceClass, byte[] macAddress, string hwVersion, string installedPacket)
		{
			this.deviceClass = deviceClass;
			this.hwVersion = hwVersion;
			this.macAddress = macAddress;
			this.installedPacket = installedPacket;
			this.downloadPath = downloadPath;
			this.portal = new MelroBexWebBoxBaseService();
			this.portal.Timeout = WebServiceTimeout;
		}
		#endregion
		#region Properties
		public string Url
		{
			get
			{
				return this.portal.Url;
			}
			set
			{
				// A null assignment is ignored, so the previous Url stays in place.
				if (value != null)
				{
					this.portal.Url = value;
				}
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Downloads the latest available packet for the current WebBox.
		/// </summary>
		/// <returns>Returns 0 if it succeds or -1 otherwise.</returns>
		public int DownloadUpdate()
		{
			UpdateListResult versions = new UpdateListResult();
			Binary[] binarySend = new Binary[1] {new Binary()};
			binarySend[0].Identifier = "Packet";
			binarySend[0].Version = installedPacket;
			// Starting ReturnCode at -1 makes the loop run at least once. The loop makes up to
			// five attempts, swallows exceptions, and stops at the first ReturnCode of 0.
			versions.ReturnCode = -1;
			int i = 0;
			while (i < 5 && versions.ReturnCode != 0)
			{
				try
				{
					versions = portal.RequestUpdateList(macAddress, deviceClass, hwVersion, binarySend);
				}
				catch{}
				i++;
			}
			if (versions.ReturnCode == 0)
			{
				if (versions.BinaryVersionList.Length == 0)
				{
					cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.All, "SYSUPD", "WebBox", "Update", (evt)0, "No new updates available!");
					return 0;
				}
				// Only the first listed binary is used. fileName must be set here because
				// DownloadPacket sends it with every chunk request.
				fileName = versions.BinaryVersionList[0].Identifier;
				return this.DownloadUpdate(versions.BinaryVersionList[0].Version, versions.BinaryVersionList[0].Length);
			}
			return -1;
		}
		/// <summary>
		/// Downloads the specified packet.
		/// </summary>
		/// <param name="version">The version</param>
		/// <returns>Returns 0 if it succeds or -1 otherwise.</returns>
		public int DownloadUpdate(string version)
		{
			Binary[] binarySend = new Binary[1] {new Binary()};
			binarySend[0].Identifier = "Packet";
			binarySend[0].Version = installedPacket;

			// Unlike the parameterless overload, this makes a single attempt, lets portal
			// exceptions propagate, and returns -1 when no listed binary has exactly the requested
			// version string.
			UpdateListResult versions = portal.RequestUpdateList(macAddress, deviceClass, hwVersion, binarySend);
			foreach (Binary bin in versions.BinaryVersionList)
			{
				if (bin.Version == version)
				{
					fileName = bin.Identifier;
					return this.DownloadUpdate(bin.Version, bin.Length);
				}
			}
			return -1;
		}
		/// <summary>
		/// Initiates the update process.
		/// </summary>
		/// <param name="version">Version of the packet.</param>
		/// <param name="size">Size in bytes.</param>
		/// <returns>Returns 0 if the download is ready to install.</returns>
		private int DownloadUpdate(string version, int size)
		{
			// Each chunk is one flash block. For example, with a size of 10000 and a block size of
			// 4096, chunks of 4096, 4096 and 1808 bytes are fetched at offsets 0, 4096 and 8192,
			// and packets is 10000/4096+1 = 3.
			int flashsize = cHardware.GetFlash().BlockSize;
			int pktCnt = 0;
			int pktOffset = 0;
			int toRead = 0;
			int toStore = size;
			this.fileVersion = version;
			string updateName = String.Format("{0}_{1}_{2}.upd", this.deviceClass, this.hwVersion, this.fileVersion);
			// The name is built partly from server-supplied version text. Any directory component
			// in it makes the download stop here with -1.
			if (Path.GetFileName(updateName) != updateName)
			{
				cEventLog.Exception("SYSUPD", "Invalid update file name {0}.", updateName);
				return -1;
			}
			this.downloadFile = String.Format("{0}/{1}", this.downloadPath, updateName);

			// DownloadPacket opens the file in append mode, so a leftover file of the same name
			// would otherwise be extended instead of replaced.
			if (File.Exists(this.downloadFile))
			{
				File.Delete(this.downloadFile);
			}
			int packets = (toStore / flashsize) + 1;
			try
			{
				while (toStore > 0)
				{
					pktOffset = pktCnt * flashsize;
					toRead = toStore >= flashsize ? flashsize : toStore;
					int pktTicks = Environment.TickCount;
					// DownloadPacket either returns 0 or throws, so each pass either advances to
					// the next chunk or leaves through the catch block.
					if (this.DownloadPacket(pktOffset, toRead) == 0)
					{
						// The full block size is subtracted even for a shorter last chunk. For
						// example, 1808 - 4096 goes negative, which ends the loop.
						toStore -= flashsize;
						
						if (this.receivePacket != null)
						{
							// Exceptions thrown by subscribers are discarded, so a faulty progress
							// handler cannot abort the download.
							try
							{
								this.receivePacket(this, packets, pktCnt + 1, toRead, Environment.TickCount - pktTicks, pktOffset);
							}
							catch {}
						}
						pktCnt++;
					}
				}
			}
			catch (Exception e)
			{
				// pktCnt + 1 is the 1-based number of the chunk that failed. The partial file is
				// deleted before the exception is passed on, so no incomplete update is left for
				// installation.
				cEventLog.Installer.Warning(evt.PORTAL_Download_failed_1, pktCnt + 1);

				if (File.Exists(this.downloadFile))
				{
					File.Delete(this.downloadFile);
				}
				throw e;
			}
			return 0;
		}
		/// <summary>
		/// Downloads a packet with the specified offset and size.
		/// </summary>
		/// <param name="offset">Offset in the update file.</param>
		/// <param name="size">Size in byte.</param>
		/// <returns>Returns 0 if the download succeeds or -1 otherwise.</returns>
		private int DownloadPacket(int offset, int size)
		{
			FileStream dlFile = null;
			for (int i = 0; i < 3; i++) //three tries
			{
				try
				{
					// Each attempt requests the same offset and size using the fileName and
					// fileVersion set earlier, and on success appends result.ByteCount bytes, not
					// the requested size. The file is reopened and closed for every chunk.
					UpdateResult result = this.portal.GetUpdate(this.macAddress, this.deviceClass,this.hwVersion, this.fileName, this.fileVersion, offset, size);
					if (result.ReturnCode == 0)
					{
						try
						{
							dlFile = new FileStream(this.downloadFile, FileMode.Append);
							dlFile.Write(result.Update, 0, result.ByteCount);
						}
						finally
						{
							if (dlFile != null)
							{
								dlFile.Close();
							}
						}
						return 0;
					}
					cEventLog.Exception("SYSUPD", "Download failed at offset {0}. Returncode {1}.", offset, result.ReturnCode);
				}
				catch (Exception e)
				{
					cEventLog.Exception("SYSUPD", "Download failed at offset {0}: {1}.", offset, e.Message);
				}
			}
			// This is reached only after all three attempts either returned a nonzero ReturnCode
			// or threw an exception.
			throw new ApplicationException(String.Format("Download failed offset {0}", offset));
		}
		#endregion
	}
	/// <summary>
	/// Handles the communication and updating mechanismen for the lower layers over the
	/// susy protocol (RENMENO update protocol).
	/// </summary>
	public class SUSyUpdate
	{
		#region Constants
		public const int UDP_PORT = 24272;
		private const int WBAPP_STOP_TIME = 1500;
		#endregion
		#region Attributes
		public nWebBox.Communication.UdpSock SMAUDP_ADAPTER;
		public nWbProtocolStack.RenmenoNetStack PROT_STACK;
		public nWbProtocolStack.RenmenoNetSlave PROT_SLAVE;
		/// <summary>
		/// The event is static, so one StopListening call releases StartListening on every
		/// instance. Once set, it stays set, and later StartListening calls return immediately.
		/// </summary>
		private static ManualResetEvent evtSUSyExit = new ManualResetEvent(false);
		#endregion
		#region Constructors
		/// <summary>
		/// Steps run in order: the UDP adapter, the stack and slave, the SSP slave, the secured
		/// port and device info, and then the SUSy slave and its settings. Any exception is logged
		/// and swallowed, so later fields can be left null.
		/// </summary>
		public SUSyUpdate(string downloadPath, string password, string deviceClass, string serialNumber, string hwRevision, uint fwVersion, uint sudId)
		{
			try
			{
				SMAUDP_ADAPTER = new nWebBox.Communication.UdpSock("SMAUDP", UDP_PORT);
				SMAUDP_ADAPTER.Open();

				PROT_STACK = new RenmenoNetStack(SMAUDP_ADAPTER);
				PROT_SLAVE = PROT_STACK.NewSlave();
				PROT_SLAVE.StartSspSlave();

				//Add the security port
				nSSP.SspSlave.SecPort sspSecPortInst = new nSSP.SspSlave.SecPort(
					16453,  // Port: 16453
					1,      // Mode: slave
					nSSP.SspSlave.SecPort.EncryAlg.Aes128C,
					password,
					120000,// SessionTO = 120s 
					null);  // KeyCallback
				PROT_SLAVE.SSP.AddSecPort(sspSecPortInst);

				string macStr = cHardware.Ethernet.MacAddress;
				PROT_SLAVE.SSP.SetDeviceInfo(macStr, deviceClass, serialNumber, hwRevision, fwVersion, sudId);

				PROT_SLAVE.StartSusySlave();
				PROT_SLAVE.SUSY.DirDownload = downloadPath;
				PROT_SLAVE.SUSY.SusyInformationBlock = cSib.Create(sudId);
				// Declares one updatable area named APPLICATION starting at 0 and spanning the
				// whole flash, BlockCnt times BlockSize bytes, and tags it with the current
				// firmware version.
				PROT_SLAVE.SUSY.SusyInformationBlock.AddBinArea(new cSib.BinArea("APPLICATION", (ushort)(BlockId)EnumEx.Parse(typeof(BlockId), "Application"), 
					0, (uint)(cHardware.GetFlash().BlockCnt * cHardware.GetFlash().BlockSize), cSib.BinArea.Mode.AllowUpdate, fwVersion));
				PROT_SLAVE.SUSY.MAC = MacAddress.Parse(macStr);
			}
			catch (Exception e)
			{
				cEventLog.Installer.Warning("WebBox", "ERROR", "Update", evt.EXCEPTION, e.Message);
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Starts the listen-thread.
		/// </summary>
		public void StartListening()
		{
			// Blocks the calling thread until StopListening sets the shared event.
			SMAUDP_ADAPTER.Open();
			evtSUSyExit.WaitOne();
		}
		/// <summary>
		/// Stops the thread waits until all connections are closed.
		/// </summary>
		/// <param name="sender">The sender of the EventObject.</param>
		public void StopListening(object sender)
		{
			// The event is set first so a thread blocked in StartListening is released even if
			// closing the adapter fails. The null check covers a constructor that failed before
			// creating the adapter.
			evtSUSyExit.Set();
			if (this.SMAUDP_ADAPTER != null)
			{
				this.SMAUDP_ADAPTER.Abort();
				this.SMAUDP_ADAPTER.Close();
			}
		}
		#endregion
	}
	#endregion
}
namespace nWbSUSy.sunny_portalV2
{
	#region Classes
	/// <summary>
	/// The XmlInclude lets the serializer map a WebBoxRegistrationResult where this base type is
	/// declared.
	/// </summary>
	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	[XmlInclude(typeof(WebBoxRegistrationResult))]
	public class WebBoxServiceResult
	{
		public int ReturnCode;

		/// <summary>
		/// Serialized as base64 text in the XML payload.
		/// </summary>
		[XmlElement(DataType="base64Binary")]
		public byte[] IP;

		public string Description;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class WebBoxPlant
	{
		public string Identifier;

		public string Name;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class WebBoxPlantResult
	{
		public int ReturnCode;

		public string Description;

		public WebBoxPlant[] Plants;

		[XmlElement(DataType="base64Binary")]
		public byte[] IP;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateAllResult
	{
		public int ReturnCode;

		public string ErrorDesc;

		[XmlElement(DataType="base64Binary")]
		public byte[] XMLSchema;

		[XmlElement(DataType="base64Binary")]
		public byte[] XMLFile;

		public ExportBinary[] BinaryList;
	}

	/// <summary>
	/// The XmlInclude attributes let a list declared as Binary carry the derived BinaryI2 and
	/// ExportBinary entries.
	/// </summary>
	[XmlInclude(typeof(BinaryI2))]
	[XmlInclude(typeof(ExportBinary))]
	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class Binary
	{
		// Remarks:
		//     Identifies a binary with a unique name.
		public string Identifier;

		// Remarks:
		//     Identifies a binary version.
		public string Version;

		// Remarks:
		//     Length of a binary in bytes.
		public int Length;

		// Remarks:
		//     Path to a binary file.
		public string Path;

		// Remarks:
		//     Checksum of a binary.
		public ushort Checksum;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	[XmlInclude(typeof(ExportBinary))]
	public class BinaryI2 : Binary
	{
		// Remarks:
		//     Flag for a binary is MustUpdate.
		public bool MustUpdate;

		// Remarks:
		//     Major / minor version of a binary.
		public BinaryVersion BinaryVersion;

		// Remarks:
		//     Name of the device for a binary.
		public string Device;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class ExportBinary : BinaryI2
	{
		// Remarks:
		//     To export a binary's data in base64.
		[XmlElement(DataType="base64Binary")]
		public byte[] ExportData;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class BinaryVersion
	{
		// Remarks:
		//     Major version of a device's binary.
		public int MajorVersion;

		// Remarks:
		//     Minor version of a device's binary.
		public int MinorVersion;

		// Remarks:
		//     A revision of a device's binary version.
		public BINARYREVISION Revision;

		public int BuildNumber;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateDownloadResult
	{

		// Remarks:
		//     Flag determines, if error happens while downloading.
		public int ReturnCode;

		public string ErrorDesc;

		// Remarks:
		//     Description for further info.
		public string Description;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateResultI2
	{
		[XmlElement(DataType="base64Binary")]
		public byte[] Update;

		public long FromAdress;

		public int ByteCount;

		public int ReturnCode;

		public string Description;

		public BinaryI2 BinaryI2;

		public ushort Checksum;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateListResultI2
	{
		public BinaryI2[] BinaryI2VersionList;

		public int ReturnCode;

		public string Description;
	}

	/// <summary>
	/// DownloadPacket reads ReturnCode, and on 0 writes the first ByteCount bytes of Update to the
	/// download file.
	/// </summary>
	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateResult
	{
		[XmlElement(DataType="base64Binary")]
		public byte[] Update;

		public long FromAdress;

		public int ByteCount;

		public int ReturnCode;

		public string Description;

		public Binary Binary;

		public ushort Checksum;
	}

	/// <summary>
	/// DownloadUpdate reads ReturnCode and BinaryVersionList. It takes either the first entry or
	/// the one whose Version matches, and uses that entry's Identifier and Length.
	/// </summary>
	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateListResult
	{
		public Binary[] BinaryVersionList;

		public int ReturnCode;

		public string Description;
	}

	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class WebBoxRegistrationResult : WebBoxServiceResult
	{
		public string PlantIdentifier;
	}
	#endregion
}
