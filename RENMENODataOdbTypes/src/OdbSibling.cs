using System;
using System.Collections.Generic;

namespace RENMENO.Data.Odb.Types
{
    public class OdbSibling
    {
        /// <summary>
        /// Saves the IDs and the values sent from the device
        /// </summary>
        private Dictionary<UInt32, OdbRecord> _records = new Dictionary<UInt32, OdbRecord>();

        /// <summary>
        /// Adds a new record
        /// </summary>
        /// <param name="record">The record to be added</param>
        public void Add(OdbRecord record)
        {
            // Uses the current count as the next key. If keys were added out of order through Set,
            // this key may already exist, so the next free key after it is used instead.
            UInt32 index = (UInt32)this._records.Count;
            while (this._records.ContainsKey(index))
            {
                index++;
            }

            this._records.Add(index, record);
        }

        /// <summary>
        /// Gets the records from the sibling at the specified index.
        /// </summary>
        /// <param name="index">The index from which to get</param>
        /// <returns>The record</returns>
        public OdbRecord Get(UInt32 index)
        {
            if (this._records.ContainsKey(index))
            {
                return this._records[index];
            }
            else
            {
                // An unknown index throws instead of returning null.
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Gets all the records from the sibling.
        /// </summary>
        /// <returns>The array of records</returns>
        public OdbRecord[] Get()
        {
            OdbRecord[] records = new OdbRecord[this._records.Count];

            // Values are returned in ascending key order. Writers serialize records in this order.
            List<UInt32> keys = new List<UInt32>(this._records.Keys);
            keys.Sort();
            for (int i = 0; i < keys.Count; i++)
            {
                records[i] = this._records[keys[i]];
            }

            return records;
        }

        /// <summary>
        /// Sets the records at the specified index to the specified record
        /// </summary>
        /// <param name="index">The index to save at</param>
        /// <param name="record">The record to save</param>
        public void Set(UInt32 index, OdbRecord record)
        {
            if (!this._records.ContainsKey(index))
            {
                this._records.Add(index, record);
            }
            else
            {
                this._records[index] = record;
            }
        }

        /// <summary>
        /// Sets the first record (index 0) of the sibling
        /// </summary>
        /// <param name="record">The record to save</param>
        public void Set(OdbRecord record)
        {
            this.Set((UInt32)0, record);
        }

        /// <summary>
        /// Gets the size of the sibling
        /// </summary>
        /// <returns>The size</returns>
        public UInt32 Size()
        {
            return (UInt32)this._records.Count;
        }
    }
}
