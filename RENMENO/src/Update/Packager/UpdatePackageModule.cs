/*
 * Turns one update step into a byte block for a package. Subclasses serialize their record into
 * _data and set _length. GetModule then adds a 12-byte header of type, SusyId and length, plus a
 * leading 4-byte checksum over that header and data. ModuleToString works the other way: it picks
 * the reader from a ModuleType and deserializes it from a byte array at a ref position. A static
 * counter hands out increasing labels starting at 1.
 */
using System;
using System.Collections.Generic;
using RENMENO.Data.Odb.Types.Generated;
using RENMENO.Utilities.Checksum;


// ReSharper disable once CheckNamespace
namespace RENMENO.Update.Packager
{
    public class UpdatePackageModule
    {
        private uint _adler32CheckSum;
        protected ModuleType _type;
        protected uint _susyId;
        /// <summary>
        /// Written into the header as the data byte count. The two-argument constructor leaves it 0
        /// and _data null, so subclasses must set both before GetModule reads _data.
        /// </summary>
        protected uint _length;
        protected byte[] _data;

        #region Private fields

        private static bool _enableCompMode;

        #endregion

        #region Properties

        public static bool EnableCompMode
        {
            get { return _enableCompMode; }
            set { _enableCompMode = value; }
        }

        #endregion

        /// <summary>
        /// GetModule sizes the block from data's actual length but writes length into the header as
        /// given, so the two must agree for the header to describe the bytes.
        /// </summary>
        public UpdatePackageModule(ModuleType type, uint susyId, byte[] data, uint length)
        {
            _type = type;
            _susyId = susyId;
            _data = data;
            _length = length;
        }

        public UpdatePackageModule(ModuleType type, uint susyId)
        {
            _type = type;
            _susyId = susyId;
            _data = null;
            _length = 0;
        }

        private static uint _uniqueCnt = 1;
        /// <summary>
        /// Uses post-increment, so the first call returns 1 and the next 2. The counter is static
        /// and shared by every module in the process.
        /// </summary>
        public static uint GenerateUniqueLabel()
        {
            return _uniqueCnt++;
        }

        private void GenerateChkSum(ref byte[] data)
        {
            _adler32CheckSum = Adler32.GetChecksum10(data);
        }

        /// <summary>
        /// Get module as byte array (checksum followed by module header and data)
        /// </summary>
        /// <returns></returns>
        public byte[] GetModule()
        {
            // Bytes 0 to 3 hold the type, 4 to 7 SusyId, 8 to 11 the length, and data starts at
            // 12. fullPackage adds 4 checksum bytes in front, so a 4-byte pause record gives 16
            // and 20 bytes.
            byte[] updatePackage = new byte[12 + _data.GetLength(0)];
            byte[] fullPackage = new byte[16 + _data.GetLength(0)];

            // Module header
            byte[] tmp; //Identifier
            // BitConverter encodes each header word in the host's byte order.
            tmp = BitConverter.GetBytes((uint)_type);
            tmp.CopyTo(updatePackage, 0);
            //SUSyID
            tmp = BitConverter.GetBytes(_susyId);
            tmp.CopyTo(updatePackage, 4);
            //Length
            tmp = BitConverter.GetBytes(_length);
            tmp.CopyTo(updatePackage, 8);
            // Module
            _data.CopyTo(updatePackage, 12);
            // Checksum
            GenerateChkSum(ref updatePackage);


            //check sum
            tmp = BitConverter.GetBytes(_adler32CheckSum);
            // The checksum covers only the 12-byte header and data. It is placed first, and the
            // header and data follow from offset 4.
            tmp.CopyTo(fullPackage, 0);
            updatePackage.CopyTo(fullPackage, 4);

            return fullPackage;
        }

