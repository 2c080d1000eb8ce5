using System;

using nHashDataBase;



namespace nDataBase.ArchivesDB
{
    /// <summary>
	///		Archive of parameter changes
	///		The key is the topic, followed by the channel with the parameter
	///		channel id. The topic is compared with all instantaneous records read from
	///		device to find parameter changes.
	///		Parameter changes are stored in hashtable, where
	///		0.TimeStamp 1.Value
    /// </summary>
    public class cParameterDT : HashDataTable
    {
		/// <summary>
		///		Constructor
		/// </summary>
		/// <param name="tableName">Name of the table</param>
		public cParameterDT(string tableName) : base(tableName)
		{
			this.Columns.Add("TimeStamp", typeof(DateTime));
			this.Columns.Add("Value", typeof(decimal));
		}

		/// <summary>
		///		Add parameter change with its time stamp
		/// </summary>
		/// <param name="datKey">channel key</param>
		/// <param name="value">parameter value</param>
		/// <param name="timeStamp">time of the change</param>
		public void AddItem(string datKey, object value, DateTime timeStamp)
		{
			// The order of time stamp and value must match the column order set in the
			// constructor.
			AddItem(datKey, new object[]{timeStamp, value});
		}
    }
}
