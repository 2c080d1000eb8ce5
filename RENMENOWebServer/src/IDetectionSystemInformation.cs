/*
 * Describes the device a detection reply reports. The attributes name the XML root SystemInfo and
 * its elements, and DetectionService sends whatever ToXml returns, UTF-8 encoded, as the reply
 * datagram.
 */
namespace RENMENO.Web.Server
{
    using System.Xml.Serialization;

    [XmlRoot("SystemInfo")]
    public interface IDetectionSystemInformation
    {
        [XmlElement(ElementName = "IPv4Address")]
        string Ipv4Address { get; set; }

        [XmlElement(ElementName = "IPv6Address")]
        string Ipv6Address { get; set; }

        [XmlElement(ElementName = "Name")]
        string Name { get; set; }

        [XmlElement(ElementName = "SerialNumber")]
        string SerialNumber { get; set; }

        [XmlElement(ElementName = "SUSyId")]
        string SusyId { get; set; }

        string ToXml();
    }
}
