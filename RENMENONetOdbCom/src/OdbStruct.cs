using System;

namespace RENMENO.Net.OdbCom
{
    #region ODB VALUES AND ENUMS

    #region GENERAL ERROR CODES

    /// <summary>
    /// General Error Codes of the ODB Library
    /// </summary>
    public enum ErrorCodes : short
    {
        odb_OK = 0,
        /// <summary>
        /// Values are not in numeric order, so code must compare against the named members and
        /// never depend on ordering.
        /// </summary>
        odb_OK_DATA_EMPTY = 6,
        odb_OK_DATA_UNCHANGED = 5,
        /// <summary>
        /// Negative codes are errors and positive ones are success or messages; the driver methods
        /// return these values as a short.
        /// </summary>
        odb_ERROR = -1,
        odb_MSG_DEV_CREATED = 1,
        odb_MSG_DEV_REMOVED = 2,
        odb_MSG_OBJ_CREATED = 3,
        odb_MSG_OBJ_REMOVED = 4,
        odb_ERR_ILLEGAL_ARGUMENT = -2,

        /* Session specific */
        odb_ERR_SES_UNKNOWN = -100,
        odb_ERR_LEVEL_UNKNOWN = -101,
        odb_ERR_SES_FULL = -102,
        odb_ERR_SES_NO_ACCESS = -103,
        odb_ERR_EVT_LIST_FULL = -104,
        odb_ERR_EVT_HDL_UNKNOWN = -105,
        odb_ERR_EVT_INVALID = -106,

        /* Device specific */
        odb_ERR_DEV_UNKNOWN = -200,
        odb_ERR_DEV_LIST_FULL = -201,
        odb_ERR_DEV_EXISTS = -202,

        /* Object specific */
        odb_ERR_OBJ_UNKNOWN = -300,
        odb_ERR_OBJ_NO_ACCESS = -301,
        odb_ERR_OBJ_LOCKED = -302,
        odb_ERR_OBJ_LIST_FULL = -303,
        odb_ERR_OBJ_LOCK_FAILED = -304,
        odb_ERR_OBJ_UNLOCK_FAILED = -305,
        odb_ERR_OBJ_EXISTS = -306,
        odb_ERR_DEV_ALL_OBJ_USED = -307,
        odb_ERR_OBJ_OUT_OF_MEM = -308,
        odb_ERR_OBJ_RECCNT = -309,
        odb_ERR_OBJ_MAPPING = -310,

        /* Memory pool specific */
        odb_ERR_MEMPOOL_OUT_OF_MEM = -400,
        odb_ERR_MEMAREA_LIST_FULL = -401,

        /* Record specific */
        odb_ERR_REC_UNKNOWN = -500,
        odb_ERR_REC_INVALID = -501,
        odb_ERR_REC_OFFSET = -502,

        /* Data specific */
        odb_ERR_DAT_SIZE = -601,
        odb_ERR_DAT_EMPTY = -602,

        /* OpHdl specific */
        odb_ERR_OPHDL_UNKNOWN = -700,
        odb_ERR_OPHDL_LIST_FULL = -701,
    }

    #endregion
    
    #region SES_Level Enum

    /// <summary>
    /// Session Level for activating an ODB Session
    /// </summary>
    public enum odb_Level : byte
    {
        /* defines for accessing read only objs */
        All = 0x00,

        /* defines for accessing read only params */
        User = 0x03,
        Installer = 0x06,
        Service = 0x09,
        Developer = 0x0C,

        /* defines for accessing read write params */
        Expert = 0x0D,
        DataUsr = 0x0E,
        DataSys = 0x0F,
        ADMIN_ALL = DataSys,
    }

    #endregion

    #region ODB ObjectType enum

    /// <summary>
    /// Object Types
    /// </summary>
    public enum odb_ObjectTypes : ushort
    {
        None = 0x0000,
        odb_OBJTYPE_EXTERNAL = 0x0001,
        odb_OBJTYPE_LRI = 0x0002,
        odb_OBJTYPE_ARI = 0x0004,
    }

    #endregion

    #region ODB MemObject Lock enum

    /// <summary>
    /// ObjectLockTypes
    /// </summary>
    public enum odb_LockType : byte
    {
        None = 0x00,
    }

    #endregion

    #region ODB Session struct

    /// <summary>
    /// ODB Session with all attributes
    /// </summary>
    public struct odb_SessionStruct
    {
        /// <summary>
        /// Defines the structure size in bytes
        /// </summary>
        public const int Size = 20;

        public UInt16 SessionID;
        public byte[] Name;
        public UInt16 ApiSemTimeOut;
    }

    #endregion

    #region ODB Event mask enum

    /// <summary>
    /// ODB Event type filter
    /// </summary>
    public enum odb_EventMask : byte
    {
        /// <summary>
        /// Single bit flags that are combined into odb_EventHandleStruct.EventMask; the bits from
        /// 0x08 to 0x20 are not assigned here.
        /// </summary>
        odb2_EVT_REC_WRITE = 0x01,	/* keep this ordered */
        odb2_EVT_REC_READ = 0x02,
        odb2_EVT_REC_CLEARED = 0x04,
        odb2_EVT_MESSAGE = 0x40,
        odb2_EVT_ERROR = 0x80,
    }

    #endregion

    #region ODB EventStruct struct

    /// <summary>
    /// ODB Event object containing all event information
    /// </summary>
    public struct odb_EventStruct
    {
        public ushort EventHdlID;
        public ushort SessionID;
        public ushort DevSID;
        public uint DevSN;
        public ushort ObjectID;
        public uint StartRec;
        public uint EndRec;
        /// <summary>
        /// Event type bits, taken from odb_EventMask.
        /// </summary>
        public byte EventFlags;
        /// <summary>
        /// Holds an ErrorCodes value, which can be negative.
        /// </summary>
        public short ResCode; //signed!
    }

    #endregion

    #region Record32BitOffset Structures

    #region Record32BitOfffsets enums

    /// <summary>
    /// 32 Bit Offset Minimum and Maximum Values
    /// </summary>
    public enum Offset : uint
    {
        Min = 0x00000000,
        /// <summary>
        /// uint.MaxValue serves as the open-ended offset marker that OdbComUtils passes through
        /// unchanged.
        /// </summary>
        Max = uint.MaxValue
    }

    /// <summary>
    /// 32 Bit XRI-Header Minimum and Maximum Values
    /// </summary>
    public enum XRI : uint
    {
        Min = 0x00000000,
        Max = uint.MaxValue,
    }

    #endregion

    #endregion

    #region Odb delegates

    /// <summary>
    /// Represents a method that occurs when an error event is raised.
    /// </summary>
    /// <param name="error">The object containing information about the error event.</param>
    public delegate void odb_ErrorDelegate(OdbError error);

    /// <summary>
    /// Represents a callback function indicating that an odb event has occurred.
    /// </summary>
    /// <param name="odbEvent">The odb event.</param>
    public delegate void odb_EventCallbackHandler(odb_EventStruct odbEvent);

    #endregion

    #endregion
}
