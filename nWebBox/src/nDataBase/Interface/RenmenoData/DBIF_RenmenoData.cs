/*
 * Carries data between a RenmenoDataMaster and the local database, and passes online and offline
 * news on to the Modbus, alarming and event-log services. Spot, test and parameter uploads pass
 * through CvtToDataBase, which turns multi-element channel arrays into status strings. Parameter
 * downloads come back through CvtToRenmenoData. Plant configuration is saved as XML through the
 * shared _hdt table, and device-type binaries as .cinfo files in one directory. A finished
 * operating-error binary arms a one-shot timer whose callback wakes a background loop that runs an
 * FTP push.
 */
using System;
using System.IO;
using System.Text;

using System.Collections;


using System.Threading;
using nWebBox;
using nRenmenoData;
using nDataBase.DevicesDB;
using nRenmenoData.Master;
using nLogStorage.LogArray;
using nFileManager;

namespace nDataBase.Interface.RenmenoData
{
	/// <summary>
	/// Binds one RenmenoDataMaster to the local database. It subscribes to the master's events and
	/// registers storage and download handlers; Abort undoes both.
	/// </summary>
	public class DBIF_RenmenoData
	{
        private nRenmenoData.Master.RenmenoDataMaster mysdm;
        /// <summary>
        /// ImportPlant and ExportPlant both replace this with a new PlantConfig table before using
        /// it, so it holds whichever plant was imported or exported last.
        /// </summary>
        private nHashDataBase.HashDataTable _hdt = new nHashDataBase.HashDataTable("RenmenoDataPlant");
        private nFileManager.Drive _plantStoreDrive = nFileManager.Drive.FlashDisk;
        /// <summary>
        /// The cinfo location is static so DeleteAllCInfoFiles can reach the directory without an
        /// instance; each cinfo file is named after its binary plus _cinfoFileExtension.
        /// </summary>
        private static nFileManager.Drive _cinfoStoreDrive = nFileManager.Drive.FlashDisk;
        private string _plantStorePath = @"\data\";
        private static string _cinfoStorePath = @"\data\cinfo";
	    private static string _cinfoFileExtension = ".cinfo";
        /// <summary>
        /// sendTimer and sendDataEvent work as a pair: UploadBinDataComplete arms the timer, its
        /// callback SendData sets the event, and SendDataThread waits on the event.
        /// </summary>
        private System.Threading.Timer sendTimer;
        private System.Threading.ManualResetEvent sendDataEvent;

		public DBIF_RenmenoData(nRenmenoData.Master.RenmenoDataMaster sdm)
		{
            // Infinite due time and period keep the timer idle until UploadBinDataComplete calls
            // Change.
            sendTimer = new Timer(SendData, null, Timeout.Infinite, Timeout.Infinite);
            sendDataEvent = new ManualResetEvent(false);
            // The pool thread runs SendDataThread's endless loop; Abort does not stop it.
            ThreadPool.QueueUserWorkItem(new WaitCallback(SendDataThread));

            mysdm = sdm;

			mysdm.EvComMessage += new RenmenoDataMaster.ComMessage(mysdm_EvComMessage);

			mysdm.EvDeviceListRefresh     += new RenmenoDataMaster.RefreshTrigger(ForceDeviceListRefresh);
			mysdm.EvTypeListRefresh       += new RenmenoDataMaster.RefreshTrigger(ForceTypeListRefresh);

			mysdm.EvNewSpotValues         += new RenmenoDataMaster.UploadData(UploadDataSpot);
			mysdm.EvNewTestValues         += new RenmenoDataMaster.UploadData(UploadDataTest);
			mysdm.EvNewParameterValues    += new RenmenoDataMaster.UploadData(UploadDataParameter);
            // Each data event gets a second subscriber that tells the Modbus service the device
            // data changed; delegates run in the order they were added, so the database upload
            // comes first.
            mysdm.EvNewSpotValues         += new RenmenoDataMaster.UploadData(DeviceDataChangedAfterUpload);
            mysdm.EvNewTestValues         += new RenmenoDataMaster.UploadData(DeviceDataChangedAfterUpload);
            mysdm.EvNewParameterValues    += new RenmenoDataMaster.UploadData(DeviceDataChangedAfterUpload);

            mysdm.EvNewBinInfoValues      += new RenmenoDataMaster.UploadData(UploadBinInfo);
            mysdm.EvNewBinDataValues      += new RenmenoDataMaster.UploadBinData(UploadBinData);
            mysdm.EvNewBinDataValuesConfig += new RenmenoDataMaster.UploadBinDataConfig(UploadBinDataConfig);
            mysdm.EvNewBinDataValuesComplete += new RenmenoDataMaster.UploadBinDataComplete(UploadBinDataComplete);
           
            
			// These callbacks let the master call back into this class for cinfo and plant
			// storage, parameter and limit downloads, UTC time and device properties.
			mysdm.SetCInfoStorageHandler(new RenmenoDataMaster.ReadBinary(CInfoReadBinary), new RenmenoDataMaster.StoreBinary(CInfoStoreBinary));
			mysdm.SetPlantStorageHandler(new RenmenoDataMaster.ReadPlant(ImportPlant), new RenmenoDataMaster.StorePlant(ExportPlant));
			mysdm.SetDownloadParameterHandler(new RenmenoDataMaster.DownloadParameter(DownloadParameter));
			mysdm.SetDownloadLimitsHandler(new RenmenoDataMaster.DownloadLimits(DownloadLimits));
			mysdm.SetUTCSystemTimeHandler(new RenmenoDataMaster.GetUTCSystemTime(UTCSystemTime));
			mysdm.SetDevPropertyHandler(new RenmenoDataMaster.GetDevProperty(DevProperty));
		}

