using System;
using System.Collections;
using System.IO;
using nDataBase.BinDataDB;
using nDataBase.DataDB;
using nDataBase.DevicesDB;
using nDataBase.PowerLimitsDB;
using nFileManager;
using nWbLogging;
using nWebBox.DeviceProfiles;
using nWebExchange;

namespace nDataBase
{
	/// <summary>
	/// The plant database: devices and their channel lists (cDevicesDB), spot and test values
	/// (cDataDB), parameters and pending parameter changes (cParameterDB), bin areas (cBinDataDB),
	/// power limits (cPowerLimitsDB) and daily energy (cEnergy). The device masters upload into it
	/// (DBIF_RenmenoData); the numeric values also go to the mean archives (cArchives). A device key
	/// is "type:serial", a channel key "type:name" and a value key "device key:channel name".
	/// </summary>
	public class cDataBase
	{
		private static readonly object _lock = new object();
		private static readonly cDevicesDB _devices = new cDevicesDB();
		private static readonly cDataDB _data = new cDataDB();
		private static readonly cParameterDB _parameters = new cParameterDB();
		private static readonly cBinDataDB _binData = new cBinDataDB();
		private static readonly cPowerLimitsDB _powerLimits = new cPowerLimitsDB();
		private static cEnergy _energy;
		// Number of the last bin log entry written to the event log, per device and area.
		private static readonly Hashtable _lastBinEntry = new Hashtable();

		/// <summary>Channels whose state text is the operation state of a device, by priority.</summary>
		private static readonly string[] _stateChannels = { "Status", "Mode", "BFR-Status" };

		private static cEnergy Energy
		{
			get
			{
				// Reads Daily.xml at first use (not at type load, before the drives are set up).
				lock (typeof(cEnergy))
				{
					if (_energy == null)
						_energy = new cEnergy();
					return _energy;
				}
			}
		}

		/// <summary>Writes the daily energy (Daily.xml) with the latest readings.</summary>
		public static void StoreEnergy()
		{
			Energy.Store();
		}

		#region Devices

		/// <summary>
		/// One device of the database; IsValid is false for an unknown key.
		/// </summary>
		public class cDeviceInfo
		{
			private DeviceItem _item = new DeviceItem();
			private readonly bool _isValid;

			public cDeviceInfo(string devKey)
			{
				lock (_lock)
				{
					_isValid = _devices.dtDevices.GetItem(devKey, ref _item);
				}
				if (!_isValid)
				{
					_item.DevKey = devKey;
					_item.DevType = string.Empty;
					_item.ParentKey = string.Empty;
				}
			}

			public bool IsValid { get { return _isValid; } }
			public string Key { get { return _item.DevKey; } }
			/// <summary>The device type of the key ("SIMINV01" of "SIMINV01:2001").</summary>
			public string Type { get { return SplitDevKey(_item.DevKey)[0]; } }
			/// <summary>The type of its channel list (the master's CInfoType).</summary>
			public string FullTypeName { get { return _item.DevType; } }
			public string SerialNo { get { return _item.SerialNo.ToString(); } }
			public ulong ulSerialNo { get { return _item.SerialNo; } }
			public string ParentKey { get { return _item.ParentKey; } }
			public DeviceProfile Profile { get { return ProfileManager.GetProfile(Type); } }
			/// <summary>Stands for "no value" in Power, EnergyToday and EnergyTotal.</summary>
			public decimal NoValue { get { return -1; } }

			/// <summary>
			/// The name of this device's channel for a channel name of the profile: the first of its
			/// aliases that the device has, else the name itself.
			/// </summary>
			public string GetChNameByMeta(string meta)
			{
				ChannelItem channel = new ChannelItem();
				foreach (string alias in Profile.GetChannelAliases(meta))
				{
					if (GetChannelItem(Key, alias, ref channel))
						return alias;
				}
				return meta;
			}

