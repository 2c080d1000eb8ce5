namespace nWebBoxIPC
{
	/// <summary>
	/// Base Class of a parameter of an IPC-Call
	/// Derive from this parameter at least class StreamedParameter
	/// </summary>
	public abstract class IPCParameter 
	{
		/// <summary>
		/// Identifies the handler method; set by subclasses in their parameterless constructor.
		/// </summary>
		protected byte methodId;

		public abstract byte[] Serialize();

		public abstract void Deserialize(byte[] data);

		public IPCParameter()
			{
			}

		public byte MethodId
		{
			get
			{ return methodId; }
		}
	}
}
