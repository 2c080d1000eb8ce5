namespace nRenmenoData.Master
{
	// For one storage with decSID
	public struct ChannelDataArray
	{
		/// <summary>
		/// One channel name with its series of decimal values.
		/// </summary>
		public string   ChName;
		public decimal[] decArr;
	}
}
