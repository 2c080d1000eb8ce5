using System;

namespace RENMENO.Net.OdbCom
{
    /// <summary>
    /// Abstract representation of an Odb Driver.
    /// </summary>
    public interface IOdbDriver
    {
        /// <summary>
        /// Begins the operation.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="devSID">The dev SID.</param>
        /// <param name="devSN">The dev SN.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="right">The right.</param>
        /// <param name="lockMode">The lock mode.</param>
        /// <param name="recStart">The rec start.</param>
        /// <param name="recEnd">The rec end.</param>
        /// <param name="opHdl">The op HDL.</param>
        /// <param name="recAbsStart">The rec abs start.</param>
        /// <param name="recAbsEnd">The rec abs end.</param>
        /// <param name="recSize">Size of the rec.</param>
        /// <returns>Return error code, see "odb_OpBegin".</returns>
        short BeginOperation(ushort sessionID, ushort devSID, uint devSN, ushort objectID, byte right, byte lockMode, uint recStart, uint recEnd, ref ushort opHdl, ref uint recAbsStart, ref uint recAbsEnd, ref uint recSize);
        /// <summary>
        /// Ends the operation.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="opHdl">The op HDL.</param>
        /// <returns>Return error code.</returns>
        short EndOperation(ushort sessionID, ushort opHdl);
        /// <summary>
        /// Reads the record.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="opHdl">The op HDL.</param>
        /// <param name="recStart">The rec start.</param>
        /// <param name="recEnd">The rec end.</param>
        /// <param name="recOffsFirst">The rec offs first.</param>
        /// <param name="recOffsLast">The rec offs last.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataCap">The data cap.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <remarks>
        /// dataCap must be a multiple of recSize.
        /// </remarks>
        /// <returns>Return error code, see "odb_RecRead16/32".</returns> 
        short ReadRec(ushort sessionID, ushort opHdl, uint recStart, uint recEnd, uint recOffsFirst, uint recOffsLast, ref byte[] data, uint dataCap, ref uint dataSize);
        /// <summary>
        /// Writes the record.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="opHdl">The op HDL.</param>
        /// <param name="recStart">The rec start.</param>
        /// <param name="recEnd">The rec end.</param>
        /// <param name="recOffsFirst">The rec offs first.</param>
        /// <param name="recOffslast">The rec offslast.</param>
        /// <param name="data">The data.</param>
        /// <param name="dataSize">Size of the data.</param>
        /// <returns>Return error code, see "odb_RecWrite16/32".</returns>
        short WriteRec(ushort sessionID, ushort opHdl, uint recStart, uint recEnd, uint recOffsFirst, uint recOffslast, byte[] data, uint dataSize);
        /// <summary>
        /// Clears the record.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="opHdl">The op HDL.</param>
        /// <param name="recStart">The rec start.</param>
        /// <param name="recEnd">The rec end.</param>
        /// <returns>Return error code, see "odb_RecClear16/32".</returns>
        short ClearRec(ushort sessionID, ushort opHdl, uint recStart, uint recEnd);
        /// <summary>
        /// Connects the specified server address.
        /// </summary>
        /// <param name="serverAddress">The server address.</param>
        /// <param name="serverPort">The server port.</param>
        /// <returns>Returns true if successful, otherwise false.</returns>
        bool Connect(string serverAddress, int serverPort);
        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        void Disconnect();
        /// <summary>
        /// Adds the event handler.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="evtHandle">The event handle.</param>
        /// <returns>Returns error code.</returns>
        short AddEventHandler(ushort sessionID, ref odb_EventHandleStruct evtHandle);
        /// <summary>
        /// Removes the event handler.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <param name="evtHdlID">The event HDL ID.</param>
        /// <returns>Returns eror code.</returns>
        short RemoveEventHandler(ushort sessionID, ushort evtHdlID);
        /// <summary>
        /// Adds the connection loss handler.
        /// </summary>
        /// <param name="e">The event handler.</param>
        void AddConnectionLossHandler(EventHandler e);
    }
}
