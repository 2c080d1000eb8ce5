/*
 * Defines the data contracts that XmlSerializer exchanges with the portal's web service, all in
 * one XML namespace. Most result types share the same pattern: an integer ReturnCode plus text.
 * Byte arrays travel as base64 elements. Binary is the base of the chain Binary, then BinaryI2,
 * then ExportBinary. The XmlInclude attributes on the base classes let the serializer write and
 * read a derived type where a field is declared as the base, marking it with xsi:type. For
 * example, UpdateResult.Binary may carry a BinaryI2. The I2 results match UpdateResult and
 * UpdateListResult but carry BinaryI2, which adds a structured BinaryVersion and a device class.
 */
namespace nWebBox.MelroBex.RegisterI2
{
	using System;
	using System.Xml.Serialization;
	using System.Web.Services.Protocols;
	using System.ComponentModel;
	using System.Web.Services;

	/// <summary>
	/// Without this include, serializing a WebBoxRegistrationResult through a WebBoxServiceResult
	/// reference would fail because the serializer would not know the derived type.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(WebBoxRegistrationResult))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class WebBoxServiceResult {
		
		public int ReturnCode;
		
		/// <summary>
		/// DataType base64Binary makes the array a single base64 text element instead of one
		/// element per byte.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] IP;
		
		public string Description;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class WebBoxPlant {
		
		public string Identifier;
		
		public string Name;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class WebBoxPlantResult {
		
		public int ReturnCode;
		
		public string Description;
		
		public WebBoxPlant[] Plants;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] IP;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateAllResult {
		
		public int ReturnCode;
		
		public string ErrorDesc;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] XMLSchema;
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] XMLFile;
		
		public ExportBinary[] BinaryList;
	}

	/// <summary>
	/// Both derived types are listed here so that fields such as
	/// UpdateListResult.BinaryVersionList, typed as Binary, can round-trip BinaryI2 and
	/// ExportBinary entries.
	/// </summary>
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(BinaryI2))]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ExportBinary))]
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class Binary {
		
		public string Identifier;
		
		public string Version;
		
		public int Length;
		
		public string Path;
		
		public ushort Checksum;
	}

	/// <summary>
	/// ProfileUpdate fills Identifier, Version, Device and BinaryVersion when it asks for updates.
	/// It reads BinaryVersion and Length back from the matching result to drive the download.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	[System.Xml.Serialization.XmlIncludeAttribute(typeof(ExportBinary))]
	public class BinaryI2  : Binary
	{		
		public bool MustUpdate;
		
		public BinaryVersion BinaryVersion;
		
		public string Device;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class ExportBinary : BinaryI2 {
		
		/// <summary>
		/// ExportData is encoded as base64, the same as the other byte arrays here.
		/// </summary>
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] ExportData;
	}

	/// <summary>
	/// ProfileUpdate builds one of these for the running application from its version string, and
	/// another for the profile set from ProfileManager's major and minor numbers.
	/// </summary>
	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class BinaryVersion 
	{		
		public int MajorVersion;
		
		public int MinorVersion;
		
		/// <summary>
		/// ProfileUpdate always sends RELEASE here for the profile entry; for the application entry
		/// it sends the value mapped by SWRev2BinRev.
		/// </summary>
		public BINARYREVISION Revision;
		
		public int BuildNumber;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateDownloadResult {
		
		public int ReturnCode;
		
		public string ErrorDesc;
		
		public string Description;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateResultI2 {
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Update;
		
		public long FromAdress;
		
		public int ByteCount;
		
		public int ReturnCode;
		
		public string Description;
		
		public BinaryI2 BinaryI2;
		
		public ushort Checksum;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateListResultI2 {
		
		public BinaryI2[] BinaryI2VersionList;
		
		public int ReturnCode;
		
		public string Description;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateResult {
		
		[System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
		public byte[] Update;
		
		public long FromAdress;
		
		public int ByteCount;
		
		public int ReturnCode;
		
		public string Description;
		
		public Binary Binary;
		
		public ushort Checksum;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class UpdateListResult {
		
		public Binary[] BinaryVersionList;
		
		public int ReturnCode;
		
		public string Description;
	}

	[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public class WebBoxRegistrationResult : WebBoxServiceResult {
		
		/// <summary>
		/// PlantIdentifier is added on top of the inherited ReturnCode, IP and Description.
		/// </summary>
		public string PlantIdentifier;
	}
}
