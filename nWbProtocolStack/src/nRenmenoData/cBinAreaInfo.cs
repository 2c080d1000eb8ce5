/*
 * Holds one bin-area record as DeserializeBInfo reads it from a 27-byte block; the offset comments
 * give each field's byte position, with the name taking the 16 bytes from offset 2.
 */
namespace nRenmenoData
{
    public partial class RenmenoData : nWbProtocolStack.CommLayer
    {
        public class cBinAreaInfo
        {
            private byte bIdx;     //+0
            private byte bChg;     //+1
            private string sName;  //+2
            private uint ulStart;  //+18
            private uint ulSize;   //+22
            /// <summary>
            /// Mode is the final byte at offset 26, so a record spans 27 bytes.
            /// </summary>
            private byte bMode;    //+26

            public byte Index
            {
                get { return bIdx; }
                set { bIdx = value; }
            }
            public byte Change
            {
                get { return bChg; }
                set { bChg = value; }
            }
            public string Name
            {
                get { return sName; }
                set { sName = value; }
            }
            public uint Start
            {
                get { return ulStart; }
                set { ulStart = value; }
            }
            public uint Size
            {
                get { return ulSize; }
                set { ulSize = value; }
            }
            public byte Mode
            {
                get { return bMode; }
                set { bMode = value; }
            }
        }
    }
}
