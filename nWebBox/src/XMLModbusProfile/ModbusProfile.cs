using System;
using System.Collections;
using System.Xml.Serialization;

namespace XMLModbusProfile
{
	/// <summary>
	/// Class for XML (de)serialization of the ModbusProfile
	/// </summary>
	[XmlRoot("modbusprofile"),
	Serializable]
	public class ModbusProfile
	{
		#region constructor

		/// <summary>
		/// XmlSerializer needs this public parameterless constructor; it starts with an empty name
		/// and version 1.
		/// </summary>
		public ModbusProfile()
			: this(string.Empty, 1)
		{
		}

		public ModbusProfile(string ValName, uint ValVersion)
		{
			this.name			= ValName;
			this.version		= ValVersion;
			// These three stay UInt32.MaxValue unless set or read from XML.
			this.mainmodel		= UInt32.MaxValue;
			this.model			= UInt32.MaxValue;
			this.developer		= UInt32.MaxValue;
			this.Channels_		= new ArrayList();
		}
		#endregion

		#region public operators
		public void AddDevice(ModbusProfileChannel ValChannel)
		{
			Channels_.Add(ValChannel);
		}

		/// <summary>
		/// type specific comparision for equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>true, if the two profiles are equal</returns>
		public override bool Equals(object obj)
		{
			// Only the name and the channels decide equality; version, mainmodel, model and
			// developer are not compared.
			bool retVal = false;

			if (object.ReferenceEquals(this, obj))
			{
				retVal = true;
			}
			else
			{
				// ok, first try: same object type
				ModbusProfile lhs = obj as ModbusProfile;

				// we need also the same number of devices 
				if (lhs != null && this.name == lhs.name && this.Channels_.Count == lhs.Channels_.Count)
				{
					// compare each element
					retVal = true;
					// Channels are compared position by position, so the same channels in another
					// order make the profiles unequal.
					for (int i = 0, devices = this.Channels_.Count; i < devices; ++i)
					{
						if (!this.Channels_[i].Equals(lhs.Channels_[i]))
						{
							// this device is not equal, no profile equal
							retVal = false;
							break;
						}
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Make GetHashCode dependend on the data to remove compiler warning
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Equal profiles always have the same channel count, so this stays consistent with
			// Equals, though every profile with the same count shares one hash.
			return this.Channels_.Count;
		}

		/// <summary>
		/// "==" operator, comparing with Equals
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns>true, if the two profiles are equal</returns>
		public static bool operator==(ModbusProfile lhs, ModbusProfile rhs)
		{
			bool retVal = false;

			// Null checks here and below go through object so they do not call this operator
			// again; exactly one null side gives false.
			if (object.ReferenceEquals(lhs, rhs))
			{
				// works for [null, null] too
				retVal = true;
			}
			else if ((object)lhs != null && (object)rhs != null)
			{
				// is not null and type correct, so call type specific equals
				retVal = lhs.Equals(rhs);
			}
			return retVal;
		}

		/// <summary>
		/// "!=" operator, analog to the "==" operator
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns>not equal flag</returns>
		public static bool operator!=(ModbusProfile lhs, ModbusProfile rhs)
		{
			return !(lhs == rhs);
		}
		#endregion

		#region properties
		/// <summary>
		/// information about the channels
		/// </summary>
		[XmlElement("channel")]
		public ModbusProfileChannel[] channels
		{
			// Returns a copy, so changing the returned array does not change the profile.
			get
			{
				// do not map Channels 1:1
				ModbusProfileChannel[] retVal = new ModbusProfileChannel[this.Channels_.Count];
				this.Channels_.CopyTo(retVal);
				return retVal;
			}
			set
			{
				// A null array leaves the current channels untouched; otherwise the list is
				// replaced, not appended to.
				if (value != null)
				{
					// do not map Channels 1:1
					ModbusProfileChannel[] channels = value;
					this.Channels_.Clear();
					this.Channels_.AddRange(channels);
				}
			}
		}

		/// <summary>
		/// name of the ModbusProfile, assigned at the handle
		/// </summary>
		[XmlAttribute("name")]
		public string name			
		{ 
			get { return this.DataName_; }
			set { this.DataName_ = value; }
		}

		/// <summary>
		/// version number to support different ModbusProfile definitions at one handle
		/// </summary>
		[XmlAttribute("version")]
		public uint version				
		{ 
			get { return this.DataVersion_; }
			set { this.DataVersion_ = value; }
		}

		[XmlAttribute("mainmodel")]
		public uint mainmodel			
		{ 
			get { return this.DataMainModel_; }
			set { this.DataMainModel_ = value; }
		}
		[XmlAttribute("model")]
		public uint model				
		{ 
			get { return this.DataModel_; }
			set { this.DataModel_ = value; }
		}
		[XmlAttribute("developer")]
		public uint developer			
		{ 
			get { return this.DataDeveloper_; }
			set { this.DataDeveloper_ = value; }
		}
		#endregion

		#region private data
		private ArrayList	Channels_;
		private string	DataName_;
		private uint	DataVersion_;
		private uint	DataMainModel_;
		private uint	DataModel_;
		private uint	DataDeveloper_;
		#endregion
	}
}
