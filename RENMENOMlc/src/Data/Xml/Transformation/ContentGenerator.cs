using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Globalization;

namespace RENMENO.Data.Xml.Transformation
{
    /// <summary>
    /// Makes a page from its description (.dml, or .pdml for a part of a page), the ODB values and
    /// an XSLT. The description is XML: an element with an "address" attribute (an OdbAddress key)
    /// gets the entry's value for the page's device as attribute "value"; the content of a "Devices"
    /// element is repeated in a "Device" element (attribute "key") for each device of the plant,
    /// with the values of that device; an element with a "tag" attribute gets its translation as
    /// attribute "text". The configuration sets attributes of the elements named by their "id" and
    /// adds the request's settings as "Setting" elements. The XSLT is the one the request names or
    /// else the one of the description's "xslt" attribute, relative to the page; without one the
    /// XML itself is the page.
    /// </summary>
    public static class ContentGenerator
    {
        private static Device _currentDevice = new Device(new DeviceAddress(0, 0));

        public static IAccessHandler AccessHandler { get; set; }

        public static Translation TagListTranslation { get; set; }

        public static string RealDeviceKey { get; set; }

        public static string RealDeviceKeySunnyExplorer { get; set; }

        public static Device CurrentDevice
        {
            get { return _currentDevice; }
        }

        public static void ResetConfiguration()
        {
            _currentDevice = new Device(new DeviceAddress(0, 0));
            RealDeviceKey = null;
        }

        public static string GenerateContent(FileInfo page, string deviceKey, string xmlDumpFile, Configure configure, string xslt)
        {
            var document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(page.FullName);
            _currentDevice = new Device(new DeviceAddress(deviceKey));

            foreach (XmlElement devices in document.SelectNodes("//Devices"))
            {
                string template = devices.InnerXml;
                devices.InnerXml = string.Empty;
                foreach (Device device in DeviceTree.Devices)
                {
                    XmlElement element = document.CreateElement("Device");
                    element.SetAttribute("key", device.DeviceAddress.ToString());
                    element.InnerXml = template;
                    FillValues(element, ".//*[@address]", device.DeviceAddress);
                    devices.AppendChild(element);
                }
            }
            FillValues(document.DocumentElement, "//*[@address and not(ancestor::Devices)]", _currentDevice.DeviceAddress);

            foreach (XmlElement element in document.SelectNodes("//*[@tag]"))
                element.SetAttribute("text", TagListTranslation.Translate(element.GetAttribute("tag")));

            document.DocumentElement.SetAttribute("time", configure.RequestPlantTime.ToString("s"));
            foreach (KeyValuePair<string, string> setting in configure.GeneralSettings)
            {
                XmlElement element = document.CreateElement("Setting");
                element.SetAttribute("name", setting.Key);
                element.SetAttribute("value", setting.Value);
                document.DocumentElement.AppendChild(element);
            }
            foreach (Configure.ConfigureValue value in configure.Values)
            {
                var element = (XmlElement)document.SelectSingleNode("//*[@id='" + value.ObjId + "']");
                if (element != null)
                    element.SetAttribute(value.MemberName.Replace("set_", string.Empty), Convert.ToString(value.Value, CultureInfo.InvariantCulture));
            }

            if (xmlDumpFile != null)
                document.Save(xmlDumpFile);

            if (string.IsNullOrEmpty(xslt))
                xslt = document.DocumentElement.GetAttribute("xslt");
            if (xslt.Length == 0)
                return document.OuterXml;
            var transform = new XslCompiledTransform();
            transform.Load(Path.Combine(page.DirectoryName, xslt));
            var writer = new Utf8StringWriter();
            transform.Transform(document, null, writer);
            return writer.ToString();
        }

        /// <summary>
        /// The page goes out in UTF-8, which the HTML output names in its meta element.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        private static void FillValues(XmlElement scope, string xpath, DeviceAddress deviceAddress)
        {
            foreach (XmlElement element in scope.SelectNodes(xpath))
            {
                var address = new OdbAddress(element.GetAttribute("address"));
                var ranges = new OdbAddressRangeCollection(UserLevel.Guest, ObjectGroup.Inverter);
                ranges.AddAtAllUserLevels(new OdbAddressRange(address.ObjectId.ID, address.LRI.Value, address.LRI.Value));
                ItemCollection items = AccessHandler.GetProcessData(deviceAddress, ranges);
                if (items.Count > 0)
                    element.SetAttribute("value", items[0].ValueString);
            }
        }
    }
}
