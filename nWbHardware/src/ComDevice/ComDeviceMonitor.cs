/*
 * Watches for serial device notifications on Windows CE and reports each one to subscribers. Start
 * creates a message queue and registers it with RequestDeviceNotifications for one device class.
 * It then blocks in a wait loop on that queue and a stop event. Each queued message is parsed into
 * a DevDetail and raised as DeviceChangedEvent with the device name as port name. Stop sets the
 * event from another thread, which makes the loop deregister, close the queue and return. Start
 * blocks its calling thread until then.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace nWbHardware.ComDevice
{
	internal class ComDeviceMonitor
	{
		// device change notification delegate
		public delegate void DeviceChangedNotification(nHardware.IComDevice device);
		// actual event
		public event DeviceChangedNotification DeviceChangedEvent
		{
			// Subscription changes are serialized on this instance's lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { g += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { g -= value; }
		}
		
		/// <summary>
		/// Backing delegate for DeviceChangedEvent; it is null while nobody subscribes, which Start
		/// checks before raising.
		/// </summary>
		private DeviceChangedNotification	g;
		
		[DllImport("Coredll.dll")]
		private static extern IntPtr CreateMsgQueue(string name,	ref MsgQueueOptions msgopts);
		[DllImport("Coredll.dll", SetLastError=true)]
		private static extern IntPtr RequestDeviceNotifications(IntPtr devClass, IntPtr hMsgQ,	int fAll);
		[DllImport("Coredll.dll", SetLastError=true)]
		private static extern int ReadMsgQueue(IntPtr hMsgQ, IntPtr buffer, uint bufferSize,
												out uint numberOfBytesRead, uint timeout, ref uint flags);
		[DllImport("Coredll.dll", SetLastError=true)]
		private static extern int StopDeviceNotifications(IntPtr h);
		[DllImport("Coredll.dll", SetLastError=true)]
		private static extern int CloseMsgQueue(IntPtr hMsgQ);

		// 	The MSGQUEUEOPTIONS structure contains options to apply when creating a
		//	message queue.	
		private struct MsgQueueOptions 
		{
			public uint		dwSize;				// size of structure in bytes
			public uint		dwFlags;			// message queue options
			public uint		dwMaxMessages;		// max number of messages in queue
			public uint		cbMaxMessage;		// max size of a message in the queue
			public uint		bReadAccess;		// TRUE - read access required.  FALSE - no read access required
		}

	// 	The structure returned from ReadMsgQueue when calling 
	//	RequestDeviceNotifications.	
		private struct DevDetail 
		{
			public Guid 		guidDevClass;
			public uint			dwReserved;
			public uint			fAttached;
			public int			cbName;		// size of device name, in bytes
			public string		szName;		// device name, a subset of \Device\xxxx?

			/// <summary>
			/// Parses the raw queue message by fixed offsets: the 16-byte class GUID at 0, the
			/// reserved word at 16, the attach flag at 20, the name byte count at 24 and the UTF-16
			/// name from 28. A zero pointer only logs a message, and a zero cbName leaves szName
			/// null.
			/// </summary>
			public void FromPtr(IntPtr ptr)
			{
				try
				{
					if (IntPtr.Zero != ptr)
					{
						guidDevClass		= new Guid(OpenNETCF.Runtime.InteropServices.MarshalEx.ReadByteArray(ptr,  0, 16));
						dwReserved			= OpenNETCF.Runtime.InteropServices.MarshalEx.ReadUInt32(ptr, 16);
						fAttached			= OpenNETCF.Runtime.InteropServices.MarshalEx.ReadUInt32(ptr, 20);
						cbName				= OpenNETCF.Runtime.InteropServices.MarshalEx.ReadInt32(ptr, 24);

						if (0 != cbName)
						{
							byte[] name	= OpenNETCF.Runtime.InteropServices.MarshalEx.ReadByteArray(ptr, 28, cbName);					
							szName = UnicodeEncoding.Unicode.GetString(name,0, cbName);
							// Strips the trailing colon and terminating nulls, so a name such as
							// "COM1:" followed by a null becomes "COM1".
							szName = szName.TrimEnd(new char[] {':', '\0'});
						}
					}
					else
					{	
						Console.WriteLine("FromPtr: ptr must not be IntPtr.Zero!");
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine("FromPtr: {0}", ex.Message);			
					throw ex;	
				}
			}
		}

		public ComDeviceMonitor()
		{
			handleDevNotify = IntPtr.Zero;
			// Event created non-signaled and auto-reset; Stop sets it to end the wait loop in
			// Start.
			stopEvent = OpenNETCF.Win32.Core.CreateEvent( false, false, "__evtAbortWaiting__");
		}
		
		public void Start()
		{
			Guid DEVCLASS_SERIAL = new Guid("F8A6BA98-087A-43AC-A9D8-B7F13C5BAE31");
			MsgQueueOptions	msgQueueOptions = new MsgQueueOptions();

			// dwSize must hold the struct size for the OS call. cbMaxMessage of 1024 also sizes
			// the read buffer allocated below, and a dwMaxMessages of 0 leaves the queue length
			// unbounded.
			msgQueueOptions.dwSize = (uint)Marshal.SizeOf(msgQueueOptions);
			msgQueueOptions.dwFlags =  0;
			msgQueueOptions.dwMaxMessages = 0;
			msgQueueOptions.cbMaxMessage = 1024;
			msgQueueOptions.bReadAccess = 1;   

			// Index 0 is the message queue and index 1 the stop event. A wait result of Object0
			// means the queue has data, and any other result that is neither failed nor abandoned
			// is treated as a stop.
			IntPtr[] waitObjects = new IntPtr[2];
			waitObjects[0] = CreateMsgQueue(null, ref msgQueueOptions);
			waitObjects[1] = stopEvent;
			
			IntPtr pDevClass = OpenNETCF.Runtime.InteropServices.MarshalEx.AllocHLocal( 16);
			IntPtr pBuff = OpenNETCF.Runtime.InteropServices.MarshalEx.AllocHLocal(msgQueueOptions.cbMaxMessage);
			try
			{
				OpenNETCF.Runtime.InteropServices.MarshalEx.Copy( DEVCLASS_SERIAL.ToByteArray(), 0, pDevClass, 16);
				// With fAll at 0, devices already present when the call is made are not reported.
				handleDevNotify = RequestDeviceNotifications(pDevClass, waitObjects[0], 0);
				
				bool keepWaiting = true;
				while(keepWaiting)
				{
					OpenNETCF.Win32.Core.Wait result
						= OpenNETCF.Win32.Core.WaitForMultipleObjects(waitObjects, false, int.MaxValue);

					if (OpenNETCF.Win32.Core.Wait.Failed != result && OpenNETCF.Win32.Core.Wait.Abandoned != result)
					{
						if (OpenNETCF.Win32.Core.Wait.Object0 == result)
						{
							uint numBytes = 0;
							uint flags = 0;

							// Read the queueow.	This should return 1
							if (1 == ReadMsgQueue(waitObjects[0],pBuff, msgQueueOptions.cbMaxMessage,
								out numBytes, 0, ref flags ) )
							{
								DevDetail devDetail = new DevDetail();

								devDetail.FromPtr(pBuff);

								if (g != null)
								{
									// Raised for every message, attach or detach alike, with the
									// fixed name USB_COM and the parsed device name as port name.
									g(new nHardware.ComDevice(nHardware.ComDeviceId.UNKNOWN, "USB_COM", string.Empty, devDetail.szName));
								}
							}
						}
						else
						{
							// Stop the device notification and close the message queue handle.
							StopDeviceNotifications(handleDevNotify);
							CloseMsgQueue(waitObjects[0]);
							keepWaiting = false;
						}
					}
				}
			}
			finally
			{
				// Both unmanaged buffers are released even if the loop throws, for example from
				// FromPtr.
				OpenNETCF.Runtime.InteropServices.MarshalEx.FreeHLocal(pDevClass);
				OpenNETCF.Runtime.InteropServices.MarshalEx.FreeHLocal(pBuff);
			}
		}

		/// <summary>
		/// Can be called from any thread; the waiting Start loop then stops notifications, closes
		/// the queue and returns.
		/// </summary>
		public void Stop()
		{
			OpenNETCF.Win32.Core.SetEvent(stopEvent);
		}
		
		[System.Diagnostics.Conditional("DEBUG_DEVICE_NOTIFYCATIONS")]
		private void DebugOut(string format, params object [] arg)
		{
			Console.WriteLine("---  " + GetType().Name + ":\n     " + format, arg);
		}

		/// <summary>
		/// Handle from RequestDeviceNotifications, which StopDeviceNotifications needs.
		/// </summary>
		private IntPtr handleDevNotify;
		private IntPtr stopEvent;
	}
}
