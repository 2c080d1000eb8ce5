namespace RENMENO.Update.Packager
{
    //==============================================
    // Global defines
    //==============================================
	enum RevisionTypes
	{
		/// \brief No revision defined
		NoRev = 0,

		/// \brief Experimental revision
		Experimental = 1,

		/// \brief Alpha revision
		Alpha = 2,

		/// \brief Beta revision
		Beta = 3,

		/// \brief Release revision
		Release = 4,

		/// \brief Special version revision
		SpecialVersion = 5
	}
	
    /// \brief Type of password mode
    enum PasswordMode
    {
        /// \brief Embbeded password in firmware
        HardCodedPw = 0,

        /// \brief User must enter password
        AskUser = 1,

        /// \brief use actual SunnyOs password
        ActPw = 2,

        /// \brief use configuration password
        ConfigPW = 3
    }

	/// <summary>
	/// Every error is negative, so callers treat any value below Ok as a failure.
	/// </summary>
	enum ErrCodes
	{
/// \brief No Error
        Ok                  = 0,
/// \brief Wrong number of elements
        NumberOfArgs        = -1,
/// \brief Boundary check eror
        Boundary            = -2,
/// \brief No count of elements
        ElementCount        = -3,
/// \brief No Condchk bitmaks defined
        ConChkBitMask       = -4,
/// \brief Modulde type error
        ElementType         = -5,
/// \brief no serial nbr available
        TransactionSn       = -6,
/// \brief no SusyId available
        TransactionSusyId   = -7,
/// \brief Pw length is not equal to 24 characters 
        PwLength            = -8,
/// \brief No modules available
        CreateModules       = -9
	}


}
