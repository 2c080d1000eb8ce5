/*
 * Extends the big-endian reader with methods that fill ODB structs in place, field by field, from
 * a message. The field order matches the ODBByteWriter method of the same name. Because all
 * methods share the base cursor, a sequence of struct reads must follow the message layout
 * exactly.
 */
using System;

using RENMENO.Net.IPC;
using RENMENO.Net.OdbCom;


namespace RENMENO.Net.RemoteOdb2
{
    public class ODBByteReader : ByteReader
	{
        public ODBByteReader(Message message)
			: base(message)
		{
		}

        /// <summary>
        /// Reads two bytes as a signed value. The writer emits the same bits as an unsigned Word.
        /// </summary>
        public void Result(ref short data)
		{
			Short(ref data);
		}

	    /// <summary>
	    /// Consumes 24 bytes: 2 for SessionID, 20 for Name and 2 for ApiSemTimeOut.
	    /// </summary>
	    public void SessionStruct(ref odb_SessionStruct data)
        {
			Word(ref data.SessionID); 
			Bytes(ref data.Name, 20);
			Word(ref data.ApiSemTimeOut);
	    }

		/// <summary>
		/// Consumes 36 bytes: six 16-bit fields, six single bytes and four 32-bit fields.
		/// </summary>
		public void DevStruct(ref odb_DevStruct data)
		{
			Word(ref data.Status);
			Word(ref data.Pred);
			Byte(ref data.RdAcc);
			Byte(ref data.Res1);
			Word(ref data.DevSID);
			DWord(ref data.DevSN);
			Byte(ref data.FwVerMajor);
			Byte(ref data.FwVerMinor);
			Byte(ref data.FwVerBuild);
			Byte(ref data.FwVerRevision);
			DWord(ref data.BlkFirst);
			DWord(ref data.BlkLast);
			Word(ref data.Adapter);
			Word(ref data.RxMbx);
			DWord(ref data.Functions);
		}
		
		/// <summary>
		/// Consumes 40 bytes: twelve single bytes, six 16-bit fields and four 32-bit fields.
		/// </summary>
		public void ObjectStruct(ref odb_ObjectStruct data)
		{
			Byte(ref data.ObjClass);
			Byte(ref data.MemDev);
			Byte(ref data.RecForm);
			Byte(ref data.DatForm);
			Byte(ref data.RdAcc);
			Byte(ref data.WrAcc);
			Byte(ref data.SrWrite);
			Byte(ref data.Sema);
			DWord(ref data.Expert);
			Word(ref data.Flags);
			Word(ref data.DevSID);
			DWord(ref data.DevSN);
			Word(ref data.ObjNum);
			Word(ref data.RecSizeDWords);
			DWord(ref data.RecCnt);
			Word(ref data.Pred);
			Word(ref data.NameTag);
			DWord(ref data.MemAdr);
			Byte(ref data.IarClp);
			Byte(ref data.Res1);
			Byte(ref data.Res2);
			Byte(ref data.Res3);
		}

		/// <summary>
		/// Consumes 19 bytes, ending with the one-byte EventMask.
		/// </summary>
		public void EventHandleStruct(ref odb_EventHandleStruct data)
		{
			Word(ref data.EventHdlID);
			Word(ref data.DevSID);
			DWord(ref data.DevSN);
			Word(ref data.ObjectID);
			DWord(ref data.StartRec);
			DWord(ref data.EndRec);
			Byte(ref data.EventMask);
		}

		/// <summary>
		/// Consumes 23 bytes. ResCode is read with sign, so bytes 0xFF 0xFE give -2.
		/// </summary>
		public void EventStruct(ref odb_EventStruct data)
		{
			Word(ref data.EventHdlID);
			Word(ref data.SessionID);
			Word(ref data.DevSID);
			DWord(ref data.DevSN);
			Word(ref data.ObjectID);
			DWord(ref data.StartRec);
			DWord(ref data.EndRec);
			Byte(ref data.EventFlags);
			Short(ref data.ResCode);
		}
	}
}
