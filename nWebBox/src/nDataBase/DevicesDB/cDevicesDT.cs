/*
 * Keeps device records in a keyed table where each device key maps to an object array holding
 * serial number, device type, parent key, creation time and stack name. AddItem writes that array,
 * GetItem copies one entry into a DeviceItem, and GetItemList turns every entry into a DeviceItem.
 */
using System;
using System.Collections;

namespace nDataBase.DevicesDB
{
    public class cDevicesDT : nHashDataBase.HashDataTable
	{
		// TableName ("Devices"),  Key              ("DevKey")
		// columns   ("SerialNo"), ("DevType"),     ("ParentKey"), ("Stack"),     ("Created")
		// data type (uint),       (string),        (string),      (string),      (DateTime)
		public cDevicesDT(string tableName) :
			base(tableName)
		{
			Columns.Add("SerialNo",  typeof(uint));
			Columns.Add("DevType",   typeof(string));
			Columns.Add("ParentKey", typeof(string));
			Columns.Add("Stack",     typeof(string));
			Columns.Add("Created",   typeof(DateTime));
		}

		public void RemoveItem(string devKey)
		{
			// Removing a key that is not present does nothing and raises no error.
			if (Contains(devKey))
				Remove(devKey);
		}

		public void AddItem(string devKey, uint serialNo, string devType, string parentKey, string stackName, DateTime created)
		{
			// The array order (serial, type, parent, created, stack) is the layout GetItem and
			// GetItemList read by index, so any change here must be made in both readers too.
			AddItem(devKey, new object[] { serialNo, devType, parentKey, created, stackName });
		}

		public bool GetItem(string devKey, ref DeviceItem device)
		{
			// An unknown key returns false and leaves the caller's device untouched.
			if(!this.ContainsKey(devKey))
				return false;

			object[] items = (object[])this[devKey];
			device.DevKey = devKey;
			device.DevType   = (string)items[1];
			device.SerialNo  = (uint)items[0];
			device.ParentKey = (string)items[2];
			device.Created   = (System.DateTime)items[3];
			device.StackName = (string)items[4];
			return true;
		}

		/// <summary>
		/// Appends to the caller's list without clearing it, one DeviceItem per table entry, in the
		/// table's enumeration order.
		/// </summary>
		public void GetItemList(ref ArrayList devArr)
		{
			foreach(DictionaryEntry de in this)
			{
				object[] items = (object[])de.Value;
				DeviceItem device = new DeviceItem();
				device.DevKey    = (string)de.Key;
				device.DevType   = (string)items[1];
				device.SerialNo  = (uint)items[0];
				device.ParentKey = (string)items[2];
				device.Created   = (System.DateTime)items[3];
				device.StackName = (string)items[4];
				devArr.Add(device);
			}
		}
    }
}