		public void Abort()
		{
			// A new delegate instance removes the earlier subscription because delegates compare
			// equal by target and method, so each constructor subscription is matched and removed.
			mysdm.EvComMessage -= new RenmenoDataMaster.ComMessage(mysdm_EvComMessage);
			mysdm.EvDeviceListRefresh     -= new RenmenoDataMaster.RefreshTrigger(ForceDeviceListRefresh);
			mysdm.EvTypeListRefresh       -= new RenmenoDataMaster.RefreshTrigger(ForceTypeListRefresh);
			mysdm.EvNewSpotValues         -= new RenmenoDataMaster.UploadData(UploadDataSpot);
			mysdm.EvNewTestValues         -= new RenmenoDataMaster.UploadData(UploadDataTest);
			mysdm.EvNewParameterValues    -= new RenmenoDataMaster.UploadData(UploadDataParameter);
            mysdm.EvNewSpotValues         -= new RenmenoDataMaster.UploadData(DeviceDataChangedAfterUpload);
            mysdm.EvNewTestValues         -= new RenmenoDataMaster.UploadData(DeviceDataChangedAfterUpload);
            mysdm.EvNewParameterValues    -= new RenmenoDataMaster.UploadData(DeviceDataChangedAfterUpload);
            mysdm.EvNewBinInfoValues      -= new RenmenoDataMaster.UploadData(UploadBinInfo);
            mysdm.EvNewBinDataValues      -= new RenmenoDataMaster.UploadBinData(UploadBinData);
            mysdm.EvNewBinDataValuesConfig-= new RenmenoDataMaster.UploadBinDataConfig(UploadBinDataConfig);
            mysdm.EvNewBinDataValuesComplete -= new RenmenoDataMaster.UploadBinDataComplete(UploadBinDataComplete);

			// Null clears each callback set in the constructor; the timer and the send thread keep
			// running.
			mysdm.SetCInfoStorageHandler(null, null);
			mysdm.SetPlantStorageHandler(null, null);
			mysdm.SetDownloadParameterHandler(null);
			mysdm.SetDownloadLimitsHandler(null);
			mysdm.SetUTCSystemTimeHandler(null);
			mysdm.SetDevPropertyHandler(null);
		}

		private void mysdm_EvComMessage(nRenmenoData.msg msg, params Object[] args)
		{
			switch(msg)
			{
				case nRenmenoData.msg.MSG_ERROR:
					// Only errors with exactly two arguments, both cast to string, are logged; any
					// other argument count is dropped silently.
					if (args.Length == 2)
                        nWbLogging.cEventLog.Exception((string)args[0], (string)args[1]);
					break;
                // Online runs the local log, then alarming, then the Modbus service when present;
                // offline runs the same services in reverse order and ends with DeviceGoesOffline,
                // which also marks the database.
                case nRenmenoData.msg.MSG_DEVICE_COMES_ONLINE:
                    DeviceComesOnline((string)args[0]);
                    nWebBox.Diagnostic.ActiveAlarming.DeviceOnline((string)args[0]);
                    if (nWebBox.MainClass.ComManager.MngIpServices != null)
                    {
                        nWebBox.MainClass.ComManager.MngIpServices.RealModBusDeviceComesOnline((string)args[0]);
                    }
					break;
                case nRenmenoData.msg.MSG_DEVICE_GOES_OFFLINE:
                    if (nWebBox.MainClass.ComManager.MngIpServices != null)
                    {
                        nWebBox.MainClass.ComManager.MngIpServices.RealModBusDeviceGoesOffine((string)args[0]);
                    }
                    nWebBox.Diagnostic.ActiveAlarming.DeviceOffline((string)args[0]);
                    DeviceGoesOffline((string)args[0]);
                    break;
				case nRenmenoData.msg.MSG_NEW_DEVICE_IN_PLANT:
					nWbLogging.cEventLog.User.Warning(evt.MSG_NEW_DEVICE_IN_PLANT, (string)args[0], (string)args[1]);
					break;
                case nRenmenoData.msg.MSG_DEVICE_MISSING:
                    nWbLogging.cEventLog.User.Warning(evt.MSG_DEVICE_MISSING, (string)args[0], args[1]);
					break;
                case nRenmenoData.msg.MSG_DEVICE_WITH_WRONG_SN:
					nWbLogging.cEventLog.User.Information(evt.MSG_DEVICE_WITH_WRONG_SN, (string)args[0]);
					break;
			}
		}

