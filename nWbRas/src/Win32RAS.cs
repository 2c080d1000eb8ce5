using System;
using System.Runtime.InteropServices;
using nHardware;
using nWbLogging;

namespace nWbRas
{
	#region String length constants
	/// <summary>
	/// Max length of various RAS data strings
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class RASLen
	{
		/// <summary>
		/// Max device type
		/// </summary>
		public const int MaxDeviceType = 16;
		/// <summary>
		/// Max phone number
		/// </summary>
		public const int MaxPhoneNumber = 128;
		/// <summary>
		/// Max IP address length
		/// </summary>
		public const int MaxIpAddress = 15;
		/// <summary>
		/// Max IPX address length
		/// </summary>
		public const int MaxIpxAddress = 21;
		/// <summary>
		/// Max Entry Name length
		/// </summary>
		public const int MaxEntryName = 20;
		/// <summary>
		/// Max Device Name Length
		/// </summary>
		public const int MaxDeviceName = 128;
		/// <summary>
		/// Max Callback Length
		/// </summary>
		public const int MaxCallbackNumber = 48;
		/// <summary>
		/// Max Area Code Length
		/// </summary>
		public const int MaxAreaCode = 10;
		/// <summary>
		/// Max PAD type length
		/// </summary>
		public const int MaxPadType = 32;
		/// <summary>
		/// Max X25 address
		/// </summary>
		public const int MaxX25Address = 200;
		/// <summary>
		/// Max Facilities length 
		/// </summary>
		public const int MaxFacilities = 200;
		/// <summary>
		/// Max user data length
		/// </summary>
		public const int MaxUserData = 200;
		/// <summary>
		/// Max reply message length
		/// </summary>
		public const int MaxReplyMessage = 1024;
		/// <summary>
		/// Maximum length of the DNS suffix
		/// </summary>
		public const int MaxDnsSuffix = 256;
		/// <summary>
		/// Maximum length of a user name
		/// </summary>
		public const int UNLEN = 256;
		/// <summary>
		/// Maximum length of a password
		/// </summary>
		public const int PWLEN = 256;
		/// <summary>
		/// Maximum length of the domain
		/// </summary>
		public const int DNLEN = 15;

		/// <summary>
		/// Maximum length of a full path
		/// </summary>
		public const int MAX_PATH = 260;
	}
	#endregion

	#region Flags field constants for use with the RASENTRY.dwfNetProtocols member
	/// <summary>
	/// Flags used to determine which network protocols to use.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class RAS_NP
	{
		/// <summary>
		/// NetBEUI Protocol.
		/// </summary>
		public const int NetBEUI = 0x00000001;
		/// <summary>
		/// IPX Protocol.
		/// </summary>
		public const int Ipx = 0x00000002;
		/// <summary>
		/// IP Protocol.
		/// </summary>
		public const int Ip = 0x00000004;
  }
  #endregion

