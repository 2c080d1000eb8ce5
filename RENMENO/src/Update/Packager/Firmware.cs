using System.Xml.Serialization;
using System;
using System.Collections.Generic;

namespace RENMENO.Update.Packager
{
	/// <summary>
	/// Firmware element of the update package.
	/// </summary>
	public class Firmware : UpdateElement
    {
        /// <summary>
        /// Create a new Firmware object.
        /// </summary>
        public Firmware()
        {
            // Only the source file comes from XML; the data and block fields are set in code.
            _data = null;
            BlkFirst = 0;
            BlkLast = 0;
            Delay = 0;
            Device = 0;
        }

        /// <summary>
        /// Create a new Firmware object.
        /// </summary>
        /// <param name="dstDev">Destination device index.</param>
        /// <param name="delay">Delay time (in seconds).</param>
        /// <param name="firmwareBinary">Binary data of the update package.</param>
        /// <param name="blkFirst">First block number.</param>
        /// <param name="blkLast">Last block number.</param>
        public Firmware(byte dstDev, UInt32 delay, byte[] firmwareBinary, UInt32 blkFirst, UInt32 blkLast)
        {
            _data = firmwareBinary;
            BlkFirst = blkFirst;
            BlkLast = blkLast;
            Delay = delay;
            Device = dstDev;
        }

        private string _sourcefile;
		private byte _device;
		private byte[] _data;
		private uint _delay;
		private uint _blkFirst;
		private uint _blkLast;

        [XmlAttribute("sourcefile")]
        public string SrcFile { get { return _sourcefile; } set { _sourcefile = value; } }
        [XmlIgnore]
        public byte Device { get { return _device; } set { _device = value; } }
        [XmlIgnore]
        public byte[] Data { get { return _data; } set { _data = value; } }
        [XmlIgnore]
        public uint Delay { get { return _delay; } set { _delay = value; } }
        [XmlIgnore]
        public uint BlkFirst { get { return _blkFirst; } set { _blkFirst = value; } }
        [XmlIgnore]
        public uint BlkLast { get { return _blkLast; } set { _blkLast = value; } }

        /// <summary>
        /// Check if the Firmware object is valid
        /// </summary>
        /// <param name="errorElement"></param>
        /// <returns></returns>
        public override int CheckIsValid(ref UpdateElement errorElement)
        {
            // Only the source path is checked here; the binary data is not examined.
            errorElement = this;
            if (SrcFile == null)
            {
                return (int)CheckError.InvalidFirmwarePathError;
            }
            DebugMessageCw(0);
            return 0;
        }

        /// <summary>
        /// Returns an error messages string.
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMessage"></param>
        public override void GetErrorMessage(int errorCode, out string errorMessage)
        {
            string temp;
            if (GetErrorText(errorCode, out temp))
            {
                try
                {
                    errorMessage = string.Format("<firmware>:{0} {1}", temp, SrcFile);
                }
                catch (Exception)
                {
                    errorMessage = "";
                }
            }
            else
            {
                errorMessage = "";
            }
        }

        /// <summary>
        /// Create the update package modules for this transaction
        /// </summary>
        /// <param name="updatePackageList">The update package.</param>
        /// <param name="transactionElement">Parent element, must be a transaction object.</param>
        /// <returns>The return code (0 == Success, everything else is an error).</returns>
        public override int CreateModules(ref List<UpdatePackageModule> updatePackageList, UpdateElement transactionElement)
        {
            try
            {
                // A firmware needs its transaction for routing, susy id and serial number.
                if (transactionElement == null)
                {
                    return (int)CheckError.InvalidTransactionError;
                }
                // A parent that is not a Transaction yields null here, and the exception that
                // follows maps to CheckError.Exception.
                Transaction transaction = transactionElement as Transaction;
                FirmwareModule firmware_module = new FirmwareModule(transaction.Routing, 
                    transaction.SusyIdNbr, transaction.SerNbr, Device, Delay, Data, BlkFirst, BlkLast);
                updatePackageList.Add(firmware_module);
            }
            catch (Exception)
            {
                return (int)CheckError.Exception;
            }
            return 0;
        }
    }
}
