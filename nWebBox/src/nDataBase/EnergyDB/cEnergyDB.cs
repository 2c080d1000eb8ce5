/////////////////////////////////////////////////////////////////////////
// File:     cEnergyDB.cs
//
// Summary:  Storage of Comsumption / generation
/////////////////////////////////////////////////////////////////////////

using System;
using System.Collections;
using System.IO;

namespace nDataBase.EnergyDB
{

	/// <summary>
	/// Daily energy table: start and end value per device and date.
	/// </summary>

	public class cEnergyDT : nHashDataBase.HashDataTable
	{
		/// <summary>
		/// Joins a device key and a date key into one row key. SplitKey only accepts a key that
		/// splits into exactly two parts, so a device key containing '@' is skipped by ReBuildKeys.
		/// </summary>
		private const char Delimiter = '@';

		/// <summary>
		/// Index sets that use only their keys (values are null): every device key and date key
		/// seen. ContainsItem and DeleteItem also add keys, so these sets can list keys with no row
		/// until ReBuildKeys rebuilds them from the table's keys.
		/// </summary>
		private Hashtable htKeyDevice;
		private Hashtable htKeyDate;
		/// <summary>
		/// Row limit that ReOrg enforces, counted over all devices together.
		/// </summary>
		private int _maxCount;

		protected cEnergyDT(string tableName, int maxCount) : base (tableName)
		{
			Columns.Add("TimeStamp", typeof(DateTime));
			Columns.Add("DevKey", typeof(string) );
			Columns.Add("StartValue", typeof(decimal) );
			Columns.Add("EndValue", typeof(decimal) );

			htKeyDevice = new Hashtable();
			htKeyDate   = new Hashtable();
            _maxCount = maxCount;
        }

		private string BuildKey(string keyDevice, string keyDate)
		{
			return keyDevice+Delimiter+keyDate;
		}

		/// <summary>
		/// Returns false and leaves both ref arguments unchanged when the key does not split into
		/// exactly two parts.
		/// </summary>
		private bool SplitKey(string key, ref string keyDevice, ref string keyDate)
		{
			bool ret = false;
			string[] items = key.Split(Delimiter);
			if (items.Length == 2) 
			{
				keyDevice	= items[0];
				keyDate		= items[1];
				ret			= true;
			}
			return ret;
		}

		/// <summary>
		/// Zero-padded, fixed-width year:month:day, so sorting these strings orders them by date.
		/// ReOrg relies on this both for sorting and for comparing against today's key.
		/// </summary>
		protected string BuildDateKey(DateTime timeStamp)
		{
			return String.Format("{0:0000}:{1:00}:{2:00}",
				timeStamp.Year, timeStamp.Month, timeStamp.Day);
		}

		/// <summary>
		/// Stores the row and then runs ReOrg. That can remove the row just added if its date is
		/// later than today and the table is over its limit.
		/// </summary>
		protected void AddItem(string keyDevice, string keyDate, DateTime timeStamp, string devKey, decimal startValue, decimal endValue)
		{
			htKeyDate[keyDate] = null;
			htKeyDevice[keyDevice] = null;
			string key = BuildKey(keyDevice, keyDate);
			object[] data = new object[4]{ timeStamp, devKey, startValue, endValue };
			AddItem(key, data);
			ReOrg();
		}

		/// <summary>
		/// Reads start and end from columns 2 and 3 of the stored row. When no row exists, both
		/// outputs are set to 0 and the method returns false.
		/// </summary>
		protected bool GetItem(string keyDevice, string keyDate, ref decimal startValue, ref decimal endValue)
		{
			object[] data = (object[])this[BuildKey(keyDevice,keyDate)];
			if (data != null)
			{
				startValue	= (decimal)data[2];
				endValue	= (decimal)data[3];
				return true;
			}
			startValue	= 0;
			endValue	= 0;
			return false;
		}

