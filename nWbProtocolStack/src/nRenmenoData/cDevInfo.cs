/*
 * Describes one discovered device: serial, network address, type text, a parent key and state
 * fields. DevKey joins type and serial, so type "ABC" with serial 42 gives "ABC:42"; GetNet uses
 * it in progress messages and as the parent link of sub-devices.
 */
namespace nRenmenoData
{
    public partial class RenmenoData : nWbProtocolStack.CommLayer
    {
        public class cDevInfo
        {
            public const int BILOOPCNT = 3;
            public enum textState : int { NOTHING, NOTAVAILABLE, RECEIVED };
            public enum manState : int { IDLE, NONE = IDLE, WAITING, ACTIVE };

            public uint uiDevSn;            // Geraetenummer
            public ushort usNetAdr;
            public bool GatewayFlag;        // Gibt an, ob das Geraet einen Gateway verwendet
            public bool BinSupported;
            public bool UseBinText;
            public manState ManGetErrStat;
            public manState ManGetEvtStat;
            public textState TextState;

            /// <summary>
            /// True whenever ParentDevKey is not the empty string, a null value included; GetData
            /// gives such devices RxChildAddTimeout more per reply.
            /// </summary>
            public bool HasParent
            {
                get
                {
                    return (ParentDevKey != string.Empty);
                }
            }

            bool _HasChildren;

            public bool HasChildren
            {
                get
                {
                    return _HasChildren;
                }
                set
                {
                    _HasChildren = value;
                }
            }

            public string DevType = string.Empty;       // Geraetetyp
            public string ParentDevKey = string.Empty;
            public string CInfoType = string.Empty;

            public int LastBIErrNo = -1;
            public int LastBIEvtNo = -1;
            public int NextBICnt = BILOOPCNT;

            public string DevKey
            {
                get
                {
                    return this.DevType + ":" + this.uiDevSn.ToString();
                }
            }

            /// <summary>
            /// Copies the identity and topology fields only; BinSupported, UseBinText, the state
            /// fields, LastBIErrNo, LastBIEvtNo and NextBICnt start from their defaults in the
            /// copy.
            /// </summary>
            public cDevInfo Clone()
            {
                cDevInfo Res = new cDevInfo();

                Res.DevType = this.DevType;
                Res.uiDevSn = this.uiDevSn;
                Res.usNetAdr = this.usNetAdr;
                Res.ParentDevKey = this.ParentDevKey;
                Res.GatewayFlag = this.GatewayFlag;
                Res.CInfoType = this.CInfoType;
                Res._HasChildren = this._HasChildren;

                return Res;
            }
        }
    }
}
