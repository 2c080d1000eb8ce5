/*
 * Represents an IPv4 address as four bytes, a to d. They are zeroed and serialized into the data
 * buffer on construction, so the address can be embedded in RASENTRY.
 */
using System;
using System.Runtime.InteropServices;
using OpenNETCF.Runtime.InteropServices;

namespace nWbRas
{

	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Ansi)]
	internal class RasIpAddr : AdvancedMarshaler
	{
		public Byte a;
		public Byte b;
		public Byte c;
		public Byte d;

		public RasIpAddr() {
			this.a = 0;
			this.b = 0;
			this.c = 0;
			this.d = 0;
			uint size = (uint)base.GetSize();
			this.data = new byte[(int)size];
			base.Serialize();	// "data" enthält nun die nötigen Daten
		}

	}
}
