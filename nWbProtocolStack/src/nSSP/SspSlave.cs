/*
 * Implements the slave side of the SSP protocol: it decodes an 18-byte request header from each
 * frame the lower layer passes up, filters requests by protocol ID, control bits and target MAC
 * address, runs the matching command handler and sends a reply back down. Replies reuse the
 * protocol version and command of the last request and take their control bits from a field set
 * before each send, so Send depends on RxDataFromSubLayer having run first. The command handlers
 * manage a two-level table of secure ports (protocol ID, then access level) that the host fills
 * through AddSecPort. Open ports are bound to a client MAC address and close themselves through a
 * one-shot timer unless IsFree refreshes it.
 */
using System;
using System.Collections;
using System.Threading;
using nWbProtocolStack;

namespace nSSP
{
	/// <summary>
	/// Protocol layer that sits above a lower CommLayer, receives its frames through
	/// RxDataFromSubLayer and sends replies through TxDataToSubLayer.
	/// </summary>
	public class SspSlave : CommLayer
	{
		/// <summary>
		/// Request/reply header in wire order: target MAC, source MAC, version byte, control byte,
		/// then the command and the payload length as big-endian 16-bit words.
		/// </summary>
		private new class SspHeader
		{
			/// <summary>
			/// Bit flags carried in the control byte; a reply to a request sets REPLY, and also
			/// ACKNOWLEGE unless the answer is a NotAcknowlegedInfo.
			/// </summary>
			public enum Ctrl : byte
			{
				REPLY			= 0x80,
				ACKNOWLEGE		= 0x40,
				CONTINUE		= 0x20,
				NONE			= 0x00
			}

			public byte				protVers = PROTOCOL_VERSION;
			public byte				ctrl;
			public Cmd				cmd;
			public ushort			dataLen;
            public MacAddress       source = new MacAddress();
            public MacAddress       target = new MacAddress();           

			/// <summary>
			/// Two MAC addresses plus the six bytes of version, control, command and length.
			/// </summary>
			public static ushort Length 
			{
				get { return (18); }
			}

			public SspHeader()
			{
			}

			/// <summary>
			/// Reads the fields in the same order ToByteArray writes them, advancing the buffer
			/// position so that any command payload is read next.
			/// </summary>
			public SspHeader(NetBuf nbRx)
			{
				nbRx.CopyToArray(target.Address, 0, MacAddress.Length);
				nbRx.CopyToArray(source.Address, 0, MacAddress.Length);
				protVers	= nbRx.FwdReadByte();
				ctrl		= nbRx.FwdReadByte();
				cmd			= (Cmd)nbRx.FwdReadWord();
				dataLen		= nbRx.FwdReadWord();
			}

			/// <summary>
			/// Command and length are written high byte first; the result is always Length bytes
			/// long.
			/// </summary>
			public byte[] ToByteArray()
			{
				byte[] buffer	= new byte[Length];
				int idx = 0;

				target.Address.CopyTo(buffer, idx);             idx += target.Address.Length;
                source.Address.CopyTo(buffer, idx);             idx += source.Address.Length;

				buffer[idx++]	= protVers;
				buffer[idx++]	= ctrl;
				buffer[idx++]	= (byte)((ushort)cmd >> 8);
				buffer[idx++]	= (byte)((ushort)cmd);
				buffer[idx++]	= (byte)(dataLen >> 8);
				buffer[idx++]	= (byte)(dataLen);

				return buffer;
			}
		}

		// --------------- variables --------------

		public const ushort	PROTOCOL_ID		= 24673;
		public const string	PROTOCOL_NAME	= "SSP";
		public const byte	PROTOCOL_VERSION = 16;

		public const int TX_TIMEOUT		= 5000;			// transmit timeout in ms
		public const int SSP_TIMEOUT	= 45000;		// close port after this time in ms

        /// <summary>
        /// Written as the sender address of every reply and compared with the target of incoming
        /// unicast requests.
        /// </summary>
        private nWbProtocolStack.MacAddress device_addr = new MacAddress(0, 0, 0, 0, 0, 0);
		private string			deviceClass			= "UNKNOWN";
		/// <summary>
		/// Kept at its initial value when SetDeviceInfo gets a serial number that does not parse.
		/// </summary>
		private uint			serialNumber		= 0xffffffff;
		private string			hwRevision			= "A1";
		private uint			fwVersion;

