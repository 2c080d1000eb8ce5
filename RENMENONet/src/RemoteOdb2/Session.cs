/*
 * Static holder for the single current RemoteOdb session: OpenSession fills the shared session
 * record from ODB2.Instance, SessionID and SessionInfo read from it, and CloseSession ends that
 * session on the server by its id.
 */
namespace RENMENO.Net.RemoteOdb2
{
using System;
using RENMENO.Net.OdbCom;
using RENMENO.Net.IPC;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// session class
/// </summary>
public static class Session
{
    /// <summary>
    /// Shared by all callers in the process; a second OpenSession replaces the stored session
    /// without closing the first.
    /// </summary>
    private static odb_SessionStruct _session;
    
    /// <summary>
    /// gets the id of the session
    /// </summary>
    public static ushort SessionID
    {
      get
      {
        return _session.SessionID;
      }
    }

	  /// <summary>
      /// gets the session-struct
      /// </summary>
      public static odb_SessionStruct SessionInfo
      {
        get
        {
          return _session;
        }
      }

      /// <summary>
      /// closes the RemoteOdb-Session.
      /// </summary>
      /// <remarks>
      /// you should always call this method to close a session as soon as possible
      /// </remarks>
      /// 
      /// <returns>the result of the server, or 0 if there is no ODB2 instance</returns>
      ///
      public static short CloseSession()
      {
        short result = 0;

        if (ODB2.Instance != null)
        {
          result = ODB2.Instance.CloseSession(_session.SessionID);
        }//if

        return result;
      }

      /// <summary>
      /// Opens a new RemoteODB-Session. The Server will assign a unused ID to this channel. ID is valid, if
      /// session was open successfull
      /// </summary>
      /// 
      ///
      public static short OpenSession()
      {
          short result = -1;
          try
          {
              result = ODB2.Instance.OpenSession(out _session);
          }
          catch (Exception)
          {
              if (ODB2.Instance != null)
              {
                  ODB2.Instance.CloseSession(_session.SessionID);
              }
              throw;
          }
          return result;
      }
}
}//ns RENMENO.Net.RemoteOdb2