		/// <summary>
		/// Also records both keys in the index sets, so a mere lookup can add keys that have no
		/// row.
		/// </summary>
		private bool ContainsItem(string keyDevice, string keyDate)
		{
			htKeyDate[keyDate] = null;
			htKeyDevice[keyDevice] = null;
			string key = BuildKey(keyDevice, keyDate);
			return Contains(key);
		}

		/// <summary>
		/// After removing the row, rebuilds both index sets from the remaining rows, so keys whose
		/// last row is gone disappear.
		/// </summary>
		private void DeleteItem(string keyDevice, string keyDate)
		{
			htKeyDate[keyDate] = null;
			htKeyDevice[keyDevice] = null;
			string key = BuildKey(keyDevice, keyDate);
			if (Contains(key))
			{
				Remove(key);
			}
			ReBuildKeys();
		}

		/// <summary>
		/// Removes the row for this date for each known device. The device keys are copied to an
		/// array first because each DeleteItem clears and refills htKeyDevice.
		/// </summary>
		private void DeleteDate(string keyDate)
		{
			string[] keysDevice = GetDeviceKeys();

			foreach (string keyDevice in keysDevice)
			{
				DeleteItem(keyDevice, keyDate);
			}
		}

		private string[] GetDateKeys()
		{
			string[] keys = new string[htKeyDate.Count];
			htKeyDate.Keys.CopyTo(keys,0);
			return keys;
		}

		private string[] GetDeviceKeys()
		{
			string[] keys = new string[htKeyDevice.Count];
			htKeyDevice.Keys.CopyTo(keys,0);
			return keys;
		}

		protected int GetDeviceKeysCount
		{
			get {return htKeyDevice.Count;}
		}