        /// <summary>
        /// Looks up the channel's '|'-separated Stati list and joins the text for each value. For
        /// example, Stati "A|B|C" and values {2, 0} give "CA". Values outside 0 to count-1 are
        /// skipped, a fractional value is cut to its integer part, and an unknown channel gives an
        /// empty string.
        /// </summary>
        private static string DecimalsToString(string devKey, string channelName, decimal[] decValues)
        {
            string strVal = String.Empty;
            DevicesDB.ChannelItem ch = new DevicesDB.ChannelItem();

            if (cDataBase.GetChannelItem(devKey, channelName, ref ch))
            {
                string[] stateStrings = ch.Stati.Split('|');
                foreach (decimal dVal in decValues)
                {
                    if (dVal >= 0 && dVal < stateStrings.Length)
                        strVal += stateStrings[(int)dVal];
                }
            }
            return strVal;
        }

        /// <summary>
        /// Reverses DecimalsToString for states that are single characters: with the separators
        /// removed, each input character's position in the joined Stati becomes its value. An
        /// unknown channel gives an empty array.
        /// </summary>
        private static decimal[] StringToDecimals(string devKey, string channelName, string strValue)
        {
            DevicesDB.ChannelItem ch = new DevicesDB.ChannelItem();

            if (cDataBase.GetChannelItem(devKey, channelName, ref ch))
            {
                string stateStrings = ch.Stati.Replace('|'.ToString(), string.Empty);
                char[] chVals = strValue.ToCharArray();
                decimal[] decVals = new decimal[chVals.Length];
                for (int i = 0; i < chVals.Length; ++i)
                {
                    // For example, Stati "A|B|C" becomes "ABC", and input "cA" finds 'c' only on
                    // the upper-case retry, which gives {2, 0}. A character that matches in
                    // neither case becomes 0.
                    decVals[i] = stateStrings.IndexOf(chVals[i]);
                    if (decVals[i] < 0)
                        decVals[i] = stateStrings.IndexOf(chVals[i].ToString().ToUpper());
                    if (decVals[i] < 0)
                        decVals[i] = 0;
                }

                return decVals;
            }
            return new decimal[] { };
        }
   
		// Interface to RenmenoDataMaster 

		private bool ImportPlant(string name, out nRenmenoData.RenmenoData.cDevInfo[] devList)
		{
			// Rebuilds the same five-column layout that ExportPlant writes, so the XML read back
			// lines up with items[0] through items[4].
			_hdt = new nHashDataBase.HashDataTable("PlantConfig");
			_hdt.Columns.Add("SerialNo",  typeof(decimal));
			_hdt.Columns.Add("DevType",   typeof(string));
			_hdt.Columns.Add("NetAdr",    typeof(string));
            _hdt.Columns.Add("ParentKey", typeof(string));
			_hdt.Columns.Add("CInfoFile", typeof(string));

			MemoryStream ms = new MemoryStream();

			string file = name;
			// A missing name.xml, or a file that loads no rows, gives an empty device list and
			// false.
			if(!cFileManager.cFile.Exists(_plantStoreDrive, _plantStorePath, (file + ".xml")))
			{
				devList = new nRenmenoData.RenmenoData.cDevInfo[0];
				return false;
			}

			cFileManager.ReadXml(_plantStoreDrive, _plantStorePath, file, ref ms);
			_hdt.ReadXml(ms);
			if(_hdt.Count == 0)
			{
				devList = new nRenmenoData.RenmenoData.cDevInfo[0];
				return false;
			}

			string[] keyList = _hdt.KeyList;

			devList = new nRenmenoData.RenmenoData.cDevInfo[keyList.Length];
			for(int i=0; i < keyList.Length; ++i)
			{
				object[] items = (object[])_hdt[keyList[i]];
				devList[i] = new nRenmenoData.RenmenoData.cDevInfo();
				// The column is declared decimal, so the value is unboxed as decimal before it is
				// narrowed to uint; unboxing a boxed decimal straight to uint would throw
				// InvalidCastException.
				devList[i].uiDevSn  = (uint)((decimal)items[0]);
				devList[i].DevType  = (string)items[1];
				// Network addresses are stored as text and parsed back through cNetAddress, the
				// reverse of the ToString in ExportPlant.
				devList[i].usNetAdr = new nRenmenoData.RenmenoData.cNetAddress((string)items[2]).Address;
                devList[i].ParentDevKey = (string)items[3];
				devList[i].CInfoType = (string)items[4];
			}

            // Under the Modbus config lock, the saved Modbus config is loaded when possible; one
            // is built from the imported device list only when that import fails.
            lock (nWebBox.Interfaces.ModBus.ModbusPlantConfig.modbusPlantConfig)
            {
                if (!nWebBox.Interfaces.ModBus.ModbusPlantConfig.ImportModbusPlantConfig())
                {
                    nWebBox.Interfaces.ModBus.ModbusPlantConfig.CreateModbusPlantConfig(ref devList);
                }
            }
          
			return true;
		}

