/*
 * Writes ODB structs field by field, big-endian, into the base buffer. Each method mirrors the
 * ODBByteReader method of the same name in order and width, so changing one side without the other
 * breaks decoding. The buffer size given at construction must hold every struct written before
 * GetMessage is called.
 */
using System;

using RENMENO.Net.IPC;
using RENMENO.Net.OdbCom;

namespace RENMENO.Net.RemoteOdb2
{
    public class ODBByteWriter : ByteWriter
	{
        public ODBByteWriter(int bufferSize)
			: base(bufferSize)
		{
		}
	    /// <summary>
	    /// Casting to UInt16 keeps the bit pattern. -2 becomes 0xFFFE, is written as FF FE, and
	    /// reads back as -2 through Short.
	    /// </summary>
	    public void Result(ref short data)
		{
			UInt16 dataUInt = (UInt16)data;
			Word(ref dataUInt);
		}

		public void SessionStruct(ref odb_SessionStruct data)
		{
			Word(ref data.SessionID); 
			// Name always takes 20 bytes: a shorter array is zero-padded and a longer one is cut.
			// A null Name throws when its Length is read.
			Bytes(ref data.Name, 20);
			Word(ref data.ApiSemTimeOut);
		}

		/// <summary>
		/// Emits 36 bytes, matching the order of ODBByteReader.DevStruct.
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
		/// Emits 40 bytes. The three reserved bytes at the end are written like any other field.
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
		/// Emits 19 bytes.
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
		/// Emits 23 bytes, with ResCode last as a signed 16-bit value.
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
