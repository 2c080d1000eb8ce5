//ODBApi IPC - Part
namespace RENMENO.Net.RemoteOdb2
{
    using System;
    using RENMENO.Diagnostics;
    using RENMENO.Net.IPC;
    using RENMENO.Net.OdbCom;

#pragma warning disable 3021

    // ODB2 methods
    public class ODB2 : ProtocolHandler
	{	
		/// <summary>
		/// Default port. Connect(string) uses it when no port is given, and Connect() also defaults
		/// the address to the local loopback.
		/// </summary>
		public const int _Odb2Port = 30101;
		/// <summary>
		/// API version this client expects. OpenSession compares the server's reported version with
		/// it and fails with -1 on any mismatch. It also seeds OpenSessionRes.OdbApiVersion, so a
		/// freshly built result object carries this value.
		/// </summary>
		public const int OdbApiVersion = 0xd3;
		/// <summary>
		/// Address and port of the last successful Connect. A failed attempt leaves them unchanged,
		/// and Disconnect does not clear them, so they can still be read after disconnecting.
		/// </summary>
		static string _lastServerAddress = String.Empty;
		static int _lastServerPort = 0;
		
		/// <summary>
		/// Static connection state shared by the whole process. At most one client and its ODB2
		/// handler are kept, and Connect replaces both together only after a new client has
		/// connected.
		/// </summary>
		static ODBClient _odbClient = null;
		static ODB2 _odb = null;
		/// <summary>
		/// Maps event handler ids to callbacks. AddEventHandler fills it on success,
		/// RemoveEventHandler clears single ids, and IPCEventCallback reads it. Because it is
		/// static, it is not cleared by Connect or Disconnect, so entries made on one connection
		/// remain after switching to another.
		/// </summary>
		static CallbackTable _callbackTable = new CallbackTable();
		
		public static string LastServerAddress { get { return _lastServerAddress; } }
		public static int LastServerPort { get { return _lastServerPort; } }

		// Standard parameter for conversion
		public static uint ToDwordOffset(uint byteOffset)
		{
			// Converts a byte offset or byte length into a count of 4-byte dwords, which is the
			// unit the messages use. uint.MaxValue is a sentinel and passes through unchanged. Any
			// other value must be a multiple of 4: 12 gives 3, 0 gives 0, and 10 throws. Read,
			// Write, ReadRec and WriteRec call this before their try blocks, so that exception
			// reaches their caller instead of being turned into -1.
			if (byteOffset == uint.MaxValue) // OFFSET_MAX
				return byteOffset;
			if (byteOffset % 4 > 0)
				throw new Exception("Conversion of byte-index to dword-index not possible!");
			else
				return byteOffset / 4;
		}

		/// <summary>
		/// Inverse of ToDwordOffset: it multiplies by 4, so 3 gives 12, and it also leaves the
		/// uint.MaxValue sentinel untouched. It turns dword counts from replies back into bytes and
		/// gives Serialize and Deserialize the byte count of each payload.
		/// </summary>
		public static uint ToByteOffset(uint dwordOffset)
		{
			if (dwordOffset == uint.MaxValue) // OFFSET_MAX
				return dwordOffset;
			return dwordOffset * 4;
		}

		/// <summary>
		/// Method ids for each call. The Param and Res constructors below set their ids as literal
		/// numbers, not through this enum. Changing a value here therefore does not change what
		/// those classes send, and the two have to be kept in step by hand.
		/// </summary>
		public enum Methods : int
		{
			/// <summary>
			/// Session calls use 1 and 2, operation and record calls 3 to 7, and event handler
			/// registration 8 and 9. The gaps in the numbering are not assigned here.
			/// </summary>
			OpenSessionId  = 1,
			CloseSessionId  = 2,

			BeginOperationId  = 3,
			EndOperationId  = 4,
			ReadRecId  = 5,
			WriteRecId  = 6,
			ClearRecId  = 7,

			AddEventHandlerId  =  8,
			RemoveEventHandlerId  =  9,

			/// <summary>
			/// Device and object management calls use 17 to 24. Each has a matching Param class
			/// below, and only some have a dedicated Res class.
			/// </summary>
			CreateDeviceId  = 17,
			RemoveDeviceId = 18,
			GetDeviceListId = 19,
			GetDeviceInfoId = 20,
			CreateObjectId = 21,
			RemoveObjectId = 22,
			GetObjectListId = 23,
			GetObjectInfoId = 24,
			
			/// <summary>
			/// Direct reads and writes addressed by device and object use 33 and 34. 65 identifies
			/// event notifications, which IPCEventCallback handles.
			/// </summary>
			ReadId = 33,
			WriteId  = 34,
			EventCallbackId = 65 
		}

		#region Constructor ODB2
		/// <summary>
		/// Backing delegate for OdbConnectionLoss. It is null while nobody is subscribed, which is
		/// why allReadingSocketsRemoved checks it before invoking.
		/// </summary>
		private EventHandler EventHandlerOdbConnectionLoss;

		/// <summary>
		/// 1023 is passed to ProtocolHandler as it stands. The constructor then subscribes to
		/// RemovedAllReadingSockets on _messageHandler, so that when every reading socket is gone,
		/// the subscribers of this instance's OdbConnectionLoss are told.
		/// </summary>
		public ODB2(MessageHandler messageHandler) : base(1023, messageHandler)
		{
			_messageHandler.RemovedAllReadingSockets += new EventHandler(allReadingSocketsRemoved);
		}
	
		/// <summary>
		/// Relays the socket event to OdbConnectionLoss, with this instance as sender and the
		/// original EventArgs passed on. Nothing is raised when no handler is attached.
		/// </summary>
		public void allReadingSocketsRemoved(object sender, EventArgs e)
		{
			if (EventHandlerOdbConnectionLoss != null)
				EventHandlerOdbConnectionLoss(this, e);
		}
	
