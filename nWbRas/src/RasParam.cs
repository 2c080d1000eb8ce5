/*
 * Key names for the settings ListDictionary that RasManager supplies; RasClient.Create and
 * CheckSettings look up values under these strings.
 */
namespace nWbRas
{
	/// <summary>
	/// Possible options for the configuration.
	/// </summary>
	public class RasParam
	{               
		/// <summary>
		/// Private constructor; the class only holds constants.
		/// </summary>
		private RasParam()
		{
		}

		public const string Modem = "modem";
		public const string Pin = "pin";
		public const string Apn = "apn";
		public const string PhoneBook = "phoneBook";
		public const string PhoneNumber = "phoneNumber";
		public const string User = "user";
		public const string Password = "password";
		
		public const string RasServerEnabled = "rasServerEnabled";
		public const string Users = "users";
		public const string AlwaysOn = "alwaysOn";
		
		public const string StaticIPAddressStart = "StaticIPAddressStart";

		public const string NumberOfRings = "NumberOfRings";

	}
}