			/// <summary>Spot value (W) of the profile's power channel (energy_output).</summary>
			public decimal Power
			{
				get
				{
					string channel = Profile.VirtualChannel.EnergyOutput;
					decimal value = 0;
					if (channel == string.Empty || !GetValue(DatType.SPOT, Key, GetChNameByMeta(channel), ref value))
						return NoValue;
					return value;
				}
			}

			/// <summary>Energy (kWh) of today from the profile's energy_total counter.</summary>
			public decimal EnergyToday
			{
				get
				{
					if (Profile.VirtualChannel.EnergyTotal == string.Empty)
						return NoValue;
					return Energy.EnergyDay(Key, DateTime.Now);
				}
			}

			/// <summary>Latest reading (kWh) of the profile's energy_total counter.</summary>
			public decimal EnergyTotal
			{
				get
				{
					if (Profile.VirtualChannel.EnergyTotal == string.Empty)
						return NoValue;
					return Energy.EnergyTotal(Key);
				}
			}
		}

		private static string[] SplitDevKey(string devKey)
		{
			int colon = devKey.LastIndexOf(':');
			if (colon < 0)
				return new string[] { devKey, string.Empty };
			return new string[] { devKey.Substring(0, colon), devKey.Substring(colon + 1) };
		}

		public static string[] DeviceKeys()
		{
			lock (_lock)
			{
				return _devices.dtDevices.KeyList;
			}
		}

		public static int DevicesCount
		{
			get { lock (_lock) { return _devices.dtDevices.Count; } }
		}

		/// <summary>
		/// The device list of one master (its stack): new devices are added, devices it no longer
		/// lists are removed with their bin areas.
		/// </summary>
		public static void UploadDevices(string stackName, ArrayList devices)
		{
			lock (_lock)
			{
				Hashtable listed = new Hashtable();
				foreach (cDevice device in devices)
				{
					listed[device.DevKey] = null;
					DeviceItem item = new DeviceItem();
					DateTime created = DateTime.Now;
					if (_devices.dtDevices.GetItem(device.DevKey, ref item))
						created = item.Created;
					_devices.dtDevices.AddItem(device.DevKey, device.uiSN, device.DevType,
						device.ParentDevKey, stackName, created);
				}

				ArrayList known = new ArrayList();
				_devices.dtDevices.GetItemList(ref known);
				foreach (DeviceItem item in known)
				{
					if (item.StackName == stackName && !listed.ContainsKey(item.DevKey))
					{
						_devices.dtDevices.RemoveItem(item.DevKey);
						_binData.RemoveItem(item.DevKey);
					}
				}
			}
		}

		/// <summary>
		/// The channel list of one device type (all channels of that type, as cChannel).
		/// </summary>
		public static void UploadChannelList(ArrayList channels)
		{
			lock (_lock)
			{
				foreach (cChannel ch in channels)
				{
					ChannelItem item = new ChannelItem();
					item.ChKey = ch.DevType + ":" + ch.Name;
					item.DevType = ch.DevType;
					item.DatType = ch.DatType;
					item.ValType = ch.ValType;
					item.Name = ch.Name;
					item.Unit = ch.Unit;
					item.MinInc = ch.MinInc;
					item.LoVal = ch.LoVal;
					item.HiVal = ch.HiVal;
					item.Stati = ch.Stati;
					item.Access = ch.Access;
					_devices.dtChannels.AddItem(item);
				}
			}
		}

		public static bool IsDeviceOnline(string devKey)
		{
			lock (_lock)
			{
				return _data.GetDevAccessInfo(devKey).Accessable;
			}
		}

		public static void DeviceOffline(string devKey)
		{
			lock (_lock)
			{
				DevAccessInfo access = _data.GetDevAccessInfo(devKey);
				access.Accessable = false;
				_data.SetDevAccessInfo(devKey, access);
			}
		}