		private uint			sudId;
		
		private nWbProtocolStack.MacAddress.AddrType addrType = MacAddress.AddrType.UNICAST;

		/// <summary>
		/// Tracks whether a unicast GET_DEVICE has been answered; while NOT_REGISTERED the slave
		/// also accepts multicast requests.
		/// </summary>
		private RegisterState	regState;

		private enum RegisterState
		{
			NOT_REGISTERED,
			REGISTERED
		}

		// Socket table
		private Hashtable			secSockets = new Hashtable();

		/// <summary>
		/// Reply state shared between RxDataFromSubLayer and Send: the control bits, the request
		/// header whose version is echoed, and the command code that Send writes into the reply.
		/// </summary>
		private SspHeader.Ctrl		ctrlState;
		private SspHeader			sspReqHeader;
		private ushort				lastCmd;

		// --------------- functions --------------
		public SspSlave(CommLayer subLayer) : base(PROTOCOL_ID, PROTOCOL_NAME, PROTOCOL_VERSION, subLayer)
		{
		}

	
		/// <summary>
		/// Null MAC, type or revision arguments leave the previous values unchanged; the device
		/// type is stored in upper case.
		/// </summary>
		public void SetDeviceInfo(string macAddress, string deviceType, string sn, string hwRev, uint fwVersion, uint sudId)	
		{
			if (macAddress != null) {
				this.device_addr = MacAddress.Parse(macAddress);
			}

			if (deviceType != null)	{
				this.deviceClass = deviceType.ToUpper();
			}

			// uint.Parse throws on null, non-numeric or out-of-range text, and the catch keeps the
			// previous serial number.
			try	{
				this.serialNumber = uint.Parse(sn);
			}
			catch {}
			
			if (hwRev != null) {
				this.hwRevision = hwRev;
			}

			this.fwVersion = fwVersion;
			this.sudId = sudId;
		}

		/// <summary>
		/// Request path: parse the header, accept only requests, run the handler, then build the
		/// reply arguments and call Send with the handler's payload or with none.
		/// </summary>
		public override void	RxDataFromSubLayer(byte [] rxData, nWbProtocolStack.CommArgs rxArgs)
		{
			ISspCmdData		cmdResp = null;
			Result			retCode = Result.NOK;

			// Frames for other protocols are dropped without a reply.
			if (rxArgs.ProtocolID != PROTOCOL_ID) return;

			NetBuf nb = new NetBuf((ushort)rxData.Length);

			nb.InsertCollection(rxData);
			nb.SetPosToStart();

			// Parsing the header leaves the buffer positioned at the command payload, which the
			// handlers read from.
			sspReqHeader = new SspHeader(nb);

            // forward mac address for SspSend
            rxArgs.MacAddress = sspReqHeader.source.Address;

			// Frames with the REPLY bit (0x80) set are ignored, so only requests are answered.
			if ((sspReqHeader.ctrl & 0x80) == 0)
			{
				lastCmd = (ushort)sspReqHeader.cmd;
                addrType = MacAddress.GetAddressType(sspReqHeader.target);

                // Accepted targets are the broadcast address, the multicast address while not
                // registered, or this device's own address; anything else is dropped silently.
                if (MacAddress.BROADCAST == sspReqHeader.target || 
                    (MacAddress.MULTICAST == sspReqHeader.target && 
                    regState == RegisterState.NOT_REGISTERED ||
                    sspReqHeader.target == this.device_addr))
                {
					// An unlisted command leaves retCode at NOK and cmdResp null, so it still gets
					// an acknowledged reply with an empty payload.
					switch (sspReqHeader.cmd)
                    {
                        case Cmd.GET_DEVICE:        retCode = CmdGetDevice(out cmdResp);                break;
                        case Cmd.SECPORT_INFO:      retCode = CmdGetSecPortInfo(out cmdResp);           break;
                        case Cmd.SECPORT_SETPWD:    retCode = CmdSecPortSetPwd(nb, out cmdResp);        break;
                        case Cmd.SOCKET_CLOSE:      retCode = CmdGetSecSocketClose(nb, out cmdResp);    break;
                        case Cmd.SOCKET_OPEN:       retCode = CmdGetSecSocketOpen(nb, sspReqHeader.source, out cmdResp); break;
					}

					nb.Reset();

					// Handlers return NO_REPLY to suppress the answer; NOK still replies, carrying
					// a NotAcknowlegedInfo payload.
					if (retCode != Result.NO_REPLY)
					{
						ctrlState = (SspHeader.Ctrl.ACKNOWLEGE | SspHeader.Ctrl.REPLY);

						// Clearing the ACKNOWLEGE bit turns 0xC0 into 0x80, marking the reply as a
						// negative acknowledgement.
						if (cmdResp != null && (cmdResp.GetType() == typeof(NotAcknowlegedInfo)))
							ctrlState = (SspHeader.Ctrl)((byte)ctrlState ^ (byte)SspHeader.Ctrl.ACKNOWLEGE);

						System.Net.IPAddress ip;

						// GET_DEVICE replies and replies to broadcast frames go to the broadcast
						// IP, other replies go back to the sender's IP on the same port.
						if (sspReqHeader.cmd == Cmd.GET_DEVICE || rxArgs.MacIsBroadcast)
							ip = System.Net.IPAddress.Broadcast;
						else
							ip = rxArgs.IP;

						CommArgs interArgs = new CommArgs(ip, rxArgs.Port);

                        interArgs.MacAddress = rxArgs.MacAddress;
						interArgs.ProtocolID	= PROTOCOL_ID;
						interArgs.Protocol = CommArgs.ProtocolList.SSP;
						interArgs.ProtocolAppearance = CommArgs.Appearance.SLAVE;
                        interArgs.MacAddress = rxArgs.MacAddress;

						if (cmdResp != null)
							Send(cmdResp.ToByteArray(), interArgs);
						else
							Send(null, interArgs);
					}
				}
			}
		}