		private bool ExportPlant(string name, nRenmenoData.RenmenoData.cDevInfo[] devList)
		{
            // The Modbus config and gateway are rebuilt before the plant file is written.
            // The gateway is only reinitialised when MngIpServices is available.
            nWebBox.Interfaces.ModBus.ModbusPlantConfig.CreateModbusPlantConfig(ref devList);
            // Without MngIpServices the config is still rebuilt, but no gateway reinit happens.
            if (nWebBox.MainClass.ComManager.MngIpServices != null)
            {
                nWebBox.MainClass.ComManager.MngIpServices.RealModBusReInitGateway();
            }
			_hdt = new nHashDataBase.HashDataTable("PlantConfig");
			_hdt.Columns.Add("SerialNo",  typeof(decimal));
			_hdt.Columns.Add("DevType",   typeof(string));
			_hdt.Columns.Add("NetAdr",    typeof(string));
            _hdt.Columns.Add("ParentKey", typeof(string));
			_hdt.Columns.Add("CInfoFile", typeof(string));

			// Each device is stored under its DevKey, with values in the column order above and
			// the network address as text.
			foreach(nRenmenoData.RenmenoData.cDevInfo di in devList)
			  _hdt.Add(di.DevKey, new object[] { (object)di.uiDevSn, (object)di.DevType, (object)new nRenmenoData.RenmenoData.cNetAddress(di.usNetAdr).ToString(), (object)di.ParentDevKey, (object)di.CInfoType });

			MemoryStream ms = new MemoryStream();

			_hdt.WriteXml(ms);

			string file = name;
			cFileManager.WriteXml(_plantStoreDrive, _plantStorePath, file, ms);

            String[] cInfoFiles = CInfoNames;
            // Unused cinfo files are pruned only when more than 50 exist; at 50 or fewer all are
            // kept. A name is deleted when no device in devList has that CInfoType.
            if (CInfoNames.Length > 50)
            {
                foreach (String str in CInfoNames)
                {
                    bool typeFound = false;
                    foreach (nRenmenoData.RenmenoData.cDevInfo device in devList)
                    {
                        if (device.CInfoType == str)
                        {
                            typeFound = true;
                            break;
                        }
                    }
                    if (!typeFound)
                    {
                        CInfoDeleteBinary(str);
                    }
                }
            }

			// Increment Plant installation counter
			decimal install = nWebBox.MainClass.Config.GetNum(nWebBox.Config.CfgKey.Plant_InstallationCounter);
			install++;
			nWebBox.MainClass.Config.Set(nWebBox.Config.CfgKey.Plant_InstallationCounter, (decimal)install);
			nWebBox.MainClass.Config.Set(nWebBox.Config.CfgKey.Plant_InstallationTimestamp, DateTime.Now);

			// force the upload of the device type list in the next cyclic upload process
			nWebBox.MainClass.PortalExchange.ForceDevTypeUpload = true;

			return true;
		}

		/// <summary>
		/// Writes the binary only when no file of that name exists, so an existing cinfo file is
		/// never overwritten; a new file resets the channel-list upload timestamp to
		/// DateTime.MinValue. Exceptions are swallowed, and the method returns false whether or not
		/// a write took place.
		/// </summary>
		private bool CInfoStoreBinary(string name, byte[] binDat)
		{
			string filePath = name + _cinfoFileExtension;

            try
            {
                if (!cFileManager.cFile.Exists(_cinfoStoreDrive, _cinfoStorePath, filePath))
                {
                    cFileManager.cFile.Write(_cinfoStoreDrive, _cinfoStorePath, filePath, binDat, 0, binDat.Length);
                    nWebBox.MainClass.Config.Set(nWebBox.Config.CfgKey.MelroBex_ChannelListUpload, DateTime.MinValue);
                }
            }
            catch { }
            
            binDat = new byte[] { };
			return false;
		}

