using System;
using System.Diagnostics;

namespace nWebBoxIPC
{
	/// <summary>
	/// Summary description for ProtocolEncoder.
	/// </summary>
	public abstract class ProtocolEncoder
	{
  public const string DllName = "TorlaRen_CE.dll";
  protected nWebBoxIPC.MessageEncoder me;

		/// <summary>
		/// Fills in this encoder's protocol id; returns null if no reply could be decoded.
		/// </summary>
		public virtual IPCParameter Send(WebBoxService service, byte messageId, IPCParameter messageParameter)
		{
			IPCParameter parameter = me.Send(service, this.ProtocolId, messageId, messageParameter);
			return parameter;
		}

		/// <summary>
		/// Sends the specified message parameter as event.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="messageId">The message id.</param>
		/// <param name="messageParameter">The message parameter.</param>
		public virtual void SendEvent(WebBoxService service, byte messageId, IPCParameter messageParameter)
		{
			me.SendEvent(service, this.ProtocolId, messageId, messageParameter);

		}

		/// <summary>
		/// Registration runs inside the base constructor, before the derived constructor body;
		/// ProtocolId must not depend on fields the derived constructor sets.
		/// </summary>
		public ProtocolEncoder(MessageEncoder me)
		{
			this.me = me;
			me.Register(this);
		}

		public abstract ushort ProtocolId
		{ get; }

		#region IBase Members
		
		[Conditional("DEBUG")]
		public void DebugOut(string format, params object[] args)
		{
		}

		[Conditional("PROFILE")]
		public void ProfileOut(string format, params object[] args)
		{ }

		#endregion
	}
}
