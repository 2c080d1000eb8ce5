/*
 * Builds the complete byte image of an update package. It serializes an 8-byte header from the
 * stored id and version bytes, then appends the bytes from GetModule for each entry in
 * _moduleList, in list order. Last, it appends a 4-byte checksum from Adler32.GetChecksum10,
 * computed over everything before it. Callers fill the public module list between construction and
 * GetModules.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Utilities.Checksum;

namespace RENMENO.Update.Packager
{
    /// <summary>
    /// Update package header class
    /// </summary>
    public class UpdatePackageHeader
    {
        private uint _headerId;
        private byte _headerMajorVer;
        private byte _headerMinorVer;
        private byte _headerBuildVer;
        private byte _headerRevision;
        /// <summary>
        /// Public and filled by callers. GetModules reads the list but never clears it, so a second
        /// call emits the same modules again.
        /// </summary>
        public List<UpdatePackageModule> _moduleList;
        private uint _adler32CheckSum;

        /// <summary>
        /// class contructor
        /// </summary>
        /// <param name="headerId">Header Identifier</param>
        /// <param name="major">major firmware version</param>
        /// <param name="minor">minor firmware version</param>
        /// <param name="build">release internal version number</param>
        /// <param name="rev">revision</param>
        public UpdatePackageHeader(uint headerId, byte major, byte minor, byte build, byte rev)
        {
            _headerId = headerId;
            _headerMajorVer = major;
            _headerMinorVer = minor;
            _headerBuildVer = build;
            _headerRevision = rev;

            _moduleList = new List<UpdatePackageModule>();
        }

        /// <summary>
        /// Get the complete set of modules in the update package including the header
        /// </summary>
        /// <returns></returns>
        public byte[] GetModules()
        {
            int pos = 0;
            UpdatePackageHeaderFmt fwHeader = new UpdatePackageHeaderFmt();
            byte[] cumulatedModules = new byte[fwHeader.Size()];

            // init firmware header
            fwHeader.HeaderId.Value = _headerId;
            fwHeader.Major.Value = _headerMajorVer;
            fwHeader.Minor.Value = _headerMinorVer;
            fwHeader.Build.Value = _headerBuildVer;
            fwHeader.Rev.Value = _headerRevision;
            fwHeader.Serialize(cumulatedModules, ref pos);

            foreach (UpdatePackageModule module in _moduleList)
            {
                byte[] tmpByteArray = module.GetModule();
                // Each module grows the buffer by copying the old bytes into a new array sized old
                // plus module. The header stays at offset 0 and modules follow in list order; an
                // 8-byte header plus a 20-byte pause module gives 28 bytes.
                byte[] tmpBA = (byte[])cumulatedModules.Clone();
                int tmpBALength = tmpBA.GetLength(0);
                int tmpByteArrayLength = tmpByteArray.GetLength(0);
                cumulatedModules = new byte[tmpBALength + tmpByteArrayLength];
                tmpBA.CopyTo(cumulatedModules, 0);
                // A zero-length module array adds nothing, so the copy is skipped.
                if (tmpByteArrayLength > 0)
                {
                    tmpByteArray.CopyTo(cumulatedModules, tmpBALength);
                }
            }

            // The checksum covers the header and every module but not its own four bytes.
            _adler32CheckSum = Adler32.GetChecksum10(cumulatedModules);

            byte[] updatePackage = new byte[4 + cumulatedModules.GetLength(0)];
            byte[] tmp;

            //check sum
            tmp = BitConverter.GetBytes(_adler32CheckSum);
            cumulatedModules.CopyTo(updatePackage, 0);
            // BitConverter writes in the host's byte order, and the checksum goes after the data,
            // so 28 data bytes give a 32-byte package.
            tmp.CopyTo(updatePackage, cumulatedModules.GetLength(0));

            return updatePackage;
        }

    }
}