		// Connection Overhead
		public event EventHandler OdbConnectionLoss
		{
			// Synchronized makes the add and remove accessors lock on this instance, so concurrent
			// subscribe and unsubscribe calls update the delegate field one at a time.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add	{ EventHandlerOdbConnectionLoss += value; }

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { EventHandlerOdbConnectionLoss -= value; }
		}
		#endregion

		#region static Connect and Disconnect
		/// <summary>
		/// Connects to the default port on the loopback address and returns the same success flag
		/// as the full overload.
		/// </summary>
		public static bool Connect()
		{
			return Connect("127.0.0.1");
		}

		/// <summary>
		/// Uses _Odb2Port as the port, so the same static state is updated as in the full overload.
		/// </summary>
		public static bool Connect(string serverAddress)
		{
			return Connect(serverAddress, _Odb2Port);
		}

		/// <summary>
		/// A new client is tried first, and the current connection is touched only if that attempt
		/// succeeds. A failed call returns false and leaves Instance, LastServerAddress and
		/// LastServerPort as they were. On success the previous client is disconnected, and the new
		/// one is stored together with the ODB2 handler it exposes.
		/// </summary>
		public static bool Connect(string serverAddress, int serverPort)
		{
			ODBClient client = new ODBClient();

			if (client.Connect(serverAddress, serverPort))
			{
				// The old client is dropped only once the new one is up, so there is no moment
				// when a failed reconnect leaves no client at all.
				if (_odbClient != null)
					_odbClient.Disconnect();
				_odbClient = client;
				// The as cast yields null if GetODB returns some other handler type. In that case
				// Instance reports null even though Connect returns true.
				_odb = _odbClient.GetODB() as ODB2;
				_lastServerAddress = serverAddress;
				_lastServerPort = serverPort;
			
				return true;
			}
			else
			{
				// The client that failed to connect is disconnected explicitly before it is
				// discarded.
				client.Disconnect();
				return false;
			}
		}

		/// <summary>
		/// With no client stored, only Instance is reset to null. In either case LastServerAddress
		/// and LastServerPort are kept.
		/// </summary>
		public static void Disconnect()
		{
			if (_odbClient != null)
			{
				_odbClient.Disconnect();
				_odbClient = null;
			}
			_odb = null;
		}

		/// <summary>
		/// Handler from the last successful Connect. It is null before any Connect, after
		/// Disconnect, or when GetODB did not return an ODB2. The instance methods below send their
		/// requests through it.
		/// </summary>
		public static ODB2 Instance
		{
			get
			{
				return _odb;
			}
		}

		#endregion

		#region OpenSession

		/// <summary>
		/// Request for method 1. It carries a single session struct whose Name is preset.
		/// </summary>
		[Serializable()]
  		public class OpenSessionParam: Parameter
		{
			// Parameters
			public odb_SessionStruct session;
			
			public OpenSessionParam(): base() { 
				_methodId = 	1; 
				session = new	odb_SessionStruct();
				// The name is sent as ASCII bytes. All other session fields keep the defaults of a
				// new odb_SessionStruct.
				session.Name = 	System.Text.Encoding.ASCII.GetBytes("RemoteODB");				
			}

			/// <summary>
			/// Reads the same single field that Serialize writes. Both methods must keep the same
			/// field order as the other end of the connection.
			/// </summary>
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.SessionStruct(ref session);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.SessionStruct(ref session);
				return odbmessage.GetMessage();
			}
		}
		
		/// <summary>
		/// Reply to OpenSession. On the wire it holds the session struct, then a dword API version,
		/// then the result code, in that order.
		/// </summary>
		[Serializable()]
  		public class OpenSessionRes  : Parameter
		{
			// Results 
			public short __result;
			public odb_SessionStruct session;
			/// <summary>
			/// Qualified with ODB2 because this field has the same name as the outer constant. It
			/// starts at the expected version, and Deserialize overwrites it with the value the
			/// server sent.
			/// </summary>
			public uint OdbApiVersion = ODB2.OdbApiVersion;

