/*
 * Carries event-log entries across the nWebBoxIPC transport for the logging service. A sender
 * calls StartService once to build and connect a transceiver, a message encoder and its own
 * encoder. Add then packs its arguments into an AddParam and sends it as method 1, and StopService
 * disconnects and drops all three. On the receiving side, Register creates the Instance encoder
 * over a given message encoder, and the Add overload that takes an AddParam hands the decoded
 * fields to cEventLog.Add.
 */
using System;

using nWebBoxIPC;

namespace nWbLogging
{
	public class LoggingIPC : ProtocolEncoder
	{
		public class AddParam : StreamedParameter
		{
			public cEventLog.EvType type;
			public cEventLog.AccessLevel level;

			public string category;
			public string device;
			public string module;

			public EventCode msgCode;
			public string msg;
			public string msgArgs;

			public AddParam()
			{
				this.methodId = 1;
			}

			/// <summary>
			/// Reads in exactly the order Write writes: two bytes, three strings, a 32-bit code,
			/// then two strings. Any change must be made to both.
			/// </summary>
			public override void Read()
			{
				this.type = (cEventLog.EvType)this._reader.ReadByte();
				this.level = (cEventLog.AccessLevel)this._reader.ReadByte();

				this.category = this._reader.ReadString();
				this.device = this._reader.ReadString();
				this.module = this._reader.ReadString();

				this.msgCode = (EventCode)this._reader.ReadUInt32();
				this.msg = this._reader.ReadString();
				this.msgArgs = this._reader.ReadString();
			}

			public override void Write()
			{
				this._writer.Write((byte)this.type);
				this._writer.Write((byte)this.level);

				this._writer.Write(this.category);
				this._writer.Write(this.device);
				this._writer.Write(this.module);

				this._writer.Write((UInt32)this.msgCode);
				this._writer.Write(this.msg);
				this._writer.Write(this.msgArgs);
			}
		}

		private const WebBoxService serviceId = WebBoxService.LoggingServ;
		private static Transceiver _transceiver = null;
		private static MessageEncoder _messageEncoder = null;
		private static LoggingIPC _protocolEncoder = null;
		private static LoggingIPC _instance = null;

		public override ushort ProtocolId
		{
			get { return 511; }
		}

		public static Transceiver Transceiver
		{
			get { return _transceiver; }
		}

		public static MessageEncoder MessageEncoder
		{
			get { return _messageEncoder; }
		}

		public static LoggingIPC ProtocolEncoder
		{
			get { return _protocolEncoder; }
		}

		public static LoggingIPC Instance
		{
			get { return _instance; }
		}

		public LoggingIPC(MessageEncoder messageEncoder)
			: base(messageEncoder)
		{
		}

		public static void StartService()
		{
			// A second StartService while running does nothing, and the same null check makes
			// StopService act once per start.
			if (_protocolEncoder == null)
			{
				_transceiver = new Transceiver(serviceId);
				_messageEncoder = new MessageEncoder(_transceiver);
				_protocolEncoder = new LoggingIPC(_messageEncoder);

				Transceiver.Connect();
			}
		}

		public static void StopService()
		{
			if (_protocolEncoder != null)
			{
				Transceiver.Disconnect();

				_protocolEncoder = null;
				_messageEncoder = null;
				_transceiver = null;
			}
		}

		public static void Register(MessageEncoder messageEncoder)
		{
			if (_instance == null)
			{
				// The first call wins; later calls keep the existing instance and ignore their
				// encoder.
				_instance = new LoggingIPC(messageEncoder);
			}
		}

		public void Add(cEventLog.EvType type, cEventLog.AccessLevel level, string category, string device, string module, EventCode msgCode, string msg, params object[] msgArgs)
		{
			// Joins the arguments' text with '|', so (3, "disk") becomes "3|disk"; with no
			// arguments the string stays empty.
			string tmpArgs = string.Empty;
			foreach (Object o in msgArgs)
			{
				tmpArgs += o.ToString() + '|';
			}
			tmpArgs = tmpArgs.TrimEnd('|');

			AddParam param = new AddParam();
			param.type = type;
			param.level = level;
			param.category = category;
			param.device = device;
			param.module = module;
			param.msgCode = msgCode;
			param.msg = msg;
			param.msgArgs = tmpArgs;
			SendEvent(serviceId, param.MethodId, param);
		}

		public AddParam Add(AddParam p)
		{
			// msgArgs is passed on as the single joined string, not split back into items, and no
			// reply parameter is built.
			cEventLog.Add(p.type, p.level, p.category, p.device, p.module, p.msgCode, p.msg, p.msgArgs);
			return null;
		}
	}
}
