/*
 * Wraps a UDP socket as a communication adapter: Open binds the receive port, optionally on one
 * local address, and starts a background thread that blocks on Receive and raises ReceiveEvent for
 * each datagram, while SendData sends to a given address or broadcasts on the send port. The
 * receive thread and the public methods share client, blThreadRun and stopped. The thread stops
 * once blThreadRun is cleared or client no longer refers to the socket it was started with. Close
 * clears the flag and closes the socket, which unblocks Receive, and ChangeConfig closes, reparses
 * an "ip;recvPort[;sendPort]" string and reopens.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.CompilerServices;




namespace nWebBox.Communication
{
	public class UdpSock : nWbProtocolStack.ICommAdapter
	{
		/// <summary>
		/// Statischer Name.
		/// </summary>
		private const string ADAPTER_NAME = "UDPPORT";
		// Receive Event
		public event nWbProtocolStack.RecvHandlerFunc ReceiveEvent;

	  /// <summary>
	  /// Loop flag of the receive thread; Close and Abort clear it, while Continue and each new
	  /// thread set it again.
	  /// </summary>
	  private bool blThreadRun = true;

		// Adapter-Name (im Gegensatz zu 'ADAPTER_NAME' frei wählbar)
		private string adapterName;
		/// <summary>
		/// IPAddress.None binds the receive port on every local interface; any other value binds
		/// that address, makes its own datagrams be dropped on receipt and enables subnet
		/// broadcasts.
		/// </summary>
		private IPAddress		ipAddress = IPAddress.None; // not specified any input
		private UdpClient		client;
		private Thread			recvThread;
		private bool			isOpen=false;
		private int				recvPort=0,sendPort=0;
		private int				iLastRx = Environment.TickCount;
    private int bytesReceived = 0;

		// Stop-Flag
		protected bool stopped = false;

		public UdpSock(string name, int port)
		{
			this.adapterName = name;
			this.recvPort = port;
			this.sendPort = port;
		}

		public UdpSock(string name, int recvPort, int sendPort)
		{
			this.adapterName = name;
			this.recvPort = recvPort;
			this.sendPort = sendPort;
		}

		public UdpSock(string name, IPAddress ipAddress, int recvPort, int sendPort)
		{
			this.adapterName = name;
			this.ipAddress = ipAddress;
			this.recvPort = recvPort;
			this.sendPort = sendPort;
		}

		public UdpSock(string name, string config)
		{
			this.adapterName = name;
			ConfigureByString(config);
		}

		/// <summary>
		/// Mask of the bound address's network: broadcasts then go to that network's broadcast
		/// address instead of 255.255.255.255 (the socket may broadcast to any address).
		/// </summary>
		public string SubnetMask { get; set; }

    public string AdapterName
    {
      get
      {
        return adapterName;
      }
    }

		public bool IsOpen()
		{
			return isOpen;
		}

		public bool Open()
		{
			try
			{
				// Calling Open on an open adapter creates no second socket or thread; it only
				// clears stopped.
				if(!isOpen)
				{
					if(IPAddress.None == ipAddress)
					{
						client = new UdpClient(recvPort);
					}
					else
					{
						client = new UdpClient(new IPEndPoint(ipAddress, recvPort));
					}
					client.EnableBroadcast = true;
					
					recvThread = new Thread(new ParameterizedThreadStart(ReceiveThread));
					recvThread.Start(client);
				}
				stopped = false;
				isOpen = true;
				return isOpen;

			}
			catch (Exception)
			{
				// A bind failure, for example a port already in use, returns false and leaves
				// isOpen unchanged.
				return false;
			}
		}


		public int SendData(byte[] data, nWbProtocolStack.CommArgs args)
		{
			IPEndPoint ep = null;
			int gesamt = 0;
		
			// After a stop nothing is sent and 0 is returned.
			if(!stopped)
			{
        if (args.IP != null)
        {
          ep = new IPEndPoint(args.IP, sendPort);
        }
        else
        {
          // Without a target address the datagram is broadcast.
          ep = new IPEndPoint(IPAddress.Broadcast, sendPort);
        }
        if (ep.Address.Equals(IPAddress.Broadcast) && !IPAddress.None.Equals(ipAddress) && !String.IsNullOrEmpty(SubnetMask))
        {
          ep.Address = new IPAddress(ipAddress.Address | ~IPAddress.Parse(SubnetMask).Address & 0xffffffff);
        }
 
        try
				{
					int ok = client.Send(data, data.Length, ep);
          
					gesamt += ok;
					return gesamt;
				}
				catch(SocketException)
				{
					// A socket error returns 0 bytes instead of throwing.
					return gesamt;
				}
			}
			else
			{
				return gesamt;
			}
		}

		public bool ChangeConfig(string newConfig)
		{
			bool wasOpen = false;

			// Only an adapter that was open is reopened, so a closed adapter stays closed with the
			// new settings.
			if(IsOpen())
			{
				wasOpen = true;
				Close();
			}
			
			// A bad string throws ApplicationException here, and the adapter is then left closed.
			ConfigureByString(newConfig);
			
			if(wasOpen)
			{
				Open();
			}

			return false;
		}


		// A receive thread serves only the socket it was started for: it ends when that socket is
		// closed or replaced by ChangeConfig.
		private void ReceiveThread(object socket)
		{
			try
			{
				blThreadRun = true;
				// socket == client ends the loop once Close sets client to null or Open assigns a
				// new UdpClient.
				while (blThreadRun && socket == client)
				{
          try
          {
            if (!stopped)
            {
              byte[] data = null;
              IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, recvPort);

              // Close takes the same lock before clearing client, so it waits for a blocked
              // Receive to end; its earlier client.Close() is what ends that Receive.
              lock (socket)
              {
                data = ((UdpClient)socket).Receive(ref remoteEndPoint);
                // Keeps only the low 32 bits of the sender's address value.
                remoteEndPoint.Address.Address &= 0xffffffff;
              }

              if(data != null)
              {
                bytesReceived += data.Length;
              
                // Datagrams from the adapter's own bound address, such as its own broadcasts, are
                // not passed on.
                if (!this.ipAddress.Equals(remoteEndPoint.Address))
                {
                  if(ReceiveEvent != null)
                  {
                    nWbProtocolStack.CommArgs args = new nWbProtocolStack.CommArgs(
                      remoteEndPoint.Address, 
                      remoteEndPoint.Port);
                    // Receivers see the fixed ADAPTER_NAME, not the name given to the constructor.
                    args.AdapterName = UdpSock.ADAPTER_NAME;
                    args.Adapter = nWbProtocolStack.CommArgs.AdapterList.udp;

                    ReceiveEvent(data, args);
                  }
                }
              }
            }
          }
          catch(SocketException)
          {
          }
          catch (Exception)
          {
          }
				}
			}
      catch (Exception)
			{
			}
		}

		public bool Close()
		{
			// Cleared before closing, so the thread leaves its loop when the closed socket's error
			// wakes it.
			blThreadRun = false;
		  
		  try
			{
				try
				{
					if(client != null)
					{
						client.Close();
					}
				}
				catch{}

        if(client != null)
        {
          lock(client)
          {
            client = null;
          }
        }
        isOpen = false;

				return true;
			}
			catch(SocketException)
			{
				return false;
			}
		}



		public void Abort()
		{
			// Only stops the loop; the thread ends after its current Receive returns, and the
			// socket stays open.
			blThreadRun = false;
		}

		public void Continue()
		{
		  
			blThreadRun = true;
			// A new receive thread starts only when the adapter is open and the old thread has
			// ended, so a running thread is not duplicated.
			if(isOpen && (recvThread == null || !recvThread.IsAlive))
			{
				recvThread = new Thread(new ParameterizedThreadStart(ReceiveThread));
				recvThread.Start(client);
			}
			// With the adapter already open, this only clears stopped.
			this.Open();

		}
		private void ConfigureByString(string newConfig)
		{
			try
			{
				string[] tokens = newConfig.Split(new char[]{';'});

				/*****************************************/
				/* First Parameter: IP-Address			 */
				/*****************************************/
				ipAddress	= IPAddress.Parse(tokens[0]);
			
				/*****************************************/
				/* Second Parameter: Receive Port		 */
				/*****************************************/
                recvPort	= Int32.Parse(tokens[1]);
                if(tokens.Length == 3)
                {
                    sendPort = Int32.Parse(tokens[2]);
				}
                else
                {
                    sendPort = recvPort;
				}
			}
			catch (Exception ex)
			{
				// Parse errors and missing tokens alike surface as this exception, with the cause
				// attached.
				throw new ApplicationException("UDP - Can not configure port", ex);
			}
		}
	}
}
