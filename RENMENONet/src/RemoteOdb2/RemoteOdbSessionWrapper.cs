//******************************************************************************
// unit RemoteOdbDriver.DriverOdbSession
// 
//
//******************************************************************************
using System;

using RENMENO.Net.OdbCom;

namespace RENMENO.Net.RemoteOdb2
{
    /// <summary>
    /// RemoteOdbSessionWrapper.
    /// </summary>
	public class RemoteOdbSessionWrapper:OdbSession
	{

        /// <summary>
        /// Copies SessionInfo and SessionID from the static Session only when OpenSession returns
        /// 0. On failure the cached values stay as they were.
        /// </summary>
        public override Int16 OpenSession()
		{
            Int16 result = Session.OpenSession();

			if (result == 0)
			{
				_session = Session.SessionInfo;
				
				_sessionID = Session.SessionID;
			}
			
			return result;
		}



        public override Int16 CloseSession()
		{
			// The cached session data is cleared before Session.CloseSession runs, so it is reset
			// even if that call fails.
			_session = new odb_SessionStruct();
			_sessionID = 0;

			return Session.CloseSession();
		}
	}


}
