/*
 * Keeps two cParameterDT tables keyed by "devKey:chName": one holds the current value of each
 * device channel parameter, the other queues parameter changes to be taken out per device.
 * AddParameter writes a string or decimal value only when the key is new or the value differs, and
 * returns true only when it wrote. GetParameter returns a value only when the stored one has the
 * requested type. Change entries are stamped with DateTime.Now, and GetParameterChanges removes
 * each entry it returns.
 */
using System;

namespace nDataBase.DataDB
{
	/// <summary>
	/// Saves the device parameters in a hash, contained in a sortedList.
	/// The methods are used by cDataBaseDB (the project interface).
	/// </summary>
	public class cParameterDB
	{
		private cParameterDT dtParameter = null;
		private cParameterDT dtParameterChanges = null;

		public cParameterDB()
		{
			dtParameter = new cParameterDT("Parameter");
			dtParameterChanges = new cParameterDT("ParameterChanges");
		}

		#region Tools
		public void Clear()
		{
			dtParameter.Clear();
			dtParameterChanges.Clear();
		}

		/// <summary>
		/// Joins the two parts with a colon; for example, "WR1" and "Pac" give "WR1:Pac". cArchives
		/// builds its parameter keys the same way.
		/// </summary>
		public static string BuildParamKey(string devKey, string chKey)
		{
			return devKey + ':' + chKey;
		}

		#endregion


		public bool AddParameter(string devKey, string chName, object objValue, DateTime timeStamp)
		{
			// The type must match exactly, so a boxed int or double falls through and returns
			// false without storing anything. A null objValue throws here.
			Type type = objValue.GetType();

			if (type == typeof(String))
				return AddParameter(devKey, chName, (string)objValue, timeStamp);

			if (type == typeof(decimal))
				return AddParameter(devKey, chName, (decimal)objValue, timeStamp);

			return false;
		}

		private bool AddParameter(string devKey, string chName, decimal decValue, 
			DateTime timeStamp)
		{
			string key = BuildParamKey(devKey, chName);

			// This only gives the ref argument a value; GetItem replaces it when the key exists.
			object value = (object)0;
			if (dtParameter.GetItem(key, ref value))
			{
				// The existing entry for this key must hold a decimal, because the unboxing cast
				// throws on a string that was stored through the string overload.
				if (decValue != (decimal)value)
				{
					dtParameter.AddItem(key, devKey, chName, decValue, timeStamp);
					return true;
				}
			}
			else
			{
				dtParameter.AddItem(key, devKey, chName, decValue, timeStamp);
				return true;
			}

			return false;
		}

		public bool AddParameter(string devKey, string chName, string strValue, 
			DateTime timeStamp)
		{
			string key = BuildParamKey(devKey, chName);

			object value = (object)0;
			if (dtParameter.GetItem(key, ref value))
			{
				// When the stored value is a decimal, "as string" gives null, so any non-null
				// strValue counts as a change and replaces it.
				if (strValue != (value as string))
				{
					dtParameter.AddItem(key, devKey, chName, strValue, timeStamp);
					return true;
				}
			}
			else
			{
				dtParameter.AddItem(key, devKey, chName, strValue, timeStamp);
				return true;
			}

			return false;
		}

		public bool GetParameter(string devKey, string chName, ref string strValue)
		{
			string key = BuildParamKey(devKey, chName);

			object para = new object();
			if (dtParameter.GetItem(key, ref para) && (para.GetType() == typeof(String)))
			{
				// strValue is left untouched whenever the method returns false.
				strValue = (string)para;
				return true;
			}

			return false;
		}

		public bool GetParameter(string devKey, string chName, ref decimal decValue)
		{
			string key = BuildParamKey(devKey, chName);

			object para = new object();
			if (dtParameter.GetItem(key, ref para) && (para.GetType() == typeof(decimal)))
			{
				decValue = (decimal)para;
				return true;
			}

			return false;
		}

		public bool GetParameterChanges(string devKey, ref string chName, ref object objValue)
		{
			// Takes the first pending change for devKey in sorted key order and removes it, so
			// repeated calls drain that device's changes one at a time.
			return this.dtParameterChanges.TakeItemOut(devKey, ref chName, ref objValue);
		}

		public void AddParameterChanges(string devKey, string chName, decimal decValue)
		{
			string key = BuildParamKey(devKey, chName);

			// A second change to the same key before it is taken out replaces the first, because
			// AddItem assigns by key.
			dtParameterChanges.AddItem(key, devKey, chName, decValue, DateTime.Now);
		}

		public void AddParameterChanges(string devKey, string chName, string strValue)
		{
			string key = BuildParamKey(devKey, chName);

			dtParameterChanges.AddItem(key, devKey, chName, strValue, DateTime.Now);
		}
		
	}
}
