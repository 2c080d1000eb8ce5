/*
 * Implements IOdbDriver by passing each call to the ODB2 singleton captured on a successful
 * Connect. While it is not connected, every Int16 method returns -1 and nothing is forwarded.
 * Connect must therefore come before any other call, including registering a connection-loss
 * handler. Disconnect shuts down the shared ODB2 connection and clears the captured instance.
 */
using System;

using RENMENO.Net.OdbCom;

namespace RENMENO.Net.RemoteOdb2
{
    /// <summary>
    /// Wrapper-Class to create an IOdbDriver-Instance.
    /// </summary>
    public class RemoteOdbDriverWrapper:IOdbDriver
	{
	#region private Fields
	/// <summary>
	/// Null until Connect succeeds and again after Disconnect. Every forwarding method checks it.
	/// </summary>
	ODB2 _odb;
	#endregion
	#region Constructor
    public RemoteOdbDriverWrapper()
		{

		}
	#endregion

	#region public Methods
	#region BeginOperation
		public Int16 BeginOperation(ushort sessionID, UInt16 devSID, UInt32 devSN, UInt16 objectID, Byte right, Byte lockMode, UInt32 recStart, UInt32 recEnd, ref UInt16 opHdl, ref UInt32 recAbsStart, ref UInt32 recAbsEnd, ref UInt32 recSize)
		{		

if (_odb != null)
		{
			return _odb.BeginOperation(sessionID, devSID, devSN,  objectID,  right,  lockMode,  recStart,  recEnd,  ref opHdl, ref recAbsStart, ref recAbsEnd, ref recSize);
		}else 
		{
			return -1;
		}
	}
		#endregion
		#region EndOperation
	public Int16 EndOperation(ushort sessionID, ushort opHdl)
		{
if (_odb != null)
		{
			return  _odb.EndOperation(sessionID, opHdl);
		}else 
		{
			return -1;
		}
		}
		#endregion
		#region ReadRec
	public Int16 ReadRec(ushort sessionID, UInt16 opHdl, UInt32 recStart, UInt32 recEnd, UInt32 recOffsFirst, UInt32 recOffsLast, ref Byte[] data, UInt32 dataCap, ref UInt32 dataSize)
		{
	if (_odb != null)
		{
			return _odb.ReadRec(sessionID, opHdl, recStart, recEnd, recOffsFirst, recOffsLast, ref data, dataCap, ref dataSize);
		}else 
		{
			return -1;
		}
	}
		#endregion
		#region WriteRec
		public Int16 WriteRec(ushort sessionID, UInt16 opHdl, UInt32 recStart, UInt32 recEnd, UInt32 recOffsFirst, UInt32 recOffslast, Byte[] data, UInt32 dataSize)
		{
if (_odb != null)
		{
			return _odb.WriteRec(sessionID, opHdl, recStart, recEnd, recOffsFirst, recOffslast, data, dataSize);
		}else 
		{
			return -1;
		}
		}
		#endregion
	public Int16 ClearRec(ushort sessionID, UInt16 opHdl, UInt32 recStart, UInt32 recEnd)
		{
if (_odb != null)
		{
			return _odb.ClearRec(sessionID, opHdl, recStart, recEnd);
		}else 
		{
			return -1;
		}
		}
		/// <summary>
		/// Connect to Remote ODB2
		/// </summary>
		/// <returns>bool</returns>
		public Boolean Connect(String  serverAddress, Int32 serverPort)
	{

			bool connected = ODB2.Connect(serverAddress, serverPort);
		if(connected)
		{
			// The instance is captured only after a successful connect, so a failed Connect leaves
			// the wrapper disconnected.
			_odb = ODB2.Instance;				
		}

		return connected;
		}
		public void Disconnect()
		{		
			// ODB2.Disconnect is static and acts on the shared connection, not only on this
			// wrapper.
			ODB2.Disconnect();
		
		    _odb = null;		
		}
		public Int16 AddEventHandler(ushort sessionID, ref odb_EventHandleStruct evtHandle)
		{
if (_odb != null)
		{
			return _odb.AddEventHandler(sessionID,ref evtHandle);
		}else 
		{
			return -1;
		}
		}
		public Int16 RemoveEventHandler(ushort sessionID, ushort evtHdlID)
		{
if (_odb != null)
		{
			return _odb.RemoveEventHandler(sessionID, evtHdlID);
		}else 
		{
			return -1;
		}
		}
		public void AddConnectionLossHandler(EventHandler e)
		{
// Does nothing when called before Connect. The handler is attached to the current instance only,
// so it is lost after a reconnect.
if (_odb != null)
			_odb.OdbConnectionLoss += e;
	}
		#endregion


	}
}