        /// <summary>
        /// Get module as string
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="pos"></param>
        /// <param name="type"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string ModuleToString(ref byte[] byteArray, ref int pos, ModuleType type, uint len)
        {
            // Each case reads from pos and advances it through that record's Deserialize.
            // LevelStartMt and LevelEndMt share the LevelFmt reader, only TextMt uses len, and any
            // other type throws ArgumentOutOfRangeException.
            switch (type)
            {
                case ModuleType.LevelStartMt:
                case ModuleType.LevelEndMt:
                    return LevelStartModule.ToString(ref byteArray, ref pos);
                case ModuleType.PauseMt:
                    return PauseModule.ToString(ref byteArray, ref pos);
                case ModuleType.LoopStartMt:
                    return LoopStartModule.ToString(ref byteArray, ref pos);
                case ModuleType.LoopEndMt:
                    return LoopEndModule.ToString(ref byteArray, ref pos);
                case ModuleType.FirmwareverMt:
                    return FirmwareversionModule.ToString(ref byteArray, ref pos);
                case ModuleType.TextMt:
                    return TextModule.ToString(ref byteArray, ref pos, len);
                case ModuleType.LoginMt:
                    return LoginModule.ToString(ref byteArray, ref pos);
                case ModuleType.FwChkMt:
                    return FwChkModule.ToString(ref byteArray, ref pos);
                case ModuleType.CondChkMt:
                    return CondChkModule.ToString(ref byteArray, ref pos);
                case ModuleType.FirmwareMt:
                    return FirmwareModule.ToString(ref byteArray, ref pos);
                case ModuleType.LogoutMt:
                    return LogoutModule.ToString(ref byteArray, ref pos);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Level start module
    /// </summary>
    public class LevelStartModule : UpdatePackageModule
    {
        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="susyId">Susy-ID</param>
        /// <param name="levelCnt">Level counter</param>
        public LevelStartModule(uint susyId, uint levelCnt)
            : base(ModuleType.LevelStartMt, susyId)
        {
            LevelFmt levelCntFmt = new LevelFmt();
            int pos = 0;

            levelCntFmt.Label.Value = levelCnt;

            // _length comes from Size, so the header length equals the record's serialized width,
            // and _data is exactly that large before Serialize fills it from offset 0.
            _length = (uint)levelCntFmt.Size();
            _data = new byte[_length];
            levelCntFmt.Serialize(_data, ref pos);

        }
        /// <summary>
        /// Get Level-start as string
        /// </summary>
        /// <param name="byteArrary">input byte array</param>
        /// <param name="pos">byte position</param>
        /// <returns>string</returns>
        public static string ToString(ref byte[] byteArrary, ref int pos)
        {
            // Reads a LevelFmt at pos and leaves pos just past it, so a caller can go on to the
            // following bytes.
            LevelFmt level = new LevelFmt();
            level.Deserialize(byteArrary, ref pos);

            return level.ToString();
        }
    }

    /// <summary>
    /// Pause module
    /// </summary>
    public class PauseModule : UpdatePackageModule
    {
        /// <summary>
        /// class constructor
        /// </summary>
        /// <param name="susyId">Susy-ID</param>
        /// <param name="delay">pause time in milliseconds</param>
        public PauseModule(uint susyId, uint delay)
            : base(ModuleType.PauseMt, susyId)
        {
            PauseFmt pauseFmt = new PauseFmt();
            pauseFmt.Delay.Value = delay;
            int pos = 0;

            // Delay is 4 bytes, so _length is 4 and the block from GetModule is 20 bytes.
            _length = (uint)pauseFmt.Size();
            _data = new byte[_length];
            pauseFmt.Serialize(_data, ref pos);
        }

        /// <summary>
        /// Get pause as string
        /// </summary>
        /// <param name="byteArrary">input byte array</param>
        /// <param name="pos">byte position</param>
        /// <returns>string</returns>
        public static string ToString(ref byte[] byteArrary, ref int pos)
        {
            PauseFmt pause = new PauseFmt();
            pause.Deserialize(byteArrary, ref pos);

            return pause.ToString();
        }
    }
}