			public OpenSessionRes(): base() { 
				_methodId = 	1; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.SessionStruct(ref session);
				// The version sits between the struct and the result. Moving it would shift every
				// field read after it.
				odbmessage.DWord(ref OdbApiVersion);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.SessionStruct(ref session);
				odbmessage.DWord(ref OdbApiVersion);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// Opens a session and returns the server's status, or -1 after any exception, including a
		/// version mismatch. The session struct comes back through the out parameter. On failure it
		/// is a new struct with SessionID set to 0.
		/// </summary>
		public short OpenSession(out odb_SessionStruct session)
		{
			ODB2.OpenSessionParam p = new ODB2.OpenSessionParam();
			ODB2.OpenSessionRes res;
			short status;

			try 
			{
				// The reply is cast to OpenSessionRes. A reply of another type throws
				// InvalidCastException here, which the catch below turns into -1.
				res = (ODB2.OpenSessionRes)this.SendRequest(p);
				// The session is assigned before the version check. If the check fails, the catch
				// block replaces it, so callers never get a struct from a rejected reply.
				session = res.session;

				// OdbApiVersion on the right is the outer constant, because this code is not
				// inside OpenSessionRes.
				if (res.OdbApiVersion != OdbApiVersion) 
				{
					string 	error_str;
					
					error_str = "Wrong odb version, Version expected " + OdbApiVersion.ToString(System.Globalization.CultureInfo.InvariantCulture) +
						", Version delivered " + res.OdbApiVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
					// Thrown inside the try, so it is logged and returned as -1 like any transport
					// error, with the expected and delivered versions in the message.
					throw new Exception(error_str);
				}

				status = res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.OpenSession: " + ex);
				// An out parameter must be assigned on every path. This gives callers a zeroed
				// session with SessionID 0.
				session = new odb_SessionStruct();
				session.SessionID = 0;
				status = -1;
			}

			return status;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public ODB2.OpenSessionRes IPCOpenSession(ODB2.OpenSessionParam p)
		{
			return null;
		}

		#endregion

		#region CloseSession


		/// <summary>
		/// CloseSession request for method 2. It holds one word, the session id.
		/// </summary>
		[Serializable()]
  		public class CloseSessionParam: Parameter
		{
			// Parameters
			public ushort SessionId;

			public CloseSessionParam(): base() { 
				_methodId = 2; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				return odbmessage.GetMessage();
			}
		}
		
		/// <summary>
		/// Reply for method 2. It holds only a result code, the same layout as OdbDefaultRes but
		/// with its own method id.
		/// </summary>
		[Serializable()]
  		public class CloseSessionRes : Parameter
		{
			// Results
			public short __result;

			public CloseSessionRes(): base() { _methodId = 2; }

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}
		
		/// <summary>
		/// Returns the server's status, or -1 if sending, casting or decoding threw.
		/// </summary>
		public short CloseSession(UInt16 SessionId)
		{
			ODB2.CloseSessionParam p = new ODB2.CloseSessionParam();
			p.SessionId = SessionId;

			try 
			{
				return ((ODB2.CloseSessionRes)this.SendRequest(p)).__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.CloseSession: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.CloseSessionRes IPCCloseSession(ODB2.CloseSessionParam p)
		{
			return null;
		}

		#endregion
	
		#region odb_Read

		/// <summary>
		/// Request for a direct read, method 33. The offsets travel as dwords; Read converts them
		/// from bytes before sending.
		/// </summary>
		[Serializable()]
  		public class ReadParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;
			public ushort ObjectId;
			public byte Right;
			public byte LockMode;
			public uint RecStartIdx;
			public uint RecEndIdx;
			public uint RecOffsFirst;
			public uint RecOffsLast;

			public ReadParam(): base() { 
				_methodId = 33;
			}
			
			/// <summary>
			/// Fixed layout of 28 bytes: three words, five dwords and two single bytes, in the
			/// order shown. Serialize has to write exactly the same sequence.
			/// </summary>
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				odbmessage.Byte(ref Right);
				odbmessage.Byte(ref LockMode);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
			}
			
			public override Message Serialize()
			{
				// For every fixed-size message in this class, 100 is passed to the writer. The
				// variable-size messages add their payload length to it.
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				odbmessage.Byte(ref Right);
				odbmessage.Byte(ref LockMode);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// Reads records of an object without an operation handle. RecOffsFirst and RecOffsLast are
		/// byte offsets; 8 and 12 are sent as 2 and 3. A value not divisible by 4 throws before the
		/// try and reaches the caller. On a caught failure, Data, RecSize and DataSize keep their
		/// incoming values and -1 is returned.
		/// </summary>
		public short Read(ushort SessionId, ushort DevSusyId, uint DevSn, ushort ObjectId, byte Right, byte LockMode, uint RecStartIdx, uint RecEndIdx,
							uint RecOffsFirst, uint RecOffsLast, 
							ref byte[] Data, ref uint RecSize, ref uint DataSize)
		{
			ODB2.ReadParam p = new ODB2.ReadParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn; p.ObjectId = ObjectId; p.Right = Right; p.LockMode = LockMode;
			p.RecStartIdx = RecStartIdx; p.RecEndIdx = RecEndIdx;
			// Both offsets are converted here, outside the try. An offset that is not a multiple
			// of 4 leaves this method as an exception, not as status -1.
			p.RecOffsFirst = ODB2.ToDwordOffset(RecOffsFirst); p.RecOffsLast = ODB2.ToDwordOffset(RecOffsLast); 

			try 
			{
				// The reply type here is OdbRawReadDataRes, the only reply that also carries
				// RecSize.
				ODB2.OdbRawReadDataRes res = (ODB2.OdbRawReadDataRes)this.SendRequest(p);
				// Data becomes the reply object's own array, not a copy.
				Data = res.Data;
				// RecSize arrives in dwords and is returned in bytes; for example, 5 becomes 20.
				RecSize = ODB2.ToByteOffset(res.RecSize);
				// DataSize is taken from the length of the received array rather than from the
				// DataLen field of the reply.
				DataSize = (uint)Data.Length;
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.Read: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.OdbRawReadDataRes IPCRead(ODB2.ReadParam p)
		{
			return null;
		}				

		#endregion

		#region odb_Write
		
		/// <summary>
		/// Write request, method 34. It has the same header as ReadParam, followed by DataLen in
		/// dwords and then the payload bytes.
		/// </summary>
		[Serializable()]
  		public class WriteParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;
			public ushort ObjectId;
			public byte Right;
			public byte LockMode;
			public uint RecStartIdx;
			public uint RecEndIdx;
			public uint RecOffsFirst;
			public uint RecOffsLast;	
			public uint DataLen;
			public byte[] Data;

			public WriteParam(): base() { 
				_methodId = 34; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				odbmessage.Byte(ref Right);
				odbmessage.Byte(ref LockMode);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
				// DataLen is read first because its byte equivalent tells Bytes how many payload
				// bytes follow. DataLen 3 reads 12 bytes.
				odbmessage.DWord(ref DataLen);
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
			}
			
			public override Message Serialize()
			{
				// The 100 for the header is increased by the payload size in bytes; DataLen 2
				// gives 108.
				ODBByteWriter odbmessage = new ODBByteWriter(100 + (int)ODB2.ToByteOffset(DataLen));
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				odbmessage.Byte(ref Right);
				odbmessage.Byte(ref LockMode);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
				odbmessage.DWord(ref DataLen);
				// The byte count comes from DataLen, not from Data.Length. The two have to agree
				// for the payload to match its length field.
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
				return odbmessage.GetMessage();
			}
		}	
		
		/// <summary>
		/// DataSize is in bytes. Like the offsets, it must be a multiple of 4 or uint.MaxValue,
		/// otherwise ToDwordOffset throws before the try. Data is sent with DataSize as its byte
		/// count, whatever the array's own length is.
		/// </summary>
		public short Write(ushort SessionId, ushort DevSusyId, uint DevSn, ushort ObjectId, byte Right, byte LockMode, 
							uint RecStartIdx, uint RecEndIdx,
							uint RecOffsFirst, uint RecOffsLast, 
							uint DataSize, byte[] Data)
		{
			ODB2.WriteParam p = new ODB2.WriteParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn; p.ObjectId = ObjectId; p.Right = Right; p.LockMode = LockMode;
			p.RecStartIdx = RecStartIdx; p.RecEndIdx = RecEndIdx;
			p.RecOffsFirst = ODB2.ToDwordOffset(RecOffsFirst); p.RecOffsLast = ODB2.ToDwordOffset(RecOffsLast);
			p.DataLen = ODB2.ToDwordOffset(DataSize); p.Data = Data;

			try 
			{
				// The reply is cast to OdbDefaultRes, which carries only a result code.
				ODB2.OdbDefaultRes res = (ODB2.OdbDefaultRes)this.SendRequest(p);
				return res.__result;
			 }
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.Write: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]																
		public ODB2.OdbDefaultRes IPCWrite(ODB2.WriteParam  p)
		{										
			return null;
		}

		#endregion

		#region odb_BeginOperation

		/// <summary>
		/// BeginOperation request, method 3. It holds the device and object address, the right, the
		/// lock mode and the record range, but no offsets.
		/// </summary>
		[Serializable()]
  		public class BeginOperationParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;
			public ushort ObjectId;
			public byte Right;
			public byte LockMode;
			public uint RecStartIdx;
			public uint RecEndIdx;

			public BeginOperationParam(): base() { 
				_methodId = 3; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				odbmessage.Byte(ref Right);
				odbmessage.Byte(ref LockMode);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				odbmessage.Byte(ref Right);
				odbmessage.Byte(ref LockMode);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				return odbmessage.GetMessage();
			}
		}
		
		/// <summary>
		/// Reply for method 3: the operation handle, the absolute start and end index, the record
		/// size in dwords, then the result.
		/// </summary>
		[Serializable()]
  		public class BeginOperationRes  : Parameter
		{
			// Results 
			public ushort OpHdl;
			public uint RecAbsStartIdx;
			public uint RecAbsEndIdx;
			public uint RecSize;
			public short __result;

			public BeginOperationRes(): base() { _methodId = 3; }

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecAbsStartIdx);
				odbmessage.DWord(ref RecAbsEndIdx);
				odbmessage.DWord(ref RecSize);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecAbsStartIdx);
				odbmessage.DWord(ref RecAbsEndIdx);
				odbmessage.DWord(ref RecSize);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// Opens an operation on a record range and returns its handle in OpHdl. ReadRec, WriteRec,
		/// ClearRec and EndOperation take that handle as a parameter. RecAbsStartIdx and
		/// RecAbsEndIdx are copied as received, and RecSize is converted from dwords into bytes.
		/// </summary>
		public short BeginOperation(ushort SessionId, ushort DevSusyId, uint DevSn, ushort ObjectId,
												byte Right, byte LockMode, uint RecStartIdx, uint RecEndIdx,
												ref ushort OpHdl, ref uint RecAbsStartIdx, ref uint RecAbsEndIdx, ref uint RecSize)
		{
			ODB2.BeginOperationParam p = new ODB2.BeginOperationParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn; p.ObjectId = ObjectId; p.Right = Right;
			p.LockMode = LockMode; p.RecStartIdx = RecStartIdx; p.RecEndIdx = RecEndIdx;
			try 
			{
				ODB2.BeginOperationRes res = (ODB2.BeginOperationRes)this.SendRequest(p);
				// Unlike the offsets, the indexes are not converted. Only RecSize is scaled; 4
				// dwords become 16 bytes.
				OpHdl = res.OpHdl; RecAbsStartIdx = res.RecAbsStartIdx; RecAbsEndIdx = res.RecAbsEndIdx; RecSize = ToByteOffset(res.RecSize);
				return res.__result;
			}
			catch (Exception ex) 
			{
				// Only OpHdl is reset to 0 on failure. The other ref outputs keep the values the
				// caller passed in.
				OpHdl = 0;
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.BeginOperation: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public ODB2.BeginOperationRes IPCBeginOperation(ODB2.BeginOperationParam p)
		{
			return null;
		}

		#endregion

		#region odb_EndOperation

		/// <summary>
		/// EndOperation request, method 4. It holds the session id and the handle from
		/// BeginOperation.
		/// </summary>
		[Serializable()]
  		public class EndOperationParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort OpHdl;

			public EndOperationParam(): base() { 
				_methodId = 4; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
				return odbmessage.GetMessage();
			}
		}
	
		/// <summary>
		/// The server answers with a plain result code. This returns that code, or -1 after an
		/// exception.
		/// </summary>
		public short EndOperation(ushort SessionId, ushort OpHdl)
		{
			ODB2.EndOperationParam p = new ODB2.EndOperationParam();
			p.SessionId = SessionId; p.OpHdl = OpHdl;
			try 
			{
				return ((ODB2.OdbDefaultRes)this.SendRequest(p)).__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.EndOperation: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public ODB2.OdbDefaultRes IPCEndOperation(ODB2.EndOperationParam p)
		{
			return null;
		}

		#endregion

		#region odb_GetObjectList

		/// <summary>
		/// GetObjectList request, method 23. It names one device by its type word and its serial
		/// dword.
		/// </summary>
		[Serializable()]
  		public class GetObjectListParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;

			public GetObjectListParam(): base() { 
				_methodId = 23; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				return odbmessage.GetMessage();
			}
		}
		
		/// <summary>
		/// Reply for method 23: a word count, that many word object ids, then the result.
		/// </summary>
		[Serializable()]
  		public class GetObjectListRes  : Parameter
		{
			// Results 
			public ushort wObjectCnt;
			public ushort[] ObjectId;
			public short __result;

			public GetObjectListRes(): base() { 
				_methodId = 23; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				// The count comes first and sizes the array. A count of zero gives an empty array,
				// not null.
				odbmessage.Word(ref wObjectCnt);

				ObjectId = new ushort[wObjectCnt];
				for(int i=0; i<wObjectCnt; i++) odbmessage.Word(ref ObjectId[i]);

				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				// Each id is a 2-byte word, so the size is 100 plus 2 per id; 5 ids give 110. The
				// loop requires ObjectId to hold at least wObjectCnt entries.
				ODBByteWriter odbmessage = new ODBByteWriter(100 + 2 * wObjectCnt);
				odbmessage.Word(ref wObjectCnt);
				for(int i=0; i<wObjectCnt; i++) odbmessage.Word(ref ObjectId[i]);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// ObjectId is set to null before the request. After a caught failure it stays null,
		/// whereas GetDeviceList returns empty arrays in that case.
		/// </summary>
		public short GetObjectList(ushort SessionId, ushort DevSusyId, uint DevSn, out ushort[] ObjectId)
		{
			ODB2.GetObjectListParam p = new ODB2.GetObjectListParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn; 
			ObjectId = null;
			try 
			{
				ODB2.GetObjectListRes res = (ODB2.GetObjectListRes)this.SendRequest(p);
				// Copies into a fresh array, so the caller does not share the array held by the
				// reply object.
				ObjectId = new ushort[res.ObjectId.Length];
				Array.Copy(res.ObjectId, ObjectId, res.ObjectId.Length);
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.GetObjectList: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.GetObjectListRes IPCGetObjectList(ODB2.GetObjectListParam p)
		{
			return null;
		}

		#endregion

		#region odb_ClearRec

		/// <summary>
		/// ClearRec request, method 7. It holds the session, the operation handle and the record
		/// range.
		/// </summary>
		[Serializable()]
  		public class ClearRecParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort OpHdl;
			public uint RecStartIdx;
			public uint RecEndIdx;

			public ClearRecParam(): base() { 
				_methodId = 7; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				return odbmessage.GetMessage();
			}
		}	
	
		/// <summary>
		/// Clears records inside an operation opened by BeginOperation. Unlike the offsets in
		/// ReadRec, the indexes are passed through without dword conversion.
		/// </summary>
		public short ClearRec(ushort SessionId, ushort OpHdl, uint RecStartIdx, uint RecEndIdx)
		{
			ODB2.ClearRecParam p = new ODB2.ClearRecParam();
			p.SessionId = SessionId; p.OpHdl = OpHdl; p.RecStartIdx = RecStartIdx; p.RecEndIdx = RecEndIdx;

			try 
			{
				return ((ODB2.OdbDefaultRes)this.SendRequest(p)).__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.ClearRec: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.OdbDefaultRes IPCClearRec(ODB2.ClearRecParam p)
		{
			return null;
		}

		#endregion

		#region odb_ReadRec

		/// <summary>
		/// ReadRec request, method 5. It holds the handle, the range, both offsets and DataCap; the
		/// last three are in dwords.
		/// </summary>
		[Serializable()]
  		public class ReadRecParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort OpHdl;
			public uint RecStartIdx;
			public uint RecEndIdx;
			public uint RecOffsFirst;
			public uint RecOffsLast;
			public uint DataCap;

			public ReadRecParam(): base() { 
				_methodId = 5; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
				odbmessage.DWord(ref DataCap);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
				odbmessage.DWord(ref DataCap);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// DataCap is the caller's byte capacity and, like the offsets, must be a multiple of 4; 64
		/// is sent as 16. The conversions run before the try, so a bad value throws out of this
		/// method. The reply is OdbReadDataRes, which carries no RecSize.
		/// </summary>
		public short ReadRec(ushort SessionId, ushort OpHdl, uint RecStartIdx, uint RecEndIdx,
				uint RecOffsFirst, uint RecOffsLast, ref byte[] Data, uint DataCap, ref uint DataSize)
		{
			ODB2.ReadRecParam p = new ODB2.ReadRecParam();
			p.SessionId = SessionId; p.OpHdl = OpHdl; 
			p.RecStartIdx = RecStartIdx; p.RecEndIdx = RecEndIdx;
			p.RecOffsFirst = ODB2.ToDwordOffset(RecOffsFirst); p.RecOffsLast = ODB2.ToDwordOffset(RecOffsLast);
			p.DataCap = ODB2.ToDwordOffset(DataCap);

			try 
			{
				ODB2.OdbReadDataRes res = (ODB2.OdbReadDataRes)this.SendRequest(p);
				// Data becomes the reply's array, and DataSize becomes its length in bytes rather
				// than anything derived from DataCap.
				Data = res.Data;
				DataSize = (uint)Data.Length;
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.ReadRec: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public ODB2.OdbReadDataRes IPCReadRec(ODB2.ReadRecParam p)
		{
			return null;
		}

		#endregion

		#region odb_WriteRec

		/// <summary>
		/// WriteRec request, method 6. It is like WriteParam but addressed by operation handle
		/// instead of device and object.
		/// </summary>
		[Serializable()]
  		public class WriteRecParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort OpHdl;
			public uint RecStartIdx;
			public uint RecEndIdx;
			public uint RecOffsFirst;
			public uint RecOffsLast;	
			public uint DataLen;
			public byte[] Data;

			public WriteRecParam(): base() { 
				_methodId = 6; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
				// DataLen must come before the payload, because Deserialize uses it to know how
				// many bytes to read.
				odbmessage.DWord(ref DataLen);
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100 + (int)ODB2.ToByteOffset(DataLen));
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref OpHdl);
				odbmessage.DWord(ref RecStartIdx);
				odbmessage.DWord(ref RecEndIdx);
				odbmessage.DWord(ref RecOffsFirst);
				odbmessage.DWord(ref RecOffsLast);
				odbmessage.DWord(ref DataLen);
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
				return odbmessage.GetMessage();
			}
		}	
	
		/// <summary>
		/// dDataSize is in bytes and is sent as dwords. 16 bytes go out as DataLen 4, and Serialize
		/// turns that back into 16 when writing Data.
		/// </summary>
		public short WriteRec(ushort SessionId, ushort OpHdl, uint RecStartIdx, uint RecEndIdx,
				uint RecOffsFirst, uint RecOffsLast, byte[] Data, uint dDataSize)
		{
			ODB2.WriteRecParam p = new ODB2.WriteRecParam();
			p.SessionId = SessionId; p.OpHdl = OpHdl; 
			p.RecStartIdx = RecStartIdx; p.RecEndIdx = RecEndIdx;
			p.RecOffsFirst = ODB2.ToDwordOffset(RecOffsFirst); p.RecOffsLast = ODB2.ToDwordOffset(RecOffsLast);
			p.DataLen = ODB2.ToDwordOffset(dDataSize); p.Data = Data;
			try 
			{
				ODB2.OdbDefaultRes res = (ODB2.OdbDefaultRes)this.SendRequest(p);
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.WriteRec: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.OdbDefaultRes IPCWriteRec(ODB2.WriteRecParam p)
		{
			return null;
		}

		#endregion

		#region odb_GetObjectInfo

		/// <summary>
		/// GetObjectInfo request, method 24. It holds the session, the two device fields and the
		/// object id.
		/// </summary>
		[Serializable()]
  		public class GetObjectInfoParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;
			public ushort ObjectId;
			
			public GetObjectInfoParam(): base() { 
				_methodId = 24; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				return odbmessage.GetMessage();
			}
		}
		
		/// <summary>
		/// Reply for method 24: the object struct followed by the result.
		/// </summary>
		[Serializable()]
  		public class GetObjectInfoRes  : Parameter
		{
			// Results 
			public odb_ObjectStruct objInfo;
			public short __result;

			public GetObjectInfoRes(): base() { 
				_methodId = 24; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.ObjectStruct(ref objInfo);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.ObjectStruct(ref objInfo);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// ObjInfo is assigned on every path. On failure it is a default struct and -1 is returned.
		/// </summary>
		public short GetObjectInfo(ushort SessionId, ushort DevSusyId, uint DevSn, ushort ObjectId, out odb_ObjectStruct ObjInfo)
		{
			ODB2.GetObjectInfoParam p = new ODB2.GetObjectInfoParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn; p.ObjectId = ObjectId; 

			try 
			{
				ODB2.GetObjectInfoRes res = (ODB2.GetObjectInfoRes)this.SendRequest(p);
				ObjInfo = res.objInfo;
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.GetObjectInfo: " + ex);
				ObjInfo = new odb_ObjectStruct();
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.GetObjectInfoRes IPCGetObjectInfo(ODB2.GetObjectInfoParam p)
		{
			return null;
		}

		#endregion

		#region odb_CreateObject
		
		/// <summary>
		/// CreateObject request, method 21. It holds the session id followed by the full object
		/// struct.
		/// </summary>
		[Serializable()]
  		public class CreateObjectParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public odb_ObjectStruct newObj;

			public CreateObjectParam(): base() { 
				_methodId = 21; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.ObjectStruct(ref newObj);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.ObjectStruct(ref newObj);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// The struct is passed by value, and nothing from the reply is copied back. Only the
		/// status code is returned.
		/// </summary>
		public short CreateObject(ushort SessionId, odb_ObjectStruct NewObj)
		{
			ODB2.CreateObjectParam p = new ODB2.CreateObjectParam();
			p.SessionId = SessionId; p.newObj = NewObj;
			try 
			{
				short status = ((ODB2.OdbDefaultRes)this.SendRequest(p)).__result;
				return status;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.CreateObject: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.OdbDefaultRes IPCCreateObject(ODB2.CreateObjectParam p)
		{
			return null;
		}

		#endregion

		#region odb_RemoveObject

		/// <summary>
		/// RemoveObject request, method 22, with the same layout as GetObjectInfoParam.
		/// </summary>
		[Serializable()]
  		public class RemoveObjectParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;
			public ushort ObjectId;
			
			public RemoveObjectParam(): base() { 
				_methodId = 22; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				odbmessage.Word(ref ObjectId);
				return odbmessage.GetMessage();
			}
		}	
	
		/// <summary>
		/// Returns the result code from an OdbDefaultRes reply, or -1 after an exception.
		/// </summary>
		public short RemoveObject(ushort SessionId, ushort DevSusyId, uint DevSn, ushort ObjectId)
		{
			ODB2.RemoveObjectParam p = new ODB2.RemoveObjectParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn; p.ObjectId = ObjectId;
			try 
			{
				return ((ODB2.OdbDefaultRes)this.SendRequest(p)).__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.RemoveObject: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public ODB2.OdbDefaultRes IPCRemoveObject(ODB2.RemoveObjectParam p)
		{
			return null;
		}

		#endregion

		#region odb_CreateDevice

		/// <summary>
		/// CreateDevice request, method 17. It holds the session id and the device struct.
		/// </summary>
		[Serializable()]
  		public class CreateDeviceParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public odb_DevStruct newDev;

			public CreateDeviceParam(): base() { 
				_methodId = 17; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.DevStruct(ref newDev);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.DevStruct(ref newDev);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// NewDev is taken by ref but only read. The reply holds only a result code, so the
		/// caller's struct is left unchanged.
		/// </summary>
		public short CreateDevice(ushort SessionId, ref odb_DevStruct NewDev)
		{
			ODB2.CreateDeviceParam p = new ODB2.CreateDeviceParam();
			p.SessionId = SessionId; p.newDev = NewDev;
			try 
			{
				return ((ODB2.OdbDefaultRes)this.SendRequest(p)).__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.CreateDevice: " + ex);
				return -1;
			}		
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.OdbDefaultRes IPCCreateDevice(ODB2.CreateDeviceParam p)
		{
			return null;
		}

		#endregion

		#region odb_RemoveDevice
		
		/// <summary>
		/// RemoveDevice request, method 18. It holds the session, the device type word and the
		/// serial.
		/// </summary>
		[Serializable()]
  		public class RemoveDeviceParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;
			
			public RemoveDeviceParam(): base() { 
				_methodId = 18; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				return odbmessage.GetMessage();
			}
		}	

		public short RemoveDevice(ushort SessionId, ushort DevSusyId, uint DevSn)
		{
			ODB2.RemoveDeviceParam p = new ODB2.RemoveDeviceParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn;
			try 
			{
				return ((ODB2.OdbDefaultRes)this.SendRequest(p)).__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.RemoveDevice: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public ODB2.OdbDefaultRes IPCRemoveDevice(ODB2.RemoveDeviceParam p)
		{
			return null;
		}

		#endregion

		#region odb_GetDeviceList

		/// <summary>
		/// GetDeviceList request, method 19. It holds only the session id.
		/// </summary>
		[Serializable()]
  		public class GetDeviceListParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			
			public GetDeviceListParam(): base() { 
				_methodId = 19; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				return odbmessage.GetMessage();
			}
		}
		
		/// <summary>
		/// Reply for method 19: a count, then for each device a word id followed by a dword serial,
		/// then the result. The two arrays are parallel, so index i in both describes the same
		/// device.
		/// </summary>
		[Serializable()]
  		public class GetDeviceListRes : Parameter
		{
			// Results 
			public ushort wDevCnt;
			public ushort[] DevSusyId;
			public uint[] DevSn;
			public short __result;

			public GetDeviceListRes(): base() { 
				_methodId = 19; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref wDevCnt);

				// Both arrays are sized from the count before the loop, so they always have equal
				// length.
				DevSusyId = new ushort[wDevCnt];
				DevSn = new uint[wDevCnt];
				for(int i=0; i<wDevCnt; i++) {
					odbmessage.Word(ref DevSusyId[i]);
					odbmessage.DWord(ref DevSn[i]); 
				}
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				// Each device takes 6 bytes, a word plus a dword, so 3 devices give 118.
				ODBByteWriter odbmessage = new ODBByteWriter(100 + 6 * wDevCnt);
				odbmessage.Word(ref wDevCnt);
				for(int i=0; i<wDevCnt; i++)  {
					odbmessage.Word(ref DevSusyId[i]);
					odbmessage.DWord(ref DevSn[i]);
				}
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// On success the arrays are the reply's own. On failure both are empty arrays, so callers
		/// can loop over them without a null check.
		/// </summary>
		public short GetDeviceList(ushort SessionId, 
 												out ushort[] DevSusyId, out uint[] DevSn)
		{
			ODB2.GetDeviceListParam p = new ODB2.GetDeviceListParam();
			p.SessionId = SessionId; 
			try 
			{
				ODB2.GetDeviceListRes res = (ODB2.GetDeviceListRes)this.SendRequest(p);
				DevSusyId = res.DevSusyId; DevSn = res.DevSn;
				return res.__result;
			}
			catch (Exception ex) 
			{
				DevSusyId = new ushort[0];
				DevSn = new uint[0];
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.GetDeviceList: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public ODB2.GetDeviceListRes IPCGetDeviceList(ODB2.GetDeviceListParam p)
		{
			return null;
		}

		#endregion

		#region odb_GetDeviceInfo

		[Serializable()]
  		public class GetDeviceInfoParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort DevSusyId;
			public uint DevSn;
			
			
			public GetDeviceInfoParam(): base() { 
				_methodId = 20; 
			}
			
			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref DevSusyId);
				odbmessage.DWord(ref DevSn);
				return odbmessage.GetMessage();
			}
		}
		
		[Serializable()]
  		public class GetDeviceInfoRes  : Parameter
		{
			// Results 
			public odb_DevStruct devInfo;
			public short __result;

			public GetDeviceInfoRes(): base() { 
				_methodId = 20; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.DevStruct(ref devInfo);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.DevStruct(ref devInfo);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	
	
		public short GetDeviceInfo(ushort SessionId, ushort DevSusyId, uint DevSn, out odb_DevStruct DevInfo)
		{
			ODB2.GetDeviceInfoParam p = new ODB2.GetDeviceInfoParam();
			p.SessionId = SessionId; p.DevSusyId = DevSusyId; p.DevSn = DevSn;
			try 
			{
				ODB2.GetDeviceInfoRes res = (ODB2.GetDeviceInfoRes)this.SendRequest(p);
				DevInfo = res.devInfo;
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.GetDeviceInfo: " + ex);
				DevInfo = new odb_DevStruct();
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.GetDeviceInfoRes IPCGetDeviceInfo(ODB2.GetDeviceInfoParam p)
		{
			return null;
		}

		#endregion

		#region edb_AddEventHandler

		/// <summary>
		/// AddEventHandler request, method 8. It holds the session id and the caller's event handle
		/// struct.
		/// </summary>
		[Serializable()]
  		public class AddEventHandlerParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public odb_EventHandleStruct EvtHandle;

			public AddEventHandlerParam(): base() { 
				_methodId = 8; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.EventHandleStruct(ref EvtHandle);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.EventHandleStruct(ref EvtHandle);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// Reply for method 8. It echoes an event handle struct, of which AddEventHandler uses only
		/// EventHdlID.
		/// </summary>
		[Serializable()]
  		public class AddEventHandlerRes  : Parameter
		{
			// Results 
			public odb_EventHandleStruct eventHandleStruct;
			public short __result;

			public AddEventHandlerRes(): base() { 
				_methodId = 8; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.EventHandleStruct(ref eventHandleStruct);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.EventHandleStruct(ref eventHandleStruct);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// Registers a handler with the server. Only when the server answers 0 is the struct's
		/// CbEventHandle stored under the returned id in the static callback table, where
		/// IPCEventCallback looks it up. The returned id is written into EvtHandle even for a
		/// non-zero result, so callers must check the status before relying on it.
		/// </summary>
		public short AddEventHandler(ushort SessionId, ref odb_EventHandleStruct EvtHandle)
		{
			ODB2.AddEventHandlerParam p = new ODB2.AddEventHandlerParam();
			p.SessionId = SessionId; p.EvtHandle = EvtHandle;

			try 
			{
				ODB2.AddEventHandlerRes res = (ODB2.AddEventHandlerRes)this.SendRequest(p);
				// Done before the status check, so a failed registration still overwrites
				// EventHdlID. An exception leaves EvtHandle untouched.
				EvtHandle.EventHdlID = res.eventHandleStruct.EventHdlID;
				if (res.__result == 0)
					_callbackTable.AddEvent(res.eventHandleStruct.EventHdlID, EvtHandle.CbEventHandle);
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.AddEventHandler: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.AddEventHandlerRes IPCAddEventHandler(ODB2.AddEventHandlerParam p)
		{
			return null;
		}

		#endregion

		#region edb_RemoveEventHandler

		/// <summary>
		/// RemoveEventHandler request, method 9. It holds the session id and the handler id.
		/// </summary>
		[Serializable()]
  		public class RemoveEventHandlerParam: Parameter
		{
			// Parameters
			public ushort SessionId;
			public ushort wEventHdlID;

			public RemoveEventHandlerParam(): base() { 
				_methodId = 9; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref wEventHdlID);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Word(ref SessionId);
				odbmessage.Word(ref wEventHdlID);
				return odbmessage.GetMessage();
			}
		}	

		[Serializable()]
  		public class RemoveEventHandlerRes  : Parameter
		{
			// Results 
			public short __result;

			public RemoveEventHandlerRes(): base() { 
				_methodId = 9; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// The local callback is removed only after the server confirms with 0. On any other
		/// result, or on an exception, the table entry stays, so events for that id can still be
		/// dispatched.
		/// </summary>
		public short RemoveEventHandler(ushort SessionId, ushort wEventHdlID)
		{
			ODB2.RemoveEventHandlerParam p = new ODB2.RemoveEventHandlerParam();
			p.SessionId = SessionId; p.wEventHdlID = wEventHdlID;

			try 
			{
				ODB2.RemoveEventHandlerRes res =
					(ODB2.RemoveEventHandlerRes)this.SendRequest(p);
				if (res.__result == 0)
					_callbackTable.RemoveEvent(wEventHdlID);
				return res.__result;
			}
			catch (Exception ex) 
			{
				Logging.WriteLine(MessageType.Error, "EXCEPTION in ODB.RemoveEventHandler: " + ex);
				return -1;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="p")]
		public ODB2.RemoveEventHandlerRes IPCRemoveEventHandler(ODB2.RemoveEventHandlerParam p)
		{
			return null;
		}

		#endregion

		#region EventCallback

		/// <summary>
		/// Event notification payload, method 65. It holds a single event struct.
		/// </summary>
		[Serializable()]
  		public class EventCallbackParam: Parameter
		{
			// Parameters
			public odb_EventStruct Event;

			public EventCallbackParam(): base() { 
				_methodId = 65; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.EventStruct(ref Event);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.EventStruct(ref Event);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// Hands an incoming event to the callback registered under its EventHdlID. Because the
		/// table is static, callbacks added through any ODB2 instance are reached here.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void IPCEventCallback(ODB2.EventCallbackParam p)
		{
			_callbackTable.InvokeEvent(p.Event.EventHdlID, p.Event);
			return;
		}

		#endregion

		#region IPC Result messages

		/// <summary>
		/// Shared reply that carries only a result code. Write, EndOperation, ClearRec, WriteRec,
		/// CreateObject, RemoveObject, CreateDevice and RemoveDevice cast their replies to this
		/// type.
		/// </summary>
		[Serializable()]
  		public class OdbDefaultRes  : Parameter
		{
			// Results 
			public short __result;

			/// <summary>
			/// The parameterless constructor passes 0 to the base class. The other constructor sets
			/// _methodId directly to the given id.
			/// </summary>
			public OdbDefaultRes(): base(0) { }

			public OdbDefaultRes(byte methodId) {
				_methodId = methodId; 
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100);
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	

		/// <summary>
		/// Reply for ReadRec: DataLen in dwords, then DataLen times 4 payload bytes, then the
		/// result.
		/// </summary>
		[Serializable()]
  		public class OdbReadDataRes  : Parameter
		{
			// Results for ReadRec
			public uint DataLen;
			public byte[] Data;
			public short __result;

			public OdbReadDataRes(): base(0) { }

			public OdbReadDataRes(byte methodID) {
				_methodId = methodID;
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				// The length is read first so that Bytes knows the payload size. DataLen 4 reads
				// 16 bytes.
				odbmessage.DWord(ref DataLen);
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				ODBByteWriter odbmessage = new ODBByteWriter(100 + (int)ODB2.ToByteOffset(DataLen));
				odbmessage.DWord(ref DataLen);
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}

		/// <summary>
		/// Reply for Read: DataLen, then RecSize, then the payload, then the result. RecSize sits
		/// between the length and the bytes it describes.
		/// </summary>
		[Serializable()]
  		public class OdbRawReadDataRes  : Parameter
		{
			// Results for Read
			public uint DataLen;
			public uint RecSize;
			public byte[] Data;
			public short __result;

			public OdbRawReadDataRes(): base(0) { }

			public OdbRawReadDataRes(byte methodID) {
				_methodId = methodID;
			}

			public override void Deserialize(Message message)
			{
				ODBByteReader odbmessage = new ODBByteReader(message);
				odbmessage.DWord(ref DataLen);
				odbmessage.DWord(ref RecSize);
				// The payload size comes from DataLen, which was read two fields earlier; RecSize
				// does not affect how many bytes are read.
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
				odbmessage.Result(ref __result);
			}
			
			public override Message Serialize()
			{
				// Sized like OdbReadDataRes, as 100 plus the payload bytes. The extra RecSize
				// dword fits within the 100.
				ODBByteWriter odbmessage = new ODBByteWriter(100 + (int)ODB2.ToByteOffset(DataLen));
				odbmessage.DWord(ref DataLen);
				odbmessage.DWord(ref RecSize);
				odbmessage.Bytes(ref Data, (int)ODB2.ToByteOffset(DataLen));
				odbmessage.Result(ref __result);
				return odbmessage.GetMessage();
			}
		}	
		#endregion
	}
}  
// ODBApi end
#pragma warning restore 3021
