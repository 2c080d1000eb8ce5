/*
 * Implements the slave side of SUSy 2.0 on top of a lower comm layer. RxDataFromSubLayer takes
 * frames of this protocol that carry its MAC, runs one command handler and always answers through
 * Send. Each handler returns the reply command, which lastCmd carries into the header that Send
 * writes, and may also set a payload. A firmware download runs as a sequence: PROGRAM_FLASH checks
 * the area in the information block and opens a CmdProgramDataResp. PROGRAM_DATA packets then
 * write the archive to a file in DirDownload, while currFWId, ms, lastRx and the counters hold the
 * transfer state, and the last packet is answered with the CRC. A one-second timer calls the reset
 * handler when a transfer stalls for a minute.
 */
using System;
using System.Text;

namespace nSUSy2
{
    /// <summary>
    /// SUSy 2.0 Slave.
    /// </summary>
    public class SUSySlave : nWbProtocolStack.CommLayer
    {
        #region Public members

        public const ushort PROTOCOL_ID = 0x4045;
        public const string PROTOCOL_NAME = "SUSy 2.0";
        public const int PROTOCOL_VERSION = 2;
        /// <summary>
        /// Largest payload of one PROGRAM_DATA packet, and the initial length requested from the
        /// master.
        /// </summary>
        public const int BLOCK_SIZE = 1360;

        /// <summary>
        /// Milliseconds without a PROGRAM_DATA packet after which OnTimedEvent gives up the
        /// transfer.
        /// </summary>
        public const int SUSy_TIMEOUT = 60000; // 1 min

        public delegate void CmdHandler( object sender );
        /// <summary>
        /// Raised one second after a RESET reply and when a transfer times out; both happen on
        /// threads other than the receiving one.
        /// </summary>
        public virtual event CmdHandler OnCmdReset
        {
            add { cmdResetHandler += value; }
            remove { cmdResetHandler -= value; }
        }
        CmdHandler cmdResetHandler;

        public delegate void ReceivedPacket( object sender, int totalPackets, int packetNo, int paketSize, int duration, int offset );
        /// <summary>
        /// Raised for each accepted PROGRAM_DATA packet; exceptions thrown by subscribers are
        /// swallowed.
        /// </summary>
        public event ReceivedPacket ReceivePacketEvent
        {
            add { receivePacketHandler += value; }
            remove { receivePacketHandler -= value; }
        }
        ReceivedPacket receivePacketHandler;

        public SUSySlave( nWbProtocolStack.CommLayer subLayer, nSSP.SspSlave ssp ) : base( PROTOCOL_ID, PROTOCOL_NAME, PROTOCOL_VERSION, subLayer )
        {
            this.ssp = ssp;
            this.lastRx = 0;
            // Due time 0 and period 1000 ms: OnTimedEvent runs every second from construction, but
            // acts only while lastRx is nonzero.
            this.closeTimer = new System.Threading.Timer( new System.Threading.TimerCallback( OnTimedEvent ), null, 0, 1000 );
            this.sib = null;
            // Default address until MAC is set; incoming frames are matched against it.
            myMacAddress = new nWbProtocolStack.MacAddress( 0x01, 0x02, 0x03, 0x04, 0x05, 0x06 );
        }

        /// <summary>
        /// Must be set before PROGRAM_FLASH; the archive is written below it.
        /// </summary>
        public string DirDownload
        {
            get { return downloadPath; }
            set { downloadPath = value; }
        }

        private string downloadPath;

        /// <summary>
        /// Must be set before ERASE, INFO_SYS or PROGRAM_FLASH, whose handlers read the bin areas
        /// or the whole block from it.
        /// </summary>
        public cSib SusyInformationBlock
        {
            get { return sib; }
            set { sib = value; }
        }

        public nWbProtocolStack.MacAddress MAC
        {
            get
            {
                return myMacAddress;
            }
            set
            {
                myMacAddress = value;
            }
        }

        private nWbProtocolStack.MacAddress myMacAddress;