		/// <summary>
		/// Returns true with the file contents when name.cinfo exists; a missing file or any
		/// exception gives an empty array and false.
		/// </summary>
		private bool CInfoReadBinary(string name, out byte[] binDat)
		{
            string filePath = name + _cinfoFileExtension;

            try
            {
                if (cFileManager.cFile.Exists(_cinfoStoreDrive, _cinfoStorePath, filePath))
			    {
				    cFileManager.cFile.Read(_cinfoStoreDrive, _cinfoStorePath, filePath, out binDat);
				    return true;
			    }
            }
            catch { }
            
            binDat = new byte[] { };
			return false;
		}

		/// <summary>
		/// Lists the cinfo directory and removes the extension from each name; Replace removes
		/// every occurrence, not only a trailing one. Any exception gives an empty array.
		/// </summary>
		private string[] CInfoNames
		{
			get
			{
                try
                {
                    string[] fileArray = cFileManager.cDirectory.GetFiles(_cinfoStoreDrive, _cinfoStorePath);
                    for (int i = 0; i < fileArray.Length; i++)
                        fileArray[i] = fileArray[i].Replace(_cinfoFileExtension, string.Empty);
                    return fileArray;
                }
                catch { }
                return new string[] { };
			}
		}

		/// <summary>
		/// True only when the file existed and was deleted; a missing file or an exception gives
		/// false.
		/// </summary>
		private bool CInfoDeleteBinary(string name)
		{
			string filePath = name + _cinfoFileExtension;

            try
            {
                if (cFileManager.cFile.Exists(_cinfoStoreDrive, _cinfoStorePath, filePath))
                {
                    cFileManager.cFile.Delete(_cinfoStoreDrive, _cinfoStorePath, filePath);
                    return true;
                }
            }
            catch { }

            return false;
		}

		/// <summary>
		/// Static, so the whole cinfo directory can be removed without an instance bound to a
		/// master.
		/// </summary>
		public static void DeleteAllCInfoFiles()
		{
            cFileManager.cDirectory.Delete(_cinfoStoreDrive, _cinfoStorePath);
		}

		private void ForceDeviceListRefresh()
		{
			UploadDevices();
		}

		private void ForceTypeListRefresh()
		{
			UploadTypes();
		}

		/// <summary>
		/// Builds the device list from the master's current keys and skips keys GetDeviceInfo no
		/// longer resolves, then uploads the list under the master's stack name; the result is
		/// always true.
		/// </summary>
		private bool UploadDevices()
		{
			ArrayList devs = new ArrayList();

			string[] devKeys = mysdm.DeviceList;
			foreach (string devKey in devKeys)
			{
				nRenmenoData.RenmenoData.cDevInfo renmenoDataDevice;
				if (mysdm.GetDeviceInfo(devKey, out renmenoDataDevice))
				{
					cDevice di = new cDevice();
					di.uiSN         = renmenoDataDevice.uiDevSn;
					// The database device type comes from the cinfo type, not from the device's
					// DevType.
					di.DevType      = renmenoDataDevice.CInfoType;
					di.DevKey       = renmenoDataDevice.DevKey;
					di.ParentDevKey = renmenoDataDevice.ParentDevKey;
					devs.Add(di);
				}
			}
			cDataBase.UploadDevices(mysdm.StackName, devs);

			return true;
		}

		/// <summary>
		/// Types the master cannot resolve are skipped; each resolved type uploads its own channel
		/// list, so one call can make several database uploads.
		/// </summary>
		private bool UploadTypes()
		{
			string[] devTypes = mysdm.DevTypeList;
			foreach (string devType in devTypes)
			{
				nRenmenoData.RenmenoData.cChInfo[] chInfo;
				if (mysdm.GetDeviceType(devType, out chInfo))
				{
					UploadDeviceType(devType, chInfo);
				}
			}
			return true;
		}

