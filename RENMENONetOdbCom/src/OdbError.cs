/*
 * Mutable value that gathers the device, object, record range, error code and action of a failed
 * ODB call, and ToString joins them into one readable line.
 */
using System;

namespace RENMENO.Net.OdbCom
{
    public struct OdbError
    {
        private ushort _SusyId;
        private uint _SerNr;
        private ushort _ObjId;
        private uint _RecId;
        private uint _RecEnd;
        private ErrorCodes _ErrorCode;
        private string _Action;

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

        public ushort ObjId
        {
            get { return _ObjId; }
            set { _ObjId = value; }
        }

        public uint RecId
        {
            get { return _RecId; }
            set { _RecId = value; }
        }

        public uint RecEnd
        {
            get { return _RecEnd; }
            set { _RecEnd = value; }
        }

        public ErrorCodes ErrorCode
        {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public string Action
        {
            get { return _Action; }
            set { _Action = value; }
        }

        public override string ToString()
        {
           // Hex fields are zero-padded lowercase: SusyId and ObjId take 4 digits, SerNr, RecId
           // and RecEnd take 8, so SusyId 0x1A prints as 0x001a. ErrorCode prints as its enum
           // name, or as its number when no member matches, and a null Action prints as empty
           // text.
           return string.Format(
              "{0} during {1} on dev 0x{2:x4}-0x{3:x8} obj 0x{4:x4} rec 0x{5:x8}-0x{6:x8}",
              ErrorCode,
              Action,
              SusyId, SerNr,
              ObjId,
              RecId, RecEnd);
        }
    }
}
