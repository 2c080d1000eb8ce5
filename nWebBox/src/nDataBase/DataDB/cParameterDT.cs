/*
 * Each row is an object array in the column order DevKey, ChName, Value, TimeStamp, stored under a
 * data key in the sorted list of HashDataTable. GetItem reads the value at position 2. The two
 * Take methods return a row's fields and remove that row, scanning entries in sorted key order.
 */
using System;
using System.Collections;
using nHashDataBase;
#pragma warning disable

namespace nDataBase.DataDB
{
	/// <summary>
	/// Saves the device parameters in a hash, contained in a sortedList.
	/// The methods are used by cDataBase (the project interface).
	/// </summary>
	public class cParameterDT : HashDataTable
	{
		public cParameterDT(string TableName) : base(TableName)
		{
			Columns.Add("DevKey", typeof(String));
			Columns.Add("ChName", typeof(String));
			// Value is declared as a String column, so ReadXml restores it as a string even when a
			// decimal was stored. WriteXml still formats a decimal by its runtime type.
			Columns.Add("Value", typeof(String));
			Columns.Add("TimeStamp", typeof(DateTime));
		}
		
		public void AddItem(string datKey, string devKey, string chName, 
			object value, DateTime timeStamp)
		{
			// The array order must match the column order above, because GetItem and the Take
			// methods read fixed positions 0 to 2.
			AddItem(datKey, new object[] {devKey, chName, value, timeStamp});
		}

		public bool GetItem(string datKey, ref object value)
		{
			if (this.ContainsKey(datKey))
			{
				object[] dat = (object[]) this[datKey];
				value = dat[2]; // item with index = 2 contains the parameter value
				return true;
			}
			else
				return false;
		}

		public bool TakeFirstItemOut(ref string devKey, ref string chName, ref object objValue)
		{
			if (Count == 0)
				return false;
			
			string datKey = String.Empty;

			// The loop reads only the entry with the lowest key and then breaks. The removal comes
			// after the loop, not while the list is being enumerated.
			foreach(System.Collections.DictionaryEntry entry in this)
			{
				object[] dat = (object[])entry.Value;
				devKey = (string)dat[0];
				chName = (string)dat[1];
				objValue = (object)dat[2];
				datKey = (string)entry.Key;
				break;
			}

			// datKey stays empty only if nothing was enumerated, which the Count check rules out.
			// The guard keeps Remove from running with an unknown key.
			if (ContainsKey(datKey)) Remove(datKey);
	
			return true;
		}

		public bool TakeItemOut(string devKey, ref string chName, ref object objValue)
		{
			bool found = false;

			if (Count == 0)
				return false;

			foreach(System.Collections.DictionaryEntry entry in this)
			{
				object[] dat = (object[])entry.Value;
				// The cast selects string equality by value. Rows of other devices are skipped.
				if ((string)dat[0] != devKey) continue;
				chName = (string)dat[1];
				objValue = (object)dat[2];
				// Removing inside the foreach is followed at once by break, so the enumerator is
				// never advanced after the list changes.
				Remove((string)entry.Key);
				found = true;
				break;
			}

			return found;
		}
	}
}
