/*
 * Connects the web frontend to the plant database and the communication master. It turns plant
 * totals, device lists, and spot, test and parameter channels into display strings, writes edited
 * parameters back, and drives device detection. Detection and parameter writing report progress
 * through the shared PvComLog list: DetectDevices, SetParamValues and AbortDetection reset or
 * extend it, GetDetectionInfo and GetParamSetInfo read it back, and PvComMessage adds to it only
 * while _showPvComLog is true. Two ProcessStates fields track the two processes, and
 * ActiveDetection and ActiveParamSetting combine them with the master's own flags. GetParamValues
 * fills _paramValuesCache, which SetParamValues compares against so that only changed values are
 * sent; the cache holds whichever device was read last. The nested cTreeDevice and cTreeStructure
 * classes compute rows, columns and counts that lay the device list out as a tree, grouped by
 * parent or by profile class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using nDataBase;
using nDataBase.Interface.RenmenoData;

namespace nWebExchange
{
	/// <summary>
	/// All members are static, so every web request shares one set of logs, states and caches. Most
	/// entry points serialize on a lock over typeof(cWebExchange).
	/// </summary>
	public class PlantControl
	{
		#region ++ Events and Event-Log Control ++
		/// <summary>
		/// Progress lines for detection and parameter writing, oldest first; GetDetectionInfo and
		/// GetParamSetInfo return the newest of them. Every access in this class locks on the list
		/// itself.
		/// </summary>
		private static readonly ArrayList PvComLog   = new ArrayList();
		private static readonly Object    _thisLock  = new Object();
		/// <summary>
		/// VerifyParamValues clears and refills this on each call, keyed by channel name, so it
		/// only ever holds the errors of the most recent write.
		/// </summary>
		private static readonly Hashtable _htErrorList = new Hashtable();	// holds the error information for parameter setting events

        /// <summary>
        /// Message keys passed to Translation.TLowLevelMsg when writing to PvComLog. The
        /// translations of Parameter_valid_ranges and Parameter_not_valid serve as string.Format
        /// patterns, filled with the channel name and either the range limits or the rejected
        /// value.
        /// </summary>
        public enum msg
        {
            Detection_Start,
            SetParameter_Start,
            SetParameter_Device_offline,
            Update_xy_installed_ab_available,
            Update_to_xy_in_progress,
            Parameter_not_valid,
            Parameter_valid_ranges,
            Detection_Aborted
        }
        /// <summary>
        /// Upper bound on PvComLog lines, enforced in PvComMessage by dropping the oldest line once
        /// the count passes 30.
        /// </summary>
        private const int MaxPvComLog = 30;
		/// <summary>
		/// While false, PvComMessage discards messages. AbortDetection, DetectDevices and
		/// SetParamValues clear it during their setup and set it back to true afterwards.
		/// </summary>
		private static bool _showPvComLog;

		/// <summary>
		/// Error list that is displayed on the frontend after parameter setting.
		/// </summary>
		private static Hashtable ErrorList
		{
			get { return _htErrorList; }
		}
		#endregion -- Events and Event-Log Control --

		#region ++ Plant Current Status ++

		/// <summary>
		/// Current plant power as a display string. The number of decimals is chosen from the raw
		/// watt value before UnifyUnit rescales it: below 1000 W the result is rounded to whole
		/// units, from 1000 W on to two decimals. Decimal.Round rounds midpoints to even, so a
		/// rescaled 2.345 becomes 2.34 and 2.355 becomes 2.36.
		/// </summary>
		public static string Pac
		{
			get
			{
				decimal   raw = nDataBase.cDataBase.PlantPower;
				int toFix = (raw < 1000) ? 0 : 2; // if dataRaw < 1kW -> fix to no decimals, else: fix to two decimals
				string unit       = "W";
				Format.UnifyUnit(Format.multiples.AUTO, raw, unit, out raw, out unit);	// raw decimal value is transformed into an upscaled value with describing unit

                raw = Decimal.Round(raw, toFix);
				return Format.DecValueToHumanReadable(raw) + " " + unit;
			}
		}

		/// <summary>
		/// Formats today's energy the same way as Pac, but the threshold is 1 kWh. A reading of 0.6
		/// kWh is therefore rounded with zero decimals, after whatever rescaling UnifyUnit applies.
		/// </summary>
		public static string DailyYield
		{
			get
			{
				decimal   raw = nDataBase.cDataBase.PlantEnergyToday;
				int toFix = (raw < 1) ? 0 : 2; // if dataRaw < kWh -> fix to no decimals, else: fix to two decimals
				string unit       = "kWh";
				Format.UnifyUnit(Format.multiples.AUTO, raw, unit, out raw, out unit);	// raw decimal value is transformed into an upscaled value with describing unit

				raw = Decimal.Round(raw, toFix);
				return Format.DecValueToHumanReadable(raw) + " " + unit;

			}
		}

		/// <summary>
		/// Identical to DailyYield, but reads the plant's lifetime energy.
		/// </summary>
		public static string TotalYield
		{
			get
			{
				decimal   raw = nDataBase.cDataBase.PlantEnergyTotal;
				int toFix = (raw < 1) ? 0 : 2; // if dataRaw < kWh -> fix to no decimals, else: fix to two decimals
				string unit       = "kWh";
				Format.UnifyUnit(Format.multiples.AUTO, raw, unit, out raw, out unit);	// raw decimal value is transformed into an upscaled value with describing unit

				raw = Decimal.Round(raw, toFix);
				return Format.DecValueToHumanReadable(raw) + " " + unit;

			}
		}
		#endregion ++ Plant Current Status ++

		#region ++ Device Detection ++
        /// <summary>
        /// Aborts the current detection process
        /// </summary>
        public static void AbortDetection()
        {
            // All shared state here is guarded by a lock on typeof(cWebExchange), except in
            // GetSpotValues, which uses _thisLock, and the progress log, which is locked on itself:
            // the master thread writes it, so its lock is never held while waiting for the master.
            lock (typeof (cWebExchange))
            {
                // FINISHED is at or above STARTED, so from now on ActiveDetection reports the
                // master's own detection flag.
                _detectPlantState = ProcessStates.FINISHED;

                _showPvComLog = false;
                lock (PvComLog)
                    PvComLog.Add(Translation.TLowLevelMsg("SetParameter_abort"));

                // The master is aborted and then started again, so it keeps running after the
                // detection is cancelled.
                nWebBox.MainClass.ComManager.MngMaster.Abort();
                nWebBox.MainClass.ComManager.MngMaster.Start();

                _showPvComLog = true;
            }
        }

		/// <summary>
		/// Starts a new detection for plantDeviceCount devices. It clears the log, stores the
		/// expected count in the configuration, calls MainClass.Restart and forces the master to
		/// detect. The state is INVOKED during setup and STARTED at the end, so ActiveDetection
		/// returns true throughout setup and then follows the master.
		/// </summary>
		public static void DetectDevices(int plantDeviceCount)
		{
			lock (typeof(cWebExchange))
			{
                _detectPlantState = ProcessStates.INVOKED;
				_showPvComLog = false;

				lock (PvComLog)
				{
					PvComLog.Clear();
					PvComLog.Add(Translation.TLowLevelMsg(msg.Detection_Start));
				}

                // The count is written and persisted before Restart and ForceDetection are called.
                nWebBox.MainClass.Config.Set(nWebBox.Config.CfgKey.RenmenoDataMaster_Devices, plantDeviceCount);
                nWebBox.MainClass.Config.StoreConfig();

                nWebBox.MainClass.Restart();
				nWebBox.MainClass.ComManager.MngMaster.ForceDetection(); 
				_showPvComLog = true;

                _detectPlantState = ProcessStates.STARTED;
			}
		}

        /// <summary>
        /// Passes the chosen device to the master as its favorite. Keys built like WebBoxDevKey
        /// begin with the WebBox profile name, so selecting the WebBox itself sends an empty key.
        /// </summary>
        private static void SetFavoriteDevice(string devKey)
		{
			string favKey = nWebBox.DeviceProfiles.ProfileManager.WebBox.Name;
			if (devKey.StartsWith(favKey))	// if the webBox is chosen, clear any device favorite
				devKey = String.Empty;

			nWebBox.MainClass.ComManager.MngMaster.SetFavoriteDevice(devKey);
		}

		public static int DeviceCount
		{
			get { return nDataBase.cDataBase.DevicesCount; }
		}

		/// <summary>
		/// Fills the caller's table with one cTreeDevice per valid database device, keyed by device
		/// key. Entries with the same key are overwritten; other existing entries are left in
		/// place. It also resets the detection state to IDLE, for which ActiveDetection returns
		/// true without asking the master. An exception is reported through cWebExchange.Exception
		/// and ends the loop, leaving the devices added so far in the table.
		/// </summary>
		public static void GetDeviceList(ref Hashtable deviceList)
		{
			lock (typeof(cWebExchange))
			{
				_detectPlantState = ProcessStates.IDLE;
				try
				{
					string[] devKeys = nDataBase.Interface.WebServer.DBIF_WebServer.DeviceKeys();

					foreach( string key in devKeys )
					{
						cDataBase.cDeviceInfo df = new nDataBase.cDataBase.cDeviceInfo(key);
						if(df.IsValid)
						{
							cTreeDevice td = new cTreeDevice();

							td.Key = df.Key;
							td.Type = df.Type;
							td.SerialNo = df.SerialNo;

							// The display name is the device key itself.
							td.Name = df.Key;
							td.ParentKey = df.ParentKey;
							// The literal must equal cTreeDevice.ROOT_KEY. cTreeStructure treats a
							// ParentKey of that value as a top-level device and any other unknown
							// parent as an orphan.
							if (td.ParentKey == string.Empty)
								td.ParentKey = "deviceTree";	// as the rootKey in the treeStructure, don't change

							td.Profile = nWebBox.DeviceProfiles.ProfileManager.GetProfile(td.Type);
							td.IsOnline = nDataBase.cDataBase.IsDeviceOnline(td.Key);

							// acDt starts at DateTime.MinValue and is filled by HasSpotValues
							// through the ref argument; the boolean result is not used here.
							DateTime acDt = DateTime.MinValue;
							nDataBase.cDataBase.HasSpotValues(td.Key, ref acDt);
							td.LastAccess = Format.DateTimeToLongTimeString(acDt);

							string unit = "W";
							decimal power = df.Power;
							// df.NoValue marks a missing reading, which is shown as three dashes.
							if (power == df.NoValue)
							{
								td.Power = "---";
							}
							else
							{
								// From 10000 W the value is shown in kW with two decimals, e.g.
								// 12346 W becomes 12.35 kW. Below that it is rounded to whole
								// watts, e.g. 9876.4 W becomes 9876 W. Decimal.Round rounds
								// midpoints to even.
								if (power >= 10000)
								{
									power = Decimal.Round(power / 1000, 2);
									unit = "kW";
								}
								else
								{
									power = Decimal.Round(power, (int)0);
								}

								td.Power = Format.DecValueToHumanReadable(power) + " " + unit;
							}

							decimal todayWh = df.EnergyToday;
							// Negative energy values are shown as dashes. Other values are not
							// rescaled here and are suffixed with kWh.
							td.YieldToday =	(todayWh < 0) 
												? "---" 
												: Format.DecValueToHumanReadable(todayWh) + " kWh";
								
							decimal totalWh = df.EnergyTotal;
							td.YieldTotal =	(totalWh < 0)
												? "---" 
												: Format.DecValueToHumanReadable(totalWh) + " kWh";

							// Operation state is only read for online devices. Offline devices get
							// dashes, which Image never inspects because it picks the
							// communication-error image first.
							if (td.IsOnline)
							{
								td.OperationState = nDataBase.cDataBase.DeviceOperationState(td.Key);
							}
							else
							{
								td.OperationState = "---";
							}

							deviceList[td.Key] = td;
						}
					}

				}
				catch( Exception exc )
				{
                    cWebExchange.Exception("cWebExchange.GetDeviceList", exc.Message);
				}
			}
		}

		/// <summary>
		/// Counts devices per profile name into the caller's table, adding to any counts already
		/// there; three devices of one profile turn an absent entry into 3. Unlike GetDeviceList,
		/// devices are not filtered by IsValid. An exception is reported and stops the count where
		/// it is.
		/// </summary>
		public static void UsedProfiles( ref Hashtable profilesList )
		{
			lock(typeof(cWebExchange))
			{
				try
				{
					string[] devKeys = nDataBase.Interface.WebServer.DBIF_WebServer.DeviceKeys();

					foreach( string key in devKeys )
					{
						cDataBase.cDeviceInfo df = new nDataBase.cDataBase.cDeviceInfo(key);
						nWebBox.DeviceProfiles.DeviceProfile profile = nWebBox.DeviceProfiles.ProfileManager.GetProfile(df.Type);

						int cnt = 0;
						// The table stores boxed ints, so the stored value is unboxed before it is
						// incremented.
						if(( profilesList.Contains( profile.Name) ) )
							cnt = (int)profilesList[profile.Name];

						profilesList[profile.Name] = cnt + 1;
					}

				}
				catch( Exception exc )
				{
                    cWebExchange.Exception("cWebExchange.UsedProfiles", exc.Message);
				}
			}
		}
		#endregion

		#region - Remove Devices -
		public static void RemoveDevices(string deviceList)
		{
		}
		#endregion ++ Remove Devices ++

		#region ++ Storage Functions ++
		// --------------------------------------------------------------------------
		//    Storage Functions
		// --------------------------------------------------------------------------

		public static bool DeleteChannelLists()
		{
			// Returns true whenever the delete call returns; exceptions are not caught and reach
			// the caller.
			DBIF_RenmenoData.DeleteAllCInfoFiles();
			return true;
		}

		public static bool DeleteEventList()
		{
			nWbLogging.cEventLog.ClearAllEvents();
			return true;
		}

		public static bool DeletePortalBuffer()
		{
			// Formats the file manager's CF_Default drive. Like the other storage functions, it
			// returns true unless the call throws.
			nFileManager.cFileManager.DriveFormat(nFileManager.Drive.CF_Default);
			return true;
		}
		#endregion ++ Storage Functions ++

		#region ++ Overview ++
		// --------------------------------------------------------------------------
		//    Overview
		// --------------------------------------------------------------------------
		public static string    WebBoxDevKey		{ get { return  nWebBox.DeviceProfiles.ProfileManager.WebBox.Name + ":" + nWebBox.Info.cWebBox.HW_SerialNo; } }
		
		/// <summary>
		/// Bundle returned by GetOverview: identity fields, the last contact time as text, and two
		/// DataItem arrays built from the profile channel sets "Overview" and "TableColumns".
		/// </summary>
		public struct OverviewItem
		{	
			public string       Key;
			public string       Name;
			public string       SerialNo;
			public string       DevType;
			public string       LastContact;
			public nWebBox.DeviceProfiles.DeviceProfile   Profile;
			public DataItem[]   OverViewList;
			public DataItem[]   TableList;
		}

		/// <summary>
		/// Marks devKey as the master's favorite, then collects identity, last contact and both
		/// channel sets for it. Name is simply the key. Each GetDataItems call swallows its own
		/// read and conversion errors, so a failure leaves that list empty or partial without
		/// affecting the rest of the item.
		/// </summary>
		public static OverviewItem GetOverview( string devKey )
		{
			SetFavoriteDevice(devKey);

			// binded data
			OverviewItem    oItem	= new OverviewItem();

			oItem.Key				= devKey;
			oItem.Name				= devKey;

			nDataBase.cDataBase.cDeviceInfo df = new nDataBase.cDataBase.cDeviceInfo(devKey);
			oItem.SerialNo			= df.SerialNo;
			oItem.Profile			= df.Profile;

			DateTime acDt = DateTime.MinValue;
			// Only the timestamp written through the ref argument is used; the boolean result is
			// ignored.
			nDataBase.Interface.WebServer.DBIF_WebServer.HasSpotValues( devKey, ref acDt );
			oItem.LastContact       = Format.DateTimeToString(acDt);
		
			oItem.OverViewList		= GetDataItems( devKey, "Overview" );
			oItem.TableList			= GetDataItems( devKey, "TableColumns" );
		
			return oItem;
		}

		/// <summary>
		/// Translates the names of the profile's "TableColumns" channel set in set order. This is
		/// the same set name GetOverview uses for TableList.
		/// </summary>
		public static string[] GetColumnHeaders(nWebBox.DeviceProfiles.DeviceProfile profile)
		{
			string[] channelKeys = profile.GetChannelSet("TableColumns");
			string[] columnHeaders = new string[channelKeys.Length];

			for (int i = 0; i < columnHeaders.Length; i++)
			{
				columnHeaders[i] = Translation.TChannelName(channelKeys[i]);
			}
			return columnHeaders;
		}

		/// <summary>
		/// Reads the named channel set of the device's profile and fetches the normed values for
		/// those channels. Each one becomes a DataItem with translated name and unit and a
		/// formatted value, or dashes when no value exists. Items keep the order GetNormedItems
		/// delivers. An exception inside the try is swallowed and the items built so far are
		/// returned; the profile lookup before the try is not covered.
		/// </summary>
		private static DataItem[] GetDataItems( string devKey, string set )
		{
			ArrayList itemSet = new ArrayList();
			string[] chNames = nWebBox.DeviceProfiles.ProfileManager.GetProfile(devKey).GetChannelSet(set);
		
			try 
			{
                nDataBase.Interface.WebServer.NormedItem[] nItems = nDataBase.Interface.WebServer.DBIF_WebServer.GetNormedItems(devKey, chNames);

				foreach(nDataBase.Interface.WebServer.NormedItem nbi in nItems)
				{
					DataItem di = new DataItem();

					di.Name = Translation.TChannelName( nbi.Name );
					di.Unit = Translation.TChannelUnit( nbi.Unit );

					if (nbi.HasValue)
					{
						switch (nbi.ValueType)
						{
							case nDataBase.Interface.WebServer.NormedItem.DatType.NUMERIC:
								decimal raw = (decimal)nbi.Value;
								// For numeric values the unit is rescaled starting from the
								// untranslated nbi.Unit, and UnifyUnit's output replaces the
								// translated unit set above. Text, enum and date items keep the
								// translated unit.
								Format.UnifyUnit(Format.multiples.AUTO, raw, nbi.Unit, out raw, out di.Unit);
								di.Value = Format.DecValueToHumanReadable(raw);
								break;
							case nDataBase.Interface.WebServer.NormedItem.DatType.TEXT:
								di.Value = (string)nbi.Value;
								break;
							case nDataBase.Interface.WebServer.NormedItem.DatType.ENUM:
								// Enum values are status keys, translated for display.
								di.Value = Translation.TChannelStati((string)nbi.Value);
								break;
							case nDataBase.Interface.WebServer.NormedItem.DatType.DATETIME:
								DateTime dt = (DateTime)nbi.Value;
								di.Value = Format.DateTimeToString(dt);
								break;
							default:
								di.Value = "?" + "?" + "?";	// sometimes name collisions occur for "???"
								break;
						}
					}
					else
					{
						di.Value = "---";
					}

					itemSet.Add( di );
				}
			}
			catch
			{
			}

			return (DataItem[])(itemSet.ToArray( typeof( DataItem )) );
		}

		#region ++ Spot Values ++
		// --------------------------------------------------------------------------
		//    Spot Values
		// --------------------------------------------------------------------------

		public static string GetSpotValues(string devKey, ref ArrayList spotValues)
		{
			// Uses _thisLock rather than the class lock, so a spot-value read can run while
			// another thread holds typeof(cWebExchange). The caller's list is cleared first and
			// then refilled. The return value is the formatted access time, or dashes if anything
			// throws.
			lock(_thisLock)
			{
				string accessTimeStamp = "---";
				try
				{
					spotValues.Clear();
					// Every spot-value request also makes this device the master's favorite.
					SetFavoriteDevice(devKey);
		
					ArrayList allValues = new ArrayList();
			
					DateTime acDt = DateTime.MinValue;
					// If the device has no spot values at all, every channel shows dashes, even
					// when an item carries a value.
					bool hsv = nDataBase.Interface.WebServer.DBIF_WebServer.HasSpotValues( devKey, ref acDt );
					string[] chNames = nDataBase.Interface.WebServer.DBIF_WebServer.ChannelNames(devKey, nDataBase.DatType.SPOT, cWebExchange.AccessLevel);
					nDataBase.Interface.WebServer.NormedItem[] nbItems = nDataBase.Interface.WebServer.DBIF_WebServer.GetNormedItems(devKey, chNames, cWebExchange.AccessLevel);

					foreach(nDataBase.Interface.WebServer.NormedItem nb in nbItems)
					{
						DataItem di = new DataItem();
						di.Name = Translation.TChannelName(nb.Name);
						di.Unit = Translation.TChannelUnit(nb.Unit);

						if (hsv & nb.HasValue)
						{
							switch (nb.ValueType)
							{
								case nDataBase.Interface.WebServer.NormedItem.DatType.NUMERIC:
									// Unlike GetDataItems, numeric spot values are formatted
									// without unit rescaling, so di.Unit stays the translated
									// source unit.
									di.Value = Format.DecValueToHumanReadable((decimal)nb.Value);
									break;
								case nDataBase.Interface.WebServer.NormedItem.DatType.TEXT:
									di.Value = (string)nb.Value;
									break;
								case nDataBase.Interface.WebServer.NormedItem.DatType.ENUM:
									di.Value = Translation.TChannelStati((string)nb.Value);
									break;
								case nDataBase.Interface.WebServer.NormedItem.DatType.DATETIME:
									di.Value = Format.DateTimeToString((DateTime)nb.Value);
									break;
								default:
									di.Value = "?" + "?" + "?";	// sometimes name collisions occur for "???"
									break;
							}
						}
						else
						{
							di.Value = "---";
						}

						allValues.Add(di);
					}

					// -- sorting of spotValues
					ArrayList sortValues = new ArrayList();
					// Sorts by display name while keeping a link to each item. Every key is
					// "name|position", where position is the count before the add and thus the
					// item's index in allValues; after sorting, the suffix is parsed back to fetch
					// the item. Example: "Upv|0" and "Ipv|1" sort with Ipv first. Equal names fall
					// back to comparing the suffix as text, so "X|10" sorts before "X|2".
					foreach (DataItem itm in allValues)
					{
						sortValues.Add(itm.Name + "|" + sortValues.Count.ToString());
					}
					sortValues.Sort();
					foreach (String indexString in sortValues)
					{
						// A name that itself contains '|' puts part of the name at index 1.
						// int.Parse then throws, and the catch returns dashes with the list partly
						// filled.
						string[] _indexArr = indexString.Split('|');
						int index = int.Parse(_indexArr[1]);
						spotValues.Add((DataItem)allValues[index]);
					}
					// --

					accessTimeStamp = Format.DateTimeToString(acDt);
				}
				catch
				{
				}

				// accessTimeStamp is only set after the list is complete, so dashes mean the read
				// threw.
				return accessTimeStamp;
			}
		}

		#endregion ++ Spot Values ++

		#region ++ Test Values ++
		/// <summary>
		/// Gets all test values of the requested device.
		/// </summary>
		/// <param name="devKey">The device-key.</param>
		/// <param name="testValues">The test values.</param>
		/// <returns>the access timestamp of the test values.</returns>
		public static string GetTestValues(string devKey, ref ArrayList testValues)
		{
			// Follows GetSpotValues step for step with test-channel data, but under the class
			// lock. It therefore waits for any other operation holding typeof(cWebExchange).
			lock (typeof(cWebExchange))
			{
				string accessTimeStamp = "---";
				try
				{
					testValues.Clear();
					SetFavoriteDevice(devKey);
		
					ArrayList allValues = new ArrayList();
			
					DateTime acDt = DateTime.MinValue;
					// Without test values every row shows dashes, as with spot values.
					bool htv = nDataBase.Interface.WebServer.DBIF_WebServer.HasTestValues(devKey, ref acDt);
					string[] chNames = nDataBase.Interface.WebServer.DBIF_WebServer.ChannelNames(devKey, nDataBase.DatType.TEST, cWebExchange.AccessLevel);
					nDataBase.Interface.WebServer.NormedItem[] nbItems = nDataBase.Interface.WebServer.DBIF_WebServer.GetNormedItems(devKey, chNames, cWebExchange.AccessLevel);

					foreach(nDataBase.Interface.WebServer.NormedItem nb in nbItems)
					{
						DataItem di = new DataItem();
						di.Name = Translation.TChannelName(nb.Name);
						di.Unit = Translation.TChannelUnit(nb.Unit);

						if (htv & nb.HasValue)
						{
							switch (nb.ValueType)
							{
								case nDataBase.Interface.WebServer.NormedItem.DatType.NUMERIC:
									di.Value = Format.DecValueToHumanReadable((decimal)nb.Value);
									break;
								case nDataBase.Interface.WebServer.NormedItem.DatType.TEXT:
									di.Value = (string)nb.Value;
									break;
								case nDataBase.Interface.WebServer.NormedItem.DatType.ENUM:
									di.Value = Translation.TChannelStati((string)nb.Value);
									break;
								case nDataBase.Interface.WebServer.NormedItem.DatType.DATETIME:
									di.Value = Format.DateTimeToString((DateTime)nb.Value);
									break;
								default:
									di.Value = "?" + "?" + "?";	// sometimes name collisions occur for "???"
									break;
							}
						}
						else
						{
							di.Value = "---";
						}

						allValues.Add(di);
					}

					// -- sorting of testValues
					ArrayList sortValues = new ArrayList();
					// Uses the same name|index sorting as GetSpotValues, with the same tie and '|'
					// behavior.
					foreach (DataItem itm in allValues)
					{
						sortValues.Add(itm.Name + "|" + sortValues.Count.ToString());
					}
					sortValues.Sort();
					foreach (String indexString in sortValues)
					{
						string[] _indexArr = indexString.Split('|');
						int index = int.Parse(_indexArr[1]);
						testValues.Add((DataItem)allValues[index]);
					}
					// --

					accessTimeStamp = Format.DateTimeToString(acDt);
				}
				catch
				{
				}

				return accessTimeStamp;
			}
		}
		#endregion ++ Test Values ++

		#region ++ Param Values ++
		// --------------------------------------------------------------------------
		//    Parameter Values
		// --------------------------------------------------------------------------

		private static ArrayList _paramValuesCache = new ArrayList();	// holds the parameter values for the address and min/max range values

		/// <summary>
		/// Reset to IDLE by GetParamValues and moved through INVOKED to STARTED by SetParamValues;
		/// ActiveParamSetting reads it.
		/// </summary>
		private static ProcessStates _setParamState = ProcessStates.IDLE;
		/// <summary>
		/// IDLE after GetDeviceList, INVOKED and then STARTED in DetectDevices, FINISHED after
		/// AbortDetection; it can also be set from outside through DetectPlantState.
		/// </summary>
		private static ProcessStates _detectPlantState = ProcessStates.IDLE;
		
		/// <summary>
		/// Builds one ParamItem per parameter channel returned for the current access level, sorted
		/// by translated name, into both the caller's list and _paramValuesCache. It resets the
		/// parameter-setting state to IDLE. Returns the parameter timestamp, or dashes on an
		/// exception. If the exception occurs before the final fill, the caller's list stays empty
		/// and the cache keeps its previous contents.
		/// </summary>
		public static string GetParamValues(string devKey, ref ArrayList paramValues)
		{
			lock (typeof(cWebExchange))
			{
				string accessTimeStamp = "---";
				try
				{
					paramValues.Clear();
					ArrayList allValues = new ArrayList();
					_setParamState = ProcessStates.IDLE;
			
					DateTime acDt = DateTime.MinValue;
					bool hpv = nDataBase.Interface.WebServer.DBIF_WebServer.HasParameterValues(devKey, ref acDt);
					string[] chNames = nDataBase.Interface.WebServer.DBIF_WebServer.ChannelNames(devKey, nDataBase.DatType.PARAMETER, cWebExchange.AccessLevel);

					foreach(string name in chNames)
					{
						nDataBase.DevicesDB.ChannelItem item = nDataBase.Interface.WebServer.DBIF_WebServer.GetChannelItem(devKey, name);

						ParamItem pi = new ParamItem();
						pi.Name  = Translation.TChannelName( item.Name );
						pi.ValType = item.ValType;
						pi.Unit  = Translation.TChannelUnit( item.Unit );
						// ValueDec starts at 0 and keeps that value when no reading could be
						// taken.
						pi.ValueDec = 0;
						pi.ValueChanged = false;

						// A parameter is writable only when the device is online and the access
						// level grants the channel's access; the hpv check below also clears it
						// when no parameter values exist.
						if (nDataBase.cDataBase.IsDeviceOnline(devKey))
						{
							pi.Writeable = nDataBase.Interface.WebServer.DBIF_WebServer.HasChannelWriteAccess(cWebExchange.AccessLevel, item.Access);
						}
						else
						{
							pi.Writeable = false;
						}

						// Stati is a '|' separated list of enum states; a non-empty list makes the
						// item an enum, e.g. "Off|On" gives two states.
						pi.States = (item.Stati == String.Empty) ? new string[]{} : item.Stati.Split('|');

						string val = "---";
						if (hpv)
						{
							// Text parameters are read as strings and lose any states. Status and
							// numeric parameters are read into ValueDec; val stays as dashes when
							// GetValue returns false.
							switch (item.ValType)		// fix text values
							{
								case nDataBase.ValType.TEXT:
									cDataBase.GetValue(nDataBase.DatType.PARAMETER, devKey, item.Name, ref val);
									pi.States = new string[] {};
									break;
								case nDataBase.ValType.STATUS:
									if (!cDataBase.GetValue(nDataBase.DatType.PARAMETER, devKey, item.Name, ref pi.ValueDec))
										break;

									// Status values are mapped to their state text using
									// item.Stati, then translated.
									val = Translation.TChannelStati(Format.DecValueToHumanReadable(pi.ValueDec, item.Stati));
									break;
								default:
									if (!cDataBase.GetValue(nDataBase.DatType.PARAMETER, devKey, item.Name, ref pi.ValueDec))
										break;

									val = Format.DecValueToHumanReadableLong(pi.ValueDec);
									break;
							}
						}
						else
						{
							pi.Writeable = false;
						}

						pi.Value = val;

						// in case of TextParam or EnumParam or not writeable param disable LoVal and HiVal
						if ((pi.ValType == nDataBase.ValType.TEXT) || (pi.States.Length > 0) || (!pi.Writeable))
						{
							pi.LoVal = 0;
							pi.HiVal = 0;
						}
						else
						{
							pi.LoVal = item.LoVal;
							pi.HiVal = item.HiVal;
						}

						allValues.Add(pi);
					}

					// -- sorting of paramValues
					ArrayList sortValues = new ArrayList();
					foreach (ParamItem itm in allValues)
					{
						sortValues.Add(itm.Name + "|" + sortValues.Count.ToString());
					}
					sortValues.Sort();
					// The caller's list is cleared again so only the sorted items remain. The
					// cache is replaced at the same point, after all reads have succeeded.
					paramValues.Clear();
					_paramValuesCache.Clear();
					foreach (String indexString in sortValues)
					{
						string[] _indexArr = indexString.Split('|');
						int index = int.Parse(_indexArr[1]);
						paramValues.Add((ParamItem)allValues[index]);
						// ParamItem is a struct, so each Add boxes a separate copy; changing an
						// item in paramValues does not change the cache.
						_paramValuesCache.Add((ParamItem)allValues[index]); // insert value also to the valuesCache
					}
					// --

					accessTimeStamp = Format.DateTimeToString(acDt);
				}
				catch
				{
				}

				return accessTimeStamp;
			}
		}

		#region ++ Write Values ++
		/// <summary>
		/// Writes the submitted values in ht (channel name to new value) to devKey, or to every
		/// device of the same type when allSameType is true. Out-of-range or unparsable numbers are
		/// removed from ht by VerifyParamValues and reported in the log, while the rest are still
		/// written. Only names found in _paramValuesCache whose cached display value differs are
		/// sent, so GetParamValues for the same device must run first. Always returns true; the
		/// outcome is followed through the log and ActiveParamSetting.
		/// </summary>
		public static bool SetParamValues( string devKey, ref Hashtable ht, bool allSameType )
		{
			lock(typeof(cWebExchange))
			{
				// From here until the write is queued, messages sent through PvComMessage are
				// dropped. The start line and any error lines are added to the log directly.
				_showPvComLog = false;
				lock (PvComLog)
				{
					PvComLog.Clear();
					PvComLog.Add(Translation.TLowLevelMsg(msg.SetParameter_Start));
				}
				
				_setParamState = ProcessStates.INVOKED;

				if (!VerifyParamValues(devKey, ref ht))	// WebBox does not allow to write values out of range
				{
					// Each rejected value adds one translated error line. Hashtable enumeration
					// order is not defined, so the lines may appear in any order.
					foreach (System.Collections.DictionaryEntry entry in ErrorList)
					{
						lock (PvComLog)
							PvComLog.Add(entry.Value.ToString());
					}
				}

				// drop all Hashtable Entries that are unchanged from cache
				Hashtable changedParams = new Hashtable();
				foreach (ParamItem itm in _paramValuesCache)
				{
					// The cached display string is compared with the submitted string: cached
					// "5000" against submitted "5000" is skipped, "4500" is sent. Entries already
					// removed by VerifyParamValues are no longer in ht and are skipped as well.
					if ((ht.Contains(itm.Name)) && (itm.Value != (String)ht[itm.Name]))
					{
						changedParams.Add(itm.Name, ht[itm.Name]);
					}
				}

				nDataBase.Interface.DBIF_PlantData pw = new nDataBase.Interface.DBIF_PlantData(cWebExchange.AccessLevel);

				// The array is sized to the changed entries. When nothing changed, an empty array
				// is still passed to SetParameter.
				nDataBase.Interface.DBIF_PlantData.ChParamItem[] changeParamsArray = new nDataBase.Interface.DBIF_PlantData.ChParamItem[changedParams.Count];

				int i=0;
				foreach (System.Collections.DictionaryEntry entry in changedParams)
				{
					changeParamsArray[i] = new nDataBase.Interface.DBIF_PlantData.ChParamItem();
					changeParamsArray[i].Meta = (string)entry.Key;
					// Strings are passed as they are; any other value is unboxed as decimal and
					// converted to text.
					if(entry.Value.GetType() == typeof(string))	
					{
						changeParamsArray[i].Value = entry.Value;
					}
					else
					{
						changeParamsArray[i].Value = ((decimal)entry.Value).ToString();
					}
					i++;
				}

				if (!allSameType)
				{
					pw.SetParameter( devKey, changeParamsArray);
				}
				else
				{
					// The reference device's type selects the targets; devKey itself matches and
					// is written by this loop as well.
					cDataBase.cDeviceInfo devInfo = new cDataBase.cDeviceInfo(devKey);

					string[] devList = nDataBase.Interface.WebServer.DBIF_WebServer.DeviceKeys();

					foreach (string key in devList)
					{
						cDataBase.cDeviceInfo df = new nDataBase.cDataBase.cDeviceInfo(key);
						if (devInfo.Type != df.Type)
							continue;

						pw.SetParameter(key, changeParamsArray);
					}
				}
			
				// The log is reopened and the state moved to STARTED before
				// SetParameterStartOperation. Any PvComMessage call made after this point is
				// therefore recorded, and ActiveParamSetting starts deferring to the master.
				_showPvComLog = true;
				_setParamState = ProcessStates.STARTED;

				pw.SetParameterStartOperation();

				return true;
			}
		}

		/// <summary>
		/// Checks each submitted numeric value against the device's min/max range. A failing entry
		/// is removed from ht and one message per failure is recorded in _htErrorList; the method
		/// returns false if any entry was removed. Values that are empty or dashes, option-based,
		/// non-numeric, lacking either range limit, or whose limits do not parse are not checked
		/// and stay in ht.
		/// </summary>
		private static bool VerifyParamValues( string devKey, ref Hashtable ht )
		{
			bool _validParams = true;

			// Called from SetParamValues while the class lock is already held. lock uses
			// re-entrant Monitor locks, so the same thread enters again without blocking.
			lock (typeof(cWebExchange))
			{
				_htErrorList.Clear();

				// parameter values will be verified and checked against the individual ranges
				string[] _pnamelist = new string[ht.Count];
				// The names are copied into an array for GetParameter. The loop then walks the
				// returned items rather than ht, which is why removing entries from ht inside it
				// is allowed.
				ht.Keys.CopyTo(_pnamelist, 0);
				nDataBase.Interface.DBIF_PlantData rd = new nDataBase.Interface.DBIF_PlantData(cWebExchange.AccessLevel);
				nDataBase.Interface.DBIF_PlantData.ChParamItem[] _minmax = rd.GetParameter(devKey, _pnamelist);

				foreach (nDataBase.Interface.DBIF_PlantData.ChParamItem mm in _minmax)
				{
					if (ht.Contains(mm.Meta) && (ht[mm.Meta].ToString() != string.Empty) && (ht[mm.Meta].ToString() != "---"))
					{
						if ((string.Empty != mm.MinRange) && (string.Empty != mm.MaxRange) && (mm.Options == null) && (nDataBase.Interface.WebServer.NormedItem.DatType.NUMERIC == mm.ValueType))
						{
							try
							{
								decimal _currLo = decimal.Parse(mm.MinRange);
								decimal _currHi = decimal.Parse(mm.MaxRange);
								try
								{
									decimal _pvalue = Format.DecValueFromHumanReadable(ht[mm.Meta].ToString());
									// && binds tighter than ||, so a value below MinRange is
									// always rejected, while a value above MaxRange is rejected
									// only when MinRange <= MaxRange. With limits 0..100, both 150
									// and -5 fail; with limits given as 100..0, 150 passes and 50
									// fails.
									if (_pvalue < _currLo || _pvalue > _currHi && _currLo <= _currHi)
									{
										_htErrorList.Add(mm.Meta, string.Format(Translation.TLowLevelMsg(msg.Parameter_valid_ranges), mm.Meta, Format.DecValueToHumanReadable(_currLo), Format.DecValueToHumanReadable(_currHi)));
										ht.Remove(mm.Meta);
										_validParams = false;
									}
								}
								catch
								{
									// The message is formatted from ht before the entry is
									// removed, because the lookup would return null afterwards.
									_htErrorList.Add(mm.Meta, string.Format(Translation.TLowLevelMsg(msg.Parameter_not_valid), mm.Meta, ht[mm.Meta]));
									ht.Remove(mm.Meta);
									_validParams = false;
								}
							}
							catch
							{
							}
						}
					}
				}
			
				return _validParams;
			}
		}
		#endregion ++ Write Values ++

		#endregion ++ Param Values ++
		#endregion ++ Overview ++

		#region ++ Param-Set Exchange ++

		/// <summary>
		/// Checks whether devKey still names a known device and returns false if it does. Otherwise
		/// it looks for a device with the same profile name and serial number as the old key,
		/// writes that key back through ref and returns true; the first match wins. If nothing
		/// matches, devKey becomes "unknown" and the result is still true.
		/// </summary>
		public static bool HasDevKeyChanged(ref string devKey)
		{
			lock(typeof(cWebExchange))
			{
				string[] devKeys = nDataBase.Interface.WebServer.DBIF_WebServer.DeviceKeys();

				foreach (string key in devKeys)
				{
					if (key == devKey)
						return false;
				}
            
				// key changed!
				cDataBase.cDeviceInfo priorDF = new cDataBase.cDeviceInfo(devKey);
				foreach (string key in devKeys)
				{
					cDataBase.cDeviceInfo afterDF = new cDataBase.cDeviceInfo(key);
					// Profile name plus serial number identify the same device under its new key.
					if ((afterDF.Profile.Name == priorDF.Profile.Name) && (afterDF.SerialNo == priorDF.SerialNo))
					{
						// device-key found
						devKey = key;
						return true;
					}
				}

				devKey = "unknown";	// worst case: it isn't possible to find a corresponding devKey, device doesn't appear anymore (defect, etc.)
				return true;
			}
		}

		#region ++ message-box ++

		/// <summary>
		/// Appends a translated line to the progress log, or replaces the last line when newLine is
		/// false, and keeps at most MaxPvComLog (30) lines. Messages are ignored while
		/// _showPvComLog is false. This method takes the same lock as the log readers.
		/// </summary>
		public static void PvComMessage(bool newLine, string format, params object[] args)
		{
			if (!_showPvComLog)
				return;

			// format is looked up through TLowLevelMsg first and the result is filled with args.
			// String.Format throws if the translated pattern refers to more arguments than were
			// supplied.
			string message = String.Format(Translation.TLowLevelMsg(format), args);

			lock (PvComLog)
			{
			if (newLine || (PvComLog.Count == 0))
			{
				PvComLog.Add(message);
			}
			else
			{
				// Replacing the last line lets one line update in place, e.g. "25 %" and then "50
				// %" occupy the same slot. With an empty log the message is appended instead,
				// since there is no last line to remove.
				PvComLog.RemoveAt(PvComLog.Count-1);
				PvComLog.Add(message);
			}

			// Dropping one line per call is enough because each call adds at most one. The cap
			// does not cover lines that other methods add directly.
			if (PvComLog.Count > MaxPvComLog)
				PvComLog.RemoveAt(0);
			}
		}

		/// <summary>
		/// Empties the log without touching _showPvComLog.
		/// </summary>
		public static void ClearLog()
		{
			lock (PvComLog)
			{
				PvComLog.Clear();
			}
		}
		#endregion -- message-box --

		public static string[] GetDetectionInfo(int maxLines)
		{
			lock(PvComLog)
			{
				int linesCount = PvComLog.Count;

				string[] retVal;
				if (linesCount > maxLines)
				{
					retVal = new string[maxLines];
					PvComLog.CopyTo(linesCount - maxLines, retVal, 0, maxLines);
				}
				else
				{
					retVal = new string[linesCount];
					PvComLog.CopyTo(0, retVal, 0, linesCount);
				}

				return retVal;
			}
		}

		/// <summary>
		/// Gives the same result as GetDetectionInfo by clamping the count first. The returned copy
		/// stays usable after the lock is released.
		/// </summary>
		public static string[] GetParamSetInfo(int maxLines)
		{
			lock (PvComLog)
			{
				int linesCount = PvComLog.Count;
				if (linesCount > maxLines)
					linesCount = maxLines;

				string[] retVal = new string[linesCount];
				PvComLog.CopyTo(PvComLog.Count - linesCount, retVal, 0, linesCount);
				return retVal;
			}
		}

		/// <summary>
		/// Read and written without the class lock, unlike the other uses of _detectPlantState.
		/// </summary>
		public static ProcessStates DetectPlantState
		{
			get { return _detectPlantState; }
			set { _detectPlantState = value; }
		}

		/// <summary>
		/// IDLE and INVOKED both return true without asking the master. Only from STARTED on,
		/// including FINISHED, does the result come from the master's ActiveDetection.
		/// </summary>
		public static bool ActiveDetection
		{
			get
			{
				lock (typeof(cWebExchange))
				{
					if (DetectPlantState < ProcessStates.STARTED)
						return true;

					return nWebBox.MainClass.ComManager.MngMaster.ActiveDetection;
				}
			}
		}

		/// <summary>
		/// Parameter writing follows the same rule: until SetParamValues reaches STARTED the
		/// property returns true, and afterwards the master's ActiveParamSetting decides.
		/// </summary>
		public static bool ActiveParamSetting
		{
			get
			{
				lock (typeof(cWebExchange))
				{
					if (_setParamState < ProcessStates.STARTED)
						return true;

					return nWebBox.MainClass.ComManager.MngMaster.ActiveParamSetting;
				}
			}
		}

		/// <summary>
		/// A device as a node of the frontend tree: display strings filled by GetDeviceList, plus
		/// layout numbers (Row, Column, child and parent counts) that cTreeStructure computes. The
		/// sort and group criteria are static, so setting them changes CompareTo, Column,
		/// ChildCount and the other grouping-dependent properties of every instance at once.
		/// </summary>
		public class cTreeDevice : IComparable
		{
			/// <summary>
			/// Parent key of top-level devices. GetDeviceList uses the same literal, and
			/// ValidateString leaves it unprefixed so it stays the JavaScript root name.
			/// </summary>
			public const string ROOT_KEY = "deviceTree";
			/// <summary>
			/// Sentinels stored in the count fields. ORPHAN marks a device with no chain to the
			/// root; COUNT_UNKNOWN means not yet computed and lets the counting methods tell cached
			/// results from missing ones.
			/// </summary>
			public const int ORPHAN = -1;
			public const int COUNT_UNKNOWN = -2;
			/// <summary>
			/// Direct children; set by cTreeStructure and read through ChildCount.
			/// </summary>
			private int _childCount = COUNT_UNKNOWN;
			/// <summary>
			/// Set only for virtual class nodes; Column, HasChildren and IsLogicalTopLevelDevice
			/// read it only under CLASS grouping.
			/// </summary>
			private bool _isLogicalTopLevelDevice;

			#region ++ Sorting Specific Members ++

			public enum SortCriteria
			{
				NONE = 0,
				KEY,
				PARENT_KEY,
				NAME,
				CLASS,
				TYPE,
				SERNO,

			}

			public enum GroupCriteria
			{
				NONE = 0,
				PARENT,
				NAME,
				CLASS,
				TYPE,
			}

			/// <summary>
			/// Comparers for the sort criteria. string.Compare is culture-sensitive and orders null
			/// before any string.
			/// </summary>
			private static int CompareKey(cTreeDevice a, cTreeDevice b)
			{
				return string.Compare(a.Key, b.Key);
			}

			private static int CompareParentKey(cTreeDevice a, cTreeDevice b)
			{
				return string.Compare(a.ParentKey, b.ParentKey);
			}

			private static int CompareName(cTreeDevice a, cTreeDevice b)
			{
				return string.Compare(a.Name, b.Name);
			}

			private static int CompareClass(cTreeDevice a, cTreeDevice b)
			{
				return string.Compare(a.Profile.Class, b.Profile.Class);
			}

			private static int CompareSerNo(cTreeDevice a, cTreeDevice b)
			{
				return string.Compare(a.SerialNo, b.SerialNo);
			}

			private static int CompareType(cTreeDevice a, cTreeDevice b)
			{
				return string.Compare(a.Type, b.Type);
			}

			private delegate int CompareMethodDelegate(cTreeDevice a, cTreeDevice b);

			/// <summary>
			/// KEY is the default. CompareTo always goes through _compareMethod, which the
			/// SortCriterion setter keeps in step with this field.
			/// </summary>
			private static SortCriteria _sortCriterion = SortCriteria.KEY;
			private static CompareMethodDelegate _compareMethod = new CompareMethodDelegate(CompareKey);

			/// <summary>
			/// PARENT is the default grouping.
			/// </summary>
			private static GroupCriteria _groupCriterion = GroupCriteria.PARENT;

			public static GroupCriteria GroupCriterion
			{
				get { return _groupCriterion; }
				set { _groupCriterion = value; }
			}

			public static SortCriteria SortCriterion
			{
				get { return _sortCriterion; }
				set
				{
					// The criterion is stored first and then selects the comparer. NONE matches no
					// case, so the previous comparer stays in use while SortCriterion reports
					// NONE.
					switch (_sortCriterion = value)
					{
						case SortCriteria.KEY:
							_compareMethod = new CompareMethodDelegate(CompareKey);
							break;
						case SortCriteria.PARENT_KEY:
							_compareMethod = new CompareMethodDelegate(CompareParentKey);
							break;
						case SortCriteria.NAME:
							_compareMethod = new CompareMethodDelegate(CompareName);
							break;
						case SortCriteria.CLASS:
							_compareMethod = new CompareMethodDelegate(CompareClass);
							break;
						case SortCriteria.SERNO:
							_compareMethod = new CompareMethodDelegate(CompareSerNo);
							break;
						case SortCriteria.TYPE:
							_compareMethod = new CompareMethodDelegate(CompareType);
							break;
					}
				}
			}

			#endregion ++ Sorting Specific Members ++

			#region ++ Constructor/Destructor ++
			/// <summary>
			/// Count fields start at COUNT_UNKNOWN so that cTreeStructure computes them; the
			/// logical-top-level flag starts false.
			/// </summary>
			public cTreeDevice()
			{
				TotalParentCount = COUNT_UNKNOWN;
				TotalChildCount  = COUNT_UNKNOWN;
                LogicalChildCount = COUNT_UNKNOWN;
			}

			/// <summary>
			/// Builds a complete, online node from explicit values. A null profile is looked up
			/// with the key as the argument. The display fields receive fixed strings.
			/// </summary>
			public cTreeDevice(string key, string parentKey, string name, nWebBox.DeviceProfiles.DeviceProfile profile, string type, string serialNo) // test constructor
			{
				TotalParentCount = COUNT_UNKNOWN;
				TotalChildCount = COUNT_UNKNOWN;
                LogicalChildCount = COUNT_UNKNOWN;

				this.Key = key;
				this.ParentKey = parentKey;
				this.Name = name;
				if (profile == null)
					this.Profile = nWebBox.DeviceProfiles.ProfileManager.GetProfile(key);
				else
					this.Profile = profile;
				this.Type = type;
				this.SerialNo = serialNo;

				this.IsOnline = true;

				this.OperationState = "MPP";
				this.LastAccess = "Heute";
				this.Power = "1000 W";
				this.YieldToday = "2.85 kWh";
				this.YieldTotal = "32.78 kWh";
			}
			#endregion ++ Constructor ++

			#region ++ JavaScript Specific Members ++

			/// <summary>
			/// JavaScript validating
			/// </summary>
			/// <param name="strIn"></param>
			/// <returns></returns>
			private string ValidateString(string strIn) // JavaScript: replace alphanumerical
			{
				// Turns a key into a JavaScript identifier: each of ':', ' ', '+', '-', '(' and
				// ')' becomes '_', and a 'v' is prepended unless the result is ROOT_KEY. Example:
				// "WR2100:0000004" becomes "vWR2100_0000004".
				for (int i=0; i < ": +-()".Length; i++)
				{
					strIn = strIn.Replace(": +-()"[i], '_');
				}

				if (strIn != ROOT_KEY)
					strIn = String.Format("v{0}", strIn);		// JavaScript variables cannot start with an integer so prepend with character

				return strIn;
			}

			/// <summary>
			/// JavaScript Replace-DeviceKey Variable
			/// </summary>
			public string JsVarName
			{
				get { return ValidateString(Key); }
			}

			/// <summary>
			/// Under CLASS grouping the parent is the device's class, otherwise its ParentKey, both
			/// converted like keys. A virtual class node has its class as key, so its parent name
			/// equals its own name and becomes ROOT_KEY, while real members point at the class
			/// node. Under parent grouping, a ParentKey of ROOT_KEY passes through unchanged.
			/// </summary>
			public string JsParentVarName
			{
				get
				{
					string keyString = String.Empty;
					switch(GroupCriterion)
					{
						case GroupCriteria.CLASS:
							keyString = ValidateString(Profile.Class);
							break;
						default:
							keyString = ValidateString(ParentKey);
							break;
					}

					if (keyString == JsVarName)	// if parentkey is the same as this key, return "rootNode"
						return ROOT_KEY;
					return keyString;
				}
			}

			/// <summary>
			/// JavaScript Class-Member-Var. Image-Name (JPG-File without extension)
			/// </summary>
			public string Image
			{
				// Offline devices get the communication-error image. Online devices get the error
				// image when the lower-cased state contains "fehler" or "error" (e.g. "Error 35"),
				// and the OK image otherwise.
				get
				{
					string img;
					if (this.IsOnline)
					{
						string opState = this.OperationState.ToLower();

						if ((opState.IndexOf("fehler") >= 0) || (opState.IndexOf("error") >= 0))
						{
							img = Profile.Image.Error;
						}
						else
						{
							img = Profile.Image.Ok;
						}
					}
					else
					{
						img = Profile.Image.ComError;
					}
					return img;
				}
			}
			#endregion ++ JavaScript Specific Members ++

			#region ++ Class Properties ++
			private string _key;
			/// <summary>
			/// JavaScript Tree-Creation Replace-DeviceKey Variable
			/// </summary>
			public string Key
			{
				get { return _key; }
				set { _key = value; }
			}

			private string _parentKey;
			/// <summary>
			/// JavaScript Tree-Creation Replace-DeviceKey Variable
			/// </summary>
			public string ParentKey
			{
				get { return _parentKey; }
				set { _parentKey = value; }
			}

			private string _name;
			/// <summary>
			/// JavaScript Tree-Creation Replace-DeviceKey Variable
			/// </summary>
			public string Name
			{
				get { return _name; }
				set { _name = value; }
			}

			private nWebBox.DeviceProfiles.DeviceProfile _profile;
			public nWebBox.DeviceProfiles.DeviceProfile Profile
			{
				get { return _profile; }
				set { _profile = value; ; }
			}

			private string _type;
			public string Type
			{
				get { return _type; }
				set { _type = value; }
			}

			private string _serialNo;
			public string SerialNo
			{
				// The getter is private, so code outside cTreeDevice can set the serial number but
				// not read it; CompareSerNo reads it from inside.
				private get { return this._serialNo; }
				set { this._serialNo = value; }
			}

			private bool _isOnline;
			public bool IsOnline
			{
				get { return _isOnline; }
				set { _isOnline = value; }
			}

			private string _operationState;
			public string OperationState
			{
				get { return _operationState; }
				set { _operationState = value; }
			}

			private string _lastAccess;
			public string LastAccess
			{
				// LastAccess, Power, YieldToday and YieldTotal have private getters too, so they
				// are write-only from outside.
				private get { return _lastAccess; }
				set { _lastAccess = value; }
			}

			private string _power;
			public string Power
			{
				private get { return _power; }
				set { _power = value; }
			}

			private string _yieldToday;
			public string YieldToday
			{
				private get { return _yieldToday; }
				set { _yieldToday = value; }
			}

			private string _yieldTotal;
			public string YieldTotal
			{
				private get { return _yieldTotal; }
				set { _yieldTotal = value; }
			}

			/// <summary>
			/// Position in the flat array returned by GetDeviceTree: 0-based under parent grouping,
			/// 1-based under class grouping. Virtual class nodes hold COUNT_UNKNOWN until they are
			/// placed.
			/// </summary>
			private int _row;
			public int Row
			{
				get { return _row; }
				set { _row = value; }
			}

			/// <summary>
			/// Indent level. Under CLASS grouping it is 1 for class nodes and 2 for members;
			/// otherwise it is the depth TotalParentCount, which is 1 for top-level devices and
			/// ORPHAN (-1) for orphans.
			/// </summary>
			public int Column
			{
				get
				{
					switch (GroupCriterion)
					{
						case GroupCriteria.CLASS:
							return _isLogicalTopLevelDevice ? 1 : 2;
						default:
							return TotalParentCount;
					}
				}
			}

			/// <summary>
			/// Under CLASS grouping this is the member count GetDeviceTree stores; every other
			/// grouping returns the direct child count. The setter always writes the direct count.
			/// </summary>
			public int ChildCount
			{
				get 
				{
					switch (GroupCriterion)
					{
						case GroupCriteria.PARENT:	// fallthrough
						case GroupCriteria.NAME:
							return _childCount;
						case GroupCriteria.CLASS:
							return LogicalChildCount;
						default:
							return _childCount;
					}
				}
				set
				{
					_childCount = value;
				}
			}

			private int _logicalChildCount;
			public int LogicalChildCount
			{
				get { return _logicalChildCount; }
				set { _logicalChildCount = value; }
			}


			/// <summary>
			/// All descendants. SetRowIndex uses this to skip past a subtree when numbering
			/// siblings.
			/// </summary>
			private int _totalChildCount;
			public int TotalChildCount
			{
				get { return _totalChildCount; }
				set { _totalChildCount = value; }
			}

			/// <summary>
			/// Depth in the tree, counting the node itself: 1 directly under the root, 2 below
			/// that, ORPHAN if no chain to the root exists.
			/// </summary>
			private int _totalParentCount;
			public int TotalParentCount
			{
				get { return _totalParentCount; }
				set { _totalParentCount = value; }
			}

			/// <summary>
			/// Under CLASS grouping only class nodes have children; otherwise any device with at
			/// least one descendant does.
			/// </summary>
			public bool HasChildren
			{
				get 
				{
					switch (GroupCriterion)
					{
						case GroupCriteria.CLASS:
							return _isLogicalTopLevelDevice;
						default:
							return TotalChildCount > 0;
					}
				}
			}

			/// <summary>
			/// Under CLASS grouping only flagged class nodes qualify; otherwise devices at depth 1
			/// do. The setter only affects the CLASS case.
			/// </summary>
			public bool IsLogicalTopLevelDevice
			{
				get
				{
					switch (GroupCriterion)
					{
						case GroupCriteria.CLASS:
							return _isLogicalTopLevelDevice;
						default:
							return TotalParentCount == 1;
					}
				}
				set
				{
					_isLogicalTopLevelDevice = value;
				}
			}

			public bool IsOrphan
			{
				get { return TotalParentCount == ORPHAN; }
			}

			#endregion ++ Class Properties ++

			#region ++ IComparable Implementation ++

			/// <summary>
			/// Array.Sort calls this through IComparable using the static comparer chosen by
			/// SortCriterion. obj must be a cTreeDevice or the cast throws.
			/// </summary>
			public int CompareTo(object obj)
			{
				return _compareMethod(this, (cTreeDevice)obj);
			}
			#endregion ++ IComparable Implementation ++

			#region ToString()
			/// <summary>
			/// One tab-separated line per node, matching the header cTreeStructure.ToString writes.
			/// It shows the raw _childCount rather than the grouping-dependent ChildCount.
			/// </summary>
			public override string ToString()
			{
				return string.Format("{0}\t\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\r\n", this.Key, this.Column, this.Row, this.TotalChildCount, this._childCount, this.TotalParentCount, this.ParentKey);
			}
			#endregion ToString()
		}

		/// <summary>
		/// Takes the keyed device table, sets the static grouping and sort criteria, and
		/// precomputes each device's child count, descendant count and depth. GetDeviceTree then
		/// flattens the devices into display order. Under CLASS grouping that is virtual class
		/// nodes, each followed by its members; otherwise it is depth-first from ROOT_KEY with
		/// orphans at the end.
		/// </summary>
		public class cTreeStructure
		{
			/// <summary>
			/// Type string given to virtual class nodes.
			/// </summary>
			private const string Virtual = "virtual";
			/// <summary>
			/// One virtual node per profile class, keyed by class name; filled only under CLASS
			/// grouping.
			/// </summary>
			private readonly Hashtable _virtualClassDevices;

			/// <summary>
			/// Devices without a valid chain to the root. AddOrphan keeps each one at most once, so
			/// the count can size the orphan block in GetDeviceTree.
			/// </summary>
			private readonly ArrayList _orphans = new ArrayList();
			private Hashtable _treeDevices;
			
			/// <summary>
			/// The table is used by reference, so the counts and rows written here land on the
			/// caller's cTreeDevice objects. Setting the static criteria here affects every
			/// cTreeDevice, including nodes of other structures.
			/// </summary>
			public cTreeStructure(ref Hashtable devices, cTreeDevice.GroupCriteria groupCriterion, cTreeDevice.SortCriteria sortCriterion)
			{
				_virtualClassDevices = new Hashtable(5);

				cTreeDevice.GroupCriterion = groupCriterion;
				cTreeDevice.SortCriterion = sortCriterion;
				TreeDevices = devices;

				foreach (DictionaryEntry de in TreeDevices)
				{
					// note available virtual classes
					if (cTreeDevice.GroupCriterion == cTreeDevice.GroupCriteria.CLASS)
					{
						AddVirtualClassDevice(((cTreeDevice)de.Value).Profile);
					}

					// get count of child nodes
					cTreeDevice d = (cTreeDevice)de.Value;
					// Devices are visited in Hashtable order. A device whose counts were stored
					// earlier is reused by the recursive counting; others are recomputed on
					// demand.
					d.ChildCount = GetChildCount(d);
					d.TotalChildCount = GetTotalChildCount(d);
					d.TotalParentCount = GetTotalParentCount(d);
				}
			}

			#region ++ Private Members ++
			private Hashtable TreeDevices
			{
				get { return this._treeDevices; }
				set { this._treeDevices = value; }
			}
			#endregion ++ Private Members ++

			#region ++ BuildTree ++

			public cTreeDevice[] GetDeviceTree()
			{
				cTreeDevice[] treeAssembly;

				switch (cTreeDevice.GroupCriterion)
				{
					case cTreeDevice.GroupCriteria.CLASS:
					{
						// The class-grouped array holds every real device plus one virtual node
						// per class, with rows starting at 1. For classes A with two members and B
						// with one: A=1, its members 2 and 3, B=4, its member 5.
						int cl = 0;
						cTreeDevice[] cArr = new cTreeDevice[_virtualClassDevices.Count];
						treeAssembly = new cTreeDevice[TreeDevices.Count + _virtualClassDevices.Count];
						foreach (DictionaryEntry se in _virtualClassDevices)
						{
							cArr[cl++] = (cTreeDevice)se.Value;
						}
						Array.Sort(cArr);
						cl = 0;
						// fill treeAssembly with all virtual classes and their members
						foreach(cTreeDevice sd in cArr)
						{
							cTreeDevice[] members = GetMembers(cTreeDevice.GroupCriteria.CLASS, sd.Profile.Class);
							Array.Sort(members);
							sd.Row = cl+1;
							// Virtual nodes report themselves as top-level with their member
							// count, which ChildCount and HasChildren read under CLASS grouping.
							sd.IsLogicalTopLevelDevice = true;
							sd.LogicalChildCount = members.Length;
							treeAssembly[cl++] = sd;
							foreach(cTreeDevice md in members)
							{
								md.Row = cl+1;
								treeAssembly[cl++] = md;
							}
						}
						break;
					}
					default:
						// Numbers every device reachable from ROOT_KEY depth-first from row 0,
						// then places each device at its row. Orphans fill the last _orphans.Count
						// slots in Hashtable order.
						SetRowIndex(cTreeDevice.ROOT_KEY, 0);
						treeAssembly = new cTreeDevice[TreeDevices.Count];
						if (TreeDevices.Count <= 0)
							break;
						// orphCnt starts at the first slot after the non-orphans; with 10 devices
						// and 2 orphans, the orphans go to indices 8 and 9.
						int orphCnt = TreeDevices.Count - _orphans.Count;
						foreach (DictionaryEntry de in TreeDevices)
						{
							cTreeDevice d = de.Value as cTreeDevice;
							if (d.IsOrphan)
							{
								treeAssembly[orphCnt++] = d;
							}
							else
							{
								treeAssembly[d.Row] = d;
							}
						}
						break;
				}

				return treeAssembly;
			}

			/// <summary>
			/// Assigns rows to the sorted children of startDevice so that each subtree occupies a
			/// contiguous block. A sibling's row is the previous sibling's row plus that sibling's
			/// descendants plus one. Example: root children A (two children) and B, starting at 0,
			/// give A=0 and B=3, and A's children are numbered from 1 as 1 and 2. Recursion then
			/// numbers each child's subtree from the row after it.
			/// </summary>
			private void SetRowIndex(string startDevice, int startIndex)
			{
				// count via child for every node in Hashtable

				cTreeDevice[] ca = GetChildren(startDevice);
				// Sorting uses the current SortCriterion, so siblings appear in that order.
				Array.Sort(ca);

				if (ca.Length > 0)
				{
					ca[0].Row = startIndex;
				}

				for (int i = 1; i < ca.Length; i++)
				{
					ca[i].Row = ca[i-1].Row + ca[i-1].TotalChildCount + 1;
				}

				for (int i = 0; i < ca.Length; i++)
				{
					SetRowIndex(ca[i].Key, ca[i].Row + 1);
				}

			}
			#endregion ++ BuildTree ++

			#region ++ GetChildren ++
			/// <summary>
			/// Each call scans the whole table and returns the devices whose ParentKey equals
			/// parent.
			/// </summary>
			public cTreeDevice[] GetChildren(string parent)
			{
				ArrayList al = new ArrayList(10);

				foreach (DictionaryEntry child in TreeDevices)
				{
					if (((cTreeDevice)child.Value).ParentKey == parent)
					{
						al.Add(child.Value);
					}
				}

				return (cTreeDevice[])al.ToArray(typeof(cTreeDevice));
			}
			#endregion ++ GetChildren ++

			/// <summary>
			/// Returns devices whose ParentKey or profile class equals group, depending on the
			/// criterion; any other criterion gives an empty array.
			/// </summary>
			public cTreeDevice[] GetMembers(cTreeDevice.GroupCriteria groupCriterion, string group)
			{
				ArrayList al = new ArrayList(10);

				foreach (DictionaryEntry child in TreeDevices)
				{
					switch (groupCriterion)
					{
						case cTreeDevice.GroupCriteria.PARENT:
							if (((cTreeDevice)child.Value).ParentKey == group)
							{
								al.Add(child.Value);
							}
							break;
						case cTreeDevice.GroupCriteria.CLASS:
							if (((cTreeDevice)child.Value).Profile.Class == group)
								al.Add(child.Value);
							break;
					}
				}
				return (cTreeDevice[])al.ToArray(typeof(cTreeDevice));
			}

			/// <summary>
			/// Returns null for an unknown key, as the Hashtable indexer does.
			/// </summary>
			public cTreeDevice GetSingleDevice(string devKey)
			{
				return (cTreeDevice)TreeDevices[devKey];
			}

			/// <summary>
			/// Counts all descendants recursively, reusing a previously stored count. A device that
			/// names itself as parent would list itself as its own child and recurse forever, so
			/// that case is handled first: under PARENT grouping it becomes an orphan with count
			/// ORPHAN, and under other groupings the count is 0.
			/// </summary>
			private int GetTotalChildCount(cTreeDevice parent)
			{
				int allChildCount = 0;
			
				if (parent.ParentKey == parent.Key)	// avoid endless recursion if parentKey is itself
				{
					switch (cTreeDevice.GroupCriterion) // only mark orphans as such when grouped by parent
					{
						case cTreeDevice.GroupCriteria.PARENT:
							AddOrphan(parent);
							allChildCount = cTreeDevice.ORPHAN;
							break;
					}
				}
				else
				{
					if (parent.TotalChildCount != cTreeDevice.COUNT_UNKNOWN)
					{
						allChildCount = parent.TotalChildCount;
					}
					else
					{
						cTreeDevice[] parentKids = GetChildren(parent.Key);
						Array.Sort(parentKids);

						allChildCount += parentKids.Length;

						foreach (cTreeDevice childKid in parentKids)
						{
							allChildCount += GetTotalChildCount(childKid);
						}
					}
				}
				return allChildCount;
			}

			/// <summary>
			/// Computes depth by walking ParentKey links: 1 under ROOT_KEY, otherwise one more than
			/// the parent's depth. In the sample list, SENS600:0000019 → SENS600:0000016 →
			/// SENS300:0000013 → SMU:0000007 → SCC100:0000003 → root gives 5.
			/// </summary>
			private int GetTotalParentCount(cTreeDevice child)
			{
				int allParentCount = 1;

				if (child.ParentKey == child.Key)	// avoid endless recursion if parentKey is itself
				{
					switch (cTreeDevice.GroupCriterion) // only mark orphans as such when grouped by parent
					{
						case cTreeDevice.GroupCriteria.PARENT:
							AddOrphan(child);
							allParentCount = cTreeDevice.ORPHAN;
							break;
					}
				}
				else
				{
					if (child.TotalParentCount != cTreeDevice.COUNT_UNKNOWN)
					{
						allParentCount = child.TotalParentCount;
					}
					else
					{
						if (TreeDevices.ContainsKey(child.ParentKey))
						{
							int pGen = GetTotalParentCount(TreeDevices[child.ParentKey] as cTreeDevice);

							// A parent depth of ORPHAN (-1) is not added, so the child of an
							// orphan keeps depth 1.
							if (pGen > 0)
								allParentCount += pGen;
						}
						else if (child.ParentKey == cTreeDevice.ROOT_KEY)
						{
							allParentCount = 1; // first allowed node in tree
						}
						else
						{
							// An unknown parent key other than ROOT_KEY marks the device as an
							// orphan under every grouping criterion, unlike the self-parent case.
							AddOrphan(child);
							allParentCount = cTreeDevice.ORPHAN;
						}
					}
				}

				return allParentCount;
			}

			/// <summary>
			/// Both counting methods may report the same self-parented device. Contains uses
			/// reference equality here because cTreeDevice does not override Equals, and this keeps
			/// the orphan count exact.
			/// </summary>
			private void AddOrphan(cTreeDevice orphan)
			{ // hide orphans on the top level of tree
				if (!_orphans.Contains(orphan))
				{
					_orphans.Add(orphan);
				}
			}

			#region ++ GetChildCount(cTreeDevice parent) ++
			/// <summary>
			/// Counts direct children only, unlike GetTotalChildCount.
			/// </summary>
			private int GetChildCount(cTreeDevice parent)
			{
				int children = GetChildren(parent.Key).Length;
				return children;
			}
			#endregion ++ GetChildCount(cTreeDevice parent) ++

			/// <summary>
			/// Creates a virtual node for the profile's class, with the class name as key and
			/// ROOT_KEY as parent. A repeated class overwrites the earlier node, so each class
			/// appears once, carrying the profile of the last device seen.
			/// </summary>
			private void AddVirtualClassDevice(nWebBox.DeviceProfiles.DeviceProfile profile)
			{
				string key = profile.Class;
				cTreeDevice virtClassDevice = new cTreeDevice(key, cTreeDevice.ROOT_KEY, "Virtual Device", profile, Virtual, "vsn");
				// Row stays COUNT_UNKNOWN until GetDeviceTree places the node.
				virtClassDevice.Row = cTreeDevice.COUNT_UNKNOWN;
				_virtualClassDevices[key] = virtClassDevice;
			}

			/// <summary>
			/// Builds a fixed table of 22 devices, up to five levels deep under ROOT_KEY, plus 200
			/// WR2100 devices under SBC:0000003, 222 entries in total. Profiles are resolved from
			/// the keys because null is passed. The generated keys differ from the fixed ones, so
			/// Hashtable.Add, which throws on duplicates, succeeds.
			/// </summary>
			public static Hashtable GenSampleDevList()
			{
				Hashtable deviceList = new Hashtable(15);

				deviceList.Add
				("SCC200:0000001",
					new cTreeDevice
						("SCC200:0000001",
						 cTreeDevice.ROOT_KEY,
						 "Lay1Dev1",
						 null,
						 "SCC200",
						 "0000001")
				);

				deviceList.Add
				("SBC:0000002",
					new cTreeDevice
						("SBC:0000002",
						 cTreeDevice.ROOT_KEY,
						 "Lay1Dev2",
						 null,
						 "SBC",
						 "0000002")
				);

				deviceList.Add
				("SCC100:0000003",
					new cTreeDevice
						("SCC100:0000003",
						 cTreeDevice.ROOT_KEY,
						 "Lay1Dev3",
						 null,
						 "SCC100",
						 "0000003")
				);


				deviceList.Add
				("WR2100:0000004",
					new cTreeDevice
						("WR2100:0000004",
						 "SBC:0000002",
						 "Lay2Dev1",
						 null,
						 "WR2100",
						 "0000004")
				);

				deviceList.Add
				("WR2100:0000005",
					new cTreeDevice
						("WR2100:0000005",
						 "SBC:0000002",
						 "Lay2Dev2",
						 null,
						 "WR2100",
						 "0000005")
				);

				deviceList.Add
				("WR2100:0000006",
					new cTreeDevice
						("WR2100:0000006",
						 "SBC:0000002",
						 "Lay2Dev3",
						 null,
						 "WR2100",
						 "0000006")
				);


				deviceList.Add
				("SMU:0000007",
					new cTreeDevice
						("SMU:0000007",
						 "SCC100:0000003",
						 "Lay2Dev4",
						 null,
						 "SMU",
						 "0000007")
				);

				deviceList.Add
				("SMU:0000008",
					new cTreeDevice
						("SMU:0000008",
						 "SCC100:0000003",
						 "Lay2Dev5",
						 null,
						 "SMU",
						 "0000008")
				);

				deviceList.Add
				("SMU:0000009",
					new cTreeDevice
						("SMU:0000009",
						 "SCC100:0000003",
						 "Lay2Dev6",
						 null,
						 "SMU",
						 "0000009")
				);


				deviceList.Add
				("SMU:0000010",
					new cTreeDevice
						("SMU:0000010",
						 "SCC200:0000001",
						 "Lay2Dev7",
						 null,
						 "SMU",
						 "0000010")
				);

				deviceList.Add
				("SMU:0000011",
					new cTreeDevice
						("SMU:0000011",
						 "SCC200:0000001",
						 "Lay2Dev8",
						 null,
						 "SMU",
						 "0000011")
				);

				deviceList.Add
				("SMU:0000012",
					new cTreeDevice
						("SMU:0000012",
						 "SCC200:0000001",
						 "Lay2Dev9",
						 null,
						 "SMU",
						 "0000012")
				);


				deviceList.Add
				("SENS300:0000013",
					new cTreeDevice
						("SENS300:0000013",
						 "SMU:0000007",
						 "Lay3Dev1",
						 null,
						 "SENS300",
						 "0000013")
				);

				deviceList.Add
				("SENS400:0000014",
					new cTreeDevice
						("SENS400:0000014",
						 "SMU:0000008",
						 "Lay3Dev2",
						 null,
						 "SENS400",
						 "0000014")
				);

				deviceList.Add
				("SENS500:0000015",
					new cTreeDevice
						("SENS500:0000015",
						 "SMU:0000008",
						 "Lay3Dev3",
						 null,
						 "SENS500",
						 "0000015")
				);


				deviceList.Add
				("SENS600:0000016",
					new cTreeDevice
						("SENS600:0000016",
						 "SENS300:0000013",
						 "Lay3Dev1",
						 null,
						 "SENS600",
						 "0000016")
				);


				deviceList.Add
				("SENS600:0000017",
					new cTreeDevice
						("SENS600:0000017",
						 "SENS300:0000013",
						 "Lay3Dev1",
						 null,
						 "SENS600",
						 "0000017")
				);

				deviceList.Add
				("SENS600:0000018",
					new cTreeDevice
						("SENS600:0000018",
						 "SENS300:0000013",
						 "Lay3Dev1",
						 null,
						 "SENS600",
						 "0000018")
				);


				deviceList.Add
				("SENS600:0000019",
					new cTreeDevice
						("SENS600:0000019",
						 "SENS600:0000016",
						 "Lay3Dev1",
						 null,
						 "SENS600",
						 "0000019")
				);

				deviceList.Add
				("SENS600:0000020",
					new cTreeDevice
						("SENS600:0000020",
						 "SENS600:0000016",
						 "Lay3Dev1",
						 null,
						 "SENS600",
						 "0000020")
				);

				deviceList.Add
				("SENS600:0000021",
					new cTreeDevice
						("SENS600:0000021",
						 "SENS600:0000016",
						 "Lay3Dev1",
						 null,
						 "SENS600",
						 "0000021")
				);

				deviceList.Add
				("SBC:0000003",
					new cTreeDevice
						("SBC:0000003",
						 cTreeDevice.ROOT_KEY,
						 "Lay1Dev",
						 null,
						 "SBC",
						 "0000000")
				);

				// Keys are "WR2100:0000" followed by i, so their lengths vary: i=5 gives
				// "WR2100:00005", i=150 gives "WR2100:0000150".
				for (int i=0; i < 200; i++)
				{
					deviceList.Add
					("WR2100:0000" + i,
						new cTreeDevice
							("WR2100:0000" + i,
							"SBC:0000003",
							"Lay1Dev" + i,
							null,
							"WR2100",
							"0000000")
					);
				}

				return deviceList;
			}

			#region ++ ToString ++
			/// <summary>
			/// Debug table: a header line followed by one cTreeDevice.ToString line per device, in
			/// Hashtable order.
			/// </summary>
			public override string ToString()
			{
				System.Text.StringBuilder result = new System.Text.StringBuilder();

				string mask = "Device\t\t\tCol\tRow\tTotCh\tChCnt\tTotPa\tParent\r\n";
				result.Append(String.Format(mask));

				foreach (DictionaryEntry de in TreeDevices)
				{
					cTreeDevice d = de.Value as cTreeDevice;

					result.Append(d.ToString());

				}

				return result.ToString();
			}
			#endregion ToString()
		}
		#endregion

		#region ++ types ++
		/// <summary>
		/// Name, unit and value of one channel, already translated and formatted for display.
		/// </summary>
		public struct DataItem
		{
			public string Name;
			public string Unit;
			public string Value;
		}

		/// <summary>
		/// One parameter row as shown and edited on the frontend. Value is the display text
		/// SetParamValues compares against, ValueDec the numeric reading, LoVal and HiVal the
		/// allowed range (0 and 0 when no range applies), and States the enum choices.
		/// </summary>
		public struct ParamItem
		{
			public string     Name;
			public nDataBase.ValType      ValType;
			public string     Unit;
			public string     Value;
			public decimal    ValueDec;
			public bool       ValueChanged;
			public bool       Writeable;
			public decimal    LoVal;
			public decimal    HiVal;
			public string[]   States;
		}

		/// <summary>
		/// The order matters: ActiveDetection and ActiveParamSetting compare with &lt; STARTED, so
		/// IDLE and INVOKED must stay before STARTED.
		/// </summary>
		public enum ProcessStates
		{
			IDLE,
			INVOKED,
			STARTED,
			FINISHED
		}

		#endregion -- types --
	}
}
