using System;

using nHashDataBase;



namespace nDataBase.ArchivesDB
{
	/// <summary>
	///		Arcves of device parameters in mean hash
	///		First the table is completely  read from the device, completed with 
	///		device and channel names, devicetypes, and then the data are stored
	///		in a hashtable for fast access.
	///		Resulting ChannelKey: [device_instance]:000.000.000;[description_instance]:000.000.000.000.000
	///		Besides a decription field is part of the key, which is not specified in the
	///		device channel table; it identifies other attribute groups of the device, which
	///		are embedded into the instantaneous (momentary) value list
	///		0.First		0.Last			0.Min			0.Max			0.Mean
	///		0.MeanBase  0.MeanPeriod	0.TimeStamp
	/// </summary>
	public class cMeanDT : HashDataTable
	{
		int meanPeriod;


		/// <summary>
		///		Constructor
		/// </summary>
		/// <param name="tableName">Name of the table</param>
		public cMeanDT(string tableName) : base(tableName)
		{
			this.Columns.Add("First", typeof(decimal));
			this.Columns.Add("Last", typeof(decimal));
			this.Columns.Add("Min", typeof(decimal));
			this.Columns.Add("Max", typeof(decimal));
			this.Columns.Add("Mean", typeof(decimal));
			this.Columns.Add("Base", typeof(decimal));
			this.Columns.Add("Period", typeof(decimal));
			this.Columns.Add("TimeStamp", typeof(DateTime));
		}

		/// <summary>
		///		Set current period so it can be added to each row
		/// </summary>
		public int MeanPeriod
		{
			private get{return this.meanPeriod;}
			set{this.meanPeriod = value;}
		}

		/// <summary>
		///		Calculate mean values of all channels and set period and time stamp
		/// </summary>
		/// <param name="timeStamp">time stamp of the mean values</param>
		public void CalcMeanValues(DateTime timeStamp)
		{
			foreach (System.Collections.DictionaryEntry de in this)
			{
				object[] vals = (object[]) de.Value;
				// Slot 4 holds the running sum and slot 5 the sample count. With one sample the
				// sum already is the mean, so no division is done. Example: sum 30 over base 4
				// gives 7.5.
				if ((decimal) vals[5] > 1)
				{
					// Running this a second time would divide the already averaged value again, so
					// it must run once per collection period.
					decimal mean = (decimal) vals[4] / (decimal) vals[5];
					vals[4] = decimal.Round(mean, 6);
				}
				// Period and time stamp are written to every row, including rows that were not
				// divided.
				vals[6] = (decimal) MeanPeriod;
				vals[7] = timeStamp;
			}
		}

		/// <summary>
		///		Delete all channels that do not contain exceptChanMask
		/// </summary>
		/// <param name="exceptChanMask">channel mask</param>
		public void DeleteChannels(string exceptChanMask)
		{
			bool somethingWasRemoved;
            //Delete all entries depending on mask
			do
			{
				somethingWasRemoved  = false;
				// Removing an entry during enumeration invalidates the enumerator, so the loop
				// breaks after each removal and starts over; this costs quadratic time on large
				// tables.
				foreach (System.Collections.DictionaryEntry de in this)
				{
					// A key is kept only if ":" followed by the mask occurs anywhere in it. An
					// empty mask keeps every key that contains a colon.
					if (de.Key.ToString().IndexOf(":" + exceptChanMask)==-1)
					{
						Remove(de.Key);
						somethingWasRemoved  = true;
						break;
					}
				}
			}
			while(somethingWasRemoved );
		}

		/// <summary>
		///		Add new value to mean table; if the channel is already contained
		///		last, min, max, sum and base are updated
		/// </summary>
		/// <param name="datKey">channel key</param>
		/// <param name="value">new value</param>
		public void AddItem(string datKey, decimal value)
		{
			//Defaults
			decimal first		= value;
			decimal last		= value;
			decimal min			= value;
			decimal max			= value;
			decimal sum			= value;
			decimal meanBase	= 1;
			// A new or updated row always gets period 0 and a minimum time stamp until
			// CalcMeanValues sets them.
			decimal meanPeriod	= 0;
			DateTime timestamp	= DateTime.MinValue;
			
			//set last channel value
			if (Contains(datKey))
			{
				object[] vals = (object[]) this[datKey];
				first	= (decimal) vals[0];
				min		= (decimal) vals[2];
				max		= (decimal) vals[3];
				sum		= (decimal) vals[4];
				meanBase= (decimal) vals[5];

				//Set new values
				last	= value;
				if (value > max) max = value;
				if (value < min) min = value;
				sum		+= value;
				meanBase++;
			}
			AddItem(datKey, new object[]{first,
											 last,
											 min,
											 max,
											 sum,
											 meanBase,
											 meanPeriod,
											 timestamp});
		}

		/// <summary>
		///		Get unsigned integer value. Return false if topic does not match.
		/// </summary>
		/// <param name="datKey">channel key</param>
		/// <param name="value">return value</param>
		/// <returns>true on success</returns>
		public bool GetLastValue(string datKey, ref DateTime timeStamp, ref uint value)
		{
			try 
			{	//This line may issue an exceptions
				object[] vals = (object[]) this[datKey];

				//Check values
				if (vals.Length > 0) 
				{
					// Slot 1 is the last value. A negative or fractional decimal is truncated or
					// fails to convert, and any cast failure is caught and reported as false.
					value = (uint) (decimal) vals[1];
					timeStamp = (DateTime) vals[7];
					return true;
				}
			}
			catch{}
			return false;
		}
	}
}
