/*
 * Lists the release stages a binary can carry. It sits in the web service's XML namespace so it
 * serializes with the service's types.
 */
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
namespace nWbRas.MelroBex.BaseService
{
	[XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
	public enum BINARYREVISION 
	{
		NOREV,
		EXPERIMENTAL,
		ALPHA,
		BETA,
		RELEASE,
		SPECIAL,
	}
}