		/// <summary>The state text of the device's operation state channel, or "---".</summary>
		public static string DeviceOperationState(string devKey)
		{
			string name = string.Empty;
			string stati = string.Empty;
			decimal value = 0;
			if (GetChanAndStates(devKey, _stateChannels, ref name, ref stati) && GetValue(DatType.SPOT, devKey, name, ref value))
				return Format.DecValueToHumanReadable(value, stati);
			return "---";
		}

		/// <summary>Sum of the power of the online devices that have a power value (W).</summary>
		public static decimal PlantPower
		{
			get
			{
				decimal sum = 0;
				foreach (string devKey in DeviceKeys())
				{
					cDeviceInfo device = new cDeviceInfo(devKey);
					decimal power = device.Power;
					if (power != device.NoValue && IsDeviceOnline(devKey))
						sum += power;
				}
				return sum;
			}
		}

		/// <summary>Sum of today's energy of the devices (kWh).</summary>
		public static decimal PlantEnergyToday
		{
			get
			{
				decimal sum = 0;
				foreach (string devKey in DeviceKeys())
				{
					decimal energy = new cDeviceInfo(devKey).EnergyToday;
					if (energy > 0)
						sum += energy;
				}
				return sum;
			}
		}

		/// <summary>Sum of the energy counters of the devices (kWh).</summary>
		public static decimal PlantEnergyTotal
		{
			get
			{
				decimal sum = 0;
				foreach (string devKey in DeviceKeys())
				{
					decimal energy = new cDeviceInfo(devKey).EnergyTotal;
					if (energy > 0)
						sum += energy;
				}
				return sum;
			}
		}

		#endregion

		#region Values

		/// <summary>
		/// New spot or test values of a device (cChanDat: decimal or text). The device counts as
		/// online from its spot values on. Numeric values also go to the archives: public channels
		/// to the public mean, the others to the private mean, test values to the test archive; the
		/// profile's energy counter to the daily energy.
		/// </summary>
		public static bool UploadData(DatType datType, DateTime timeStamp, string devKey, ArrayList values)
		{
			ArrayList publicValues = new ArrayList();
			ArrayList privateValues = new ArrayList();

			lock (_lock)
			{
				DeviceItem device = new DeviceItem();
				if (!_devices.dtDevices.GetItem(devKey, ref device))
					return false;

				foreach (cChanDat value in values)
				{
					if (datType == DatType.SPOT)
						_data.AddSpot(devKey, value.ChName, value.Value);
					else
						_data.dtTest.AddItem(devKey + ":" + value.ChName, devKey, value.ChName, value.Value);

					ChannelItem channel = new ChannelItem();
					if (!(value.Value is decimal))
						continue;
					if (_devices.dtChannels.GetItem(device.DevType + ":" + value.ChName, ref channel) && _devices.dtChannels.IsPublic(channel.Access))
						publicValues.Add(value);
					else
						privateValues.Add(value);
				}

				DevAccessInfo access = _data.GetDevAccessInfo(devKey);
				if (datType == DatType.SPOT)
				{
					access.Spot = timeStamp;
					access.Accessable = true;
				}
				else
					access.Test = timeStamp;
				_data.SetDevAccessInfo(devKey, access);
			}

			// The archives and the energy file have locks of their own: called outside ours.
			if (datType != DatType.SPOT)
			{
				foreach (cChanDat value in publicValues)
					cArchives.AddTest(timeStamp, devKey + ":" + value.ChName, (decimal)value.Value);
				foreach (cChanDat value in privateValues)
					cArchives.AddTest(timeStamp, devKey + ":" + value.ChName, (decimal)value.Value);
				return true;
			}
			cDeviceInfo info = new cDeviceInfo(devKey);
			string energyChannel = info.Profile.VirtualChannel.EnergyTotal == string.Empty ? null : info.GetChNameByMeta(info.Profile.VirtualChannel.EnergyTotal);
			foreach (cChanDat value in publicValues)
				cArchives.AddPublicMean(timeStamp, devKey + ":" + value.ChName, (decimal)value.Value);
			foreach (cChanDat value in privateValues)
				cArchives.AddPrivateMean(timeStamp, devKey + ":" + value.ChName, (decimal)value.Value);
			foreach (cChanDat value in values)
			{
				if (value.ChName == energyChannel && value.Value is decimal)
					Energy.Add(timeStamp, devKey, (decimal)value.Value);
			}
			return true;
		}

