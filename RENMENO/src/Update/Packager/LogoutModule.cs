namespace RENMENO.Update.Packager
{
	using System;

	//==============================================
	// Classes
	//==============================================
	/// \brief Logout module
	public class LogoutModule : UpdatePackageModule
	{
		/// \brief Constructor
		/// \param[in] dstSusy Dst Susy
		/// \param[in] dstSer Dst serial nbr
		/// \param[in] dstDev Dst device
		public LogoutModule(UInt16 ctrl, UInt16 dstSusy, UInt32 dstSer, Byte dstDev, UInt32 level)
			: base(ModuleType.LogoutMt, dstSusy)
		{
			// Builds a fixed logout request. Only ctrl, the destination and level vary per call.
			RENMENO.Data.Odb.Types.Generated.LogoutFmt logoutFmt = new RENMENO.Data.Odb.Types.Generated.LogoutFmt();
			logoutFmt.Ctrl.Value = ctrl;
			logoutFmt.DstSusy.Value = dstSusy;
			logoutFmt.DstSer.Value = dstSer;
			logoutFmt.DstDev.Value = dstDev;
			logoutFmt.DstFkt.Value = (Byte)0x03;
			logoutFmt.SrcSusy.Value = (UInt16)0x0000;
			logoutFmt.SrcSer.Value = (UInt32)0x00000000;
			logoutFmt.SrcDev.Value = (Byte)0x00;
			logoutFmt.SrcFkt.Value = (Byte)0x03;
			logoutFmt.Cmd.Value = (Byte)0x0E;
			logoutFmt.PCnt.Value = (Byte)0x01;
			logoutFmt.ObjNum.Value = (UInt16)0xFFFD;
			// No data bytes follow. The single parameter P0 carries the level.
			logoutFmt.DatLen.Value = (UInt16)0x00;
			logoutFmt.P0.Value = (UInt32)level;

				int pos = 0;
			// The buffer is sized to the record, 28 bytes, and filled from offset 0.
			_length = (uint)logoutFmt.Size();
			_data = new byte[_length];
			logoutFmt.Serialize(_data, ref pos);
		}

		/// \brief Convert byte array into string
		/// \param[in] byteArrary
		/// \param[in] pos position in byteArrary
		public static string ToString(ref byte[] byteArrary, ref int pos)
		{
			// Reads a LogoutFmt record at pos and advances pos past its 28 bytes.
			RENMENO.Data.Odb.Types.Generated.LogoutFmt logoutFmt = new RENMENO.Data.Odb.Types.Generated.LogoutFmt();
			logoutFmt.Deserialize(byteArrary, ref pos);
			return logoutFmt.ToString();
		}
	}
}
