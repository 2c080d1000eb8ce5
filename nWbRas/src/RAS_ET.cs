using OpenNETCF.Win32;

namespace nWbRas
{
	/// <summary>
	/// Connection kinds selected by the device; values are plain ints, not an enum, so callers
	/// compare against these constants.
	/// </summary>
	internal class RAS_ET
	{
		public const int Phone =	1;
		public const int Vpn	=	2;   //Internett med VPN
		public const int Direct	=	3;   //Direkttilkobling uten VPN
		public const int Internet = 4;   //Internett uten VPN-oppringing
	}
}
