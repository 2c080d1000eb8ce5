/*
 * Binds cFlash to the native flashlib.dll. Each abstract device operation forwards its arguments
 * to the matching export and returns its status unchanged. The constructor sets 104 blocks of 128
 * KiB with 0xFF as the empty byte.
 */
using System.Runtime.InteropServices;

namespace nWbHardware.Flash
{
	internal class cFlashWb : cFlash
	{
		/// <summary>
		/// Imported through the entry point FlashWrite; unlike the other imports it is public.
		/// </summary>
		[DllImport("flashlib.dll", EntryPoint="FlashWrite", SetLastError=true)]
			public static extern uint WbFlashWriteBuffer(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData);
		[DllImport("flashlib.dll", EntryPoint="FlashWriteWord", SetLastError=true)]
			private static extern uint WbFlashWriteWord(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData);
		[DllImport("flashlib.dll", EntryPoint="FlashRead", SetLastError=true)]
			private static extern uint WbFlashRead(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData);
		[DllImport("flashlib.dll", EntryPoint="FlashErase", SetLastError=true)]
			private static extern uint WbFlashErase(uint uiBlockNo);

		#region [ cFlash - Method Overrides]
		/// <summary>
		/// Assigns the same values as the base field initializers; these run after the base
		/// constructor, so they are the values that remain.
		/// </summary>
		public cFlashWb() : base()
		{
			block_cnt = 104;
			block_size = 128*1024;
			empty_byte = 0xFF;
		}
		protected override uint FlashWriteBuffer(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData)
		{
			return WbFlashWriteBuffer(uiBlockNo, uiAddress, uiNumBytes, pData);
		}
		protected override uint FlashWriteWord(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData)
		{
			return WbFlashWriteWord(uiBlockNo, uiAddress, uiNumBytes, pData);
		}
		protected override uint FlashRead(uint uiBlockNo, uint uiAddress, uint uiNumBytes, byte[] pData)
		{
			return WbFlashRead(uiBlockNo, uiAddress, uiNumBytes, pData);
		}
		protected override uint FlashErase(uint uiBlockNo)
		{
			return WbFlashErase(uiBlockNo);
		}
		#endregion
	}
}
