/*
 * Keeps the latest per-device channel values in two keyed tables, one for spot values and one for
 * test values, plus a table of per-device access timestamps. Values are stored and looked up under
 * a key built from device key and channel name, and the typed getters return a value only when its
 * stored type matches the one asked for.
 */
using System;
using System.Collections;
using nHashDataBase;

namespace nDataBase.DataDB
{
    /// <summary>
    /// Plain record of timestamps and an accessibility flag for one device; a new instance holds
    /// default values.
    /// </summary>
    public class DevAccessInfo
    {
        public DateTime Spot;
        public DateTime Parameter;
        public DateTime Test;
        public DateTime BinInfo;
        public bool Accessable;
    }

    /// <summary>
    /// Zusätzliche Funktionen sorgen dafür, dass der Table Index an Key setzen kann.
    /// </summary>
    public class cDataDT : HashDataTable
    {
        /// <summary>
        /// The column order fixes the row layout that GetItem later reads back by position.
        /// </summary>
        public cDataDT(string tableName)
            : base(tableName)
        {
            // define Columns
            Columns.Add("DevKey", typeof(string));
            Columns.Add("ChName", typeof(string));
            Columns.Add("Value", typeof(object));
        }

        public void AddItem(string datKey, string devKey, string chName, object objValue)
        {
            AddItem(datKey, new object[] { devKey, chName, objValue });
        }

        /// <summary>
        /// Returns false and leaves objValue unchanged when the key is absent; otherwise the stored
        /// row is read as an object array and its third entry, the Value column, is returned.
        /// </summary>
        public bool GetItem(string datKey, ref object objValue)
        {
            if (ContainsKey(datKey))
            {
                object[] obj = (object[])this[datKey];
                objValue = obj[2];
                return true;
            }
            else
                return false;
        }
    }

    public class cDataDB
    {
        public cDataDT dtSpot;
        public cDataDT dtTest;
        private Hashtable htDevAccess = new Hashtable();

        public cDataDB()
        {
            dtSpot = new cDataDT("Spot");
            dtTest = new cDataDT("TestChannel");
        }

        public void Clear()
        {
            htDevAccess.Clear();
            dtSpot.Clear();
            dtTest.Clear();
        }

        /// <summary>
        /// Joins with a colon, so device "D1" and channel "P" give "D1:P".
        /// </summary>
        private string BuildKey(string devKey, string chKey)
        {
            return devKey + ":" + chKey;
        }

        #region DevAccess

        /// <summary>
        /// An unknown device gets a new default instance that is not stored, so changes to it
        /// persist only after SetDevAccessInfo.
        /// </summary>
        public DevAccessInfo GetDevAccessInfo(string devKey)
        {
            if (htDevAccess.Contains(devKey))
                return (DevAccessInfo)htDevAccess[devKey];
            else
                return new DevAccessInfo();
        }

        public void SetDevAccessInfo(string devKey, DevAccessInfo devAccInfo)
        {
            htDevAccess[devKey] = devAccInfo;
        }

        #endregion

        #region Spot

        /// <summary>
        /// Only string and decimal values are stored; any other type is dropped without notice, and
        /// a null value throws at GetType.
        /// </summary>
        public void AddSpot(string devKey, string chName, object objValue)
        {
            Type type = objValue.GetType();
            string key = BuildKey(devKey, chName);

            if (type == typeof(string))
                dtSpot.AddItem(key, devKey, chName, (string)objValue);
            else if (type == typeof(decimal))
                dtSpot.AddItem(key, devKey, chName, (decimal)objValue);
        }

        public bool GetSpot(string devKey, string chName, ref string strValue)
        {
            string key = BuildKey(devKey, chName);
            object objValue = new object();

            // The type test is exact, so a stored decimal is not returned through the string
            // overload; the method then returns false and leaves strValue unchanged.
            if (dtSpot.GetItem(key, ref objValue) && 
                objValue.GetType() == typeof(string))
            {
                strValue = (string)objValue;
                return true;
            }
            else
                return false;
        }

        public bool GetSpot(string devKey, string chName, ref decimal decValue)
        {
            string key = BuildKey(devKey, chName);
            object objValue = new object();

            if (dtSpot.GetItem(key, ref objValue) && 
                objValue.GetType() == typeof(decimal))
            {
                decValue = (decimal)objValue;
                return true;
            }
            else
                return false;
        }

        #endregion

        #region Test

        /// <summary>
        /// Reads from the test table under the same key and exact-type rules as GetSpot.
        /// </summary>
        public bool GetTest(string devKey, string chName, ref string strValue)
        {
            string key = BuildKey(devKey, chName);
            object objValue = new object();

            if (dtTest.GetItem(key, ref objValue) && 
                objValue.GetType() == typeof(string))
            {
                strValue = (string)objValue;
                return true;
            }
            else
                return false;
        }

        public bool GetTest(string devKey, string chName, ref decimal decValue)
        {
            string key = BuildKey(devKey, chName);
            object objValue = new object();

            if (dtTest.GetItem(key, ref objValue) && 
                objValue.GetType() == typeof(decimal))
            {
                decValue = (decimal)objValue;
                return true;
            }
            else
                return false;
        }

        #endregion
    }
}