		private bool UploadDeviceType(string renmenoDataDevType, nRenmenoData.RenmenoData.cChInfo[] channelInfoList)
		{
			ArrayList channelList = new ArrayList();

			foreach (nRenmenoData.RenmenoData.cChInfo channelInfo in channelInfoList)
			{
				cChannel ch = new cChannel();

				// Later checks overwrite earlier ones, so a channel flagged as both spot and test
				// ends up TEST.
				ch.DatType = DatType.UNKNOWN;
				if (channelInfo.IsParameter)  ch.DatType = DatType.PARAMETER;
				if (channelInfo.IsSpot)       ch.DatType = DatType.SPOT;
				if (channelInfo.IsTestChannel)     ch.DatType = DatType.TEST;

				// Counter overrides analog, digital and status because it is checked later.
				ch.ValType = ValType.UNKNOWN;
				if (channelInfo.IsAnalog)   ch.ValType = ValType.ANALOG;
				if (channelInfo.IsDigital)   ch.ValType = ValType.STATUS;
				if (channelInfo.IsStatus)   ch.ValType = ValType.STATUS;
				if (channelInfo.IsCounter)  ch.ValType = ValType.COUNTER;
				// A status channel with more than one array element becomes TEXT, which matches
				// CvtToDataBase turning such arrays into strings.
				if (channelInfo.IsStatus && (channelInfo.DataArrSize > 1)) 
                    ch.ValType = ValType.TEXT;

                
				ch.DevType   = renmenoDataDevType;
				ch.Name      = channelInfo.Name;
				ch.Unit      = channelInfo.Unit;

                // Double channels scale the gain by 1e-5; for example, an fGain of 100 gives a
                // MinInc of 0.001.
                if (channelInfo.DataType == nRenmenoData.RenmenoData.DataType.Double)
					ch.MinInc = (decimal)(1e-5 * channelInfo.fGain);
				else
					ch.MinInc = (decimal)channelInfo.fGain;
				
				// Casting a float to decimal throws OverflowException beyond decimal's range or
				// for NaN and infinity; both the float sentinel test and the catch map such bounds
				// to decimal.MinValue or MaxValue.
				try
				{
					if (channelInfo.fParaLo <= float.MinValue)
						ch.LoVal  = decimal.MinValue;
					else
						ch.LoVal  = (decimal)channelInfo.fParaLo;
				}
				catch
				{
					ch.LoVal  = decimal.MinValue;
				}
				
				try
				{
					if (channelInfo.fParaHi >= float.MaxValue)
						ch.HiVal  = decimal.MaxValue;
					else
						ch.HiVal  = (decimal)channelInfo.fParaHi;
				}
				catch
				{
					ch.HiVal  = decimal.MaxValue;
				}
				ch.Stati     = channelInfo.StatTxt;

                // Six slots hold read and write flags for three levels: 'r' may go in slots 0, 2
                // and 4, and 'w' in slots 1, 3 and 5, for parameters only. A nibble value n sets
                // its flag from the n-th level on, so 0 sets all three and 3 or more sets none.
                byte[] chAccess = new byte[] { (byte)'-', (byte)'-', (byte)'-', (byte)'-', (byte)'-', (byte)'-' };
                if (channelInfo.IsParameter)
                {
                    if ((channelInfo.usLevel & 0x0F) == 0) chAccess[1] = (byte)'w';
                    if ((channelInfo.usLevel & 0x0F) <= 1) chAccess[3] = (byte)'w';
                    if ((channelInfo.usLevel & 0x0F) <= 2) chAccess[5] = (byte)'w';
                }
                // The high nibble gives the read flags and the low nibble the write flags; for
                // example, a parameter with usLevel 0x12 gets "--r-rw".
                if (((channelInfo.usLevel & 0xF0) >> 4) == 0) chAccess[0] = (byte)'r';
                if (((channelInfo.usLevel & 0xF0) >> 4) <= 1) chAccess[2] = (byte)'r';
                if (((channelInfo.usLevel & 0xF0) >> 4) <= 2) chAccess[4] = (byte)'r';

                ch.Access = Encoding.ASCII.GetString(chAccess, 0, chAccess.Length);
				channelList.Add(ch);
			}
			cDataBase.UploadChannelList(channelList);
	
			return true;
		}

		/// <summary>
		/// Returns the key unchanged; every upload and download handler passes its key through this
		/// mapping.
		/// </summary>
		private string DataBaseDevKey(string renmenoDataDevKey)
		{
			return renmenoDataDevKey;
		}

		private string RenmenoDataDevKey(string dataBaseDevKey)
		{
			return dataBaseDevKey;
		}

		/// <summary>
		/// The database is marked offline even if the master can no longer resolve the device; only
		/// the log entry needs its info.
		/// </summary>
		private void DeviceGoesOffline(string devKey)
		{
			cDataBase.DeviceOffline(devKey);

			nRenmenoData.RenmenoData.cDevInfo devInfo;
			if(mysdm.GetDeviceInfo(devKey, out devInfo))
			{
				nWbLogging.cEventLog.User.Information(evt.MSG_DEVICE_OFFLINE, devInfo.DevType, devInfo.uiDevSn);
			}
		}

