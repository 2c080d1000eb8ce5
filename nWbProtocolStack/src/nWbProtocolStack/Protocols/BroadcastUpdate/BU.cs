/*
 * Defines a broadcast update protocol layer over a CommLayer chain, with two nested data holders.
 * Update holds the parameters and progress of one binary transfer aimed at devices identified by
 * SUSy ID, MAC address and device class or type. Updates order themselves through a static
 * comparison delegate that every instance shares. Telegram turns a target header plus an optional
 * payload into a little-endian byte array. BU.Send pushes any buffer down to the sublayer, always
 * after a fixed shut-up telegram, and both sends hold a lock on the SecuritySwitch type object.
 */
namespace nWbProtocolStack.Protocols.BroadcastUpdate {
    using System;
    using System.Text;

    public class BU : CommLayer {
        public const int    MAC_ADDR_LEN    = 6;
        /// <summary>
        /// PROTOCOL_ID is both the ID given to the CommLayer base and the ProtocolID set on each
        /// CommArgs that Send builds.
        /// </summary>
        public const ushort PROTOCOL_ID     = 16459;
        public const string PROTOCOL_NAME   = "Broadcast Update 1.0";
        public const int    PROTOCOL_VERSION= 1;
        /// <summary>
        /// ADDR_LEN sizes the MAC array and matches the six address bytes that Telegram.Value
        /// writes; MAC_ADDR_LEN has the same value.
        /// </summary>
        public const int    ADDR_LEN        = 6;
        /// <summary>
        /// Upper bound enforced by the MaxSegmentSize setter.
        /// </summary>
        private const int   MAX_SEGMENT_SIZE= 1024;
        /// <summary>
        /// Lower bound enforced by the InhibitTime setter; the constructor's default of 1000 is
        /// assigned directly and is already above it.
        /// </summary>
        private const int   MIN_INHIBIT_TIME= 250;
        /// <summary>
        /// 14 header bytes = 2 for the SUSy ID + 2 for the version number + 6 for the target
        /// address + 4 for the storage address, in the order Telegram.Value writes them.
        /// </summary>
        private const int   HEADER_SIZE     = 14;

        /// <summary>
        /// Version has the same value as VERSION, so assigning either selects version ordering.
        /// </summary>
        public enum SortCriteria {PRIORITY, START_TIME, VERSION, TargetSusyID, Version = VERSION};
        /// <summary>
        /// IComparable lets Array.Sort and similar order jobs, using whichever comparison
        /// SortCriterion last selected.
        /// </summary>
        public class Update : IComparable {
            public delegate int     CompareMethodDelegate (Update a, Update b);
            /// <summary>
            /// Shared by every Update, so changing the criterion changes how all instances compare;
            /// set it before sorting.
            /// </summary>
            private static SortCriteria                 sort_criterion = SortCriteria.VERSION;
            /// <summary>
            /// Starts at compareVersion to match sort_criterion's initial VERSION; the
            /// SortCriterion setter keeps the two fields in step.
            /// </summary>
            private static Update.CompareMethodDelegate compare_method = new Update.CompareMethodDelegate (Update.compareVersion);
            
            private string  targetDeviceClass;
            private string  targetDeviceType;
            private byte[]  targetMacAddr = new byte[ADDR_LEN];
            private ushort  targetSusyID;
            private int     targetBinaryOffset;
            private string  binFile;
            private long    binFileSize;
            private string  version;
            private DateTime startTime;
            private int     maxDuration;
            private int     maxCycles;
            private int     baudRate;
            private int     inhibitTime;
            private int     maxSegmentSize;
            private string  transMissionMode;
            private Priorties        priority;
            private int     interCycleGap;
            private bool    forceUpdate;
            private int     delayAfterUpdate;

            /// <summary>
            /// Not set in the constructor, so it starts at 0 and changes only through BytesSent; it
            /// is not limited to BytesTotal.
            /// </summary>
            private int     bytesSent;

