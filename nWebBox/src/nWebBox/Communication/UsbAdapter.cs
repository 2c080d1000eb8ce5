/*
 * Wraps a serial port object as a protocol-stack adapter: bytes from the port's receive event go,
 * tagged with this adapter's name and the USB adapter kind, to every handler added through
 * ReceiveEvent, and SendData hands outgoing buffers to the port. A port object exists only after
 * BindToPort runs with both a port and a config set, through the three-argument constructor or
 * ChangePort. Until then Open, Close and ChangeConfig return false and SendData returns -1.
 * Receiving, sending, rebinding and the synchronized event accessors all lock this instance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Net.Sockets;
using nWbLogging;
using nWbProtocolStack;
using nWbHardware.Comm;

namespace nWebBox.Communication
{
	/// <summary>
	/// Summary description for Adapter.
	/// </summary>
	public class UsbAdapter : nWbProtocolStack.ICommAdapter
	{

		const int ADAPTER_MaxRxIdleTime	= 5 * 60 * 1000;		// if no data received within this time then reset comm.
		private const int TICKS_24h = 1000 * 60 * 60 * 24;			// 24h in millisec
		
		private string ADAPTER_NAME		= string.Empty;
		private string ADAPTER_PORT		= string.Empty;
		private string ADAPTER_CONFIG	= string.Empty;

		// Communication:
		private bool rx_stopped;
		private bool tx_stopped;

		private nWbHardware.Comm.RS232Port myPort;
		private nWbProtocolStack.RecvHandlerFunc hp;

		public UsbAdapter(string name,string strPort,string config)
		{
			ADAPTER_NAME	= name;
			ADAPTER_PORT	= strPort;
			ADAPTER_CONFIG	= config;

			BindToPort();
		}

		/// <summary>
		/// No port is stored, so no port object exists until ChangePort supplies one.
		/// </summary>
		public UsbAdapter(string name,string config)
		{
			ADAPTER_NAME	= name;
			ADAPTER_CONFIG	= config;
		}

		public UsbAdapter(string name)
		{
			ADAPTER_NAME = name;
		}

		public string AdapterName
		{
			get
			{
				return ADAPTER_NAME;
			}
			set
			{
				ADAPTER_NAME = value;
			}
		}

		public bool Open()
		{
			return (myPort != null) ? myPort.Open() : false;
		}
		public bool Close()
		{
			return (myPort != null) ? myPort.Close() : false;
		}

		public void Abort()
		{
			if (myPort != null)
			{
				myPort.Abort();
			}
		}

		public bool IsActive
		{
			get
			{
				if (myPort == null)
					return false;
				return myPort.IsActive;
			}
		}
		public bool CheckState()
		{
			if (myPort == null)
			{
				return true;
			}
			// Fails only when the last transmit is more than 24 hours after the last receive.
			// Example: receive at 0 and transmit at 90,000,000 gives 86,400,000 < 90,000,000, so a
			// warning is logged.
			if (myPort.LastRxTime + TICKS_24h < myPort.LastTxTime)
			{
				cEventLog.Service.Warning(evt.WBAdapterOverrun, ADAPTER_NAME, ADAPTER_PORT +"/" + ADAPTER_CONFIG, "no activity for 24 hours");
				return false;
			}

			return true;
		}

		#region Config changes
		
		// called by WebBox
		public bool ChangeConfig(string newConfig)
		{
			ADAPTER_CONFIG = newConfig;
			// The config is stored even with no port bound, so a later bind uses it.
			return (myPort != null) ? myPort.ChangeConfig(ADAPTER_CONFIG) : false;
		}

        public bool ChangePort(string newPort)
        {
            //
            // if port has not changed, then just return
            //
            if (ADAPTER_PORT == newPort)
            {
                return true;
            }

            //
            // get ready to bind to a new port
            //
            ADAPTER_PORT = newPort;
            // BindToPort's result is ignored, so true is returned even when an empty config leaves
            // no port object.
            BindToPort();
            return true;
        }

		#endregion

		private bool BindToPort()
		{
			lock(this)
			{
				if (myPort != null)		// close down existing port binding
				{
					myPort.Close();
					myPort.Abort();
					// Detaching both handlers stops the old port from calling back into this
					// adapter.
					myPort.ReceiveDataEvent -= new RS232Port.RecvDataHandlerFunc(this.ReceiveData);
					myPort.OnPortError -= new RS232Port.CommErrorEvent(this.OnPortError);
					myPort = null;
				}

				// After the teardown above, an empty port or config leaves myPort null.
				if (ADAPTER_PORT == string.Empty)	// no port defined
				{
					return false;
				}
				if (ADAPTER_CONFIG == string.Empty)	// no config defined
				{
					return false;
				}

				myPort = new RS232Port(ADAPTER_PORT,ADAPTER_CONFIG);

				myPort.ReceiveDataEvent	+= new RS232Port.RecvDataHandlerFunc(this.ReceiveData);
				myPort.OnPortError		+= new RS232Port.CommErrorEvent(this.OnPortError);

				cEventLog.User.Information("WebBox","USBCOM","CheckState",evt.WBUISConnected, ADAPTER_NAME,ADAPTER_PORT,ADAPTER_CONFIG);

				return true;
			}

		}

		public void OnPortError(string errMsg)
		{
			// "Frame" errors are ignored. Any other error is logged and the port is closed, but it
			// stays bound.
			if ("Frame" != errMsg)
			{
				cEventLog.Service.Warning(evt.WBAdapterOverrun, ADAPTER_NAME, ADAPTER_PORT +"/" + ADAPTER_CONFIG, errMsg);
				Close();
			}
		}

		public void ReceiveData(byte [] data)
		{
			lock(this)
			{
				if (rx_stopped)
				{
					return;
				}

				// Handlers run while this lock is held, so sends, rebinding and subscription
				// changes on other threads wait for them.
				if (hp != null)
				{
					CommArgs args = new CommArgs();
					args.AdapterName = this.ADAPTER_NAME;
					args.Adapter = CommArgs.AdapterList.USB;
					hp(data,args);
				}
			}

		}

		public event nWbProtocolStack.RecvHandlerFunc ReceiveEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Removing the last handler sets hp back to null, which ReceiveData checks for.
				hp = (nWbProtocolStack.RecvHandlerFunc)Delegate.Combine(hp, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				hp = (nWbProtocolStack.RecvHandlerFunc)Delegate.Remove(hp, value);
			}
		}

		public int SendData(byte[] sendBuf, CommArgs args)
		{
			if (myPort == null)
				return -1;

			lock (this)
			{
				if (tx_stopped)
				{
					return -1;
				}

				return myPort.Send(sendBuf);
			}
		}



	}

}
