using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using nWebBox.MelroBex.RegisterI2;

namespace nPortalExchange
{
	/// <summary>
	/// SOAP client of the portal's upload service (cConfig.PortalUploadService): takes one file of
	/// the WebBox's data (Mean, Log, ...) per call.
	/// </summary>
	[WebServiceBinding(Name = "DataManagerWebServiceSoap", Namespace = DataManagerWebService.Ns)]
	public class DataManagerWebService : SoapHttpClientProtocol
	{
		public const string Ns = "www.solar-hub.example/WebServices/DataManagerWebService";

		[SoapDocumentMethod(Ns + "/ReceiveData", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public WebBoxServiceResult ReceiveData(string serialNumber, [XmlElement(DataType = "base64Binary")] byte[] macAdress, string userIdentifier, string plantIdentifier, string fileName, [XmlElement(DataType = "base64Binary")] byte[] data)
		{
			return (WebBoxServiceResult)Invoke("ReceiveData", new object[] { serialNumber, macAdress, userIdentifier, plantIdentifier, fileName, data })[0];
		}
	}

	/// <summary>
	/// SOAP client of the portal's alarm service (cConfig.AlarmManagerWebService): the portal sends
	/// the alarm as an e-mail to the given address.
	/// </summary>
	[WebServiceBinding(Name = "AlarmManagerWebServiceSoap", Namespace = AlarmManagerWebService.Ns)]
	public class AlarmManagerWebService : SoapHttpClientProtocol
	{
		public const string Ns = "www.solar-hub.example/WebServices/AlarmManagerWebService";

		[SoapDocumentMethod(Ns + "/ReceiveData", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public WebBoxServiceResult ReceiveData(string serialNumber, [XmlElement(DataType = "base64Binary")] byte[] macAdress, string userIdentifier, string plantIdentifier, string eMailAddress, string subject, string body)
		{
			return (WebBoxServiceResult)Invoke("ReceiveData", new object[] { serialNumber, macAdress, userIdentifier, plantIdentifier, eMailAddress, subject, body })[0];
		}
	}
}
