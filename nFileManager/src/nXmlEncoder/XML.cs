using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace nXmlEncoder
{
	//provides saving and receiving data via XML files
	public class XML
	{
		//root tag name without namespace extensions and version tag
		private const string WebBoxRootTag = "WebBox";
		//XML document format version (schema) attribute (namespace)
		private const string SchemaVersion = "100";

		//converts a XML data file name into an XML schema file name
		private static string XsdFileName(string fileName)
		{
			// Find the position where filename and extension belongs 
			int pos = fileName.IndexOf(".");                          

			// Cuts at the first dot, so "a.b.xml" becomes "a_100.xsd".
			if (pos == -1)
				return fileName + "_" + SchemaVersion + ".xsd";
			else
				return fileName.Substring(0,pos) + "_" + SchemaVersion + ".xsd";
		}

		public static MemoryStream AddXmlHeader(MemoryStream XmlDataStream, string XmlDataName)
		{
			lock(typeof(XML)) // Avoid synchronization errors
			{
				MemoryStream XmlHeader = new MemoryStream();

				try
				{
					XmlTextWriter XWriter = new XmlTextWriter(XmlHeader, Encoding.UTF8);
					XWriter.Formatting = Formatting.Indented; // Allows better control on xml
					// With namespaces off, the xmlns attributes below are written as plain
					// attributes named with a prefix.
					XWriter.Namespaces = false; // Forbid own namespace

					// Write out the XML data prefix
					XWriter.WriteStartDocument(true);  // Add <?xml version..        

					// Create the root element <WebBox>, which will contain all other data
					// <WebBox>
					XWriter.WriteStartElement(WebBoxRootTag); 
					// enable tools to find the associated schema
					XWriter.WriteAttributeString("xmlns:msdata", null, "urn:schemas-microsoft-com:xml-msdata");
					XWriter.WriteAttributeString("xmlns:xsi", null, "http://www.w3.org/2001/XMLSchema-instance");
					XWriter.WriteAttributeString("xsi:noNamespaceSchemaLocation", null, XsdFileName(XmlDataName));

					XWriter.WriteStartElement("Info");
					XWriter.WriteStartElement("Created");
					XWriter.WriteString(DateTime.Now.ToString("s"));
					XWriter.WriteEndElement();
					XWriter.WriteStartElement("Culture"); 
					XWriter.WriteString(System.Globalization.CultureInfo.CurrentCulture.Name);
					XWriter.WriteEndElement();
					XWriter.WriteEndElement();

					// The writer must be flushed before raw bytes go into the same stream, or the
					// header would come after them.
					XWriter.Flush(); // So that you can include the file directly

					// Add \r\n, then the data without its first 3 bytes (BOM)
					XmlHeader.WriteByte(13);
					XmlHeader.WriteByte(10);
					// The data stream is assumed to start with a 3 byte UTF-8 byte order mark; the
					// rest is pasted in as raw bytes between <Info> and the closing root tag.
					if (XmlDataStream.Length>3) 
						XmlHeader.Write(XmlDataStream.GetBuffer(), 3, ((int)XmlDataStream.Length)-3);

					// Closes <WebBox> after the pasted data, so the data sits inside the root
					// element.
					XWriter.WriteEndElement();
					XWriter.WriteEndDocument();

					XWriter.Flush();

				}
				catch
				{
					XmlHeader.Close();
					throw;
				}
            
				return XmlHeader;
			}
		}
	}
}