		// lower level calls
		public void	Send(byte[] sendBuf, CommArgs txArgs)
		{
			// A null payload gives a header-only frame with a data length of zero.
			ushort _length	= (ushort)((sendBuf != null) ? sendBuf.Length : 0);

			byte[] buffer	= new byte[SspHeader.Length + _length];

			int	idx			= 0;

            System.Array.Copy(txArgs.MacAddress, 0, buffer, idx, MacAddress.Length); idx += MacAddress.Length; // target mac address
            System.Array.Copy(device_addr.Address, 0, buffer, idx, MacAddress.Length); idx += MacAddress.Length; // sender mac address

			buffer[idx++]	= (byte)sspReqHeader.protVers;
			buffer[idx++]	= (byte)ctrlState;

			// BitConverter returns host byte order; on a little-endian host the reversal gives the
			// big-endian order that SspHeader.ToByteArray also uses.
			byte[] cmdBytes	= BitConverter.GetBytes(lastCmd);
			System.Array.Reverse(cmdBytes, 0, cmdBytes.Length);
			System.Array.Copy(cmdBytes, 0, buffer, idx, 2);
			idx	+= 2;

			byte[] lenBytes	= BitConverter.GetBytes(_length);
			System.Array.Reverse(lenBytes, 0, lenBytes.Length);
			System.Array.Copy(lenBytes, 0, buffer, idx, 2);
			idx	+= 2;

			if (_length > 0)
				System.Array.Copy(sendBuf, 0, buffer, idx, sendBuf.Length);

			TxDataToSubLayer(buffer, txArgs);
		}

		/// <param name="protocolId">protocolId as sent by a client</param>
		/// <param name="macAddress">mac address of the webbrick to check</param>
		public bool IsFree(ushort protocolId, MacAddress macAddress)
		{
			// Returns true only when a port under this protocol ID is open and bound to the given
			// MAC address; a match also restarts that port's close timer.
			bool ret = false;

			if (secSockets.ContainsKey(protocolId))
			{
                foreach (SecPort port in ((Hashtable)secSockets[protocolId]).Values)
				{
					if (null != port.MacAddr && macAddress == port.MacAddr && SecPort.SocketState.OPEN == port.State)
					{
						ret = true;
						port.TouchTimer();
						break;
					}

				}
			}

			return ret;
		}

