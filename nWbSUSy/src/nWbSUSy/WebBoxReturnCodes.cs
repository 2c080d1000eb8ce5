/*
 * Lists result codes numbered in declaration order, so OK is 0 and CRC_ERROR is 10.
 */
using System.Xml.Serialization;


namespace nWbSUSy
{		
	public enum WebBoxReturnCodes
	{
		OK,
		WRONG_KEY,
		UNKNOWN_ALGORITHM,
		INTERNAL_ERROR,
		SEVERE_INTERNAL_ERROR,
		CLASS_ERROR,
		UNKNOWN_VERSION,
		UNKNOWN_WEBBOX,
		PARAMETER_ERROR,
		REGISTER_DEVICETYPE_ERROR,
		CRC_ERROR
	};
}
