/*
 * Builds the byte image of a system info block: a fixed 64-byte frame of key, header fields, 16
 * misc bytes and end mark, with one 32-byte record per registered bin area placed before the end
 * mark. Create gives an instance with bin offset 0 and the BOOT_TIME delay. AddBinArea fills
 * binAreas keyed by firmware id. ToByteArray then walks the same fields and areas that Size
 * counts, so the Length field and the buffer size agree with the bytes written. All multi-byte
 * values go out high byte first.
 */
using System;
using System.Collections.Specialized;
using System.Text;

namespace nSUSy2
{
    public class cSib
    {
        /// <summary>
        /// Written as the Version field, high byte first, giving 0x00 0x02.
        /// </summary>
        public const ushort SIB_VERSION = 0x0002;
        private const ushort KEY_NAME_LEN = 16;
        private const ushort MISC_LEN = 16;
        private const ushort END_MARK_LEN = 16;
        /// <summary>
        /// Only the first KEY_NAME_LEN (16) characters fit the key field, so the last three
        /// characters of this string are never written.
        /// </summary>
        private const string SIB_KEY = "RENMENO SYSTEM INFO";
        private const ushort BYTE_ORDER = 0x0001;
        private const string VERSION_PATTERN = @"\d\.\d\d[ABFSTX]";

        private const ushort BOOT_TIME = 240;
        public uint sudID;
        private ushort binOfs;
        private ushort finDelay;
        private ushort reserve;

        /// <summary>
        /// Each call builds a new block with binOfs 0, finDelay BOOT_TIME, reserve 0 and no bin
        /// areas.
        /// </summary>
        public static cSib Create( uint sudId )
        {
            cSib si = null;
            if ( si == null )
            {
                si = new cSib( sudId, 0, BOOT_TIME, new byte[MISC_LEN] );
            }
            return si;
        }

        private cSib( uint sudID, ushort binOfs, ushort finDelay, byte[] misc )
        {
            this.sudID = sudID;
            this.binOfs = binOfs;
            this.finDelay = finDelay;
        }
        /// <summary>
        /// Misc bytes are written exactly as held here; this array starts zeroed and nothing shown
        /// changes it, so ToByteArray emits 16 zero bytes.
        /// </summary>
        private byte[] misc = new byte[MISC_LEN];
        /// <summary>
        /// Values are BinArea objects; a later AddBinArea with the same FwId replaces the earlier
        /// entry, so each firmware id appears once in the image.
        /// </summary>
        public ListDictionary binAreas= new ListDictionary();   // key= (ushort)devId
        /// <summary>
        /// Written after the bin areas into a 16-byte field, padded with zeros.
        /// </summary>
        private string endMark= "EndMark";
        public class BinArea
        {
            private string name;
            private ushort devId;
            private uint startAddr;
            private uint dataLength;
            private Mode mode;
            private uint version;
            private byte pad;

            public uint DataLength
            {
                get { return dataLength; }
            }
            public uint StartAddr
            {
                get { return startAddr; }
            }
            public Mode RWMode
            {
                get { return mode; }
            }

            public uint Version
            {
                get { return version; }
            }

            /// <summary>
            /// The top three bytes of version print as decimals and the low byte prints as one
            /// ASCII character, so 0x01020341 gives "1.23A".
            /// </summary>
            public string VersionAsString
            {
                get
                {
                    ASCIIEncoding ASCII = new ASCIIEncoding();
                    string s = ASCII.GetString(new byte[1]{(byte) version}, 0, 1);

                    return string.Format("{0}.{1}{2}{3}", (byte)(version>>24), (byte)(version>>16), (byte)(version>>8), s);
                }
            }

            public ushort FwId
            {
                get { return devId; }
            }

            public string Name
            {
                get { return name; }
            }

            public BinArea( string name, ushort devId
                , uint startAddr, uint dataLength, Mode mode, uint version)
            {
                this.name = name;
                this.devId = devId;
                this.startAddr = startAddr;
                this.dataLength = dataLength;
                this.mode = mode;
                this.version = version;
            }

            public enum Mode : byte
            {
                RO=0,
                WO=1,
                RW=2,
                AllowUpdate=RW // name 016's update slave uses
            }

            /// <summary>
            /// Fixed at 32 bytes, matching ToByteArray: 16 name + 2 devId + 4 startAddr + 4
            /// dataLength + 1 mode + 4 version + 1 pad.
            /// </summary>
            public ushort Size
            {
                get
                {
                    return 2 * KEY_NAME_LEN;
                }
            }