            /// <summary>
            /// Version starts empty, so a job cannot be ordered by VERSION until Version holds a
            /// "major.minor" string.
            /// </summary>
            public Update ()
            {
                targetDeviceClass   = "UNKNOWN";
                targetDeviceType    = "UNKNOWN";
                
                for (int i=0 ; i<ADDR_LEN ; i++) this.targetMacAddr[i] = 0;
                this.targetSusyID           = 0xFFFF;
                this.targetBinaryOffset     = 0;
                this.binFile                = String.Empty;
                this.binFileSize            = 0;
                this.version                = String.Empty;
                // The default start is the moment of construction in local time; ID and
                // compareStartTime both read this value.
                this.startTime              = DateTime.Now;
                this.maxDuration            = 60;
                this.maxCycles              = 1;
                this.baudRate               = 19200;
                this.inhibitTime            = 1000;
                this.maxSegmentSize         = 128;
                this.transMissionMode       = String.Empty;
                this.priority               = Priorties.NORMAL;
                this.interCycleGap          = 20;
                this.forceUpdate            = false;
                this.delayAfterUpdate       = 0;

            }

            public string TargetDeviceClass {
                get {return targetDeviceClass;}
                set {targetDeviceClass = value;}
            }
        
            public string TargetDeviceType {
                get {return targetDeviceType;}
                set {targetDeviceType = value;}
            }
        
            /// <summary>
            /// The setter keeps the caller's array reference with no length check, so later changes
            /// to that array show up in ID.
            /// </summary>
            public byte[] TargetMacAddr {
                get {return targetMacAddr;}
                set {targetMacAddr=value;}
            }
        
            public ushort TargetSusyID {
                get {return targetSusyID;}
                set {targetSusyID = value;}
            }

            public int TargetBinaryOffset {
                get {return targetBinaryOffset;}
                set {targetBinaryOffset = value;}
            }
        
            public string BinFile {
                get {return binFile;}
                set {binFile=value;}
            }
        
            public long BinFileSize {
                get {return binFileSize;}
                set {binFileSize=value;}
            }
        
            public string Version {
                get {return version;}
                set {version=value;}
            }
        
            public DateTime StartTime {
                get {return startTime;}
                set {startTime=value;}
            }
        
            public int MaxDuration {
                get {return maxDuration;}
                set {maxDuration=value;}
            }

            /// <summary>
            /// Adds the minutes to DateTime.MinValue and prints its hour, minute and second: 90
            /// gives "01:30:00", while 1500 gives "01:00:00" because the day part is not shown. A
            /// negative value makes AddMinutes throw ArgumentOutOfRangeException.
            /// </summary>
            public string MaxDurationStr {
                get {
                    DateTime t = new DateTime().AddMinutes(maxDuration);
                    return String.Format("{0:00}:{1:00}:{2:00}",t.Hour,t.Minute,t.Second);
                }
            }
        
            public int MaxCycles {
                get {return maxCycles;}
                set {maxCycles=value;}
            }
        
            public int BaudRate {
                get {return baudRate;}
                set {baudRate=value;}
            }
        
            public int InhibitTime {
                get {return inhibitTime;}
                // Values below 250 become 250, so 100 is stored as 250; there is no upper limit.
                set {if (value<MIN_INHIBIT_TIME) this.inhibitTime = MIN_INHIBIT_TIME; else this.inhibitTime = value;}
            }

            public int MaxSegmentSize {
                get {return maxSegmentSize;}
                // Values above 1024 are cut to 1024. Zero passes through and makes SegmentsTotal
                // throw DivideByZeroException.
                set         {if (value>MAX_SEGMENT_SIZE) this.maxSegmentSize = MAX_SEGMENT_SIZE; else this.maxSegmentSize = value;}
            }
        
            public string TransMissionMode {
                get {return transMissionMode;}
                set {transMissionMode=value;}
            }
        
            public Priorties Priority {
                get {return priority;}
                set {priority=value;}
            }
        
