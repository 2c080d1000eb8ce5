namespace nSUSy2
{
	/// <summary>
	/// flash memory locations for different firmware components
	/// </summary>
	public enum BlockId: ushort 
	{ 
		/// <summary>
		/// with Update block the first block of flash memory, it holds all firmware except the data
		/// for the Web Server and TV screens
		/// </summary>
		Application		 = 0x0000,
		/// <summary>
		/// the OS section should be updated with the whole Application block
		/// </summary>
		OS				 = 0x0101, 
		/// <summary>
		/// only update the Application, keep old version of OS and Trans.
		/// </summary>
		Update			 = 0x0111,
		/// <summary>
		/// 1 - 63 sectors of flash memory from the end
		/// </summary>
		WebServer		 = 0x1000, 
		/// <summary>
		/// 64 - 127 sectors of flash memory from the end
		/// </summary>
		TV				 = 0x1001 
	}
}