		/// <summary>
		/// GET_DEVICE drives registration: a unicast request registers the slave, a broadcast
		/// request resets it to NOT_REGISTERED, and a multicast request to a registered slave gets
		/// no reply.
		/// </summary>
		private Result CmdGetDevice(out ISspCmdData resp)
		{
			Result retCode = Result.NOK;

			switch (regState)
			{
				case RegisterState.NOT_REGISTERED:
				{
					if (MacAddress.AddrType.UNICAST == addrType)
						regState = RegisterState.REGISTERED;

					retCode = Result.NO_ERR;	// reply
				}
				break;

				case RegisterState.REGISTERED:				
				{
					switch (addrType)
					{
						case MacAddress.AddrType.UNICAST:
							retCode = Result.NO_ERR;
							break;

						case MacAddress.AddrType.BROADCAST:
							regState = RegisterState.NOT_REGISTERED;
							retCode = Result.NO_ERR;    // resend commands to all
							break;

						case MacAddress.AddrType.MULTICAST:
							retCode = Result.NO_REPLY;  // no answer
							break;
					}
				}
				break;
			}

			resp = null;

			if (Result.NO_REPLY != retCode) {
				// Hardware revision is encoded as (letter - 64) << 3 | digit: for "A1", 'A' is 65,
				// so (1 << 3) | 1 = 9; a digit that does not parse leaves 0xff, giving 7 in the
				// low three bits.
				char hwRevCode	= hwRevision[0];
				byte hwRevVer	= 0xff;

				try	{
					hwRevVer	= byte.Parse(hwRevision.Substring(1, 1));
				}
				catch {}

				byte encodedHw = (byte)(((hwRevCode - 64) << 3) | (hwRevVer & 0x07));

				uint encodedFwVersion;
				// For version 0x10 requesters, bits 20-23 move to 16-19, bits 16-19 move to 8-11
				// and bits 8-15 are dropped: 0x01230045 becomes 0x01020345.
				if (0x10 == sspReqHeader.protVers) {
					encodedFwVersion = fwVersion & 0xff000000;
					encodedFwVersion |= (fwVersion & 0x00f00000) >> 4;
					encodedFwVersion |= (fwVersion & 0x000f0000) >> 8;
					encodedFwVersion |= (fwVersion & 0x000000ff);
				}
				else {
					encodedFwVersion	= this.fwVersion;
				}

				resp = new CmdGetDeviceResp(this.sudId, deviceClass, serialNumber, encodedFwVersion, encodedHw, null);
			}

			return retCode;
		}

		/// <summary>
		/// Always succeeds and lists every registered port across all protocol IDs, whatever their
		/// state.
		/// </summary>
		private Result CmdGetSecPortInfo(out ISspCmdData resp)
		{
			Result retCode = Result.NO_ERR;

			resp = new CmdGetSecPortInfoResp();

			// Add the ports
			foreach (Hashtable  portTable in secSockets.Values)
			{
                foreach (SecPort port in portTable.Values)
				{
                    ((CmdGetSecPortInfoResp)resp).AddSecPort(port);
				}
			}

			return retCode;
		}

		/// <summary>
		/// Checks run in order: known protocol, known access level, matching password, port closed;
		/// the first failure answers with its NACK code.
		/// </summary>
		private Result CmdGetSecSocketOpen(NetBuf nbRx, MacAddress macAddress, out ISspCmdData req)
		{
			req	= null;

            SecPort port = new SecPort();
			port.FromByteArray(nbRx);

			if (!secSockets.ContainsKey(port.ProtocolId)) 
			{
				req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.SOCKET_UNKNOWN);
				return (Result.NOK);
			}

			if (!((Hashtable)secSockets[port.ProtocolId]).ContainsKey(port.AccesLevel))
			{
				req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.UNKNOW_ACC_LEVEL);
				return (Result.NOK);
			}

			SecPort secPort = (SecPort)((Hashtable)secSockets[port.ProtocolId])[port.AccesLevel];

