using System;

namespace RENMENO.Net.RemoteOdb2
{
	/// <summary>
	/// Device structure and additional information
	/// </summary>
	public struct odb_DevStruct
	{
		/// <summary>
		/// Device state
		/// </summary>
		public UInt16 Status;

		/// <summary>
		/// Predecessor ID
		/// </summary>
		public UInt16 Pred;

		/// <summary>
		/// ODB access right
		/// MyUSERGRP_RD_ACC
		/// </summary>
		public byte RdAcc;

		/// <summary>
		/// Reserved
		/// </summary>
		public byte Res1;

		/// <summary>
		/// Device SID
		/// </summary>
		public UInt16 DevSID;

		/// <summary>
		/// Device serial number
		/// </summary>
		public UInt32 DevSN;

		/// <summary>
		/// Device firmware version byte major
		/// </summary>
		public byte FwVerMajor;

		/// <summary>
		/// Device firmware version byte minor
		/// </summary>
		public byte FwVerMinor;

		/// <summary>
		/// Device firmware version byte build
		/// </summary>
		public byte FwVerBuild;

		/// <summary>
		/// Device firmware version byte revision
		/// </summary>
		public byte FwVerRevision;

		/// <summary>
		/// First working memory block
		/// </summary>
		public UInt32 BlkFirst;

		/// <summary>
		/// Last working memory block
		/// </summary>
		public UInt32 BlkLast;

		/// <summary>
		/// SID of com object
		/// </summary>
		public UInt16 Adapter;

		/// <summary>
		/// SID of com mailbox
		/// </summary>
		public UInt16 RxMbx;

		/// <summary>
		/// Function code flags of device object
		/// </summary>
		public UInt32 Functions;
	}
}
