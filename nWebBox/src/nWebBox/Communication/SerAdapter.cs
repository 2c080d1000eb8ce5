/*
 * Wraps a serial port as a communication adapter: the base port is opened with the given port name
 * and configuration string, and its receive and error events are hooked in the constructor.
 * Received bytes go to ReceiveEvent subscribers, tagged with the adapter name, while sends go
 * straight to the base Send. Framing errors are only counted and are drained by ReadFrameErrors;
 * every other port error becomes a service warning. CheckState reports an adapter that keeps
 * sending but has heard nothing for 24 hours.
 */
using System.Runtime.CompilerServices;

using nWbHardware.Comm;
using nWbProtocolStack;
using nWbLogging;
using nHardware;

namespace nWebBox.Communication
{
	public class SerAdapter : RS232Port, ICommAdapter
	{
		private const int ADAPTER_MaxRxIdleTime = 300000;			// maximum receive idle time
		private const int TICKS_24h = 24 * 60 * 60 * 1000;

		/// <summary>
		/// The adapter name is copied into the CommArgs of each delivery and into every log entry.
		/// </summary>
		private string ADAPTER_NAME = "";							// Adapter name shown in communication objective of device settings dialog.
		private string ADAPTER_PORT = string.Empty;
		private string ADAPTER_CONFIG = string.Empty;


		public SerAdapter(string strName, string strPort, string config) : base(strPort, config) {

			ADAPTER_NAME = strName;
			ADAPTER_PORT = strPort;
			ADAPTER_CONFIG = config;

			// register handler for RX data
			ReceiveDataEvent += new RS232Port.RecvDataHandlerFunc(ReceiveData);

			// register handler for error-indications (break condition, FramingErr .. )
			OnPortError += new RS232Port.CommErrorEvent(OnPortErrorLog);


			cEventLog.User.Information("WebBox", "SERCOM", "Init",
				evt.LOG_SERADAPTER_NEW_ADAPTER,
				ADAPTER_NAME, ADAPTER_PORT, ADAPTER_CONFIG);
		}
		//##################################################################
		//##################################################################
		public string AdapterName	{
			get { return (ADAPTER_NAME); }
		}

		/// <summary>
		/// This counter is raised only by OnPortErrorLog and cleared only by ReadFrameErrors.
		/// </summary>
		private int frameErrors;							// counts framing errors - initial value = 0;
		public int frameErrorCnt {
			get { return (frameErrors); }
			private set { frameErrors = value; }
		}
		//##################################################################
		//##################################################################
		public void OnPortErrorLog(string errMsg) {

			// The match is exact and case-sensitive, so only the message "Frame" is counted
			// silently; any other text is logged together with port and config.
			if ("Frame" == errMsg) {
				frameErrorCnt++;
				return;
			}

			cEventLog.Service.Warning(evt.LOG_SERADAPTER_WARNING,
				ADAPTER_NAME, ADAPTER_PORT + "/" + ADAPTER_CONFIG, errMsg);
		}
		//##################################################################
		//##################################################################
		public void ReceiveData(byte[] data)
		{
			CommArgs rxParams;
			// The lock serializes deliveries. When the base rx_stopped flag is set, or nobody is
			// subscribed, the received bytes are dropped.
			lock(this) {
				if (!rx_stopped) {
					if (ReceiveEvent != null)  {
						rxParams = new CommArgs();
						rxParams.AdapterName = ADAPTER_NAME;
						// Every delivery is tagged as SERCOM1, whatever port this adapter was
						// built for.
						rxParams.Adapter = CommArgs.AdapterList.SERCOM1;
						ReceiveEvent(data, rxParams);
					}
				}
			}
		}
		//##################################################################
		//##################################################################
		public event RecvHandlerFunc ReceiveEvent;

		//##################################################################
		//##################################################################
		public int SendData(byte[] sendBuf, CommArgs args) {
			// The args parameter is not used here; the result is whatever the base Send returns.
			return (base.Send(sendBuf));
		}
		//##################################################################
		//##################################################################
		public bool CheckState() {
			// With TICKS_24h = 86,400,000, LastRxTime = 1,000 and LastTxTime = 86,401,001 give
			// 86,401,000 < 86,401,001, so the check fails. If nothing has been sent, the check
			// never fails.
			if (base.LastRxTime + TICKS_24h < base.LastTxTime) {
				cEventLog.Service.Warning(evt.LOG_SERADAPTER_WARNING,
					ADAPTER_NAME, ADAPTER_PORT + "/" + ADAPTER_CONFIG,
					"no activity for 24 hours");
				return false;
			}
			return true;
		}
		//##################################################################
		//##################################################################
		public bool ChangeConfig(string newConfig)
		{
			// An unchanged string returns true without logging and without reconfiguring the port.
			if (ADAPTER_CONFIG == newConfig)
				return true;

			ADAPTER_CONFIG = newConfig;
			cEventLog.User.Information("WebBox", "SERCOM", "CheckState",
				evt.LOG_SERADAPTER_NEW_ADAPTER,
				ADAPTER_NAME, ADAPTER_PORT, ADAPTER_CONFIG);

			return base.ChangeConfig(ADAPTER_CONFIG);
		}
		//##################################################################
		//##################################################################
		public int ReadFrameErrors() {
			int cnt;

			// Read-and-reset: after three framing errors this returns 3, and the next call returns
			// 0 unless new errors arrive.
			cnt = frameErrorCnt;
			frameErrorCnt = 0;
			return (cnt);
		}
	}
}