        public override void RxDataFromSubLayer( byte[] rxData, nWbProtocolStack.CommArgs rxArgs )
        {
            // Frames of other protocols are ignored without an answer.
            if( rxArgs.ProtocolID != PROTOCOL_ID )
                return;

            nWbProtocolStack.NetBuf nbRx = new nWbProtocolStack.NetBuf( (ushort)rxData.Length );
            nbRx.InsertCollection( rxData );
            nbRx.SetPosToStart();

            nWbProtocolStack.MacAddress addrDst = new nWbProtocolStack.MacAddress();
            nWbProtocolStack.MacAddress addrSrc = new nWbProtocolStack.MacAddress();
            // Bytes 0 to 5 go into addrDst and bytes 6 to 11 into addrSrc; the 14-byte header ends
            // with the command word.
            Array.Copy( rxData, 0, addrDst.Address, 0, 6 );
            Array.Copy( rxData, 6, addrSrc.Address, 0, 6 );

            nbRx.SetPosToStart();
            nbRx.AdvancePos( 12 );  // Skipping addresses.

            lastCmd = nbRx.FwdReadWord();
            // After the cut, the buffer starts at the command's parameters, where the handlers
            // read them.
            nbRx.CutBytesFromStart( 14 );  // Cutting off header.

            ISUSyCmdData cmdResp = null;  // Prepare in any case response.

            // Only frames whose bytes 6 to 11 compare equal to MAC are handled; anything else gets
            // no reply.
            if( addrSrc == myMacAddress )
            {
                // Bytes 0 to 5 of the request become bytes 6 to 11 of the reply.
                rxArgs.MacAddress = addrDst.Address;  // Save it for sending response.

                // With an SSP slave attached, the command runs only while the slave reports this
                // protocol and address as free; otherwise the reply is NAK.
                if( ssp == null || ssp.IsFree( SUSySlave.PROTOCOL_ID, addrDst ) )
                {
                    // An undefined command code is answered with NAK; a defined code without a
                    // case here keeps its own value and is sent back unchanged.
                    if( Enum.IsDefined( typeof( Cmd ), lastCmd ) )
                    {
                        switch( (Cmd)lastCmd )
                        {
                            case Cmd.ERASE:
                                // CmdErase sets no payload, so this reply is the header alone.
                                lastCmd = (ushort)CmdErase( nbRx );
                                break;

                            case Cmd.INFO_SYS:
                                lastCmd = (ushort)CmdInfoSys( out cmdResp );
                                break;

                            case Cmd.MEMORY_DATA:
                                lastCmd = (ushort)CmdMemoryData( nbRx, out cmdResp );
                                break;

                            case Cmd.MEMORY_READ:
                                lastCmd = (ushort)CmdMemoryRead( out cmdResp );
                                break;

                            case Cmd.PROGRAM_DATA:
                                lastCmd = (ushort)CmdProgramData( nbRx, out cmdResp );
                                break;

                            case Cmd.PROGRAM_FLASH:
                                lastCmd = (ushort)CmdProgramFlash( nbRx, out cmdResp );
                                break;

                            case Cmd.RESET:
                                lastCmd = (ushort)CmdReset( out cmdResp );
                                break;

                            case Cmd.VERSION:
                                lastCmd = (ushort)CmdVersion( out cmdResp );
                                break;

                            default:
                                break;
                        }
                    }
                    else
                        lastCmd = (ushort)Cmd.NAK;
                }
                else
                    lastCmd = (ushort)Cmd.NAK;

                // Build proper comm layer response.
                nWbProtocolStack.CommArgs respArgs = new nWbProtocolStack.CommArgs( rxArgs.IP, rxArgs.Port );
                // The reply goes back to the request's IP and port as a SUSy slave frame of this
                // protocol.
                respArgs.ProtocolID = PROTOCOL_ID;
                respArgs.Protocol = nWbProtocolStack.CommArgs.ProtocolList.SUSY;
                respArgs.ProtocolAppearance = nWbProtocolStack.CommArgs.Appearance.SLAVE;
                respArgs.MacAddress = rxArgs.MacAddress;  // Destination.

                // Send the response data if there is any, otherwise only the header.
                if( cmdResp != null )
                    Send( cmdResp.ToByteArray(), respArgs );
                else
                    Send( null, respArgs );
            }
        }

