using System.Runtime.InteropServices;
using OpenNETCF.Runtime.InteropServices;

namespace nWbRas
{
	// Last known connection status
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal class RASCONNSTATUS : AdvancedMarshaler
	{
		public uint dwSize;			// Total size of structure
		public uint rasconnstate;	// State of Phone Call Connection 
		public uint dwError;		// Error Code
		[CustomMarshalAs(SizeConst=17)]
		public string szDeviceType;
		[CustomMarshalAs(SizeConst=129)]
		public string szDeviceName;

		/// <summary>
		/// Unlike other setters here, null is not checked; a null value throws on value.Length.
		/// </summary>
		public string DeviceType
		{
			get	{ return this.szDeviceType; }
			set	
			{
				this.szDeviceType = value; 
				szDeviceType      += new string('\0', 17 - value.Length);
			}
		}

		public string DeviceName
		{
			get { return this.szDeviceName; }
			set 
			{
				this.szDeviceName = value;
				szDeviceName      += new string('\0', 129 - value.Length);
			}
		}

		/// <summary>
		/// Size first, then buffer, then Serialize; the order matters because the buffer length
		/// comes from dwSize.
		/// </summary>
		public RASCONNSTATUS()
		{
			this.rasconnstate	= 0;
			this.dwError		= 0;
			this.dwSize = (uint)base.GetSize();
			this.data   = new byte[(int)dwSize];
			base.Serialize();	// Now "data" contains the required data
		}
	}	//RAS_CONNSTATUS
}
