/*
 * Packs and unpacks PPP-style HDLC frames between the upper layer and the sublayer.
 * RxDataFromTopLayer writes a flag, address 0xFF, control 0x03, args.ProtocolID high byte first
 * and the payload, with each byte stuffed by BufferByte, then the complemented CRC and a closing
 * flag. RxDataFromSubLayer feeds bytes one at a time to RecvByte, whose state, escape flag, CRC
 * and nbOut buffer persist between calls, so a frame may span several receive chunks.
 */
using System;
using System.Collections;
using nRenmenoData;
using nWbHardware.Tools;

namespace nWbProtocolStack
{	public class RenmenoNet: CommLayer	{		public const ushort PROTOCOL_ID   = 0x4041;		public const string PROTOCOL_NAME = "RENMENO-NET";


		internal const byte   HDLC_FLAG    = 0x7E;
		internal const byte   HDLC_ESC     = 0x7D;
		internal const byte   HDLC_ADDRESS = 0xFF;
		internal const byte   HDLC_CONTROL = 0x03;
		private  const UInt32 HDLC_ACCM    = 0x000E0000;

		public const ushort MAX_DATA_LEN = 1792;

		private enum RecvState: byte { FLAG, ADDRESS, CONTROL, DATALINK, CRCLOW, CRCHIGH, ENDFLAG }

		private bool           blRecvEsc;
		private RecvState      bRecvState;
		private ushort         usRecvCrc;
		private NetBuf         nbOut = new NetBuf(MAX_DATA_LEN);

		public RenmenoNet(): base(0, RenmenoNet.PROTOCOL_NAME, 0, null)		{

		}

		public override void RxDataFromSubLayer(byte[] data, CommArgs args)		{
			foreach(Byte data1 in data)
			{
				this.RecvByte(data1, args);
			}		}		private void RecvByte(byte bData, CommArgs args)		{
			// Raw 0x11 to 0x13, the bits set in the ACCM mask, are dropped here, since BufferByte
			// always escapes them on send.
			if (bData < 0x20 && ((0x000E0000 & (1 << bData)) != 0))
			{
				return;
			}

			if (bData == HDLC_FLAG)
			{
				// A flag closes a frame only if data has arrived and the CRC over everything,
				// including the CRC bytes themselves, leaves 0xF0B8, the good residual of PPP's
				// FCS-16.
				if (bRecvState == RecvState.DATALINK && nbOut.usCount > 0 && usRecvCrc == 0xF0B8)
				{
					// Drop the two CRC bytes, then move the leading two-byte protocol id into
					// args.
					nbOut.CutBytesFromEnd(2);
					nbOut.SetPosToStart();
					args.ProtocolID = nbOut.FwdReadWord();
					nbOut.CutBytesFromStart(2);

					Byte [] arrTest = new Byte[nbOut.usCount];
					nbOut.SetPosToStart();
					nbOut.CopyToArray(arrTest, 0, nbOut.usCount);
					nbOut.Reset();
					TxDataToTopLayer(arrTest, args);
				}

				// Any flag, whether or not it closed a frame, opens a fresh one.
				this.blRecvEsc  = false;
				this.usRecvCrc  = 0xFFFF;
				bRecvState = RecvState.ADDRESS;
				nbOut.Reset();
				return;
			}

			if (bData == HDLC_ESC)
			{
				if (this.blRecvEsc)
				{
					// Two escapes in a row discard the frame until the next flag.
					bRecvState  = RecvState.FLAG;
					return;
				}
				this.blRecvEsc  = true;
				return;
			}

			if (this.blRecvEsc)
			{
				// For example, 7D 5E becomes 0x7E.
				bData ^= 0x20;
				this.blRecvEsc = false;
			}

			this.usRecvCrc  = cCrc.Update(this.usRecvCrc, bData);
			if (this.bRecvState == RecvState.ADDRESS)
			{
				// Any other byte leaves the state at ADDRESS.
				if (bData == HDLC_ADDRESS)
				{
					bRecvState = RecvState.CONTROL;
					return;
				}
			}
			else if (bRecvState== RecvState.CONTROL)
			{
				if (bData == HDLC_CONTROL)
				{
					bRecvState = RecvState.DATALINK;
					return;
				}
				else
				{
					bRecvState = RecvState.FLAG;
					return;
				}
			}
			else if (bRecvState == RecvState.DATALINK)
			{
				nbOut.FwdWriteByte(bData);
				// The limit is 1796, which is the 1792 payload bytes plus 2 protocol-id bytes and
				// 2 CRC bytes; anything longer is discarded.
				if (nbOut.usCount >= RenmenoNet.MAX_DATA_LEN + 4)
				{
					bRecvState = RecvState.FLAG;
					nbOut.Reset();
				}
			}		}		public override void RxDataFromTopLayer(byte[] sendBuf, CommArgs args)		{
			ushort  usTempCrc = 0xFFFF;
			byte    bChar;

			System.Collections.ArrayList al = new ArrayList(6 + sendBuf.Length);

			// Header
			al.Add(HDLC_FLAG);

			al.AddRange(this.BufferByte(HDLC_ADDRESS));
			usTempCrc = cCrc.Update(usTempCrc, HDLC_ADDRESS);
			al.AddRange(this.BufferByte(HDLC_CONTROL));
			usTempCrc = cCrc.Update(usTempCrc, HDLC_CONTROL);

			// add data link protocol
			bChar = (byte)(args.ProtocolID >> 8);
			al.AddRange(this.BufferByte(bChar));
			usTempCrc = cCrc.Update(usTempCrc, bChar);

			bChar = (byte)(args.ProtocolID & 0x00FF);
			al.AddRange(this.BufferByte(bChar));
			usTempCrc = cCrc.Update(usTempCrc, bChar);

			for (int i = 0; i < sendBuf.Length; i++)
			{
				bChar = sendBuf[i];
				al.AddRange(this.BufferByte(bChar));
				usTempCrc = cCrc.Update(usTempCrc, bChar);
			}
			// ~crcCk
			usTempCrc = (ushort) ~usTempCrc;

			// The CRC goes out low byte first.
			bChar = (byte)(usTempCrc & 0x00FF);
			al.AddRange(this.BufferByte(bChar));
			bChar = (byte)(usTempCrc >> 8);
			al.AddRange(this.BufferByte(bChar));

			al.Add(HDLC_FLAG);

			TxDataToSubLayer((byte[])al.ToArray(typeof(byte)), args);		}		private byte[] BufferByte(byte bData)		{
			byte[] arrRet = null;
			if (bData < 0x20)
			{
				if ((RenmenoNet.HDLC_ACCM & (1 << bData)) != 0)
				{
					// For example, 0x11 is sent as 7D 31, while unmasked control bytes go out raw.
					bData ^= 0x20;
					arrRet = new byte[] {HDLC_ESC, bData};
				}
				else
				{
					arrRet = new byte[] {bData};
				}
			}
			else
			{
				switch (bData)
				{
					case HDLC_ESC:
					case HDLC_FLAG:
						// 0x7E becomes 7D 5E and 0x7D becomes 7D 5D, so neither appears raw inside
						// a frame.
						bData ^= 0x20;
						arrRet = new byte[] {HDLC_ESC, bData};
						break;
					default:
						arrRet = new byte[] {bData};
						break;
				}
			}

			return arrRet;
		}	}}