		/// <summary>Parameter values read from a device; changed ones go to the parameter archive.</summary>
		public static bool UploadParameter(DateTime timeStamp, string devKey, ArrayList values)
		{
			ArrayList changed = new ArrayList();
			lock (_lock)
			{
				foreach (cChanDat value in values)
				{
					if (_parameters.AddParameter(devKey, value.ChName, value.Value, timeStamp))
						changed.Add(value);
				}
				DevAccessInfo access = _data.GetDevAccessInfo(devKey);
				access.Parameter = timeStamp;
				_data.SetDevAccessInfo(devKey, access);
			}
			foreach (cChanDat value in changed)
				cArchives.AddParameter(devKey, value.ChName, value.Value, timeStamp);
			return true;
		}

		public static bool HasSpotValues(string devKey, ref DateTime timeStamp)
		{
			lock (_lock)
				return Stamped(_data.GetDevAccessInfo(devKey).Spot, ref timeStamp);
		}

		public static bool HasTestValues(string devKey, ref DateTime timeStamp)
		{
			lock (_lock)
				return Stamped(_data.GetDevAccessInfo(devKey).Test, ref timeStamp);
		}

		public static bool HasParameterValues(string devKey, ref DateTime timeStamp)
		{
			lock (_lock)
				return Stamped(_data.GetDevAccessInfo(devKey).Parameter, ref timeStamp);
		}

		/// <summary>
		/// False while no values have come (MinValue); else the time they came.
		/// </summary>
		static bool Stamped(DateTime time, ref DateTime timeStamp)
		{
			if (time == DateTime.MinValue)
				return false;
			timeStamp = time;
			return true;
		}

		public static bool GetValue(DatType datType, string devKey, string chName, ref decimal value)
		{
			lock (_lock)
			{
				switch (datType)
				{
					case DatType.SPOT: return _data.GetSpot(devKey, chName, ref value);
					case DatType.TEST: return _data.GetTest(devKey, chName, ref value);
					case DatType.PARAMETER: return _parameters.GetParameter(devKey, chName, ref value);
					default: return false;
				}
			}
		}

		public static bool GetValue(DatType datType, string devKey, string chName, ref string value)
		{
			lock (_lock)
			{
				switch (datType)
				{
					case DatType.SPOT: return _data.GetSpot(devKey, chName, ref value);
					case DatType.TEST: return _data.GetTest(devKey, chName, ref value);
					case DatType.PARAMETER: return _parameters.GetParameter(devKey, chName, ref value);
					default: return false;
				}
			}
		}

		/// <summary>
		/// The value of a channel as text (a status as its state text) and its unit, when the access
		/// flag allows it.
		/// </summary>
		public static bool GetValueText(string devKey, string chName, AccessFlags accessFlag, ref string valText, ref string unit)
		{
			ChannelItem channel = new ChannelItem();
			if (!GetChannelItem(devKey, chName, ref channel) || !HasAccess(channel, accessFlag))
				return false;
			unit = channel.Unit;
			if (channel.ValType == ValType.TEXT)
				return GetValue(channel.DatType, devKey, chName, ref valText);
			decimal value = 0;
			if (!GetValue(channel.DatType, devKey, chName, ref value))
				return false;
			valText = Format.DecValueToHumanReadable(value, channel.Stati);
			return true;
		}

