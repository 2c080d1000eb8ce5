/*
 * Models a RAS phone-book entry: option and protocol flags, phone number parts, device, script and
 * autodial names, X.25 settings, and five trailing IP address structures. Text setters pad their
 * values with NULs to the CustomMarshalAs widths. The constructor sizes and serializes the whole
 * layout, including the nested RasIpAddr objects, into the data buffer.
 */
using System;
using System.Runtime.InteropServices;
using OpenNETCF.Runtime.InteropServices;

namespace nWbRas
{

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal class RASENTRY : AdvancedMarshaler
	{
		public uint dwSize;
		public uint dwfOptions;	// CompressionOn, DataEncryption...
		public uint dwCountryID;
		public uint dwCountryCode;
		[CustomMarshalAs(SizeConst=11)]
		public string	szAreaCode;
		[CustomMarshalAs(SizeConst=129)]
		public string	szLocalPhoneNumber;
		public uint dwAlternateOffset;
		public uint dwFrameSize;
		public uint dwfNetProtocols;  // Protocols to negotiate
		public uint dwFramingProtocol;
		[CustomMarshalAs(SizeConst=260)]
		public string	szScript;
		[CustomMarshalAs(SizeConst=260)]
		public string	szAutodialDll;
		[CustomMarshalAs(SizeConst=260)]
		public string	szAutodialFunc;
		[CustomMarshalAs(SizeConst=17)]
		public string	szDeviceType;
		[CustomMarshalAs(SizeConst=129)]
		public string	szDeviceName;
		[CustomMarshalAs(SizeConst=33)]
		public string	szX25PadType; 
		[CustomMarshalAs(SizeConst=201)]
		public string	szX25Address; 
		[CustomMarshalAs(SizeConst=201)]
		public string	szX25Facilities;
		[CustomMarshalAs(SizeConst=201)]
		public string	szX25UserData; 
		public uint dwChannels;
		public uint dwReserved1;
		public uint dwReserved2;
		public uint dwCustomAuthKey; // EAP Type
		/// <summary>
		/// Each string setter below ignores null and keeps the previous value. It pads a non-null
		/// value with NULs to the declared width, so AreaCode "089" is stored as 3 characters plus
		/// 8 NULs. A value longer than the width gives a negative count, and the string constructor
		/// throws.
		/// </summary>
		public string AreaCode
		{
			get  { return this.szAreaCode; }
			set  
			{ 
				if(value!=null)
				{
					this.szAreaCode = value; 
					szAreaCode+= new string('\0', 11 - value.Length);
				}
			}
		}

		public string LocalPhoneNumber
		{
			get  { return this.szLocalPhoneNumber; }
			set  
			{
				if(value!=null)
				{
					this.szLocalPhoneNumber = value;
					szLocalPhoneNumber += new string('\0', 129 - value.Length);
				}
			}
		}

		/// <summary>
		/// The script and both autodial fields share a width of 260 characters, so "a.txt" gains
		/// 255 NULs.
		/// </summary>
		public string Script
		{
			get  { return this.szScript; }
			set  
			{ 
				if(value != null)
				{
					this.szScript = value; 
					szScript += new string('\0', 260 - value.Length);
				}
			}
		}

		public string AutodialDll
		{
			get  { return this.szAutodialDll; }
			set  
			{  
				if(value != null)
				{
					this.szAutodialDll = value; 
					szAutodialDll += new string('\0', 260 - value.Length);
				}
			}
		}

		public string AutodialFunc
		{
			get  { return this.szAutodialFunc; }
			set  
			{ 
				if(value != null)
				{
					this.szAutodialFunc = value; 
					szAutodialFunc += new string('\0', 260 - value.Length);
				}
			}
		}

		public string CustomDialDll
		{
			get { return string.Empty;}
			set{}
		}

		public string DeviceType
		{
			get	 { return this.szDeviceType; }
			set	
			{ 
				if(value != null)
				{
					this.szDeviceType = value; 
					szDeviceType += new string('\0', 17 - value.Length);
				}
			}
		}

		public string DeviceName
		{
			get  { return this.szDeviceName; }
			set  
			{ 
				if(value != null)
				{
					this.szDeviceName = value; 
					szDeviceName += new string('\0', 129 - value.Length);
				}
			}
		}

		public string X25PadType
		{
			get  { return this.szX25PadType;}
			set  
			{ 
				if(value != null)
				{
					this.szX25PadType = value; 
					szX25PadType += new string('\0', 33 - value.Length);
				}
			}
		}

		public string X25Address
		{
			get { return this.szX25Address; }
			set 
			{ 
				if(value != null)
				{
					this.szX25Address = value; 
					szX25Address += new string('\0', 201 - value.Length);
				}
			}
		}

		public string X25Facilities
		{
			get { return this.szX25Facilities; }
			set	
			{ 
				if(value != null)
				{
					this.szX25Facilities = value;  
					szX25Facilities += new string('\0', 201 - value.Length);
				}
			}
		}

		public string X25UserData
		{
			get	{ return this.szX25UserData; }
			set  
			{ 
				if(value != null)
				{
					this.szX25UserData = value; 
					szX25UserData += new string('\0', 201 - value.Length);
				}
			}
		}
		// Abschließende Strukturen
		public RasIpAddr ipaddr		= new RasIpAddr();
		/// <summary>
		/// These address structures, like ipaddr above, are created by field initializers. Those
		/// run before the constructor body, so each already exists with its own serialized zeros
		/// when GetSize and Serialize run there.
		/// </summary>
		public RasIpAddr ipaddrDns 	= new RasIpAddr();
		public RasIpAddr ipaddrDnsAlt	= new RasIpAddr();
		public RasIpAddr ipaddrWins	= new RasIpAddr();
		public RasIpAddr ipaddrWinsAlt	= new RasIpAddr();

		public RASENTRY()
		{
			// The numeric fields are zeroed explicitly here. dwfOptions and dwfNetProtocols keep
			// the default zero that a new object has.
			this.dwCountryID		= 0;
			this.dwCountryCode		= 0;
			this.dwAlternateOffset	= 0;
			this.dwFrameSize		= 0;
			this.dwFramingProtocol	= 0;
			this.dwChannels			= 0;
			this.dwReserved1		= 0;
			this.dwReserved2		= 0;
			this.dwCustomAuthKey	= 0;
			// The size must be known before the buffer is allocated. dwSize must also hold it
			// before Serialize runs, so that the start of data carries the structure size.
			this.dwSize = (uint)base.GetSize();
			this.data   = new byte[(int)dwSize];
			base.Serialize();	// Now "data" contains the required data
		}
	}	//RAS_Entry
}