		private void DeviceComesOnline(string devKey)
		{
			nRenmenoData.RenmenoData.cDevInfo devInfo;
			if(mysdm.GetDeviceInfo(devKey, out devInfo))
			{
				nWbLogging.cEventLog.User.Information(evt.MSG_DEVICE_ONLINE, devInfo.DevType, devInfo.uiDevSn);
			}
		}

		/// <summary>
		/// A one-element array passes its decimal straight through; decArr needs at least one
		/// element, because element 0 is read otherwise.
		/// </summary>
		private cChanDat CvtToDataBase(string sdDevKey, RenmenoDataMaster.ChannelDataArray sdChanDat)
		{
			string dbDevKey = DataBaseDevKey(sdDevKey);

			cChanDat dbChanDat = new cChanDat();
			dbChanDat.ChName = sdChanDat.ChName;

			// For example, a TEXT channel with Stati "A|B" and values {1, 0} is stored as "BA".
			if(sdChanDat.decArr.Length > 1)
			{
				// DataBase has no array channels, so convert it to a string
				dbChanDat.Value = DecimalsToString(dbDevKey, dbChanDat.ChName, sdChanDat.decArr);
                dbChanDat.Value = ((string)dbChanDat.Value).Trim();
			}
			else
			{
				// single channel, use value directly
				dbChanDat.Value = sdChanDat.decArr[0];
			}

			return dbChanDat;
		}

        private nRenmenoData.Master.RenmenoDataMaster.ChannelDataArray CvtToRenmenoData(string dbDevKey, cChanDat dbChanDat)
		{
			// RenmenoDataMaster expects arrays of decimal values
			nRenmenoData.Master.RenmenoDataMaster.ChannelDataArray sdChanDat = new nRenmenoData.Master.RenmenoDataMaster.ChannelDataArray();
			sdChanDat.ChName = dbChanDat.ChName;

            // String values go back through StringToDecimals; any other Value must be a non-null
            // boxed decimal, because GetType needs an object and unboxing another numeric type as
            // decimal throws.
            if (dbChanDat.Value.GetType() == typeof(string))
            {
                sdChanDat.decArr = StringToDecimals(dbDevKey, dbChanDat.ChName, (string)dbChanDat.Value);
            }
            else
            {
                sdChanDat.decArr = new decimal[1];
                sdChanDat.decArr[0] = (decimal)dbChanDat.Value;
            }

			return sdChanDat;
		}

		/// <summary>
		/// Each channel is converted on its own and the batch goes to the database as SPOT data;
		/// the test handler does the same with TEST, and the parameter handler uses
		/// UploadParameter.
		/// </summary>
		private bool UploadDataSpot(System.DateTime timeStamp, string sdDevKey, ArrayList sdUploadData)
		{
			// Convert
			string dbDevKey = DataBaseDevKey(sdDevKey);
			ArrayList dbUploadData = new ArrayList();

			foreach(nRenmenoData.Master.RenmenoDataMaster.ChannelDataArray sdChanDat in sdUploadData)
				dbUploadData.Add(CvtToDataBase(sdDevKey, sdChanDat));

			return cDataBase.UploadData(DatType.SPOT, timeStamp, dbDevKey, dbUploadData);
		}

		private bool UploadDataParameter(System.DateTime timeStamp, string sdDevKey, ArrayList sdUploadData)
		{
			// Convert
			string dbDevKey = DataBaseDevKey(sdDevKey);	
			ArrayList dbUploadData = new ArrayList();

			foreach(nRenmenoData.Master.RenmenoDataMaster.ChannelDataArray sdChanDat in sdUploadData)
				dbUploadData.Add(CvtToDataBase(sdDevKey, sdChanDat));

			return cDataBase.UploadParameter(timeStamp, dbDevKey, dbUploadData);
		}

		private bool UploadDataTest(System.DateTime timeStamp, string sdDevKey, ArrayList sdUploadData)
		{
			// Convert
			string dbDevKey = DataBaseDevKey(sdDevKey);
			ArrayList dbUploadData = new ArrayList();

			foreach(nRenmenoData.Master.RenmenoDataMaster.ChannelDataArray sdChanDat in sdUploadData)
				dbUploadData.Add(CvtToDataBase(sdDevKey, sdChanDat));

			return cDataBase.UploadData(DatType.TEST, timeStamp, dbDevKey, dbUploadData);
		}

