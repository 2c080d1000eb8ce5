namespace nLogStorage.LogArray
{
	/// <summary>
	/// The bin areas of a device by their index (as the master's bin data operation numbers them):
	/// 1 the operating error log, 2 the event log, 3 the Speedwire packet information.
	/// </summary>
	public enum BinDataType : byte
	{
		OperatingError = 1,
		EventInformation = 2,
		SpeedwirePacketInformation = 3
	}
}
