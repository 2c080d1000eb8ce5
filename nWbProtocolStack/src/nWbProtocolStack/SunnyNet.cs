using nWbProtocolStack;
using nRenmenoData;

namespace nWbProtocolStack
{	public class SunnyNet: CommLayer	{		public const ushort PROTOCOL_ID   = 0;		public const string PROTOCOL_NAME = "SUNNY-NET";

		/// <summary>
		/// Payload bytes only; the working buffers are twice this size to leave room for framing.
		/// </summary>
		internal const ushort SUNNY_NET_MAX_DATA_LEN  = 300;
		internal const byte   SUNNY_NET_SYNC          = 0xAA;
		internal const byte   SUNNY_NET_STARTFLAG     = 0x68;
		internal const byte   SUNNY_NET_ENDFLAG       = 0x16;
		/// <summary>
		/// Bytes at the front of the payload that the length byte does not count.
		/// </summary>
		internal const byte   SUNNY_NET_HEADERSIZE    = 7;

		private NetBuf nbOut;
		private NetBuf nbIn;
		private NetBuf nbInPkt;

		private enum RecvState: byte { STARTFLAG1, LENGTH1, LENGTH2, STARTFLAG2, CONTENT, CRC1, CRC2, ENDFLAG }
		private RecvState bRecvState;
		private byte bRecvLength;
		private ushort usRecvCrc16, usRecvContentCrc16;

		public SunnyNet(): base(SunnyNet.PROTOCOL_ID, SunnyNet.PROTOCOL_NAME, 0, null)		{
			Init();
		}

		/// <summary>
		/// Output and input buffers hold twice the maximum payload.
		/// </summary>
		private void Init()		{			nbOut   = new NetBuf((ushort) (SunnyNet.SUNNY_NET_MAX_DATA_LEN * 2));
			nbIn    = new NetBuf((ushort) (SunnyNet.SUNNY_NET_MAX_DATA_LEN * 2));
			nbInPkt = new NetBuf(SunnyNet.SUNNY_NET_MAX_DATA_LEN);
		}		public override void RxDataFromTopLayer(byte[] sendBuf, CommArgs args)		{
			NetBuf nbData = new NetBuf((ushort) sendBuf.Length);
			nbData.InsertCollection(sendBuf);
			// The whole buffer is framed; its count is the payload length.
			byte[] sunnyPack = SendPack(nbData, nbData.usCount);
			this.TxDataToSubLayer(sunnyPack, args);		}

		// constructs a frame with start frame, length and cksum calculated and end frame
		public byte[] SendPack(NetBuf nbData, ushort usLen)		{
			ushort	usTempCrc16;
			byte	bChar;
			ushort	usIndex;

			// now construct the packet with necessary data
			nbOut.Reset();

			// start of string
			nbOut.FwdWriteByte(SunnyNet.SUNNY_NET_STARTFLAG);
			// length without the header, sent twice
			nbOut.FwdWriteByte((byte) (usLen - SunnyNet.SUNNY_NET_HEADERSIZE));
			// Length is repeated so the receiver can check it against the first copy.
			nbOut.FwdWriteByte((byte) (usLen - SunnyNet.SUNNY_NET_HEADERSIZE));
			// start of string
			nbOut.FwdWriteByte(SunnyNet.SUNNY_NET_STARTFLAG);

			nbData.SetPosToStart();
			usTempCrc16 = 0;
			for (usIndex = 0; usIndex < usLen; usIndex++)
			{
				bChar = nbData.FwdReadByte();
				nbOut.FwdWriteByte(bChar);
				// Checksum is a plain 16-bit sum of payload bytes; it wraps on overflow.
				usTempCrc16 += bChar;
			}

			// set Crc16 and End of frame
			bChar = (byte)(usTempCrc16 & 0x00FF);
			// Checksum goes low byte first, then high byte.
			nbOut.FwdWriteByte(bChar);

			bChar = (byte)(usTempCrc16 >> 8);
			nbOut.FwdWriteByte(bChar);

			nbOut.FwdWriteByte(SunnyNet.SUNNY_NET_ENDFLAG);

			nbOut.SetPosToStart();
			byte[] arrTest = new byte[nbOut.usCount];
			nbOut.CopyToArray(arrTest, 0, nbOut.usCount);

			return arrTest;
		}		public override void RxDataFromSubLayer(byte[] data, CommArgs args)		{
			// Each chunk is parsed byte by byte; partial frames carry over in the receive state
			// between calls.
			nbIn.Reset();
			nbIn.InsertCollection(data);
			nbIn.SetPosToStart();
			for (int i = 0; i < nbIn.usCount; i++)
			{
				RecvUnpack(nbIn.FwdReadByte(), args);
			}
		}		private void RecvUnpack(byte bChar, CommArgs args)		{
			bool bStateError = false;

			switch (bRecvState)
			{
				case RecvState.STARTFLAG1: if (bChar == SunnyNet.SUNNY_NET_STARTFLAG)
										   {
											   bRecvState = RecvState.LENGTH1;
										   }
					// else:
					// keep waiting for right startflag
					bRecvLength = 0;
					// Counters restart on every byte seen while waiting for the start flag.
					usRecvCrc16 = 0;
					usRecvContentCrc16 = 0;
					// make receive packet length zero
					nbInPkt.Reset();
					break;
				case RecvState.LENGTH1: bRecvLength = bChar;
					bRecvState  = RecvState.LENGTH2;
					break;
				// Mismatched length copies drop the frame and go back to waiting for a start flag.
				case RecvState.LENGTH2: if (bRecvLength != bChar)
										bStateError = true;
					else
						bRecvState = RecvState.STARTFLAG2;
					break;
				case RecvState.STARTFLAG2: if (bChar != SunnyNet.SUNNY_NET_STARTFLAG)
										   bStateError = true;
					else
						bRecvState = RecvState.CONTENT;
					break;
				case RecvState.CONTENT: usRecvContentCrc16 += bChar;
					nbInPkt.FwdWriteByte(bChar);
					// Content ends after length plus header bytes, e.g. length 10 means 17 content
					// bytes.
					if (nbInPkt.usCount == bRecvLength + SunnyNet.SUNNY_NET_HEADERSIZE)
					{
						bRecvState = RecvState.CRC1;
					}
					// else content shall continue to receive
					break;
				case RecvState.CRC1: usRecvCrc16 += bChar;
					bRecvState  = RecvState.CRC2;
					break;
				// High checksum byte is weighted by 256 to rebuild the little-endian sum.
				case RecvState.CRC2: usRecvCrc16 += (ushort)(bChar * 256);
					if (usRecvCrc16 != usRecvContentCrc16)
						bStateError = true;
					else
						bRecvState = RecvState.ENDFLAG;
					break;
				case RecvState.ENDFLAG: if (bChar != SunnyNet.SUNNY_NET_ENDFLAG)
										bStateError = true;
					else
					{
						// now we got the whole pkt, pass it to upper layer
						// pkt contains HEADER + DATABLOCK
						byte[] arrTest = new byte[nbInPkt.usCount];
						nbInPkt.SetPosToStart();
						nbInPkt.CopyToArray(arrTest, 0, nbInPkt.usCount);
						nbInPkt.Reset();

						// Received frames go up tagged with the Renmeno-Net protocol id.
						args.ProtocolID = 0x4041;
						TxDataToTopLayer(arrTest, args);

						// now make temp receival status to start flag
						bRecvState = RecvState.STARTFLAG1;
					}
					break;
			}

			// Any error drops the partial frame; buffers are cleared at the next start flag.
			if (bStateError)
			{
				// recv fail, wait for the next start flag
				bRecvState         = RecvState.STARTFLAG1;
			}		}	}}
