/*
 * Carries the metadata that travels with data through the protocol layers: protocol and role,
 * frame and adapter kind, IP endpoint and MAC address. A sender fills one in and passes it down,
 * as BU2.Send does. Clone makes a separate copy, and the MacIs checks test the MAC against fixed
 * six-byte patterns.
 */
using System.Net ;

namespace nWbProtocolStack
{
	public class CommArgs
	{
		

		private ushort _ProtID;
		private ProtocolList _ProtocolName;
		private FrameList _Frame;
		private AdapterList _Adapter;
		private Appearance _ProtocolAppearance;
		private string _AdapterName = "UNKNWON";
		private IPAddress _ipAddress = IPAddress.None;
		private byte[] _macAddress;
		private int _port;

        public CommArgs()
        {
        }

        /// <summary>
        /// Sets only the endpoint. Every enum field stays at 0, which is UNKNOWN in each enum, and
        /// the MAC stays null until assigned.
        /// </summary>
        public CommArgs(IPAddress ip, int port)
        {
            this._ipAddress = ip;
            this._port = port;
        }


		public CommArgs Clone()
		{
			CommArgs args = new CommArgs();
			args._ProtID = _ProtID;
			args._ProtocolName = _ProtocolName;
			args._ProtocolAppearance = _ProtocolAppearance;
			args._ipAddress = _ipAddress;
			args._port = _port;
			args._Frame = _Frame;
			args._Adapter = _Adapter;
			args._AdapterName = _AdapterName;
			// Copies the array reference, so the clone and the original share one MAC byte array;
			// a byte written through either is seen by both.
			args._macAddress = _macAddress;
			return(args);
		}
		public ushort ProtocolID
		{
			get {return _ProtID;}
			set {this._ProtID = value; }
		}
		public ProtocolList Protocol
		{
			get {return _ProtocolName;}
			set {this._ProtocolName = value; }
		}
		public Appearance ProtocolAppearance
		{
			get {return _ProtocolAppearance;}
			set {this._ProtocolAppearance = value; }
		}
		public FrameList Frame
		{
			get {return _Frame;}
			set {this._Frame = value; }
		}

		public string AdapterName
		{
			get {return _AdapterName;}
			set {this._AdapterName = value; }
		}
		public AdapterList Adapter
		{
			get {return _Adapter;}
			set {this._Adapter = value; }
		}

		public byte[] MacAddress
		{
			get {return _macAddress;}
			set {this._macAddress = value; }
		}

		static readonly byte[] MAC_BROADCAST = {0xff,0xff,0xff,0xff,0xff,0xff};
		static readonly byte[] MAC_MULTICAST = {0xff,0xff,0xff,0xff,0xff,0xfe};
		/// <summary>
		/// Compares the first six MAC bytes with MAC_BROADCAST and stops at the first mismatch.
		/// MacAddress must be set and hold at least six bytes, or the indexing throws.
		/// </summary>
		public bool MacIsBroadcast
		{
			get{
				for(int i=0;i<6;i++)
					if (CommArgs.MAC_BROADCAST[i] != this.MacAddress[i]) return false;
				return true;
			}
		}

		/// <summary>
		/// Same check against MAC_MULTICAST, which differs from the broadcast pattern only in its
		/// last byte.
		/// </summary>
		public bool MacIsMulticast
		{
			get{
				for(int i=0;i<6;i++)
					if (CommArgs.MAC_MULTICAST[i] != this.MacAddress[i]) return false;
				return true;
			}
		}
		
		public IPAddress IP
		{
	
			get{return(_ipAddress);}
			set { this._ipAddress= value;}
		}
		
		public int Port
		{
			get{return(_port);}
			set{ this._port= value;}
		}

        public enum ProtocolList
        {
            UNKNOWN, SUSY,SSP,RENMENO_DATA,BU,BU2
        }

		public enum FrameList
		{
			UNKNOWN,RENMENO_NET,SUNNY_NET
		}
		public enum Appearance
		{
			UNKNOWN, MASTER, SLAVE
		}
		
		/// <summary>
		/// SERCOM1 and udp are aliases with the same values as SERIAL (1) and ETHERNET (2), so
		/// comparisons treat them as equal.
		/// </summary>
		public enum AdapterList
		{
			UNKNOWN, SERIAL, ETHERNET,
			// Names the adapters give: the serial line, the USB serial line, UDP over Ethernet
			SERCOM1 = SERIAL, USB, udp = ETHERNET
		}
		
		
	}
}