            public int InterCycleGap {
                get {return interCycleGap;}
                set {interCycleGap=value;}
            }
        
            public bool ForceUpdate {
                get {return forceUpdate;}
                set {forceUpdate=value;}
            }

            public int DelayAfterUpdate {
                get {return delayAfterUpdate;}
                set {delayAfterUpdate=value;}
            }

            public int BytesTotal {
                // Narrows the long file size to int; BytesRemaining and SegmentsTotal both work
                // from this int value.
                get {return (int)(this.binFileSize);}
            }
            
            public int BytesSent {
                get {return this.bytesSent;}
                set {this.bytesSent=value;}
            }

            public int BytesRemaining {
                // Goes negative if BytesSent is set past the file size, since neither value is
                // clamped.
                get {return this.BytesTotal-this.bytesSent;}
            }
            
            public int SegmentsTotal {
                get {
                    // Ceiling division: 1000 bytes at 128 per segment gives 7 full segments with a
                    // 104-byte remainder, so 8; exactly 1024 bytes gives 8 with no extra segment.
                    int ret = this.BytesTotal / this.MaxSegmentSize;
                    if ((this.BytesTotal % this.MaxSegmentSize) != 0) 
                        ret++;
                    return ret;
                }
            }
            
            /// <summary>
            /// SUSy ID in decimal (0xFFFF shows as 65535), MAC as dash-separated hex pairs from
            /// BitConverter.ToString, then the start date and time in the current culture's
            /// formats. The text therefore varies by culture and has one-second resolution.
            /// </summary>
            public string ID {
                get {
                    string macAddr = BitConverter.ToString(this.targetMacAddr);
                    string id = String.Format("{0}|{1}|{2}|{3} {4}",this.targetSusyID.ToString(),this.version,macAddr,this.startTime.ToShortDateString(),this.StartTime.ToLongTimeString());
                    return id;
                }
            }

            public static SortCriteria SortCriterion {
                get {
                    return sort_criterion;
                    }
                set {
                    // The assignment inside the switch stores the new criterion and branches on it
                    // in one step.
                    switch (sort_criterion = value) {
                        case SortCriteria.PRIORITY:   
                            compare_method = new Update.CompareMethodDelegate (Update.comparePriority);
                            break;
                        case SortCriteria.START_TIME:   
                            compare_method = new Update.CompareMethodDelegate (Update.compareStartTime);
                            break;
                        case SortCriteria.VERSION:
                            compare_method = new Update.CompareMethodDelegate (Update.compareVersion);
                            break;
                        case SortCriteria.TargetSusyID:
                            compare_method = new Update.CompareMethodDelegate (Update.compareTargetSusyID);
                            break;
                        }
                    }
                }

            /// <summary>
            /// Ascending in enum order, so a sort puts LOW jobs first and HIGH jobs last.
            /// </summary>
            private static int comparePriority (Update a, Update b) {
                if (a.priority > b.priority) return 1;
                if (a.priority < b.priority) return -1;
                return 0;
            }

            /// <summary>
            /// Compares raw Ticks, so earlier starts sort first and DateTime.Kind is ignored.
            /// </summary>
            private static int compareStartTime (Update a, Update b) {
                if (a.startTime.Ticks > b.startTime.Ticks) return 1;
                if (a.startTime.Ticks < b.startTime.Ticks) return -1;
                return 0;
            }

            private static int compareTargetSusyID (Update a, Update b) {
                if (a.targetSusyID > b.targetSusyID) return 1;
                if (a.targetSusyID < b.targetSusyID) return -1;
                return 0;
            }

