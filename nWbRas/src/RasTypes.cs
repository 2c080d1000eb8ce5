/*
 * Collects the result codes, the callback delegate, and the RAS state and control enumerations
 * used by the RAS wrapper. ClientResult is public for callers, while the RAS error, server result,
 * connection state and control codes stay internal.
 */
using System;
using OpenNETCF.Win32;
using nWbRas.MelroBex.BaseService;

namespace nWbRas
{
	public enum ClientResult 
	{
		/// <summary>
		/// Success is 0 and Error is 1. The later members continue implicitly, so Exception is 2
		/// and SyncPortalTimeFailed is 7.
		/// </summary>
		Success = 0,
		Error = 1,
		Exception,
		NoModem,
		NoPhoneNumber,
		ConnectionBusy,
		ConnectionTestFailed,
		SyncPortalTimeFailed
	}

	public delegate void ResetPinDelegate();

	#region Hilfsstrukturen
	internal enum RasError : uint
	{
		SUCCESS								= 0,
		RASBASE								= 600, 
		ERROR_PORT_NOT_AVAILABLE			= 633,
		ERROR_LINE_BUSY						= 676,
		ERROR_NO_CARRIER					= 679,
		ERROR_NO_DIALTONE					= 680,
		ERROR_AUTHENTICATION_FAILURE		= 691,
		ERROR_PORT_DISCONNECTED				= 619,
		/// <summary>
		/// 799 lies above RASBASEEND, so a test bounded by RASBASE and RASBASEEND would not include
		/// this code.
		/// </summary>
		ERROR_UNABLE_TO_VERIFY_CONNECTION	= 799,
		RASBASEEND							= 758
	};

	internal enum ServerResult
	{
		/// <summary>
		/// Success uses int.MinValue, so it cannot collide with zero or with any of the negative
		/// failure codes.
		/// </summary>
		Success = int.MinValue,
		Error = -1,
		NoModem = -2,
		ModemBusy = -3,
		ModemMissing = -4,
		NotStarted = -5,
		NotStopped = -6
	} 

	internal enum RasConnState : uint 
	{
		/// <summary>
		/// These aliases share their values with RASCS_Interactive and RASCS_Connected below, since
		/// the enum permits duplicate values.
		/// </summary>
		RASCS_PAUSED = 4096,  /* End of interactive states */    
		RASCS_DONE = 8192,

		RASCS_OpenPort		= 0,
		RASCS_PortOpened,
		RASCS_ConnectDevice,
		RASCS_DeviceConnected,    /* Modem is ready, but we don't have NCP yet */    
		RASCS_AllDevicesConnected,    

		/// <summary>
		/// Setting 5 explicitly matches the implicit successor of RASCS_AllDevicesConnected. The
		/// authentication states therefore run from 5 to 17, and RASCS_Projected is 18.
		/// </summary>
		RASCS_Authenticate =5,
		RASCS_AuthNotify, 
		RASCS_AuthRetry,    
		RASCS_AuthCallback,    
		RASCS_AuthChangePassword,    
		RASCS_AuthProject,    
		RASCS_AuthLinkSpeed,    
		RASCS_AuthAck,              /* RASCS state exit:  We are now authenticated    */
		RASCS_ReAuthenticate,
		RASCS_Authenticated,
		RASCS_PrepareForCallback,
		RASCS_WaitForModemReset,
		RASCS_WaitForCallback,

		RASCS_Projected,

		/// <summary>
		/// RetryAuthentication through PasswordExpired follow as 4097 to 4099, and
		/// RASCS_Disconnected is 8193.
		/// </summary>
		RASCS_Interactive    = 4096,   /* Any state equal or above requires user action */   
		RASCS_RetryAuthentication,
		RASCS_CallbackSetByCaller,
		RASCS_PasswordExpired,

		RASCS_Connected    = 8192,    
		RASCS_Disconnected
	}

	internal enum RasCntlEnum
	{
		RASCNTL_SET_DEBUG = 0,
		RASCNTL_LOCK_STATUS = 1,
		RASCNTL_PRINT_CS = 2,
		RASCNTL_STATISTICS = 3,
		RASCNTL_ENUMDEV = 4,
		RASCNTL_GETPROJINFO = 5,
		RASCNTL_GETDISPPHONE = 6,
		RASCNTL_DEVCONFIGDIALOGEDIT = 7,
		RASCNTL_SERVER_GET_STATUS = 8,
		RASCNTL_SERVER_ENABLE = 9,
		RASCNTL_SERVER_DISABLE = 10,
		RASCNTL_SERVER_GET_PARAMETERS = 11,
		RASCNTL_SERVER_SET_PARAMETERS = 12,
		RASCNTL_SERVER_LINE_ADD = 13,
		RASCNTL_SERVER_LINE_REMOVE = 14,
		RASCNTL_SERVER_LINE_ENABLE = 15,
		RASCNTL_SERVER_LINE_DISABLE = 16,
		RASCNTL_SERVER_LINE_GET_PARAMETERS = 17,
		RASCNTL_SERVER_LINE_SET_PARAMETERS = 18,
		RASCNTL_SERVER_USER_SET_CREDENTIALS = 19,
		RASCNTL_SERVER_USER_DELETE_CREDENTIALS = 20,
		RASCNTL_EAP_GET_USER_DATA = 21,
		RASCNTL_EAP_SET_USER_DATA = 22,
		RASCNTL_EAP_GET_CONNECTION_DATA = 23,
		RASCNTL_EAP_SET_CONNECTION_DATA = 24,
		RASCNTL_ENABLE_LOGGING = 25,
		RASCNTL_DISABLE_LOGGING = 26,
	};

	#endregion
}
