/*
 * Keeps configuration entries as a key mapped to a string value and a time stamp.
 * DateTime.MinValue serves as the stamp that marks an entry as changed but not yet confirmed. Set
 * stores a new or different value with that marker, and HasChanged and Changed look for it.
 * ConfirmChanges replaces the marker with the current time on each marked entry.
 */
using System;
using System.Collections;
using nHashDataBase;

namespace nConfigDB
{
    /// <summary>
    /// Table of configuration values with their time stamps.
    /// </summary>
    public class cConfigDT : HashDataTable
    {
        /// <summary>
        /// Marker stamp for pending changes. It stays DateTime.MinValue, so any entry stamped
        /// MinValue counts as changed, and so does one whose stored stamp is null.
        /// </summary>
        protected DateTime _valChanged = DateTime.MinValue;

        public cConfigDT(string tableName)
            : base(tableName)
        {

            // Column order matters: GetItem and the scans read the value at index 0 and the stamp
            // at index 1 of each stored array.
            Columns.Add("Value", typeof(string));

            Columns.Add("TimeStamp", typeof(DateTime));
        }

        public void
          AddItem(string datKey, string value, DateTime timeStamp)
        {
            string key = datKey;
            object[] Values;
            Values = new object[] { value, timeStamp };
            AddItem(key, Values);
        }

        public bool
          GetItem(string datKey, ref DateTime timeStamp, ref string value)
        {
            // Reads the stored array for the key; the callers in cConfigDB check ContainsKey
            // before calling this.
            object[] Values = (object[])this[datKey];
            if (Values.Length > 0)
            {
                value = (string)Values[0];
                timeStamp = (DateTime)Values[1];

                return true;
            }
            return false;
        }

        public bool Changed()
        {
            foreach (DictionaryEntry EntryPair in this)
            {
                object[] Values = (object[])EntryPair.Value;
                DateTime TimeStamp = DateTime.MinValue;

                if (Values[1] != null) TimeStamp = (DateTime)Values[1];

                // Stops at the first marked entry, so the result is true as soon as one entry is
                // pending.
                if (TimeStamp == _valChanged)
                {
                    return true;
                }
            }
            return false;
        }

        public int ConfirmChanges()
        {
            int iRet = 0;

            DateTime now = DateTime.Now;

            // Keys are gathered first and rewritten after the loop, because calling AddItem inside
            // the foreach would change the table while it is being enumerated.
            ArrayList ModifyKeys = new ArrayList();

            foreach (DictionaryEntry EntryPair in this)
            {
                object[] Values = (object[])EntryPair.Value;
                DateTime TimeStamp = DateTime.MinValue;

                if (Values[1] != null) TimeStamp = (DateTime)Values[1];

                if (TimeStamp == _valChanged)
                {
                    ModifyKeys.Add(EntryPair.Key);
                    iRet++;
                }
            }
            string value = string.Empty;
            DateTime timeStamp = DateTime.MinValue;
            foreach (string k in ModifyKeys)
            {
                GetItem(k, ref timeStamp, ref value);
                // Rewrites the same value with the current time, so the entry no longer matches
                // the marker; iRet counts these entries.
                AddItem(k, value, now);
            }

            return iRet;
        }
    }

    public class cConfigDB : cConfigDT
    {
        public cConfigDB()
            : base("Config")
        {
        }

        // Config
        private bool HasChanged(string key)
        {
            // A key that is not in the table is never reported as changed.
            if (this.ContainsKey(key))
            {
                string value = string.Empty;
                DateTime timeStamp = DateTime.MinValue;

                GetItem(key, ref timeStamp, ref value);
                if (timeStamp == _valChanged)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True if any one of the given keys is pending; keys not in the table are ignored.
        /// </summary>
        internal bool HasChanged(params string[] keys)
        {
            foreach (string k in keys)
            {
                if (HasChanged(k))
                {
                    return true;
                }
            }
            return false;
        }

        internal string Get(string key)
        {
            string value = string.Empty;
            // An unknown key yields an empty string rather than an error.
            if (this.ContainsKey(key))
            {
                DateTime timeStamp = DateTime.MinValue;
                GetItem(key, ref timeStamp, ref value);
            }
            return value;
        }

        /// <summary>
        /// Returns true and marks the entry as changed when the key is new or the value differs. An
        /// equal value leaves the stamp untouched and returns false, so setting the same value
        /// again does not make HasChanged report it.
        /// </summary>
        internal bool Set(string key, string value)
        {
            if (this.ContainsKey(key))
            {
                string oldValue = string.Empty;
                DateTime timeStamp = DateTime.MinValue;
                GetItem(key, ref timeStamp, ref oldValue);
                if (oldValue != value)
                {
                    AddItem(key, value, _valChanged);
                    return true;
                }
            }
            else
            {
                AddItem(key, value, _valChanged);
                return true;
            }

            return false;
        }
    }
}