		/// <summary>
		/// Sorts all known date keys newest first and returns the first one that has a row for this
		/// device. Returns false, leaving keyDate unchanged, when the device has no rows.
		/// </summary>
		protected bool GetLastKeyDate(string keyDevice, ref string keyDate)
		{
			ArrayList dateKeys = new ArrayList();
			string[] keys = GetDateKeys();
            dateKeys.InsertRange(0, (System.Collections.ICollection)keys);
      		dateKeys.Sort();
			dateKeys.Reverse();
			foreach (string key in dateKeys)
			{
				if (ContainsItem(keyDevice, key))
				{
					keyDate = key;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// First drops every date key shorter than the ten-character date format. If the table
		/// still holds more rows than _maxCount, it deletes dates later than today, then deletes
		/// whole dates oldest first until the limit holds. With a limit of 350 and two devices
		/// holding 351 rows, the oldest date goes, leaving 349 rows.
		/// </summary>
		private void ReOrg()
		{
			string[] keys1 = GetDateKeys();
			foreach (string key in keys1)
			{
				if (key.Length < "2005:12:01".Length)
				{
					DeleteDate(key);
				}
			}

			if (Count > _maxCount)
			{
				ArrayList dateKeys = new ArrayList();
				string[] keys = GetDateKeys();
                dateKeys.InsertRange(0, (System.Collections.ICollection)keys);
				dateKeys.Sort();

				foreach (string key in dateKeys)
				{
					if (String.Compare(key,BuildDateKey(DateTime.Now))>0)
					{
						DeleteDate(key);
					}
				}

				keys = GetDateKeys();
				dateKeys.Clear();
                dateKeys.InsertRange(0, (System.Collections.ICollection)keys);
				dateKeys.Sort();
				while (Count > _maxCount)
				{
					DeleteDate((string)dateKeys[0]);
					dateKeys.RemoveAt(0);
				}
				ReBuildKeys();
			}
		}

		/// <summary>
		/// Clears both index sets and refills them from the current row keys, dropping keys that no
		/// longer have a row.
		/// </summary>
		private void ReBuildKeys()
		{
			htKeyDevice.Clear();
			htKeyDate.Clear();
			string keyDevice=string.Empty;
			string keyDate=string.Empty;
			foreach (string key in Keys)
			{
				if (SplitKey(key,ref keyDevice, ref keyDate))
				{
					htKeyDate[keyDate]     = null;
					htKeyDevice[keyDevice] = null;
				}
			}
		}

		/// <summary>
		/// Trims the table before writing, so the export never exceeds the row limit.
		/// </summary>
		public void ExportXml(MemoryStream xmlStream)
		{
			ReOrg();
			WriteXml(xmlStream);
		}

		/// <summary>
		/// Rebuilds the index sets from the table's keys after reading, so the date and device
		/// lookups cover the imported rows.
		/// </summary>
		public void ImportXml(MemoryStream xmlStream)
		{
			ReadXml(xmlStream);
			ReBuildKeys();
		}
	}

	public class cEnergyDB : cEnergyDT
	{
		/// <summary>
		/// 350 rows in total, shared by all devices.
		/// </summary>
		public cEnergyDB():base("EnergyDaily", 350)
		{
		}

		public int DeviceCount
		{
			get {return GetDeviceKeysCount;}
		}

		/// <summary>
		/// Records a meter reading as the end value of the day's row. Example: yesterday ended at
		/// 100 and today has no row. A reading of 105 first sets start to 105; because 100 is below
		/// both values, start becomes 100 and the day's energy is 5. Exceptions are written to the
		/// console and swallowed.
		/// </summary>
		public void AddDaily(string devKey, DateTime timeStamp, decimal decVal)
		{
			try
			{
				string refDate = BuildDateKey(timeStamp.Subtract(new TimeSpan(24,0,0)));
				decimal refStartValue = 0;
				decimal refEndValue = 0;
				GetItem(devKey, refDate, ref refStartValue, ref refEndValue);

				string curDate = BuildDateKey(timeStamp);
				decimal curStartValue = 0;
				decimal curEndValue = 0;
				GetItem(devKey, curDate, ref curStartValue, ref curEndValue);
                // Start is reset when there is none yet (0 or less) or when the new reading is
                // below the stored start.
                if (curStartValue <= 0 || curStartValue > decVal)	
					curStartValue = decVal;
				curEndValue = decVal;
				if (refEndValue > 0)
				{
					// missing values, extrapolate
					if (refEndValue < curEndValue && curStartValue > refEndValue) 
					{
						curStartValue = refEndValue;
					}
				}
				AddItem(devKey, curDate, timeStamp, devKey, curStartValue, curEndValue);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: "+ex.Message);
			}
		}

		/// <summary>
		/// Returns the end value of today's row, otherwise that of the device's newest row, and 0
		/// if there is none. After an exception it returns whatever endValue held at that point.
		/// </summary>
		public decimal EnergyTotal(string devKey)
		{
			decimal startValue = 0;
			decimal endValue = 0;
			try
			{
				string curDate = BuildDateKey(DateTime.Now);
				if (!GetItem(devKey, curDate, ref startValue, ref endValue))
				{
					if (GetLastKeyDate(devKey, ref curDate))
					{
						if (!GetItem(devKey, curDate, ref startValue, ref endValue))
						{
							return 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error: "+ex.Message);
			}
			return endValue;
		}

        /// <summary>
        /// Returns end minus start for the given day. Returns 0 when there is no row, when either
        /// value is negative, or when end is below start.
        /// </summary>
        public decimal EnergyDay(string devKey, DateTime dtDay)
        {
            decimal startValue = 0;
            decimal endValue = 0;
            try
            {
                string curDate = BuildDateKey(dtDay);                                  
                if (!GetItem(devKey, curDate, ref startValue, ref endValue))
                {
                    return 0;
                }
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
            }
            if ((endValue < 0) || (startValue < 0))
                return 0;
            if (endValue < startValue)
                return 0;
            return endValue - startValue;
        }

	}
}
