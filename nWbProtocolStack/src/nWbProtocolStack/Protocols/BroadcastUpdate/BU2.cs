/*
 * Implements the Broadcast Update 2.0 layer on top of another CommLayer. Telegram builds a frame
 * in memory: a 28-byte header followed by an optional payload, with multi-byte fields written low
 * byte first. The header holds a control word, destination and source addresses (each a D2PAdr),
 * status fields, a command, a parameter count and an object number. Send takes bytes that are
 * already built, tags them with a CommArgs naming this protocol in the master role, and passes
 * them to the sub layer under a lock.
 */
using System;

using nWbProtocolStack;

namespace nWbProtocolStack.Protocols.BroadcastUpdate
{
	public class BU2 : CommLayer
	{
        /// <summary>
        /// Address of one end of a telegram; only Func can change after construction.
        /// </summary>
        public class D2PAdr
        {
            private ushort wSusyID;
            /// <summary>
            /// Held as ulong, but Telegram.Value writes only its low four bytes, so any higher bits
            /// are dropped from the frame.
            /// </summary>
            private ulong dwSN;
            private byte bDevice; 
            private byte bFunc; 

            public D2PAdr(ushort SusyID, ulong SN
                       ,byte  Device
                       ,byte  Func)
            {
                wSusyID = SusyID;
                dwSN   = SN ;
                bDevice = Device; 
                bFunc   = Func ;
            }

            public ushort SusyID
            {
                get
                {
                    return wSusyID ;
                }
            }
            public ulong SerNo
            {
                get
                {
                    return dwSN ;
                }
            }
            public byte Device
            {
                get
                {
                    return bDevice ; 
                }
            }
            public byte Func
            {
                get
                {
                    return bFunc;
                }
                set
                {
                    bFunc = value ;
                }
            }
        }

        public class Telegram
        {
            private ushort wCtrl;
            private BU2.D2PAdr Dst;
            private BU2.D2PAdr Src;

            private byte bStatus;
            private byte bReturn;
            private ushort wTransmissionID;
            private ushort wTxCnt;

            private byte bCmd;
            private byte bParamCnt;
            private ushort wObjNo;

            private byte[] payload;

            public Telegram( ushort Ctrl, 
                            ushort DstSusy, ulong DstSer, byte DstDev, byte DstFkt,
                            ushort SrcSusy, ulong SrcSer, byte SrcDev, byte SrcFkt,
                            byte Cmd, byte PCnt, ushort ObjNum) 
            {
                wCtrl = Ctrl;
                Dst   = new BU2.D2PAdr(DstSusy, DstSer, DstDev , DstFkt);
                Src   = new BU2.D2PAdr(SrcSusy, SrcSer, SrcDev , SrcFkt);

                // Status, return code, transmission ID and transmission counter have no setters.
                // Every serialized telegram therefore carries 0, 0, 0 and 0x8000 in them, so bytes
                // 18 to 23 read 00 00 00 00 00 80.
                bStatus  = 0;
                bReturn  = 0;
                wTxCnt           = 0x8000;
                wTransmissionID  = 0;
                
                bCmd     = Cmd ;
                bParamCnt = PCnt ; 
                wObjNo   = ObjNum ; 
            }

            public ushort Ctrl
            {
                get{ return(wCtrl); }
                set {wCtrl = value;}
            }

