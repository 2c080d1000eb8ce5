namespace RENMENO.Update.Packager
{
    /// <summary>
    /// General error codes
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// General results. Every failure is negative and Ok is zero.
        /// </summary>
        Ok = 0,
        Error = -1,
        BadArgs = -2,
        BadArraySize = -3,
        NoDataAvailable = -4
    };

    /// <summary>
    /// Packed module type
    /// </summary>
    public enum ModuleType : uint
    {
        /// <summary>
        /// These values are written into the module header Type field as 32-bit numbers. Changing
        /// them changes the package format.
        /// </summary>
        LevelStartMt = 0x00000000,  //!< @brief level start module
        LevelEndMt = 0x00000001,  //!< @brief level end module
        PauseMt = 0x00000002,  //!< @brief pause module
        LoopStartMt = 0x00000003,  //!< @brief loop start module
        LoopEndMt = 0x00000004,  //!< @brief loop end module
        /// <summary>
        /// The values are grouped by range: 0x0000 for control flow, 0x1000 for info, 0x2000 for
        /// device requests and 0x3000 for the file header.
        /// </summary>
        FirmwareverMt = 0x00001000,  //!< @brief firmware ver module
        TextMt = 0x00001001,  //!< @brief text module
        LoginMt = 0x00002000,  //!< @brief login module
        FwChkMt = 0x00002001,  //!< @brief firmware check module
        CondChkMt = 0x00002002,  //!< @brief condition check module
        FirmwareMt = 0x00002003,  //!< @brief firmware  module
        LogoutMt = 0x00002004,  //!< @brief logout module
        UpFmt10Mt = 0x00003000,  //!< @brief update file format 1.0 header
        /// <summary>
        /// All bits set, outside every range used above.
        /// </summary>
        UnkownMt = 0xFFFFFFFF,  //!< @brief unkown module; should never happen
    } ;

}
