/*
 * Implements the cFlash block operations for the older WebBox OS by forwarding each call to native
 * flashlib.dll exports. It also sets the flash geometry the base class works with: 104 blocks of
 * 128 × 1024 = 131072 bytes, 13631488 bytes in all, with 0xFF as the erased byte value.
 */
using System;
using System.Runtime.InteropServices;

namespace nWbHardware.Flash
{
    /// <summary>
    /// Writing in CE.Net is not working. External DLLs are
    /// written in C++ and they do work.
    /// </summary>
    class cFlashWbOldOS: cFlash
    {
        /// <summary>
        /// SetLastError lets a caller read the native error code with Marshal.GetLastWin32Error
        /// after a failing call.
        /// </summary>
        [DllImport("flashlib.dll", EntryPoint = "FlashWriteWord", SetLastError = true)]
        private static extern UInt32 WbFlashWriteWord(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData);

        [DllImport("flashlib.dll", EntryPoint = "FlashRead", SetLastError = true)]
        private static extern UInt32 WbFlashRead(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData);

        [DllImport("flashlib.dll", EntryPoint = "FlashErase", SetLastError = true)]
        private static extern UInt32 WbFlashErase(UInt32 uiBlockNo);

        public cFlashWbOldOS()
        {
            block_cnt = 104;
            block_size = 128*1024; 
            empty_byte = 0xff;
        }
        /// <summary>
        /// Buffer writes go through the same FlashWriteWord export as word writes, so both
        /// overrides behave alike.
        /// </summary>
        protected override UInt32 FlashWriteBuffer(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData)
        {
            return WbFlashWriteWord(uiBlockNo, uiAddress, uiNumBytes, pData);
        }

        protected override UInt32 FlashWriteWord(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData)
        {
            return WbFlashWriteWord(uiBlockNo, uiAddress, uiNumBytes, pData);
        }

        protected override UInt32 FlashRead(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData)
        {
            return WbFlashRead(uiBlockNo, uiAddress, uiNumBytes, pData);
        }

        protected override UInt32 FlashErase(UInt32 uiBlockNo)
        {
            return WbFlashErase(uiBlockNo);
        }
    }
}