			if (secPort.Password != port.Password) 
			{
				req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.WRONG_PWD);
				return (Result.NOK);
			}

			if (secPort.State != SecPort.SocketState.CLOSED)
			{
				// A second open from the MAC address that already holds the port gets
				// SOCKET_ALWAYS_OPEN, and any other client gets BUSY.
				if (secPort.MacAddr == macAddress)
					req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.SOCKET_ALWAYS_OPEN);
				else
					req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.BUSY);

				return (Result.NOK);
			}

            ((SecPort)((Hashtable)secSockets[port.ProtocolId])[port.AccesLevel]).Open(macAddress);
            return (Result.NO_ERR);
        }

		/// <summary>
		/// Payload bytes after the header select one port to close with the same checks as opening;
		/// an empty payload closes every open port.
		/// </summary>
		private Result CmdGetSecSocketClose(NetBuf nbRx, out ISspCmdData req)
		{
			req	= null;

            if ((int)nbRx.usCount > nbRx.Pos)
            {
                SecPort port = new SecPort();
                port.FromByteArray(nbRx);

                if (!secSockets.ContainsKey(port.ProtocolId))
                {
                    req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.SOCKET_UNKNOWN);
                    return (Result.NOK);
                }

                if (!((Hashtable)secSockets[port.ProtocolId]).ContainsKey(port.AccesLevel))
                {
                    req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.UNKNOW_ACC_LEVEL);
                    return (Result.NOK);
                }

                SecPort secPort = (SecPort)((Hashtable)secSockets[port.ProtocolId])[port.AccesLevel];

                if (secPort.Password != port.Password)
                {
                    req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.WRONG_PWD);
                    return (Result.NOK);
                }

                if (secPort.State == SecPort.SocketState.CLOSED)
                {
                    // port not open
                    req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.SOCKET_NOT_OPEN);
                    return (Result.NOK);
                }

                ((SecPort)((Hashtable)secSockets[port.ProtocolId])[port.AccesLevel]).Close();

            }
            else
            {
                foreach (Hashtable portTable in secSockets.Values)
                {
                    foreach (SecPort port in portTable.Values)
                    {
                        if (port.State != SecPort.SocketState.CLOSED)
                            port.Close();
                    }
                }
            }
            return (Result.NO_ERR);			
		}

		/// <summary>
		/// Changing a password needs the port to be open and bound to the MAC address that sent
		/// this request; the new password comes from the request payload.
		/// </summary>
		private Result CmdSecPortSetPwd(NetBuf nbRx, out ISspCmdData req)
		{
            SecPort port = new SecPort();
			port.FromByteArray(nbRx);

			req = null;

			if (!secSockets.ContainsKey(port.ProtocolId)) 
			{
				req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.SOCKET_UNKNOWN);
				return (Result.NOK);
			}
		
			if (!((Hashtable)secSockets[port.ProtocolId]).ContainsKey(port.AccesLevel))
			{
				req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.UNKNOW_ACC_LEVEL);
				return (Result.NOK);
			}

			SecPort secPort = (SecPort)((Hashtable)secSockets[port.ProtocolId])[port.AccesLevel];

			if (secPort.State != SecPort.SocketState.OPEN)
			{
				req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.SOCKET_NOT_OPEN);
				return (Result.NOK);
			}

			// A port held by another client, or one with no bound address, answers BUSY.
			if (null == secPort.MacAddr || !(secPort.MacAddr == sspReqHeader.source))
			{
				req = new NotAcknowlegedInfo(NotAcknowlegedInfo.NACKINFO.BUSY);
				return (Result.NOK);
			}

			((SecPort)((Hashtable)secSockets[port.ProtocolId])[port.AccesLevel]).Password = port.Password;
			return (Result.NO_ERR);
		}

		/// <summary>
		/// Command codes as carried big-endian in the header's command word.
		/// </summary>
		private enum Cmd : ushort
		{
			GET_DEVICE		= 0x0010,
			SECPORT_INFO	= 0x0020,
			SOCKET_OPEN		= 0x0030,
			SOCKET_CLOSE	= 0x0040,
			SECPORT_SETPWD	= 0x0050
		}

		/// <summary>
		/// The codes shifted left by four use the same values as the matching NACKINFO entries;
		/// NO_REPLY makes RxDataFromSubLayer send nothing.
		/// </summary>
		public enum Result
		{
			NOK				= -1,
			NO_ERR			= (0x00 << 4),
			NO_REPLY		= 0xAA,
			NO_CHANGE		= 0x55,
			UNKNOWN_COMMAND = (0x04 << 4),
			UNKNOWN_SECPORT	= (0x06 << 4),
			SOCKET_ALREADY_OPEN = (0x07 << 4),
			UNKNOWN_ENC_ALG	= (0x08 << 4),
			UNKNOWN_ACC_LEVEL = (0x09 << 4),
			MAX_PASSWORD_LEN = (0x0A << 4),
			WRONG_PASSWORD	= (0x0B << 4),
			SOCKET_NOT_OPEN = (0x0C << 4),
			BUSY			= (0x0D << 4)
		}

		// --------------- class CmdGetDeviceResp --------------------
        public class CmdGetDeviceResp : SspSlave.ISspCmdData
		{
			/// <summary>
			/// Numbers give the byte width of each field in the serialized reply.
			/// </summary>
			public uint sud_id;					//  4
			public string name;					// 16
			public uint	sn;						//  4
			public uint sw_ver;					//  4
			public byte	hw_ver;					//	1
			public byte[] add_field;
            
			public CmdGetDeviceResp(uint sud_id, string name, uint sn, uint sw_ver, byte hw_ver, byte[] add_field)
			{
				this.sud_id		= sud_id;
				this.name		= name;
				this.sn			= sn;
				this.sw_ver		= sw_ver;
				this.hw_ver		= hw_ver;
				this.add_field	= add_field;
			}

			public ushort Size
			{
				// 4 + 16 + 4 + 4 + 1 bytes of fixed fields plus one length byte make 30, followed
				// by the optional extra bytes.
				get	{ return (ushort)((add_field == null) ? 30 : 30 + add_field.Length); }
			}

			public byte[] ToByteArray()
			{
				byte[] dst = new byte[Size];
				uint i;
				int  j = 0;

				// SUD ID
				dst[j++] = (byte)(sud_id >> 24);
				dst[j++] = (byte)(sud_id >> 16);
				dst[j++] = (byte)(sud_id >> 8);
				dst[j++] = (byte)(sud_id);
			
				// Device type
				for (i = 0; i < 16; i++) {
					if (i < name.Length)
						dst[j++] = (byte)name[(int)i];
					else		
						dst[j++] = 0;
				}

				// Serial number
				dst[j++] = (byte)(sn >> 24);
				dst[j++] = (byte)(sn >> 16);
				dst[j++] = (byte)(sn >> 8);
				dst[j++] = (byte)(sn);
			
				// FW-Version
				dst[j++] = (byte)(sw_ver >> 24);
				dst[j++] = (byte)(sw_ver >> 16);
				dst[j++] = (byte)(sw_ver >> 8);
				dst[j++] = (byte)(sw_ver);

				// HW-Version
				dst[j++] = hw_ver;
								
				// Additional fields
				if (add_field != null)	{
					// The extra-field count is written as a single byte before the bytes
					// themselves.
					dst[j++] = (byte)add_field.Length;
					add_field.CopyTo(dst, j);
					j += add_field.Length;
				}
				else
					dst[j++] = (byte)0;
							
				return (dst);
			}
		}

		// --------------- class CmdGetSecPortInfoResp --------------
        // CmdGetSecPortInfoResp is a collection of SecPort objects
        public class CmdGetSecPortInfoResp : SspSlave.ISspCmdData
        {
            /// <summary>
            /// Every port serializes to SecPort.Size() bytes, so two ports give 12.
            /// </summary>
            public ushort Size
            {
                get { return (ushort)(secPorts.Count * SecPort.Size()); }
            }

			public ArrayList SecPorts
			{
				get { return (secPorts); }
			}

			public void AddSecPort(SecPort secPort)
			{
				secPorts.Add(secPort);
			}

			public byte[] ToByteArray()
			{
				byte[]	dst = new byte[secPorts.Count * SecPort.Size()];
				int		idx = 0;
			
				foreach(SecPort s in secPorts)
				{
					s.ToByteArray().CopyTo(dst, idx);
					idx += SecPort.Size();
				}
				
				return (dst);
			}

			private ArrayList secPorts = new ArrayList();
        }

		// --------------- class NotAcknowlegedInfo ---------------------
        // NotAcknowlegedInfo is an object
        public class NotAcknowlegedInfo : ISspCmdData
        {
            /// <summary>
            /// Two-byte negative-acknowledgement codes sent big-endian as the whole payload of a
            /// NACK reply.
            /// </summary>
            public enum NACKINFO : ushort
            {
                RESERVED			= 0x00 << 4,
                DEVICE_UNREACHABLE	= 0x01 << 4,
                UNKOWN_CLIENT_ADR	= 0x02 << 4,
                UNKOWN_SERVER_ADR	= 0x03 << 4,
                UNKOWN_CMD			= 0x04 << 4,
                TIMEOUT				= 0x05 << 4,
                SOCKET_UNKNOWN		= 0x06 << 4,
                SOCKET_ALWAYS_OPEN	= 0x07 << 4,
                UNKNOWN_ENC_ALG		= 0x08 << 4,
                UNKNOW_ACC_LEVEL	= 0x09 << 4,
                WRONG_PWD_LEN		= 0x0A << 4,
                WRONG_PWD			= 0x0B << 4,
                SOCKET_NOT_OPEN		= 0x0C << 4,
                BUSY				= 0x0D << 4
            }
            private NACKINFO nackInfo;

            public NotAcknowlegedInfo(NACKINFO nackInfo)
            {
                this.nackInfo = nackInfo;
            }

            public ushort Size
            {
                get { return (2); }
            }

            public byte[] ToByteArray()
            {
                byte[] buf = new byte[2];
                buf[0] = (byte)((ushort)nackInfo >> 8);
                buf[1] = (byte)((ushort)nackInfo);
                return (buf);
            }
        }

        //-------------- class SecPort ------------------
        public class SecPort
        {
            /// <summary>
            /// Encryption algorithm word from the port description; several names share one value.
            /// </summary>
            public enum EncryAlg : ushort
            {
                RESERVED		= 0x00,
                PLAIN_TEXT		= 0x01,
                BASE64			= 0x02,
                CHALLANGE_REPONSE = 0x03,
                RENMENO_DEFINED		= 0x04,
                Aes128C = RENMENO_DEFINED, // name 016's update slave uses; the port names it, the password is compared as sent
                MD5 = CHALLANGE_REPONSE // name of 017's SUSy port (installer password)
            }

            public enum SocketState
            {
                CLOSED,
                OPEN
            }

            /// <summary>
            /// Wire ports default to this layer's protocol ID and plain text until FromByteArray
            /// overwrites them.
            /// </summary>
            private ushort protocolId = PROTOCOL_ID;
            private byte accessLevel;
            private byte reserve;
            private EncryAlg encryAlg = EncryAlg.PLAIN_TEXT;
            private SocketState state = SocketState.CLOSED;
            private string password;
            private Timer closeTimer;
            private MacAddress macAddress;
            private int timeout;
            private SecPortCallBack callBack;

            public ushort ProtocolId
            {
                get { return (protocolId); }
            }

            public byte AccesLevel
            {
                get { return (accessLevel); }
            }

            public EncryAlg EncAlg
            {
                get { return (encryAlg); }
            }
            
            public SocketState State
            {
                get {return(state);}
            }
           

            public string Password
            {
                get { return (password); }
                set { password = value; }
            }

            public MacAddress MacAddr
            {
                get 
                {
                    return macAddress;
                } 
            }

            public SecPort(ushort protocolId, byte accessLevel, EncryAlg encryAlg,
                string password, int timeout, SecPortCallBack callBackFct)
            {
                this.protocolId = protocolId;
                this.accessLevel = accessLevel;
                this.encryAlg = encryAlg;
                this.password = password;
                this.timeout = timeout;
                this.callBack = callBackFct;
            }

            public SecPort()
            {
            }

            // protocolId(2) accessLevel(1) reserve (1) encryAlg (2) ... 
            public static ushort Size()
            {
                return (6);
            }

            /// <summary>
            /// Only the six fixed bytes are written; the password and state are never sent back.
            /// </summary>
            public byte[] ToByteArray()
            {
                byte[] buf = new byte[Size()];

                int idx = 0;

                buf[idx++] = (byte)Tools.HiByte(protocolId);
                buf[idx++] = (byte)Tools.LoByte(protocolId);
                buf[idx++] = accessLevel;
                buf[idx++] = reserve;
                buf[idx++] = (byte)Tools.HiByte((ushort)encryAlg);
                buf[idx++] = (byte)Tools.LoByte((ushort)encryAlg);
                return (buf);
            }

            /// <summary>
            /// Reads the fixed six bytes and then a password prefixed by a 16-bit length; if the
            /// password read throws, the previous password stays, which is null for a new SecPort.
            /// </summary>
            public Result FromByteArray(nWbProtocolStack.NetBuf nbRx)
            {
                protocolId = nbRx.FwdReadWord();
                accessLevel = nbRx.FwdReadByte();
                reserve = nbRx.FwdReadByte();

                try
                {
                    encryAlg = (EncryAlg)(nbRx.FwdReadWord());
                }
                catch (InvalidCastException)
                {
                    return (Result.UNKNOWN_ENC_ALG);
                }

                // variable length
                try
                {
                    byte[] temp = new byte[nbRx.FwdReadWord()];
                    char[] pwdChars = new char[temp.Length];

                    nbRx.CopyToArray(temp, 0, temp.Length);
                    System.Text.ASCIIEncoding encoder = new System.Text.ASCIIEncoding();
                    encoder.GetChars(temp, 0, temp.Length, pwdChars, 0);
                    password = new string(pwdChars);
                }
                catch (Exception) {}

                return (Result.NO_ERR);
            }

            /// <summary>
            /// Binds the port to the client address, starts the close timer and notifies the
            /// callback with the port now open.
            /// </summary>
            public Result Open(MacAddress macAddress)
            {
                this.state = SocketState.OPEN;
                TouchTimer();
                this.macAddress = macAddress;

                if (callBack != null)
                    callBack(this);

                return (Result.NO_ERR);
            }

            /// <summary>
            /// Disposes the timer only when the port was not closed, then clears state and bound
            /// address and notifies the callback.
            /// </summary>
            public Result Close()
            {
                if (state != SocketState.CLOSED)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }

                state = SocketState.CLOSED;
                macAddress = null;

                if (callBack != null)
                    callBack(this);

                return (Result.NO_ERR);
            }

            /// <summary>
            /// Runs on a thread-pool thread when the one-shot timer fires, closing the port.
            /// </summary>
            private void OnTimedEvent(object state)
            {
                Close();
            }

            /// <summary>
            /// Does nothing unless the port is open; the first call arms the timer with the port's
            /// own timeout, later calls re-arm it with SSP_TIMEOUT, and neither repeats.
            /// </summary>
            public void TouchTimer()
            {
                if (SocketState.OPEN == state)
                {
                    if (null == closeTimer)
                    {
                        closeTimer = new Timer(new TimerCallback(OnTimedEvent), null, timeout, Timeout.Infinite);
                    }
                    else
                    {
                        closeTimer.Change(SSP_TIMEOUT, Timeout.Infinite);
                    }
                }
            }
        }

		// Interface for Ssp CMD objects
		interface ISspCmdData
		{
			ushort	Size { get; }
			byte[]	ToByteArray();
		}
		
		/// <summary>
		/// Called from Open and Close, including timer-driven closes, so it may run off the
		/// receiving thread.
		/// </summary>
		public delegate void SecPortCallBack(SecPort secPort);


        /// <summary>
        /// Creates the access-level table for a new protocol ID; a second port with the same
        /// protocol ID and access level replaces the first.
        /// </summary>
        public void AddSecPort(SecPort secPort)
        {
            if (!secSockets.ContainsKey(secPort.ProtocolId))
                secSockets[secPort.ProtocolId] = new Hashtable();
            ((Hashtable)secSockets[secPort.ProtocolId])[secPort.AccesLevel] = secPort;
        }
		
	}
}
