/*
 *	Standard XML Data Table for channel information from device
 */



using nHashDataBase;

namespace nDataBase.DevicesDB
{
	/// <summary>
	///		Information about channels in a device or co
	/// </summary>
	public class cChannelsDT : HashDataTable
	{
		/// <summary>
		/// Access flags
		/// </summary>
		public const char ACCESS_READFLAG = 'r';
		public const char ACCESS_WRITEFLAG = 'w';
		public const char ACCESS_BLANKFLAG = '-';

		/// <summary>
		///		Constructor
		/// </summary>
		/// <param name="tableName">Name of the table</param>
		public cChannelsDT(string tableName) 
			: base(tableName)
		{
			//First define the table structure.
			this.Columns.Add("DevType", typeof(string));
			this.Columns.Add("DatType", typeof(string));
			this.Columns.Add("Name", typeof(string));
			this.Columns.Add("Unit", typeof(string));
			this.Columns.Add("MinInc", typeof(decimal));
			this.Columns.Add("LoVal", typeof(decimal));
			this.Columns.Add("HiVal", typeof(decimal));
			this.Columns.Add("Stati", typeof(string));
			this.Columns.Add("Access", typeof(string));
		}

		/// <summary>
		///		Add channel to the table
		/// </summary>
		/// <param name="channel">channel</param>
		public void AddItem(ChannelItem channel)
		{
			string key = channel.ChKey;
			// The value array holds ten slots in a fixed order that GetItem and GetItemList read
			// back by index, so a change here must be made in all three places.
			object[] values = new object[10];
			values[0] = channel.DevType;
			values[1] = channel.DatType;
			values[2] = channel.ValType;
			values[3] = channel.Name;
			values[4] = channel.Unit;
			values[5] = channel.MinInc;
			values[6] = channel.LoVal;
			values[7] = channel.HiVal;
			values[8] = channel.Stati;
			values[9] = channel.Access;
			AddItem(key, values);
		}


		/// <summary>
		///		Get channel by its key
		/// </summary>
		/// <param name="chKey">channel key</param>
		/// <returns>true if the channel was found</returns>
		public bool GetItem(string chKey,
			ref ChannelItem channel)
		{
			// An unknown key leaves the passed channel untouched and returns false.
			if (ContainsKey(chKey))
			{
				object[] values = (object[]) this[chKey];
				channel.ChKey = chKey;
				channel.DevType = (string) values[0];
				// The enum casts assume the stored object already has that enum type; a string
				// stored here would throw an InvalidCastException.
				channel.DatType = (DatType) values[1];
				channel.ValType = (ValType) values[2];
				channel.Name = (string) values[3];
				channel.Unit = (string) values[4];
				channel.MinInc = (decimal) values[5];
				channel.LoVal = (decimal) values[6];
				channel.HiVal = (decimal) values[7];
				channel.Stati = (string) values[8];
				channel.Access = (string) values[9];
				return true;
			}
			return false;
		}

		/// <summary>
		///		Get all channels of a device type
		/// </summary>
		/// <param name="devType">device type</param>
		/// <param name="chanArr">list the channels are added to</param>
		public void GetItemList(string devType,
			ref System.Collections.ArrayList chanArr)
		{
			// Every row is scanned, so the cost grows with the whole table, not with the number of
			// channels of the requested type.
			foreach (System.Collections.DictionaryEntry de in this)
			{
				object[] attribs = (object[])de.Value;

				// The device type must match exactly, including case; no match leaves chanArr
				// unchanged.
				if ((string)attribs[0] == devType)
				{
					ChannelItem channel = new ChannelItem();

					channel.ChKey = (string)de.Key;
					channel.DevType = (string)attribs[0];
					channel.DatType = (DatType) attribs[1];
					channel.ValType = (ValType) attribs[2];
					channel.Name = (string)attribs[3];
					channel.Unit = (string)attribs[4];
					channel.MinInc = (decimal)attribs[5];
					channel.LoVal = (decimal)attribs[6];
					channel.HiVal = (decimal)attribs[7];
					channel.Stati = (string)attribs[8];
					channel.Access = (string)attribs[9];
					chanArr.Add(channel);
				}
			}
		}

		/// <summary>
		///		Determine if channel is public
		/// </summary>
		/// <param name="access">access flags</param>
		public bool IsPublic(string access)
		{
			// The access string needs at least three characters; a shorter one throws
			// IndexOutOfRangeException. Only positions 0 and 2 are checked, so "--r" counts as
			// public and "-r-" does not.
			char [] flags = access.ToCharArray();
			return (flags[0] == ACCESS_READFLAG 
				|| flags[2] == ACCESS_READFLAG);
		}
	}
}