            /// <summary>
            /// Splits on '.' and compares the first two parts as integers, so "1.10" ranks above
            /// "1.9" and "1.2.3" equals "1.2.7". A version without a dot throws
            /// IndexOutOfRangeException. A non-numeric part, including the default empty string,
            /// throws FormatException.
            /// </summary>
            private static int compareVersion (Update a, Update b) {
                int     aMajor;
                int     aMinor;
                int     bMajor;
                int     bMinor;
                        string[] vers;

                vers = a.Version.Split('.');
                aMajor = Int32.Parse(vers[0]);
                aMinor = Int32.Parse(vers[1]);
                vers = b.Version.Split('.');
                bMajor = Int32.Parse(vers[0]);
                bMinor = Int32.Parse(vers[1]);
                
                if (aMajor > bMajor) return 1;
                if (aMajor < bMajor) return -1;
                if (aMinor > bMinor) return 1;
                if (aMinor < bMinor) return -1;
                return 0;
            }

            /// <summary>
            /// Same rule as compareVersion, but for plain strings and without needing Update
            /// instances.
            /// </summary>
            public static int CompareVersion (string a, string b) {
                int     aMajor;
                int     aMinor;
                int     bMajor;
                int     bMinor;
                string [] v;

                v = a.Split('.');
                aMajor = Int32.Parse(v[0]);
                aMinor = Int32.Parse(v[1]);
                v = b.Split('.');
                bMajor = Int32.Parse(v[0]);
                bMinor = Int32.Parse(v[1]);
                
                if (aMajor > bMajor) return 1;
                if (aMajor < bMajor) return -1;
                if (aMinor > bMinor) return 1;
                if (aMinor < bMinor) return -1;
                return 0;
            }

            /// <summary>
            /// obj is cast to Update, so another type throws InvalidCastException; null reaches the
            /// comparison method and throws once its fields are read.
            /// </summary>
            public int CompareTo (object obj) {
                return compare_method((Update)this, (Update) obj);
                }
        }

        /// <summary>
        /// Declaration order gives LOW=0, NORMAL=1 and HIGH=2, which comparePriority relies on.
        /// </summary>
        public enum Priorties {LOW, NORMAL, HIGH};

        public BU (CommLayer subLayer) : base (PROTOCOL_ID, PROTOCOL_NAME, PROTOCOL_VERSION,subLayer) {
            this.UsedSubLayer = subLayer;
        }

        /// <summary>
        /// The SUSy ID is fixed at construction, because no property exposes targetSusyID.
        /// </summary>
        public class Telegram {
            /// <summary>
            /// Starts at PROTOCOL_VERSION, which is 1.
            /// </summary>
            private ushort  versionNo = PROTOCOL_VERSION;
                    private ushort  targetSusyID;
                    private byte[]  targetAddr;
                    private int     targetStorageAddr;
                    private byte[]  payload;

            /// <summary>
            /// TargetAddr is kept by reference. It must hold at least six bytes when Value is read,
            /// or Value throws IndexOutOfRangeException.
            /// </summary>
            public Telegram (ushort TargetSusyID, byte[] TargetAddr) {
                this.targetSusyID = TargetSusyID;
                this.targetAddr = TargetAddr;
            }

            public ushort VersionNo {
                get {return versionNo;}
                set {versionNo = value;}
            }

            public byte[] TargetAddr {
                get {return targetAddr;}
                set {targetAddr = value;}
            }
        
            public int TargetStorageAddr {
                get {return targetStorageAddr;}
                set {targetStorageAddr = value;}
            }
        
            public byte[] Payload {
                get {return payload;}
                set {payload = value;}
            }