            public byte[] Payload
            {
                get {return payload;}
                set {payload=value;}
            }
            /// <summary>
            /// Builds a new array on each get: 28 header bytes plus the payload length, or just 28
            /// when Payload is null. Changes to Ctrl, Func or Payload show up in the next read.
            /// </summary>
            public byte[] Value
            {
                get 
                {
                    int size = 28; //telegram header
                    if(payload!=null)
                        size+= payload.Length; //payload

                    byte[] bytes = new byte [size];

                    // Little-endian: Ctrl 0xA0E5 gives bytes[0] = 0xE5 and bytes[1] = 0xA0.
                    bytes [0] = (byte) (wCtrl & 0xff);
                    bytes [1] = (byte) (wCtrl >> 8);

                    bytes [2] = (byte) (Dst.SusyID & 0xff);
                    bytes [3] = (byte) (Dst.SusyID >> 8);

                    // Serial number 0x112345678 yields 78 56 34 12 here; the leading 1 above bit
                    // 31 is lost.
                    bytes [4]  = (byte) (Dst.SerNo & 0xff);
                    bytes [5]  = (byte) ((Dst.SerNo >> 8 ) & 0xff);
                    bytes [6]  = (byte) ((Dst.SerNo >> 16 ) & 0xff);
                    bytes [7]  = (byte) ((Dst.SerNo >> 24 ) & 0xff);

                    bytes [8] = Dst.Device;
                    bytes [9] = Dst.Func ; 


                    bytes [10] = (byte) (Src.SusyID & 0xff);
                    bytes [11] = (byte) (Src.SusyID >> 8);

                    bytes [12]  = (byte) (Src.SerNo & 0xff);
                    bytes [13]  = (byte) ((Src.SerNo >> 8 ) & 0xff);
                    bytes [14]  = (byte) ((Src.SerNo >> 16 ) & 0xff);
                    bytes [15]  = (byte) ((Src.SerNo >> 24 ) & 0xff);

                    bytes [16] = Src.Device;
                    bytes [17] = Src.Func ; 

                    bytes [18] = bStatus;
                    bytes [19] = bReturn;

                    bytes [20] = (byte) (wTransmissionID & 0xff);
                    bytes [21] = (byte) (wTransmissionID >> 8);

                    bytes [22] = (byte) (wTxCnt & 0xff);
                    bytes [23] = (byte) (wTxCnt >> 8);

                    bytes [24] = bCmd;
                    bytes [25] = bParamCnt;

                    bytes [26] = (byte) (wObjNo & 0xff);
                    bytes [27] = (byte) (wObjNo >> 8);  

                    // The payload goes right after the header at offset 28, the same offset
                    // HEADER_SIZE names, so the literal here and that constant must change
                    // together.
                    if(payload!=null)
                    {
                        //copy payload into byte array
                        Array.Copy(payload, 0, bytes, 28, payload.Length);
                    }

                    return bytes;
                }
            }
        }


        public const ushort PROTOCOL_ID   = 0x6065; 
        public const string PROTOCOL_NAME = "Broadcast Update 2.0";
        public const int PROTOCOL_VERSION = 0x01;
        private const int MAX_SEGMENT_SIZE = 1024 ; 
        private const int MIN_INHIBIT_TIME = 250 ;
        private const int HEADER_SIZE = 28 ; // payload offset in telegram
                
        
		/// <summary>
		/// Passes the identity constants and the sub layer to the CommLayer base; the sub layer is
		/// also assigned to UsedSubLayer.
		/// </summary>
		public BU2(CommLayer subLayer) : base(PROTOCOL_ID, PROTOCOL_NAME, PROTOCOL_VERSION, subLayer )
        {
            UsedSubLayer = subLayer;
		}

		public void Send(byte[] sendBuf)
		{
			// Locks on the SecuritySwitch type object, so this send is serialized with any other
			// code that locks the same object.
			lock(typeof(SecuritySwitch))
			{
				// A fresh CommArgs on each call. Only the ID, protocol and role are set, so the IP
				// stays IPAddress.None and the adapter stays UNKNOWN.
				CommArgs args = new CommArgs();
				args.ProtocolID = PROTOCOL_ID;
				args.Protocol = CommArgs.ProtocolList.BU2;
				args.ProtocolAppearance = CommArgs.Appearance.MASTER;

				// sendBuf goes down unchanged; no Telegram header is added here.
				TxDataToSubLayer(sendBuf, args);
			}//lock
		}


	}//BU2
}