		/// <summary>
		/// A new value for a parameter (text; a number or state text for the others), sent to the
		/// device with the next parameter setting.
		/// </summary>
		public static void SetParameter(string devKey, string chName, string value)
		{
			ChannelItem channel = new ChannelItem();
			if (!GetChannelItem(devKey, chName, ref channel))
				return;
			lock (_lock)
			{
				if (channel.ValType == ValType.TEXT)
					_parameters.AddParameterChanges(devKey, chName, value);
				else if (channel.Stati.Length > 0 && Array.IndexOf(channel.Stati.Split('|'), value) >= 0)
					_parameters.AddParameterChanges(devKey, chName, Format.DecValueFromHumanReadable(value, channel.Stati));
				else
					_parameters.AddParameterChanges(devKey, chName, Format.DecValueFromHumanReadable(value));
			}
		}

		/// <summary>Takes out the pending parameter changes of a device (as cChanDat).</summary>
		public static void DownloadParameterChanges(string devKey, ref ArrayList changes)
		{
			lock (_lock)
			{
				string chName = string.Empty;
				object value = null;
				while (_parameters.GetParameterChanges(devKey, ref chName, ref value))
				{
					cChanDat change = new cChanDat();
					change.ChName = chName;
					change.Value = value;
					changes.Add(change);
				}
			}
		}

		#endregion

		#region Channels

		private static bool HasAccess(ChannelItem channel, AccessFlags accessFlag)
		{
			return channel.Access[(int)accessFlag] != cChannelsDT.ACCESS_BLANKFLAG;
		}

		private static bool GetChannel(string devType, string chName, ref ChannelItem channel)
		{
			lock (_lock)
			{
				return _devices.dtChannels.GetItem(devType + ":" + chName, ref channel);
			}
		}

		public static bool GetChannelItem(string devKey, string chName, ref ChannelItem channel)
		{
			return GetChannel(new cDeviceInfo(devKey).FullTypeName, chName, ref channel);
		}

		/// <summary>The channels (ChannelItem) of the device's type.</summary>
		public static void GetChannels(string devKey, ref ArrayList channels)
		{
			string type = new cDeviceInfo(devKey).FullTypeName;
			lock (_lock)
			{
				_devices.GetChannelsArray(type, ref channels);
			}
		}

		/// <summary>
		/// Names of the channels of a type with that data type; MEAN gives the numeric spot
		/// channels of the public mean archive.
		/// </summary>
		public static string[] ChannelNames(string devType, DatType datType)
		{
			ArrayList channels = new ArrayList();
			lock (_lock)
			{
				_devices.GetChannelsArray(devType, ref channels);
			}
			ArrayList names = new ArrayList();
			foreach (ChannelItem channel in channels)
			{
				if (datType == DatType.MEAN)
				{
					if (channel.DatType == DatType.SPOT && channel.ValType != ValType.TEXT && _devices.dtChannels.IsPublic(channel.Access))
						names.Add(channel.Name);
				}
				else if (channel.DatType == datType)
					names.Add(channel.Name);
			}
			return (string[])names.ToArray(typeof(string));
		}

		/// <summary>As above, only the channels the access flag allows.</summary>
		public static string[] ChannelNames(string devType, DatType datType, AccessFlags accessFlag)
		{
			ArrayList names = new ArrayList();
			ChannelItem channel = new ChannelItem();
			foreach (string name in ChannelNames(devType, datType))
			{
				if (GetChannel(devType, name, ref channel) && HasAccess(channel, accessFlag))
					names.Add(name);
			}
			return (string[])names.ToArray(typeof(string));
		}

		public static string ChannelUnit(string devType, string chName)
		{
			ChannelItem channel = new ChannelItem();
			return GetChannel(devType, chName, ref channel) ? channel.Unit : string.Empty;
		}

		/// <summary>Whether the mean of the channel means something (analog values).</summary>
		public static bool ChannelDivideable(string devType, string chName)
		{
			ChannelItem channel = new ChannelItem();
			return GetChannel(devType, chName, ref channel) && channel.ValType == ValType.ANALOG;
		}