            public byte[] ToByteArray()
            {
                byte[] buf= new byte[Size];
                int pos= 0;

                // Each name character is cut to its low byte; names shorter than 16 are padded
                // with zeros, and longer ones are truncated.
                for( int i= 0; i < KEY_NAME_LEN; ++i )
                {
                    if( i < name.Length )
                        buf[pos++]= (byte)name[i];
                    else
                        buf[pos++]= 0x00;
                }
                buf[pos++]= (byte)( devId >> 8 );
                buf[pos++]= (byte)devId;

                buf[pos++]= (byte)( startAddr >> 24 );
                buf[pos++]= (byte)( startAddr >> 16 );
                buf[pos++]= (byte)( startAddr >> 8 );
                buf[pos++]= (byte)startAddr;

                buf[pos++]= (byte)( dataLength >> 24 );
                buf[pos++]= (byte)( dataLength >> 16 );
                buf[pos++]= (byte)( dataLength >> 8 );
                buf[pos++]= (byte)dataLength;

                buf[pos++]= (byte)mode;

                buf[pos++]= (byte)( version >> 24 );
                buf[pos++]= (byte)( version >> 16 );
                buf[pos++]= (byte)( version >> 8 );
                buf[pos++]= (byte)version;

                // pad is never assigned, so this closing byte is always 0.
                buf[pos++]= pad;

                return buf;
            }
        }

        /// <summary>
        /// A null binAreas (the field is public) is recreated first; assigning through the indexer
        /// adds a new entry or replaces an existing one with the same FwId, so a duplicate does not
        /// throw.
        /// </summary>
        public void AddBinArea(BinArea bin)
        {
            if(binAreas == null)
            {
                binAreas = new ListDictionary();
            }
            binAreas[bin.FwId] = bin;
        }

        public void ClearBinAreas()
        {
            if(binAreas != null)
            {
                binAreas.Clear();
            }
        }
        /// <summary>
        /// The fixed part totals 16 + 16 + 16 + 16 = 64 bytes, and null entries are skipped here
        /// just as in ToByteArray; with two bin areas, Size is 64 + 2 * 32 = 128.
        /// </summary>
        public ushort Size
        {
            get
            {
                ushort size= KEY_NAME_LEN;	// Key
                size+= 6 * 2 + 4 + MISC_LEN + END_MARK_LEN; // ByteOrder, Version, Length, BinOfs, FinDelay, Reserve, Sender, Misc, EndMark
                foreach( BinArea i in binAreas.Values )
                {
                    if( i != null )
                        size+= i.Size;
                }
                return size;
            }
        }

        /// <summary>
        /// Fields are written in this order: key, byte order, version, length, binOfs, sender,
        /// finDelay, reserve, misc, bin areas, end mark.
        /// </summary>
        public byte[] ToByteArray()
        {
            // Size is read again for the Length field, and each read re-enumerates binAreas, so
            // the areas must not change during this call or the buffer and the Length field
            // disagree.
            byte[] buf= new byte[Size];
            int pos= 0;

            // Key.
            for( int i= 0; i < KEY_NAME_LEN; ++i )
            {
                if( i < SIB_KEY.Length )
                    buf[pos++]= (byte)SIB_KEY[i];
                else
                    buf[pos++]= 0x00;
            }
            // Byte-Order.
            buf[pos++]= 0x00;
            buf[pos++]= 0x01;
            // Version.
            buf[pos++]= (byte)(cSib.SIB_VERSION >> 8);
            buf[pos++]= (byte)cSib.SIB_VERSION;
            // Length.
            buf[pos++]= (byte)( Size >> 8 );
            buf[pos++]= (byte)Size;
            // BinOfs.
            buf[pos++]= (byte)( binOfs >> 8 );
            buf[pos++]= (byte)binOfs;
            // Sender.
            buf[pos++]= (byte)( sudID >> 24 );
            buf[pos++]= (byte)( sudID >> 16 );
            buf[pos++]= (byte)( sudID >> 8 );
            buf[pos++]= (byte)sudID;
            // FinDelay.
            buf[pos++]= (byte)( finDelay >> 8 );
            buf[pos++]= (byte)finDelay;
            // Reserve.
            buf[pos++]= (byte)( reserve >> 8 );
            buf[pos++]= (byte)reserve;
            // Misc.
            foreach( byte i in misc )
            {
                buf[pos++]= i;
            }
            // BinAreas.
            foreach( BinArea i in binAreas.Values )
            {
                if( i != null )
                {
                    // Each area is copied in at the current offset, and pos then advances by the
                    // area's fixed 32 bytes, in binAreas enumeration order.
                    i.ToByteArray().CopyTo( buf, (int)pos );
                    pos+= i.Size;
                }
            }
            
            // This 16 is the END_MARK_LEN width that Size reserves for the end mark.
            for( int i= 0; i < 16; ++i)
            {
                if(i < endMark.Length)
                    buf[pos++] = (byte)endMark[i];
                else
                    buf[pos++] = 0x00;
            }

            return buf;
        }
    }
}
