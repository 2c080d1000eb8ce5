using System.Collections;



namespace nDataBase.DevicesDB
{
	/// <summary>
	/// Database containing all device information of one plant
	/// </summary>
	public class cDevicesDB
	{
		//Define tables
		public cDevicesDT dtDevices;
		public cChannelsDT dtChannels;

		//Constructor
		public cDevicesDB()
		{
			dtDevices = new cDevicesDT("Device");
			dtChannels = new cChannelsDT("Channel");
		}

		/// <summary>
		/// Channels are cleared before devices, so no channel is left behind once its device row is
		/// gone.
		/// </summary>
		public void ClearAll()
		{
			dtChannels.Clear();
			dtDevices.Clear();
		}

		/// <summary>
		/// Get list of channels of the given device type
		/// </summary>
		/// <param name="devType">device type</param>
		/// <param name="chanArr">list the channels are added to</param>
		public void GetChannelsArray(string devType, ref ArrayList chanArr)
		{
			// The lock on this instance serializes readers of this method only; direct access to
			// dtChannels bypasses it.
			lock(this)
			{
				dtChannels.GetItemList(devType, ref chanArr);
			}
		}
	}
}
