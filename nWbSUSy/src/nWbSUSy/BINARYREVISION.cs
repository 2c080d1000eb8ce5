/*
 * Lists the release stages of a binary for XML serialization, with default values from 0 (NOREV)
 * to 5 (SPECIAL).
 */
namespace nWbSUSy
{
	namespace sunny_portalV2 
	{
		using System.Xml.Serialization;

		[System.Xml.Serialization.XmlTypeAttribute(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
		public enum BINARYREVISION {
			
			NOREV,
			
			EXPERIMENTAL,
			
			ALPHA,
			
			BETA,
			
			RELEASE,
			
			SPECIAL,
		}			
		
	}
}