        /// <summary>
        /// Puts a 14-byte header (this MAC, the given address and lastCmd) in front of the payload,
        /// passes the frame down and always returns 0. When called outside RxDataFromSubLayer, it
        /// sends the reply code of the last handled frame.
        /// </summary>
        public int Send( byte[] sendBuf, nWbProtocolStack.CommArgs txArgs )
        {
            ushort dataSize = (ushort)( sendBuf != null ? sendBuf.Length : 0 );
            byte[] txBuf = new byte[14 + dataSize];
            int pos = 0;

            // Source address.
            Array.Copy( this.myMacAddress.Address, 0, txBuf, pos, 6 );
            pos += 6;

            // Destination address.
            Array.Copy( txArgs.MacAddress, 0, txBuf, pos, 6 );
            pos += 6;

            // Command.
            byte[] protLen = System.BitConverter.GetBytes( lastCmd );
            // BitConverter gives host byte order; reversing puts the high byte first on
            // little-endian machines, so a code of 0x0102 goes out as 01 02.
            Array.Reverse( protLen, 0, protLen.Length );
            Array.Copy( protLen, 0, txBuf, pos, 2 );
            pos += 2;

            if( dataSize != 0 )
            {
                // Insert payload in buffer.
                Array.Copy( sendBuf, 0, txBuf, pos, sendBuf.Length );
            }

            TxDataToSubLayer( txBuf, txArgs );

            return 0;
        }
        #endregion
        #region Private members

        /// <summary>
        /// 0xFFFF means no area is chosen. ERASE and PROGRAM_FLASH set it, after which
        /// PROGRAM_FLASH and PROGRAM_DATA accept only that id, or any id while it is 0xFFFF.
        /// </summary>
        private ushort currFWId = 0xffff;  // Assume "ALL" first

        /// <summary>
        /// Holds the command of the frame being handled, replaced by the reply code before Send
        /// writes it.
        /// </summary>
        private ushort lastCmd;

        /// <summary>
        /// Handler for INFO_SYS command.
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        private Cmd CmdInfoSys( out ISUSyCmdData resp )
        {
            resp = null;
            try
            {
                // The block is only stored here; it is serialized when the reply is sent.
                resp = new CmdInfoSysResp(sib);
                return Cmd.INFO_SYS_REPLY;
            }
            catch( Exception e )
            {
                DebugOut( e.Message );
            }
            return Cmd.NAK;
        }