            /// <summary>
            /// Builds a new array on every read: the 14 header bytes, then the payload if there is
            /// one. Multi-byte fields are little-endian, so SUSy ID 0x1234 is written as 0x34,
            /// 0x12, and storage address 0x00010203 as 0x03, 0x02, 0x01, 0x00.
            /// </summary>
            public byte[] Value {
                get {
                    int VariableLength = HEADER_SIZE;
                    if (this.payload != null) VariableLength += this.payload.Length;

                    byte[] Val = new byte[VariableLength];
                    Val[0] = (byte)(this.targetSusyID & 0xff);
                    Val[1] = (byte)(this.targetSusyID >> 8);
                    Val[2] = (byte)(this.versionNo & 0xff);
                    Val[3] = (byte)(this.versionNo >> 8);
                    // Only the first six address bytes are copied; any further bytes in targetAddr
                    // are ignored.
                    Val[4] = this.targetAddr[0];
                    Val[5] = this.targetAddr[1];
                    Val[6] = this.targetAddr[2];
                    Val[7] = this.targetAddr[3];
                    Val[8] = this.targetAddr[4];
                    Val[9] = this.targetAddr[5];
                    Val[10] = (byte)(this.targetStorageAddr       & 0xff);
                    // Shifting and masking each byte also handles negative storage addresses,
                    // writing their two's-complement bytes.
                    Val[11] = (byte)(this.targetStorageAddr >> 8  & 0xff);
                    Val[12] = (byte)(this.targetStorageAddr >> 16 & 0xff);
                    Val[13] = (byte)(this.targetStorageAddr >> 24 & 0xff);
                    // The payload starts at offset 14; a null payload gives a header-only array of
                    // 14 bytes.
                    if (this.payload != null) Array.Copy(this.payload,0,Val,HEADER_SIZE,this.payload.Length);

                    return Val;
                }

            }

            /// <summary>
            /// C# evaluates the arguments left to right, so i walks bytes 0 to 13 in order. Bytes
            /// print in stored order, so SUSy ID 0x1234 appears as 0x3412. Payload bytes are not
            /// printed, and each this.Value access rebuilds the array.
            /// </summary>
            public override string ToString() {
                StringBuilder str = new StringBuilder();
                uint i = 0;
                str.Append(String.Format("SUSy ID    :      0x{0:X2}{1:X2}\n\r",this.Value[i++],this.Value[i++]));
                str.Append(String.Format("Version No :      0x{0:X2}{1:X2}\n\r",this.Value[i++],this.Value[i++]));
                str.Append(String.Format("Target Addr:      {0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}\n\r",this.Value[i++],this.Value[i++],this.Value[i++],this.Value[i++],this.Value[i++],this.Value[i++]));
                str.Append(String.Format("Target Sto. Addr: 0x{0:X2}{1:X2}{2:X2}{3:X2}\n\r",this.Value[i++],this.Value[i++],this.Value[i++],this.Value[i++]));
                str.Append("\n\r");

                return str.ToString();
            }

        }

        /// <summary>
        /// Each call sends the shut-up telegram and then sendBuf inside one lock on the
        /// SecuritySwitch Type object. Monitor locks are re-entrant, so the same thread takes
        /// SendShutUp's inner lock again without blocking. Other code locking that object cannot
        /// send between the two.
        /// </summary>
        public void Send (byte[] sendBuf) {
            CommArgs args;

            lock (typeof(SecuritySwitch)) {
                this.SendShutUp();
                args = new CommArgs();
                args.ProtocolID = BU.PROTOCOL_ID;
                args.Protocol = CommArgs.ProtocolList.BU;
                args.ProtocolAppearance = CommArgs.Appearance.MASTER;
                this.TxDataToSubLayer(sendBuf,args);
            }
        }

        public void SendShutUp () {
            CommArgs shutUpArgs;
            // This is sent as RENMENO_DATA under its own protocol ID, not as BU.
            byte[] shutup_telegram = {255,255,255,255,0,1,255};

            // The same lock orders a standalone shut-up with Send and with any other code locking
            // typeof(SecuritySwitch).
            lock (typeof(SecuritySwitch)) {
                shutUpArgs = new CommArgs();
                shutUpArgs.ProtocolID = 16449;
                shutUpArgs.Protocol = CommArgs.ProtocolList.RENMENO_DATA;
                shutUpArgs.ProtocolAppearance = CommArgs.Appearance.MASTER;
                this.TxDataToSubLayer(shutup_telegram,shutUpArgs);
            }
        }


    }
}