	#region Flags field constants for use with RASENTRY.dwfOptions member
	/// <summary>
	/// Flags used to determine which protocol to use.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class RAS_EO
	{
		/// <summary>
		/// The system should dial using the country and area code, if provided.
		/// </summary>
		public const int UseCountryAndAreaCodes = 0x00000001;
		/// <summary>
		/// The caller has specified an IP address to be negotiated.
		/// </summary>
		public const int SpecificIpAddr = 0x00000002;
		/// <summary>
		/// The caller has specified name server addresses to be negotiated.
		/// </summary>
		public const int SpecificNameServers = 0x00000004;
		/// <summary>
		/// The caller wishes to override the remote device's IP header compression setting with the framing properties in this structure.
		/// </summary>
		public const int IpHeaderCompression = 0x00000008;
		/// <summary>
		/// The caller wishes to use the default gateway defined for the remote network as the default route.
		/// </summary>
		public const int RemoteDefaultGateway = 0x00000010;
		/// <summary>
		/// The caller wishes to override the use of LCP extensions, with the framing properties in this structure.
		/// </summary>
		public const int DisableLcpExtensions = 0x00000020;
		/// <summary>
		/// The system should pop up a bring up a terminal window before dialing. This flag applies only to manual dialing.
		/// </summary>
		public const int TerminalBeforeDial = 0x00000040;
		/// <summary>
		/// The system should pop up a bring up a terminal window after dialing. This flag applies only to manual dialing.
		/// </summary>
		public const int TerminalAfterDial = 0x00000080;
		/// <summary>
		/// The system should display a status indicators on the modem to report PPP negotiation (send and receive data).
		/// </summary>
		public const int ModemLights = 0x00000100;
		/// <summary>
		/// The caller wishes to override the use of software compression, with the framing properties in this structure.
		/// </summary>
		public const int SwCompression = 0x00000200;
		/// <summary>
		/// The caller requires encrypted passwords.
		/// </summary>
		public const int RequireEncryptedPw = 0x00000400;
		/// <summary>
		/// The caller requires Microsoft encrypted passwords.
		/// </summary>
		public const int RequireMsEncryptedPw = 0x00000800;
		/// <summary>
		/// The caller requires data encryption (typically the MPPE protocol).
		/// </summary>
		public const int RequireDataEncryption = 0x00001000;
		/// <summary>
		/// The system should notify the user when an auto-dialed connection is made.
		/// </summary>
		public const int NetworkLogon = 0x00002000;
		/// <summary>
		/// The system should use the caller's security credentials for this connection. This flag is read-only.
		/// </summary>
		public const int UseLogonCredentials = 0x00004000;
		/// <summary>
		/// The system should promote alternate phone numbers to the top of the list if the current number connects.
		/// </summary>
		public const int PromoteAlternates = 0x00008000;
		/// <summary>
		/// The security of the user's local files and settings should be secured during the connection.
		/// </summary>
		public const int SecureLocalFiles = 0x00010000;
		/// <summary>
		/// The dial as a local call. This flag is set for outgoing connections. To save the state of this flag, applications must read it from a RAS connection entry and then write it back when saving the entry.
		/// </summary>
		public const int DialAsLocalCall = 0x00020000;
		/// <summary>
		/// Do not negotiate the Password Authentication Protocol (PAP). If PAP is negotiable, the system attempts to negotiate it only if no other protocol is negotiable.
		/// </summary>
		public const int ProhibitPAP = 0x00040000;
		/// <summary>
		/// Do not negotiate the Challenge Handshake Authentication Protocol (CHAP). If CHAP is negotiable, the system attempts to negotiate it only if no other protocol is negotiable. SPAP is negotiated only if CHAP fails.
		/// </summary>
		public const int ProhibitCHAP = 0x00080000;
		/// <summary>
		/// Do not negotiate the standard version of the Microsoft Challenge Handshake Authentication Protocol (MS-CHAP). If this protocol is negotiable, the system attempts to negotiate it only if no other protocol is negotiable.
		/// </summary>
		public const int ProhibitMsCHAP = 0x00100000;
		/// <summary>
		/// Do not negotiate the extended version of the Microsoft Challenge Handshake Authentication Protocol (MS-CHAP v2). If MS-CHAP v2 is negotiable, the system attempts to negotiate it only if no other protocol is negotiable.
		/// </summary>
		public const int ProhibitMsCHAP2 = 0x00200000;
		/// <summary>
		/// Do not negotiate the Extended Authentication Protocol (EAP). If EAP is negotiable, the system attempts to negotiate it only if no other protocol is negotiable.
		/// </summary>
		public const int ProhibitEAP = 0x00400000;
		/// <summary>
		/// The logon dialog box that the system displays for manual connections includes a Save Password check box with a default value that can be controlled by the user. Set to enable the user to change this preference; do not set to disable this option.
		/// </summary>
		public const int PreviewUserPw = 0x01000000;
	}

	#endregion

	#region Flags field constants for use with the RASENTRY.dwFramingProtocol member
	/// <summary>
	/// Flags used to indicate which protocol to use for the Framing
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class RAS_FP
	{
		/// <summary>
		/// PPP framing protocol (Used in normal RAS connections)
		/// </summary>
		public const int Ppp = 0x00000001;
		/// <summary>
		/// SLIP framing protocol (Used to connect to Unix machines)
		/// </summary>
		public const int Slip = 0x00000002;
		/// <summary>
		/// Microsoft's proprietary RAS protocol
		/// </summary>
		public const int Ras = 0x00000004;
	}
	#endregion

	#region Subentry link type constants for use with the LinkType member
	/// <summary>
	/// Flags used to determine what type of device to dial
	/// </summary>
	[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode)]
	internal class RAS_DT
	{
		/// <summary>
		/// Direct serial connection used to connect to other computers
		/// </summary>
		public static readonly String Direct = "direct";
		/// <summary>
		/// Modem
		/// </summary>
		public static readonly String Modem = "modem";
		
		/// <summary>
		/// Integrated Services Digital Network (ISDN) line  
		/// </summary>
		public static readonly String Isdn = "isdn";
		
		/// <summary>
		/// X.25 line
		/// </summary>
		public static readonly String X25 = "x25";
		
		/// <summary>
		/// Virtual private network (VPN)
		/// </summary>
		public static readonly String Vpn = "vpn";
		
		/// <summary>
		/// Packet Assembler-Disassembler (pad) line
		/// </summary>
		public static readonly String Pad = "pad";

		/// <summary>
		/// Generic device type
		/// </summary>
		public static readonly String Generic = "GENERIC";

		/// <summary>
		/// serial device type
		/// </summary>
		public static readonly String Serial = "SERIAL";

		/// <summary>
		/// Frame Relay device type
		/// </summary>
		public static readonly String FrameRelay = "FRAMERELAY";

		/// <summary>
		/// Asynchronous Transfer Mode device type
		/// </summary>
		public static readonly String Atm = "ATM";

		/// <summary>
		/// Sonet device type
		/// </summary>
		public static readonly String Sonet = "SONET";

		/// <summary>
		/// Switched 56 line device type
		/// </summary>
		public static readonly String SW56 = "SW56";

		/// <summary>
		/// Infrared device type
		/// </summary>
		public static readonly String Irda = "IRDA";

		/// <summary>
		/// Parallel port device type
		/// </summary>
		public static readonly String Parallel = "PARALLEL";
	}
	#endregion
}