        /// <summary>
        /// Reports the change to the Modbus service after an upload and returns false when that
        /// service is absent.
        /// </summary>
        private bool DeviceDataChangedAfterUpload(System.DateTime timeStamp, string sdDevKey, ArrayList sdUploadData)
        {
            bool res = false;
            if (nWebBox.MainClass.ComManager.MngIpServices != null)
            { 
                res = nWebBox.MainClass.ComManager.MngIpServices.RealModBusDeviceDataChanged(sdDevKey);
            }
            return res;
        }

        /// <summary>
        /// The bin info list goes to the database as it arrived, without conversion.
        /// </summary>
        private bool UploadBinInfo(System.DateTime timeStamp, string sdDevKey, ArrayList sdUploadData)
        {
            // Convert
            string dbDevKey = DataBaseDevKey(sdDevKey);
            return cDataBase.UploadBinInfo(timeStamp, dbDevKey, sdUploadData);
        }

        private bool UploadBinData(System.DateTime timeStamp, string sdDevKey, byte index, int start, int size, byte[] dataPart)
        {
            // Convert
            string dbDevKey = DataBaseDevKey(sdDevKey);
            return cDataBase.UploadBinData(timeStamp, dbDevKey, index, start, size, dataPart);
        }

		/// <summary>
		/// Pending parameter changes from the database are converted and appended to the master's
		/// list, which is not cleared first; the result is always true.
		/// </summary>
		private bool DownloadParameter(string sdDevKey, ref ArrayList sdDownloadData)
		{
			// Convert
			string dbDevKey = DataBaseDevKey(sdDevKey);
			ArrayList dbDownloadData = new ArrayList();

			// DownloadParameterChanges 
			cDataBase.DownloadParameterChanges(dbDevKey, ref dbDownloadData);

			// Convert
			foreach(cChanDat dbChanDat in dbDownloadData)
				sdDownloadData.Add(CvtToRenmenoData(dbDevKey, dbChanDat));

			return true;
		}

		/// <summary>
		/// The database fills or reads the limits through the given buffer; the result is true
		/// whatever happens there.
		/// </summary>
		private bool DownloadLimits(byte[] binData)
		{
            cDataBase.GetPowerLimits(binData);
			return true;
		}

		private DateTime UTCSystemTime()
		{
			DateTime utc = nWebBox.Configuration.cTime.GetUTCFromLocalTime(DateTime.Now);

			return utc;
		}

		/// <summary>
		/// Returns an empty string when no profile exists for the key.
		/// </summary>
		public static string DevProperty(string key, string property)
		{
			string value = string.Empty;

			nWebBox.DeviceProfiles.DeviceProfile dp = nWebBox.DeviceProfiles.ProfileManager.GetProfile(key);
			if(dp != null)
			{
				value = dp.GetPropertie(property);
			}
			return value;
		}

		// back interface
		private bool UploadBinDataConfig(System.DateTime timeStamp, string sdDevKey, byte index, int start, int size)
		{
			// Convert
			string dbDevKey = DataBaseDevKey(sdDevKey);
            // start and size are this method's own copies, so changes made through ref stay here
            // and do not reach the master; the result is always true.
            cDataBase.ConfigDataRange(dbDevKey, index, ref start, ref size);
			return true;
		}

        /// <summary>
        /// Each time the event is set, the loop runs one FTP push and then resets the event. A Set
        /// that arrives during a push is cleared by that Reset, so several triggers can merge into
        /// one push.
        /// </summary>
        private void SendDataThread(Object stateInfo)
        {
            while (true)
            {
                // Waits for the event.
                sendDataEvent.WaitOne();
                MainClass.PortalExchange.ProcessFTPPushAfterBinary2Log();

                // Resets the event for the next loop.
                sendDataEvent.Reset();
            }
        }

        private void SendData(Object state)
        {
            sendDataEvent.Set();
        }

        private bool UploadBinDataComplete(System.DateTime timeStamp, string sdDevKey, byte index, int size)
        {
            // Convert
            string dbDevKey = DataBaseDevKey(sdDevKey);
            // Binary indexes not listed here are ignored and still return true; the raw sdDevKey
            // is passed, which equals dbDevKey because the mapping returns the key unchanged.
            switch (index)
            {
                case (byte)BinDataType.OperatingError:
                    cDataBase.BinErr2WbLog(sdDevKey, index, size);
                    // Every operating-error completion restarts the one-shot timer at 60,000 ms,
                    // so a burst of completions leads to a single push 60 seconds after the last
                    // one.
                    sendTimer.Change(60 * 1000, Timeout.Infinite);
                    break;
                case (byte)BinDataType.EventInformation:
                    cDataBase.BinEvt2WbLog(sdDevKey, index, size);
                    break;
                case (byte)BinDataType.SpeedwirePacketInformation:
                    cDataBase.SetTextFile(sdDevKey, index, size);
                    break;
            }

            return true;
        }


	}

}