        /// <summary>
        /// Handler for ERASE command.
        /// </summary>
        /// <param name="nbRx"></param>
        /// <returns></returns>
        private Cmd CmdErase( nWbProtocolStack.NetBuf nbRx )
        {
            try
            {
                // Parameter block: address (dword), size (dword), area id (word); PROGRAM_FLASH
                // and PROGRAM_DATA use the same layout.
                uint addr = nbRx.FwdReadDword();
                uint size = nbRx.FwdReadDword();
                ushort fetId = nbRx.FwdReadWord();
                // 0xFFFF selects all areas and is kept in currFWId, which lets the following
                // PROGRAM_FLASH choose any area.
                if( fetId == 0xffff || sib.binAreas.Contains( fetId ) )
                {
                    currFWId = fetId;
                    cSib.BinArea nextBinArea = (cSib.BinArea)sib.binAreas[currFWId];
                    // Acknowledged when the id names no area, or when the area starts at addr,
                    // holds at least size bytes and is not read-only; nothing is erased here.
                    // Every other case falls through to NAK, with the branch below only printing
                    // the reason.
                    if( nextBinArea == null || nextBinArea.DataLength >= size && nextBinArea.StartAddr == addr && nextBinArea.RWMode != cSib.BinArea.Mode.RO )
                    {
                        // No more verification possible.
                        return Cmd.ERASE_REPLY;
                    }
                    else
                    {
                        if( nextBinArea.DataLength >= size && nextBinArea.StartAddr == addr )
                        {
                            switch( nextBinArea.RWMode )
                            {
                                case cSib.BinArea.Mode.RO:
                                    DebugOut( string.Format( "{0} {1} {2} {3}", "Binarea is read only", addr.ToString("x8"), size.ToString("x4"), fetId.ToString("x2") ) );
                                    break;

                                case cSib.BinArea.Mode.RW:
                                    DebugOut( "BinArea is read/write" );
                                    break;

                                case cSib.BinArea.Mode.WO:
                                    DebugOut( "BinArea is write only" );
                                    break;

                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch( Exception ex )
            {
                // A null SusyInformationBlock throws above, and the command is answered NAK.
                DebugOut( ex.Message );
            }
            return Cmd.NAK;
        }

        /// <summary>
        /// Handler for MEMORY_DATA command.
        /// </summary>
        /// <param name="nbRx"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        private Cmd CmdMemoryData( nWbProtocolStack.NetBuf nbRx, out ISUSyCmdData resp )
        {
            // Consumes the same ten-byte parameter block as ERASE; the command is always answered
            // NAK.
            uint addr = nbRx.FwdReadDword();
            uint size = nbRx.FwdReadDword();
            ushort proccId = nbRx.FwdReadWord();

            resp = null;
            return Cmd.NAK;
        }

        /// <summary>
        /// Handler for MEMORY_READ command.
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        private Cmd CmdMemoryRead( out ISUSyCmdData resp )
        {
            resp = null;
            return Cmd.NAK;
        }

        // Package data will be saved into this stream
        System.IO.FileStream ms = null;
        // The whole filename incl. path to download archive
        private string downloadFile;
        // Tick count of the last received package, 0 if no transfer is monitored
        private int lastRx;

        /// <summary>
        /// Tracks the offset, remaining size, next length and running CRC of the transfer that
        /// PROGRAM_FLASH opened; it is also the payload of each PROGRAM_DATA reply.
        /// </summary>
        private CmdProgramDataResp cmdProgramDataResp;

        /// <summary>
        /// Handler for PROGRAM_DATA command.
        /// </summary>
        /// <param name="nbRx"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        private Cmd CmdProgramData( nWbProtocolStack.NetBuf nbRx, out ISUSyCmdData resp )
        {
            resp = null;
            Cmd respCmd = Cmd.NAK;
            try
            {
                uint addr = nbRx.FwdReadDword();
                uint size = nbRx.FwdReadDword();
                ushort fetId = nbRx.FwdReadWord();
                // The area id must be a real one and must match the area chosen before, or any
                // area while none is chosen.
                if( 0xffff != fetId && ( 0xffff == currFWId || fetId == currFWId ) )
                {
                    currFWId = fetId;
                    // A packet is taken only after PROGRAM_FLASH, at exactly the next expected
                    // offset and with at most BLOCK_SIZE bytes; anything else ends as NAK and
                    // closes the transfer.
                    if( cmdProgramDataResp != null && cmdProgramDataResp.Offset == addr && SUSySlave.BLOCK_SIZE >= size )
                    {
                        // Copy package data into buffer
                        Byte[] readBuf = new Byte[size];
                        int offset = 0;
                        // Copies size bytes of payload. In the first packet, at offset 0, they
                        // begin with a 16-bit name length read in host byte order, followed by the
                        // name.
                        nbRx.CopyToArray(readBuf, 0, readBuf.Length);

                        // Check for download archive named and path
                        if( ms == null && addr == 0)
                        {
                            // First UINT16 specifies the length of the following filename
                            int dataLength = BitConverter.ToInt16(readBuf, 0);
                            // Next string data behind length descriptor defines the filename
                            string downloadFilename = Encoding.ASCII.GetString( readBuf, 2, dataLength );
                            // Build absolute path now
                            downloadFile = DirDownload + "\\" + downloadFilename + ".zip";
                            // The archive has to stay inside the download directory
                            string downloadBase = System.IO.Path.GetFullPath( DirDownload + "\\" );
                            // Example: with DirDownload C:\dl, the name "fw" gives C:\dl\fw.zip,
                            // while "..\fw" resolves to C:\fw.zip and is refused. The IOException
                            // then ends as NAK; an accepted archive is created or overwritten with
                            // FileMode.Create.
                            if( !System.IO.Path.GetFullPath( downloadFile ).StartsWith( downloadBase, StringComparison.OrdinalIgnoreCase ) )
                            {
                                throw new System.IO.IOException( "Download archive name is outside of the download directory." );
                            }
                            // And open file stream for writing
                            ms = new System.IO.FileStream(downloadFile, System.IO.FileMode.Create);
                            // Rest of package must be written now
                            offset = 2 + dataLength;
                        }

                        // Data buffer will be saved in stream
                        ms.Write(readBuf, offset, readBuf.Length - offset);

                        // The CRC runs over the whole payload, including the name header of the
                        // first packet, and continues from the value left by the previous packet.
                        cmdProgramDataResp.Crc = BuildCrc( readBuf, cmdProgramDataResp.Crc );
                        // Advances by the full payload length, so offsets count the name header
                        // even though it is not written to the file.
                        cmdProgramDataResp.Update( (uint)readBuf.Length );
                        // Counts from the file position, which excludes the name header: a first
                        // 1360-byte packet with an 8-character name leaves position 1350, so
                        // packetNo is 0.
                        this.packetNo = (int)ms.Position / SUSySlave.BLOCK_SIZE;
                        if ( receivePacketHandler != null )
                        {
                            try
                            {
                                // The duration is the time since the previous packet, or since
                                // PROGRAM_FLASH for the first one, because lastRx is renewed only
                                // afterwards. The last argument is the file offset where this
                                // packet's data begins.
                                receivePacketHandler( this, this.totalPackets, this.packetNo, readBuf.Length, System.Environment.TickCount - this.lastRx, (int)ms.Position - (readBuf.Length - offset) );
                            }
                            catch {}
                        }
                        // Example for 5000 bytes: packets of 1360, 1360, 1360 and 920. The reply
                        // after the third asks for offset 4080 and 920 bytes, and the fourth
                        // closes the file and is answered with the CRC.
                        if( cmdProgramDataResp.Remaining == 0 )
                        {
                            CloseFileStream(ref ms);

                            resp = new CmdProgramFlashResp( cmdProgramDataResp.Crc );
                            respCmd= Cmd.PROGRAM_FLASH_REPLY;
                        }
                        else
                        {
                            resp = cmdProgramDataResp;
                            // Restarts the stall timeout only while more data is expected.
                            this.lastRx = System.Environment.TickCount;
                            respCmd = Cmd.PROGRAM_DATA_REPLY;
                        }
                    }
                }
            }
            catch( Exception e )
            {
                // Print if desired.
                DebugOut( "Error during flash. {0}", e.Message );
                respCmd = Cmd.NAK;
            }

            // Any outcome other than a further data request, success included, stops the timeout
            // and closes the file. The timer is created only in the constructor, so after this the
            // stall check stays off for this instance.
            if( Cmd.PROGRAM_DATA_REPLY != respCmd )
            {
                if ( closeTimer != null )
                {
                    lastRx = 0;
                    closeTimer.Dispose();  // close timer
                    closeTimer = null;
                }

                CloseFileStream(ref ms);
            }

            return respCmd;
        }

        private cSib sib;


        /// <summary>
        /// Handler for PROGRAM_FLASH command.
        /// </summary>
        /// <param name="nbRx"></param>
        /// <param name="resp"></param>
        /// <returns></returns>
        private Cmd CmdProgramFlash( nWbProtocolStack.NetBuf nbRx, out ISUSyCmdData resp )
        {
            resp = null;
            try
            {
                uint addr = nbRx.FwdReadDword();
                uint size = nbRx.FwdReadDword();
                ushort fetId = nbRx.FwdReadWord();
                if( 0xffff != fetId && ( 0xffff == currFWId || fetId == currFWId ) )
                {
                    if( this.sib.binAreas.Contains( fetId ) )
                    {
                        currFWId = fetId;
                        cSib.BinArea nextBinArea = (cSib.BinArea)sib.binAreas[ currFWId ];
                        if( nextBinArea.DataLength >= size && nextBinArea.StartAddr == addr && nextBinArea.RWMode != cSib.BinArea.Mode.RO )
                        {
                            // Here we are sure flash is allowed.
                            CloseFileStream(ref this.ms);
                            // The first reply asks for offset 0 and BLOCK_SIZE bytes, whatever the
                            // total size.
                            cmdProgramDataResp = new CmdProgramDataResp(size);
                            resp = cmdProgramDataResp;
                            
                            // Check for download path, create dir if not exists
                            if(!System.IO.Directory.Exists(DirDownload)) 
                            {
                                // DirDownload must be set: with a null path, CreateDirectory
                                // throws and the command is answered NAK.
                                System.IO.Directory.CreateDirectory(DirDownload);
                            }

                            // Initialize package counter and time
                            this.lastRx = System.Environment.TickCount;
                            this.packetNo = 0;
                            // Integer division rounds down: 5000 bytes give 3, though four packets
                            // arrive.
                            this.totalPackets = (int)cmdProgramDataResp.Remaining / SUSySlave.BLOCK_SIZE;
                            return Cmd.PROGRAM_DATA_REPLY;
                        }
                    }
                }
            }
            catch( Exception e )
            {
                // Save file stream
                CloseFileStream(ref this.ms);

                // Print if desired.
                DebugOut( "Error during flash. {0}", e.Message );
            }
            return Cmd.NAK;
        }

        /// <summary>
        /// Handler for RESET command.
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        private Cmd CmdReset( out ISUSyCmdData resp )
        {
            resp = null;
            try
            {
                try 
                {
                    // Do It Later!
                    // giving host PC a chance to read our respones...
                    if ( cmdResetHandler != null )
                    {
                        // Without a subscriber, the reply is still RESET_REPLY but nothing else
                        // happens.
                        System.Threading.Thread th = new System.Threading.Thread(
                        new System.Threading.ThreadStart(this.ResetThread));
                        th.Start();
                    }
                }
                catch{}
                return Cmd.RESET_REPLY;
            }
            catch( Exception e )
            {
                DebugOut( e.Message );
            }
            return Cmd.NAK;
        }

        private void ResetThread() 
        {
            // The reply goes out first.
            System.Threading.Thread.Sleep(1000);
            cmdResetHandler.Invoke(this);
        }

        /// <summary>
        /// Progress values passed to ReceivePacketEvent; packetNo counts whole BLOCK_SIZE units
        /// written to the file.
        /// </summary>
        private int packetNo;
        private int totalPackets;

        /// <summary>
        /// Handler for VERSION command.
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        private Cmd CmdVersion( out ISUSyCmdData resp )
        {
            resp = null;
            return Cmd.NAK;
        }

        /// <summary>
        /// Timed Event for monitoring installation
        /// </summary>
        /// <param name="state"></param>
        private void OnTimedEvent( object state )
        {
            // Acts only while a transfer is monitored and more than 60 seconds have passed since
            // PROGRAM_FLASH or an accepted packet last set lastRx.
            if( lastRx != 0 && System.Environment.TickCount - lastRx > SUSySlave.SUSy_TIMEOUT)
            {
                cSib.BinArea nextBinArea = (cSib.BinArea)sib.binAreas[ currFWId ];

                if ( closeTimer != null )
                {
                    lastRx = 0;
                    closeTimer.Dispose();  // close timer
                    closeTimer = null;
                }

                // Report problem to app...
                if( cmdResetHandler != null )
                {
                    // The stall is reported to the application through the same event as a RESET
                    // command, on the timer's thread.
                    cmdResetHandler.Invoke( this );
                }
            }
        }


        // Timer for monitoring needed timeouts
        private System.Threading.Timer closeTimer = null;


        /// <summary>
        /// Builds the CRC over the given data.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="crc"></param>
        /// <returns></returns>
        private ushort BuildCrc( byte[] data, ushort crc )
        {
            // Feeds every byte through cCrc.Update starting from the given value, so calls chained
            // from 0xFFFF give one CRC over the whole transfer.
            foreach( byte b in data )
            {
                crc = nWbHardware.Tools.cCrc.Update( crc, b );
            }
            return crc;
        }


        /// <summary>
        /// Closes a file stream incl. flush action.
        /// </summary>
        /// <param name="fileStream"></param>
        private void CloseFileStream(ref System.IO.FileStream fileStream)
        {
            // Passed by ref so the field itself becomes null, which CmdProgramData reads as no
            // archive open; closing also flushes.
            if( fileStream != null )
            {
                fileStream.Close();
                fileStream = null;
            }
        }

        nSSP.SspSlave ssp;

        /// <summary>
        /// Payload of a reply: ToByteArray gives the bytes that Send appends after the header.
        /// </summary>
        interface ISUSyCmdData
        {
            byte[] ToByteArray();
            ushort Size
            {
                get;
            }
        }

        private class CmdInfoSysResp : ISUSyCmdData
        {
            private cSib sib;

            public CmdInfoSysResp( cSib sib )
            {
                this.sib = sib;
            }

            public ushort Size
            {
                get { return sib.Size; }
            }

            public byte[] ToByteArray()
            {
                return sib.ToByteArray();
            }
        }

        private class CmdProgramFlashResp : ISUSyCmdData
        {
            ushort crcFlashFile;

            public CmdProgramFlashResp( ushort crcFlashFile )
            {
                this.crcFlashFile = crcFlashFile;
            }

            public ushort Size
            {
                get { return 2; }
            }

            public byte[] ToByteArray()
            {
                byte[] buf = new byte[Size];
                int pos = 0;

                // The CRC goes out high byte first.
                buf[pos++] = (byte)( this.crcFlashFile >> 8 );
                buf[pos++] = (byte)( this.crcFlashFile );

                return buf;
            }
        }

        private class CmdProgramDataResp : ISUSyCmdData
        {
            /// <summary>
            /// Length requested in the next reply: at most BLOCK_SIZE, and lowered to what remains
            /// once that drops below it.
            /// </summary>
            uint length = BLOCK_SIZE;
            uint offset = 0;
            uint remaining = 0;
            ushort crc = 0xffff;  // Init to 0xFFFF for compatibility reasons.
            int pckCnt = 0;

            public uint Offset
            {
                get { return offset; }
            }

            public uint Remaining
            {
                get { return remaining; }
            }

            public ushort Crc
            {
                get { return this.crc; }
                set { this.crc = value; }
            }

            public int PckCnt
            {
                get { return this.pckCnt; }
            }

            public CmdProgramDataResp( uint initialSize )
            {
                offset = 0;
                remaining = initialSize;
            }

            /// <summary>
            /// Called once per accepted packet with its full payload length.
            /// </summary>
            public void Update( uint dataLen )
            {
                ++pckCnt;
                offset += dataLen;
                remaining -= dataLen;
                if( remaining < length )
                {
                    length = remaining;
                }
            }

            public ushort Size
            {
                get { return 8; }
            }

            public byte[] ToByteArray()
            {
                byte[] buf = new byte[Size];
                int pos = 0;

                // Offset then length, each as four bytes high byte first: offset 1360 with length
                // 1360 gives 00 00 05 50 00 00 05 50.
                buf[pos++] = (byte)( offset >> 24 );
                buf[pos++] = (byte)( offset >> 16 );
                buf[pos++] = (byte)( offset >> 8 );
                buf[pos++] = (byte)offset;

                buf[pos++] = (byte)( length >> 24 );
                buf[pos++] = (byte)( length >> 16 );
                buf[pos++] = (byte)( length >> 8 );
                buf[pos++] = (byte)length;

                return buf;
            }
        }

        /// <summary>
        /// Calls are removed, argument evaluation included, unless DEBUG_SUSy is defined where they
        /// are made.
        /// </summary>
        [System.Diagnostics.Conditional( "DEBUG_SUSy" )]
        private void DebugOut( string format, params object[] arg )
        {
            Console.WriteLine( "---  " + this.GetType().Name + ":\n     " + format, arg );
        }

        #endregion

    }
}
