namespace nWbProtocolStack
{
	// for every linklayer, only one recvevent, but multi sendcalls
	// No recvscheduler needed for linklayer, because it is only
	// interested in its own events
	public interface ICommAdapter
	{
		/// <summary>
		/// Name used to identify this adapter.
		/// </summary>
		string AdapterName
		{
			get;
		}

		/// <summary>
		/// Raised with each chunk of received bytes; a frame may be split across calls.
		/// </summary>
		event RecvHandlerFunc ReceiveEvent;
		// use this method to send buffers
		int SendData(byte[] sendBuf, CommArgs args);			}			public delegate void RecvHandlerFunc(byte[] data, CommArgs args);			}
