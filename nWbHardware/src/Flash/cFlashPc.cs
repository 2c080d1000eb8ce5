using System;
using System.IO;
using System.Text;

namespace nWbHardware.Flash
{
    /// <summary>
    /// Emulates flash in a file laid out as a 16-byte ASCII header followed by block_cnt blocks of
    /// block_size bytes. Every block offset is shifted by the header.
    /// </summary>
    class cFlashPc : cFlash
    {
        #region Fields
        private const String _header = "RENMENOFlashV1.0";
        /// <summary>
        /// Must equal the header string length, since the header is written with _header.Length
        /// bytes.
        /// </summary>
        private const int _headerSize = 16;
      
        /// <summary>
        /// Shared erase pattern of 1 KB filled with empty_byte. It is created once for all
        /// instances.
        /// </summary>
        private static byte[] _buffer;
        
        /// <summary>
        /// Path to file representing flash file.
        /// </summary>
        private string _flashFile;

        /// <summary>
        /// Flash file descriptor.
        /// </summary>
        private FileStream _fs;
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Constructor creating flash file if not exists and open it. If file has wrong format,
        /// it is recreated.
        /// </summary>
        /// <param name="flashFile"></param>
        public cFlashPc(string flashFile)
        {
            _flashFile = flashFile;

            if (_buffer == null)
            {
                _buffer = new byte[1024];
                for (int i = 0; i < _buffer.Length; i++)
                    _buffer[i] = empty_byte;
            }

            FileInfo fi = new FileInfo(_flashFile);
            if (!Directory.Exists(fi.DirectoryName))
                Directory.CreateDirectory(fi.DirectoryName);

            bool recreate = true;
  
            if (File.Exists(_flashFile))
            {
                // Flash should have expected size.
                if (fi.Length == block_cnt * block_size + _headerSize)
                    recreate = false;
            }

            // Create file writer/reader
            _fs = new FileStream(_flashFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
            // The file is opened before rebuilding because CreateFlashFile writes through _fs.
            // Other processes may read the file but not write it.
            if (recreate)
                CreateFlashFile();
        }

        #endregion // Constructor

        #region Methodss
        /// <summary>
        /// Writes current flash content to the file.
        /// </summary>
        /// <param name="file">File to write into</param>
        /// <returns></returns>
        public override int Dump(string file)
        {
            int retVal = -1;
 
            if (_fs == null)
                return retVal;
        
            // The lock keeps other reads and writes from moving the shared file position during
            // the copy.
            lock (_fs)
            {
                try
                {
                    byte[] block = new byte[block_size];

                    FileStream fs = new FileStream(file, FileMode.Create);
                    _fs.Seek(0, SeekOrigin.Begin);

                    // Write first sector (header)
                    _fs.Read(block, 0, _headerSize);
                    fs.Write(block, 0, _headerSize);

                    // Write individual sectors.
                    long address = _headerSize;
                    for (int b = 0; b < block_cnt; b++)
                    {
                        // First read individual sector
                        _fs.Seek(address, SeekOrigin.Begin);
                        // Read individual sector
                        _fs.Read(block, 0, (int)block_size);
                        // Write to the file
                        fs.Write(block, 0, (int)block_size);
                        // Calculate address of the next sector.
                        address += block_size;
                    }

                    fs.Close();
                    block = null;
                    retVal = 0;
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }
        #endregion // Methods

        #region Interface implmentation of Flash interface
        /// <summary>
        /// Read number of bytes from flash.
        /// </summary>
        /// <param name="uiBlockNo">Sector number (block number).</param>
        /// <param name="uiAddress">Address in the flash.</param>
        /// <param name="uiNumBytes">Number of bytes</param>
        /// <param name="pData">Buffer to save data to</param>
        /// <returns>0 is OK. Other value represents an error</returns>
        protected override UInt32 FlashRead(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData)
        {
            // Returns 0xFFFF on failure and 0 on success. The byte offset is uiBlockNo*block_size
            // + uiAddress + 16, for example block 2, address 10 gives 2*block_size + 26.
            UInt32 retVal = 0xFFFF;
            
            if (_fs == null)
                return retVal;

            try
            {
                lock (_fs)
                {
                    // Set offset in the flash
                    _fs.Seek(uiBlockNo * block_size + uiAddress + _headerSize, SeekOrigin.Begin);

                    // Read required number of bytes.
                    _fs.Read(pData, 0, (int)uiNumBytes);

                    retVal = 0;
                }
            }
            catch (Exception excpt)
            {
                Console.WriteLine("Flash read error: {0}", excpt.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Set number of bytes from flash.
        /// </summary>
        /// <param name="uiBlockNo">Sector number (block number).</param>
        /// <param name="uiAddress">Address in the flash.</param>
        /// <param name="uiNumBytes">Number of bytes</param>
        /// <param name="pData">data</param>
        /// <returns>0 is OK. Other value represents an error</returns>
        protected override UInt32 FlashWriteWord(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData)
        {
            UInt32 retVal = 0xFFFF;
            if (_fs == null)
                return retVal;

            try
            {
                lock (_fs)
                {
                    // Programs like the device's flash: a write can only clear bits (only an
                    // erase sets them), so a pad byte of 0xFF leaves the byte as it is.
                    byte[] flash = new byte[uiNumBytes];
                    FlashRead(uiBlockNo, uiAddress, uiNumBytes, flash);
                    for (int i = 0; i < flash.Length; i++)
                        flash[i] &= pData[i];
                    _fs.Seek(uiBlockNo * block_size + uiAddress + _headerSize, SeekOrigin.Begin);
                    _fs.Write(flash, 0, flash.Length);
                    _fs.Flush();
                }
                retVal = 0;
            }
            catch (Exception excpt)
            {
                Console.WriteLine("Flash write error: {0}", excpt.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Multiple set bytes into data.
        /// </summary>
        /// <param name="uiBlockNo">Sector number</param>
        /// <param name="uiAddress">Address in the sector</param>
        /// <param name="uiNumBytes">Number of bytes</param>
        /// <param name="pData">Data to write</param>
        /// <returns>Error code</returns>
        protected override UInt32 FlashWriteBuffer(UInt32 uiBlockNo, UInt32 uiAddress, UInt32 uiNumBytes, byte[] pData)
        {
            return FlashWriteWord(uiBlockNo, uiAddress, uiNumBytes, pData);
        }

        /// <summary>
        /// Initializes flash file.
        /// </summary>
        protected void CreateFlashFile()
        {
            // Writes the header, then one byte at the last position so the file reaches full size,
            // then erases every block.
            lock (_fs)
            {
                _fs.Seek(0, SeekOrigin.Begin);
                _fs.Write(new ASCIIEncoding().GetBytes(_header), 0, _header.Length);
                _fs.Seek(block_size * block_cnt - 1 + _headerSize, SeekOrigin.Begin);
                _fs.Write(new byte[] { 0x0 }, 0, 1);

                for (UInt32 i = 0; i < block_cnt; i++)
                    FlashErase(i);
                _fs.SetLength(block_size * block_cnt + _headerSize);
            }
        }

        /// <summary>
        /// Erase flash sector. 
        /// </summary>
        /// <param name="uiBlockNo">Sector number</param>
        /// <returns>Error code</returns>
        protected override UInt32 FlashErase(UInt32 uiBlockNo)
        {
            // Fills a block with empty_byte in 1 KB chunks. If block_size is not a multiple of
            // 1024, the last chunk spills into the next block.
            lock (_fs)
            {
                _fs.Seek(_headerSize + uiBlockNo * block_size, SeekOrigin.Begin);
                for (long pos = 0; pos < (long)block_size; pos += _buffer.Length)
                {
                    _fs.Write(_buffer, 0, _buffer.Length);
                }
                _fs.Flush();
            }
            return 0;
        }
        #endregion
    }
}
