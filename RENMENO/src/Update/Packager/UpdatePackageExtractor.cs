using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Utilities.Checksum;

namespace RENMENO.Update.Packager
{
    /// <summary>
    /// Update Package Extractor class
    /// </summary>
    public class UpdatePackageExtractor
    {
        private FileStream _fs;
        private long _modulePos;
        private long _internalPos;
        private long _fwCompleteLength;
        private long _fwStartPos;
        private ushort _fwCRC;

        /// <summary>
        /// Each firmware block is a 4-byte block id followed by 128 data bytes, 132 in all.
        /// </summary>
        public int BlockDataSize
        {
            get { return 128; }
        }

        public int BlockIdAndDataSize
        {
            get { return 132; }
        }

        public ushort FwCRC16
        {
            get { return _fwCRC; }
        }

        /// <summary>
        /// class contructor
        /// </summary>
        public UpdatePackageExtractor()
        {
            _fs = null;
            _modulePos = 0;
            _internalPos = 0;
            _fwCompleteLength = 0;
            _fwStartPos = 0;
        }

        /// <summary>
        /// class destructor
        /// </summary>
        ~UpdatePackageExtractor()
        {
            if (_fs != null)
            {
                _fs.Close();
            }
        }

       /// <summary>
       /// open a update package file
       /// </summary>
       /// <param name="up2File">path to the up2 file</param>
       /// <returns>success/fail (true/false)</returns>
        public bool Open(string up2File)
        {
            try
            {
                if (File.Exists(up2File) == false)
                {
                    return false;
                }

                _modulePos = 0;

                // The stream stays open until Close or the finalizer; calling Open again replaces
                // it without closing the earlier one.
                _fs = new FileStream(@up2File, FileMode.Open);

                BinaryReader reader = new BinaryReader(_fs);

                // read update package header
                int pos = 0;
                UpdatePackageHeaderFmt fwHeader = new UpdatePackageHeaderFmt();
                byte[] dataArray = reader.ReadBytes(fwHeader.Size());
                fwHeader.Deserialize(dataArray, ref pos);

                // check header identifier
                if (0x3A414D53 != fwHeader.HeaderId.Value)
                {
                    return false;
                }

                // set position for the next update information
                _modulePos = _fs.Position;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// close a formerly by the open function opened package file
        /// </summary>
        /// <returns>success/fail (true/false)</returns>
        public bool Close()
        {
            try
            {
                if (_fs != null)
                {
                    _fs.Close();
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// get all condition check modules of a susyid.
        /// the first entrance of the FW module will return.
        /// </summary>
        /// <param name="susyId">the susyid, which condition check modules will be returned</param>
        /// <param name="condChckList">conditon check modules</param>
        /// <param name="fwBlockPosition">file position of the first FW block</param>
        /// <param name="fwDataSize">complete FW data size</param>
        /// <param name="fwCrc16">crc16 of the FW file</param>
        /// <returns></returns>
        public bool NextUpdateInformation(UInt16 susyId, out List<CondChkFmt> condChckList, out long fwBlockPosition, out long fwDataSize, out UInt16 fwCrc16)
        {
            condChckList = new List<CondChkFmt>();
            fwBlockPosition = 0;
            fwDataSize = 0;
            fwCrc16 = 0;
            // The CRC is reset on every search so it covers only the firmware of the device type
            // found.
            _fwCRC = 0xffff;
            _internalPos = 0;

            try
            {
                if (_fs != null)
                {
                    BinaryReader reader = new BinaryReader(_fs);
                    byte[] dataArray;
                    _fs.Position = _modulePos;

                    UpdatePackageModuleFmt moduleHeader = new UpdatePackageModuleFmt();
                    // The loop stops when less than one module header remains, so trailing bytes
                    // such as the package checksum are never read as a module.
                    while (_fs.Position + moduleHeader.Size() < _fs.Length)
                    {
                        // read module header
                        int pos = 0;
                        dataArray = reader.ReadBytes(moduleHeader.Size());
                        moduleHeader.Deserialize(dataArray, ref pos);

                        // check suSyID
                        if (moduleHeader.SusyId.Value == susyId)
                        {
                            // Condition and checksum modules are only peeked; the position is
                            // restored so the skip by module length below stays right.
                            if (moduleHeader.Type.Value == (int)ModuleType.CondChkMt)
                            {
                                pos = 0;
                                _internalPos = _fs.Position;
                                CondChkFmt condCheck = new CondChkFmt();
                                dataArray = reader.ReadBytes(condCheck.Size());
                                condCheck.Deserialize(dataArray, ref pos);

                                condChckList.Add(condCheck);

                                // make sure to continue reading
                                _fs.Position = _internalPos;
                            }
                            else if (moduleHeader.Type.Value == (int)ModuleType.FwChkMt)
                            {
                                pos = 0;
                                _internalPos = _fs.Position; // remember actual position
                                FwChkFmt fwCrc = new FwChkFmt();
                                dataArray = reader.ReadBytes(fwCrc.Size());
                                fwCrc.Deserialize(dataArray, ref pos);
                                fwCrc16 = fwCrc.CRC.Value;

                                // make sure to continue reading
                                _fs.Position = _internalPos;
                            }
                            else if (moduleHeader.Type.Value == (int)ModuleType.FirmwareMt)
                            {
                                pos = 0;
                                _internalPos = _fs.Position; // remember actual position
                                // read firmware information
                                FirmwareFmt fwInfo = new FirmwareFmt();
                                dataArray = reader.ReadBytes(fwInfo.Size());
                                fwInfo.Deserialize(dataArray, ref pos);
                                fwBlockPosition = _fs.Position;
                                // Module length minus the firmware info record leaves only the
                                // block bytes, block ids included.
                                _fwCompleteLength = moduleHeader.Len.Value - fwInfo.Size(); // just the length of the firmware blocks
                                long tmpSize = (moduleHeader.Len.Value - fwInfo.Size()); // remove first four bytes of each fw block
                                // Block ids are removed from the size: 264 block bytes is 2 blocks
                                // of 132, giving 256 data bytes. Division truncates a partial last
                                // block.
                                fwDataSize = tmpSize / BlockIdAndDataSize * BlockDataSize;
                                // calculate position of next module
                                _modulePos = _internalPos + moduleHeader.Len.Value;
                                // Marks where ReadFirmwareBlocks starts; zero means no firmware
                                // has been found.
                                _internalPos = fwBlockPosition; // make sure that the next read is from the first firmware block on
                                _fwStartPos = fwBlockPosition;
                                return true;

                            }
                        }

                        // adjust position to next module
                        _fs.Position += moduleHeader.Len.Value; // add module length to skip all dependent data
                        _modulePos = _fs.Position; // set the future start position
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false; // if this code line is reached there is no more module for this susyid
        }

        /// <summary>
        /// Read a certen amount of firmware block (Buffer size: 128 Byte)
        /// </summary>
        /// <param name="dataArray">array which need to be filled with firmware blocks</param>
        /// <param name="dataArraySize">size of the data array</param>
        /// <returns>ok (=0) / error or no more blocks available (=-1); invalid data array (=-2); data array size is not a multiple of the block size (=-3); no bytes read (=-4)</returns>
        public int ReadFirmwareBlocks(ref byte[] dataArray, ref int dataArraySize)
        {
            try
            {
                // _internalPos is zero until NextUpdateInformation finds firmware, so reading
                // before that fails.
                if ((_internalPos == 0) || (_internalPos >= _fs.Length))
                {
                    return -1;
                }
                if (dataArray == null)
                {
                    return -2;
                }
                if (dataArray.Length != dataArraySize)
                {
                    return -2;
                }
                // The buffer must hold whole blocks of 128 bytes; dataArraySize comes back as the
                // number of data bytes actually read.
                if ((dataArraySize % BlockDataSize) != 0)
                {
                    return -3;
                }
                // derserialization slow down read performance, therefore 
                // we extract data as little endian array
                _fs.Position = _internalPos;
                BinaryReader reader = new BinaryReader(_fs);
                int size = dataArraySize / BlockDataSize;
                dataArraySize = 0;
                for (int i = 0; i < size; i++)
                {
                    // Stops at the end of this firmware module so no bytes of the next module are
                    // read as data.
                    long remBytes = _fwStartPos + _fwCompleteLength - _fs.Position;
                    long numBytesToRead = 4 + BlockDataSize;
                    if (remBytes <= 0)
                    {
                        break;  // nothing left to read
                    }
                    // A short last block is read only up to the module end; the 4-byte id is still
                    // subtracted from that.
                    if (remBytes < numBytesToRead)
                    {
                        numBytesToRead = remBytes;
                    }

                    // read firmware blocks (skip Block id)
                    _fs.Position += 4;
                    numBytesToRead -= 4;
                    byte[] tmpDataArray = reader.ReadBytes((int)numBytesToRead);
                    // Each block lands at a 128-byte offset, so a short block leaves the rest of
                    // its slot unchanged.
                    tmpDataArray.CopyTo(dataArray, (BlockDataSize * i));
                    dataArraySize += tmpDataArray.Length;
                    // calculate crc16 first time
                    foreach(byte tmp in tmpDataArray)
                    {
                        // The CRC runs over data bytes only, never block ids, and carries on
                        // across calls until the next search resets it.
                        _fwCRC = Crc16.Update(FwCRC16, tmp);
                    }
                }

                // Saved so the next call continues at the following block.
                _internalPos = _fs.Position;
            }
            catch (Exception)
            {
                dataArraySize = 0;
                return -1;
            }
            if(dataArraySize == 0)
            {
                return -4; // no bytes read
            }
            return 0;
        }
    }
}
