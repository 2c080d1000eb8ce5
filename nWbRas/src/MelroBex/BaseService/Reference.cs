/*
 * XML-serializable data types for a web service whose XML namespace is given in each type's
 * attribute. They cover result records that carry a return code and description, plant lists, and
 * descriptors and payloads for binary updates. Every type is a plain class of public fields, so
 * XmlSerializer maps each field to an element of the same name. XmlInclude attributes let a field
 * declared with a base type carry a derived type in the XML; byte arrays marked base64Binary
 * travel as base64 text.
 */
namespace nWbRas.MelroBex.BaseService
{
	/// <summary>
	/// XmlInclude of WebBoxRegistrationResult lets a value typed as this class be read or written
	/// as the derived registration result, which adds PlantIdentifier.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	[System.Xml.Serialization.XmlInclude(typeof(WebBoxRegistrationResult))]
	public class WebBoxServiceResult
	{
		/// <summary>
		/// When XmlSerializer reads a message without this element, ReturnCode keeps its default of
		/// 0 and the reference fields stay null.
		/// </summary>
		public int ReturnCode;

		/// <summary>
		/// The raw bytes are written as base64 text, so three bytes become four characters.
		/// </summary>
		[System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
		public byte[] IP;

		public string Description;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class WebBoxPlant
	{
		public string Identifier;

		public string Name;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class WebBoxPlantResult
	{
		public int ReturnCode;

		public string Description;

		/// <summary>
		/// This array is serialized as a wrapper element with one child per plant; it stays null if
		/// the element is absent.
		/// </summary>
		public WebBoxPlant[] Plants;

		[System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
		public byte[] IP;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class UpdateAllResult
	{
		public int ReturnCode;

		public string ErrorDesc;

		/// <summary>
		/// Both the schema and the file are carried as base64 byte arrays, not as nested XML, so
		/// the serializer does not parse their content.
		/// </summary>
		[System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
		public byte[] XMLSchema;

		[System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
		public byte[] XMLFile;

		/// <summary>
		/// Each ExportBinary entry carries its descriptor fields from Binary and BinaryI2 together
		/// with its own ExportData bytes.
		/// </summary>
		public ExportBinary[] BinaryList;
	}

	/// <summary>
	/// Both derived types are included here, so Binary-typed fields such as UpdateResult.Binary and
	/// UpdateListResult.BinaryVersionList may hold a BinaryI2 or an ExportBinary.
	/// </summary>
	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	[System.Xml.Serialization.XmlInclude(typeof(BinaryI2))]
	[System.Xml.Serialization.XmlInclude(typeof(ExportBinary))]
	public class Binary
	{
		public string Identifier;

		public string Version;

		public int Length;

		public string Path;

		/// <summary>
		/// The checksum is an unsigned 16-bit field, so it ranges from 0 to 65535.
		/// </summary>
		public ushort Checksum;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	[System.Xml.Serialization.XmlInclude(typeof(ExportBinary))]
	public class BinaryI2 : Binary
	{
		public bool MustUpdate;

		public BinaryVersion BinaryVersion;

		public string Device;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class ExportBinary : BinaryI2
	{
		[System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
		public byte[] ExportData;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class BinaryVersion
	{
		public int MajorVersion;

		public int MinorVersion;

		public BINARYREVISION Revision;

		public int BuildNumber;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class UpdateDownloadResult
	{
		public int ReturnCode;

		public string ErrorDesc;

		public string Description;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class UpdateResultI2
	{
		[System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
		public byte[] Update;

		/// <summary>
		/// No code here ties FromAdress or ByteCount to the length of Update; keeping them
		/// consistent is left to whoever fills the result.
		/// </summary>
		public long FromAdress;

		public int ByteCount;

		public int ReturnCode;

		public string Description;

		/// <summary>
		/// This field differs from UpdateResult.Binary only in its declared type BinaryI2, which
		/// can still hold an ExportBinary through XmlInclude.
		/// </summary>
		public BinaryI2 BinaryI2;

		public ushort Checksum;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class UpdateListResultI2
	{
		public BinaryI2[] BinaryI2VersionList;

		public int ReturnCode;

		public string Description;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class UpdateResult
	{
		[System.Xml.Serialization.XmlElement(DataType = "base64Binary")]
		public byte[] Update;

		public long FromAdress;

		public int ByteCount;

		public int ReturnCode;

		public string Description;

		public Binary Binary;

		public ushort Checksum;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class UpdateListResult
	{
		public Binary[] BinaryVersionList;

		public int ReturnCode;

		public string Description;
	}

	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[System.Xml.Serialization.XmlType(Namespace = "www.plantmonitor.example/WebServices/MonitorWebBoxBaseService")]
	public class WebBoxRegistrationResult : WebBoxServiceResult
	{
		/// <summary>
		/// This field is added to the inherited ReturnCode, IP and Description.
		/// </summary>
		public string PlantIdentifier;
	}
}
