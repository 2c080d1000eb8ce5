/*
 * Plain value pair naming a device by SusyId and serial number, with pass-through properties and
 * no checks.
 */
namespace RENMENO.Net.OdbCom
{
    public struct OdbDeviceAddress
    {
        private ushort _SusyId;
        private uint _SerNr;

        public ushort SusyId
        {
            get { return _SusyId; }
            set { _SusyId = value; }
        }

        public uint SerNr
        {
            get { return _SerNr; }
            set { _SerNr = value; }
        }
    }
}
