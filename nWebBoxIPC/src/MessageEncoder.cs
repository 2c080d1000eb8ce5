using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;

namespace nWebBoxIPC
{
	/// <summary>
	/// Summary description for MessageEncoder.
	/// </summary>
	public class MessageEncoder
	{
		/// <summary>
		/// Every incoming message is resolved through these two tables, so registration must happen
		/// before any message for that protocol arrives.
		/// </summary>
		Transceiver transceiver;
		/// <summary>
		/// Keyed by protocol id; maps to the registered ProtocolEncoder instance that receives
		/// dispatched calls.
		/// </summary>
		ListDictionary protocolRegister = new ListDictionary();
		/// <summary>
		/// Keyed by protocol id and method id together, so each protocol keeps its own
		/// method ids here.
		/// </summary>
		ListDictionary methodRegister = new ListDictionary();

		public MessageEncoder(Transceiver transceiver)
		{
			Bind(transceiver);
		}

		public WebBoxService Service
		{
			get
			{ return transceiver.Service; }
		}

		/// <summary>
		/// Builds the wire frame: 2-byte protocol id, 1-byte method id, 1 reserved zero byte, then
		/// the serialized parameter. A 10-byte parameter gives a 14-byte frame.
		/// </summary>
		private byte[] Encode(ushort protocolId, byte messageId, IPCParameter messageParameter)
		{
			int tick = Environment.TickCount;

			Byte[] param = messageParameter.Serialize();

			// protocol id (2 Bytes) method id (1 Byte) reserved (1 Byte)
			Byte[] buffer = new Byte[param.Length+2+2];

			// BitConverter uses the machine byte order; both ends run on the same machine, so
			// encoder and decoder agree.
			Array.Copy(BitConverter.GetBytes(protocolId), 0, buffer, 0, 2);
			buffer[2] = messageId;
			buffer[3] = 0;
			Array.Copy(param, 0, buffer, 4, param.Length);

			tick = Environment.TickCount;

			return buffer;
		}

		/// <summary>
		/// Returns null when the protocol or method id is not registered, so callers must treat
		/// null as "nothing to dispatch".
		/// </summary>
		private IPCParameter Decode(Byte[] data, out ushort protocolId, out byte messageId)
		{
			int tick = Environment.TickCount;

			if (data == null)
				throw new ArgumentException("Parameter must not be null!", "data");
			// Anything shorter than the 4-byte header cannot carry an id and is rejected with an
			// exception.
			if (4 > data.Length)
				throw new ArgumentException("Array is to small!", "data");

			// Get Info
			protocolId = BitConverter.ToUInt16(data, 0);
			messageId  = data[2];

			// Convert data block to Message paramater
			Byte[] parameterBuffer = new Byte[data.Length - 4];
			// A frame of exactly 4 bytes yields an empty parameter buffer, which Deserialize still
			// receives.
			Array.Copy( data, 4, parameterBuffer, 0, parameterBuffer.Length);

			IPCParameter parameter = null;
			if (protocolRegister.Contains(protocolId) && methodRegister.Contains((protocolId << 8) | messageId))
			{
				MethodInfo mi = (methodRegister[(protocolId << 8) | messageId] as MethodInfo);
				ParameterInfo[] pis = mi.GetParameters();
				if (pis != null)
				{
					for (int i = 0; i < pis.Length; i++)
					{
						Type pType = pis[i].ParameterType;
						// The first parameter deriving from IPCParameter decides which concrete
						// type is created; its type needs a public parameterless constructor for
						// Activator.
						if (pType.IsSubclassOf(typeof(IPCParameter)))
						{
							parameter = Activator.CreateInstance(pType) as IPCParameter;
							parameter.Deserialize(parameterBuffer);
							break;
						}
					}
				}
			}
			
			tick = Environment.TickCount;

			return parameter;
		}


		/// <summary>
		/// Blocks until a reply arrives or the transceiver gives up; a missing connection or
		/// timeout makes the result null.
		/// </summary>
		public IPCParameter Send(WebBoxService service, ushort protocolId, byte messageId, IPCParameter messageParameter)
		{
			Byte[] receiveBuffer = Encode(protocolId, messageId, messageParameter);
			transceiver.Transceive(service, ref receiveBuffer);

			if (receiveBuffer != null)
			{
				// The reply is decoded with this side's registers, so the reply's type must also
				// be registered locally or null is returned.
				IPCParameter returnedMessage = Decode(receiveBuffer, out protocolId, out messageId);
				return returnedMessage;
			}
			else return null;
		}

		/// <summary>
		/// Sends the specified message parameter as event in respectice messageId and protocolId.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="protocolId">The protocol id.</param>
		/// <param name="messageId">The message id.</param>
		/// <param name="messageParameter">The message parameter.</param>
		public void SendEvent(WebBoxService service, ushort protocolId, byte messageId, IPCParameter messageParameter)
		{
			Byte[] receiveBuffer = Encode(protocolId, messageId, messageParameter);
			transceiver.SendEvent(service, receiveBuffer);
		}

		/// <summary>
		/// On return data holds the reply frame, or is left unchanged when the message could not be
		/// dispatched.
		/// </summary>
		public void Receive(ref byte[] data)
		{
			ushort protocolId;
			byte messageId;
			IPCParameter parameter = Decode(data, out protocolId, out messageId);
			if (parameter != null)
			{
				(methodRegister[(protocolId << 8) | messageId] as MethodInfo).Invoke(protocolRegister[protocolId], new object[1] { parameter});
				data = Encode(protocolId, messageId, parameter);
			}
		}


		/// <summary>
		/// Registers an instance of a protocol encoder. The protocol encoder
		/// has to be a subclass of ProtocolEncoder!
		/// The instance registers itself by creating a message dispatch table
		/// that is used so send an message to correct protocol handler interpret it.
		/// </summary>
		/// <param name="protocolInstance">instance of protocol encoder to be registered</param>
		public void Register(ProtocolEncoder protocolInstance)
		{
			Type encoderType = protocolInstance.GetType();
			MethodInfo[] methodInfos = encoderType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
			if (methodInfos != null)
			{
				for (int i = 0; i < methodInfos.Length; i++ )
				{
					ParameterInfo[] paramInfos = methodInfos[i].GetParameters();
					if (paramInfos != null)
					{
						for (int j = 0; j < paramInfos.Length; j++)
						{
							Type pType = paramInfos[j].ParameterType;
							if (pType.IsSubclassOf(typeof(nWebBoxIPC.IPCParameter)))
							{
								// A throwaway instance is created only to read its MethodId, so
								// the MethodId must be set in the parameterless constructor.
								nWebBoxIPC.IPCParameter ipc = Activator.CreateInstance(pType) as nWebBoxIPC.IPCParameter;
								ushort protocolId        = protocolInstance.ProtocolId;
								byte   dispatchMethodId  = ipc.MethodId;
								protocolRegister[protocolId] = protocolInstance;
								methodRegister[(protocolId << 8) | dispatchMethodId] = methodInfos[i];
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Links both directions: the transceiver calls back into this encoder for every received
		/// message.
		/// </summary>
		public void Bind(Transceiver transceiverInstance)
		{
			transceiver = transceiverInstance;
			transceiver.BindMessageEncoder(this);
		}

		#region IBase Members

		[Conditional("DEBUG")]
		public void DebugOut(string format, params object[] args)
		{
			if (transceiver != null) 
			{
			}
		}

		[Conditional("PROFILE")]
		public void ProfileOut(string format, params object[] args)
		{}
    #endregion
  }
}