		/// <summary>The value type of the channel; info gets its state texts.</summary>
		public static ValType GetCSVChannelInfo(string devType, string chName, out string info)
		{
			ChannelItem channel = new ChannelItem();
			info = string.Empty;
			if (!GetChannel(devType, chName, ref channel))
				return ValType.UNKNOWN;
			info = channel.Stati;
			return channel.ValType;
		}

		/// <summary>Splits a value key "type:serial:channel".</summary>
		public static void SplitChDatKey(string datKey, out string devType, out uint devSerNo, out string chName)
		{
			string[] parts = datKey.Split(new char[] { ':' }, 3);
			devType = parts[0];
			devSerNo = parts.Length > 1 ? uint.Parse(parts[1]) : 0;
			chName = parts.Length > 2 ? parts[2] : string.Empty;
		}

		/// <summary>Value type (its name) and data type of a channel of the device.</summary>
		public static void GetValAndDatType(string devKey, string chName, ref string valType, ref DatType datType)
		{
			ChannelItem channel = new ChannelItem();
			if (GetChannelItem(devKey, chName, ref channel))
			{
				valType = channel.ValType.ToString();
				datType = channel.DatType;
			}
		}

		/// <summary>
		/// The first of the names that is a channel of the device, with its state texts.
		/// </summary>
		public static bool GetChanAndStates(string devKey, string[] chNames, ref string chName, ref string stati)
		{
			ChannelItem channel = new ChannelItem();
			foreach (string name in chNames)
			{
				if (GetChannelItem(devKey, name, ref channel))
				{
					chName = channel.Name;
					stati = channel.Stati;
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Bin areas

		/// <summary>The bin areas of a device (nRenmenoData.RenmenoData.cBinAreaInfo).</summary>
		public static bool UploadBinInfo(DateTime timeStamp, string devKey, ArrayList binAreas)
		{
			lock (_lock)
			{
				foreach (nRenmenoData.RenmenoData.cBinAreaInfo area in binAreas)
					_binData.AddItem(devKey, area);
			}
			return true;
		}

		public static bool UploadBinData(DateTime timeStamp, string devKey, byte index, int start, int size, byte[] data)
		{
			lock (_lock)
			{
				_binData.AddData(devKey, index, start, size, data);
			}
			return true;
		}

		public static void ConfigDataRange(string devKey, byte index, ref int start, ref int size)
		{
			lock (_lock)
			{
				_binData.ConfigDataRange(devKey, index, ref start, ref size);
			}
		}

		public static bool GetBinInfo(string devKey, byte index, ref cBinDataDB.cBinAreaInfo binInfo)
		{
			lock (_lock)
			{
				return _binData.GetBinInfo(devKey, index, ref binInfo);
			}
		}

		public static bool GetBinInfoList(string devKey, ref cBinDataDB.cBinAreaInfo[] binInfoList)
		{
			lock (_lock)
			{
				return _binData.GetBinInfoList(devKey, ref binInfoList);
			}
		}

		public static bool GetBinData(string devKey, byte index, int start, ref int size, ref byte[] data)
		{
			lock (_lock)
			{
				return _binData.GetBinData(devKey, index, start, ref size, ref data);
			}
		}

		/// <summary>Clears the cached data of that bin area of all devices (-1: of all areas).</summary>
		public static void ClearBinDB(int index)
		{
			lock (_lock)
			{
				_binData.ClearBinDB(index);
			}
		}

		private static byte[] BinAreaBytes(string devKey, byte index, int size)
		{
			lock (_lock)
			{
				cBinDataDB.cBinAreaData area = _binData.GetData(devKey, index);
				if (area == null)
					return new byte[0];
				byte[] data = area.Data.ToArray();
				if (data.Length > size)
					Array.Resize(ref data, size);
				return data;
			}
		}

		/// <summary>
		/// Whether a bin log entry is newer than the last one written for that device and area.
		/// </summary>
		private static bool IsNewEntry(string devKey, byte index, ushort number)
		{
			string key = devKey + ":" + index;
			if (_lastBinEntry.ContainsKey(key) && (ushort)_lastBinEntry[key] >= number)
				return false;
			_lastBinEntry[key] = number;
			return true;
		}

		private static DateTime BinTime(uint seconds)
		{
			return nWebBox.Configuration.cTime.GetLocalTimeFromUTC(new DateTime(1970, 1, 1).AddSeconds(seconds));
		}

		/// <summary>
		/// The device's error log (bin area, cErrLogEntry records of 22 bytes) into the event log:
		/// the entries not written before, as errors of that device with their own time.
		/// </summary>
		public static void BinErr2WbLog(string devKey, byte index, int size)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(BinAreaBytes(devKey, index, size)));
			while (reader.BaseStream.Length - reader.BaseStream.Position >= 22)
			{
				cErrLogEntry entry = new cErrLogEntry();
				entry.NoIntern = reader.ReadUInt16();
				entry.NoExtern = reader.ReadUInt16();
				entry.TimeStamp = reader.ReadUInt32();
				entry.ErrState = reader.ReadUInt16();
				entry.Group = reader.ReadUInt16();
				entry.UserData = reader.ReadUInt32();
				entry.ActCount = reader.ReadUInt16();
				entry.HistID = reader.ReadUInt16();
				entry.EvtID = reader.ReadUInt16();
				if (entry.TimeStamp != 0 && IsNewEntry(devKey, index, entry.NoIntern))
					cEventLog.User.Error(BinTime(entry.TimeStamp), devKey, "Device", "Bin2Log", (EventCode)entry.EvtID,
						entry.NoExtern, entry.ErrState, entry.Group, entry.UserData);
			}
		}

		/// <summary>
		/// The device's event log (bin area, cEvtLogEntry records of 16 bytes) into the event log.
		/// </summary>
		public static void BinEvt2WbLog(string devKey, byte index, int size)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(BinAreaBytes(devKey, index, size)));
			while (reader.BaseStream.Length - reader.BaseStream.Position >= 16)
			{
				cEvtLogEntry entry = new cEvtLogEntry();
				entry.NoIntern = reader.ReadUInt16();
				entry.TimeStamp = reader.ReadUInt32();
				entry.UserData = reader.ReadUInt32();
				entry.ActCount = reader.ReadUInt16();
				entry.HistID = reader.ReadUInt16();
				entry.EvtID = reader.ReadUInt16();
				if (entry.TimeStamp != 0 && IsNewEntry(devKey, index, entry.NoIntern))
					cEventLog.User.Information(BinTime(entry.TimeStamp), devKey, "Device", "Bin2Log", (EventCode)entry.EvtID, entry.UserData);
			}
		}

		/// <summary>
		/// The device's text area (the Speedwire packet information) as a text file
		/// \data\text\&lt;type#serial&gt;.txt on the flash disk.
		/// </summary>
		public static void SetTextFile(string devKey, byte index, int size)
		{
			byte[] text = BinAreaBytes(devKey, index, size);
			cFileManager.cFile.Write(Drive.FlashDisk, @"\data\text", devKey.Replace(":", "#") + ".txt", text, 0, text.Length);
		}

		#endregion

		#region Power limits

		public static void NewLimits()
		{
			lock (_lock)
			{
				_powerLimits.NewLimits();
			}
		}

		public static bool SetPowerLimit(string meta, string value)
		{
			lock (_lock)
			{
				return _powerLimits.SetItem(meta, value);
			}
		}

		/// <summary>Throws (ApplicationException) on limits that are incomplete or from a second master.</summary>
		public static bool VerifyLimits()
		{
			lock (_lock)
			{
				return _powerLimits.VerifyLimits();
			}
		}

		public static bool GetPowerLimits(byte[] binData)
		{
			lock (_lock)
			{
				return _powerLimits.GetLimits(binData);
			}
		}

		#endregion
	}
}
