/*
 * Describes one RAS device by its type and name as a fixed-layout Unicode structure that
 * AdvancedMarshaler serializes into its data buffer. The constructor fills that buffer once, and
 * the setters pad the text to the declared field widths.
 */
using System;
using System.Runtime.InteropServices;
using OpenNETCF.Runtime.InteropServices;

namespace nWbRas
{

	//RAS Device-Type Structure
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	internal class RASDEVINFO : AdvancedMarshaler
	{
		public uint dwSize;
		[CustomMarshalAs(SizeConst=17)]
		public string szDeviceType; // Ras_MaxDeviceTyp
		[CustomMarshalAs(SizeConst=129)]
		public string szDeviceName; // RAS_MaxDeviceName

		public RASDEVINFO() 
		{
			this.dwSize = (uint)base.GetSize();
			this.data   = new byte[(int)dwSize];
			base.Serialize();	// Now "data" contains the required data
		}

		public string DeviceType
		{
			get  { return this.szDeviceType; }
			set  
			{ 
				// A null value is ignored and the previous text is kept. A value longer than 17
				// characters makes the padding count negative, and the string constructor throws.
				if(value != null)
				{
					this.szDeviceType = value; 
					szDeviceType += new string('\0', 17 - value.Length);
				}
			}
		}

		public string DeviceName
		{
			get	{ return this.szDeviceName; }
			set	
			{ 
				if(value != null)
				{
					this.szDeviceName = value; 
					szDeviceName += new string('\0', 129 - value.Length);
				}
			}		
		}
	}	//RAS_DEVICE_INFO
}
