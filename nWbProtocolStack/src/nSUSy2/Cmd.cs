namespace nSUSy2
{
	/// <summary>
	/// message types received from USB
	/// </summary>
	public enum Cmd: ushort { VERSION				= 0x5653,
							  RESET					= 0x5245,
							  INFO_SYS				= 0x4953,
							  ERASE					= 0x4546,
                              NAK					= 0x4E41,
							  PROGRAM_FLASH			= 0x5046,
							  PROGRAM_DATA			= 0x5044,
							  MEMORY_READ			= 0x4D52,
							  MEMORY_DATA			= 0x4D44,
							  // reply codes are the commands with both characters in lower case
							  VERSION_REPLY			= 0x7673,
                              RESET_REPLY			= 0x7265,
							  INFO_SYS_REPLY		= 0x6973,
							  ERASE_REPLY			= 0x6566,
							  PROGRAM_FLASH_REPLY	= 0x7066,
							  PROGRAM_DATA_REPLY	= 0x7064,
							  MEMORY_READ_REPLY		= 0x6D72,
							  MEMORY_DATA_REPLY		= 0x6D64
							}
}
