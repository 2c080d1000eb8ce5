/*
 * Holds the parameters for dialing a RAS entry. Each text field is padded with NUL characters to
 * the fixed width given by its CustomMarshalAs size, and the constructor serializes the whole
 * layout into the data buffer.
 */
using System.Runtime.InteropServices;
using OpenNETCF.Runtime.InteropServices;

namespace nWbRas
{
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal class RASDIALPARAMS : AdvancedMarshaler
	{
		public uint dwSize;               // sizeof(RASDIALPARAMS)

		[CustomMarshalAs(SizeConst=21)]
		public string szEntryName;
		[CustomMarshalAs(SizeConst=129)]
		public string szPhoneNumber;      // RAS_MaxPhoneNumber\0
		[CustomMarshalAs(SizeConst=49)]
		public string szCallbackNumber;   // RAS_MaxCallbackNumber\0
		[CustomMarshalAs(SizeConst=257)]  
		public string szUserName;         // UNLEN\0
		[CustomMarshalAs(SizeConst=257)]
		public string szPassword;			// PWLEN\0
		[CustomMarshalAs(SizeConst=16)]
		public string szDomain;		// DNLEN\0
		/// <summary>
		/// Two trailing bytes are part of the marshaled layout and so are counted in dwSize. The
		/// constructor zeroes them.
		/// </summary>
		public byte   Dummy1;
		public byte   Dummy2;

		public string EntryName
		{
			get { return this.szEntryName;}
			// Unlike RASDEVINFO, the value is stored before the null check, so assigning null
			// clears the field instead of keeping the old text. For example, "Office" becomes 6
			// characters plus 15 NULs, 21 in all.
			set 
			{ 
				this.szEntryName = value;
				if(value != null)
					szEntryName += new string('\0', 21-value.Length);
			}
		}

		public string PhoneNumber
		{
			get { return this.szPhoneNumber; }
			set 
			{
				this.szPhoneNumber = value;
				if(value != null)
					szPhoneNumber += new string('\0',129- value.Length);
			}
		}

		public string CallBackNumber
		{
			get { return this.szCallbackNumber; }
			set 
			{
				this.szCallbackNumber = value;

				if(value != null)
					szCallbackNumber += new string('\0',49-value.Length);
			}
		}

		public string UserName
		{
			get { return this.szUserName; }
			set 
			{
				this.szUserName = value;
				if(value != null)
					szUserName += new string('\0',257- value.Length);
			}
		}

		public string Password
		{
			get { return this.szPassword; }
			set 
			{
				this.szPassword = value;
				if(value != null)
					szPassword += new string('\0',257- value.Length);
			}
		}
		
		public string Domain
		{
			get { return this.szDomain; }
			set 
			{
				this.szDomain = value;
				if(value != null)
					szDomain += new string('\0',16- value.Length);
			}
		}

		public RASDIALPARAMS()
		{
			this.Dummy1	= 0;
			this.Dummy2	= 0;
			// dwSize is computed before Serialize runs, so the buffer it writes already carries
			// the structure's own size in its first field.
			this.dwSize = (uint)base.GetSize();
			this.data   = new byte[(int)dwSize];
			base.Serialize();	// Now "data" contains the required data
		}
	}	//RASDialParams 
}	// end namespace
