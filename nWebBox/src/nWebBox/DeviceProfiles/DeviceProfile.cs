/*
 * Builds a device profile from XML. XReader calls ReadProfile for each child element, and
 * ReadProfile hands nested elements to the smaller Read handlers. A profile without an inherits
 * value is checked and gets its alias-to-name map at the end of ReadXml. A profile that names a
 * parent stays invalid until Inherit receives a valid parent. Inherit fills empty strings, merges
 * the alias and set tables, and then checks them. The lookup methods rely on the reverse alias
 * map, so they give full results only after ReadXml, or ReadXml followed by Inherit.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;

namespace nWebBox.DeviceProfiles
{
	public class DeviceProfile
	{
		public string Class
		{
			get {return _class;}
		}

		public string Name
		{
			get {return _name;}
		}

		public string Inherits
		{
			get {return _inherits;}
		}

		public string Family
		{
			get {return _family;}
		}

		public string Regexp
		{
			get {return _regExp;}
		}

		public Images Image
		{
			get {return _images;}
		}

		public VirtualChannels VirtualChannel
		{
			get {return _virtualChannels;}
		}

		/// <summary>
		/// Becomes true only at the end of ReadXml for a profile without a parent, or at the end of
		/// a successful Inherit.
		/// </summary>
		public bool Valid
		{
			get {return _valid;}
		}

		private bool _valid = false;

		private string _name = string.Empty;
		private string _inherits = string.Empty;
		private string _class = string.Empty;
		private string _family = string.Empty;
		private string _regExp = string.Empty;

		private Images _images = new Images();
	
		/// <summary>
		/// Keyed by the XML element name, holding that element's name attribute.
		/// </summary>
		private Hashtable _properties = new Hashtable();

		private VirtualChannels _virtualChannels = new VirtualChannels();

		/// <summary>
		/// An empty list turns the channel-name check off, so any name is accepted.
		/// </summary>
		private StringList _validChannelNames = new StringList();
		/// <summary>
		/// Maps a normed channel name to the StringList of its aliases; the list's Name is that
		/// normed name.
		/// </summary>
		private Hashtable _channelAliases = new Hashtable();
		/// <summary>
		/// Inverse of _channelAliases: maps each alias to its normed channel name. Filled by
		/// InitReverseChannelAliases, or shared with the parent in Inherit.
		/// </summary>
		private Hashtable _reverseChannelAliases = new Hashtable();
		private Hashtable _channelSets = new Hashtable();

		public DeviceProfile()
		{
		}

		/// <summary>
		/// A prefix of "inv" gives "inv_overview.png", "inv_neutral.png" and so on. Path is not
		/// touched here.
		/// </summary>
		private void SetImagePrefix(string prefix)
		{
			// Only the file name is stored here; the getters prepend the path.
			_images.Overview = string.Format("{0}_overview.png", prefix);
			_images.Neutral = string.Format("{0}_neutral.png", prefix);
			_images.Ok = string.Format("{0}_ok.png", prefix);
			_images.Error = string.Format("{0}_error.png", prefix);
			_images.ComError = string.Format("{0}_comerror.png", prefix);
		}

		/// <summary>
		/// Throws on the first name missing from the valid list. The profile name is in the message
		/// so the faulty XML file can be found.
		/// </summary>
		private void CheckChannelNames(string[] channelNames)
		{
			if (_validChannelNames.Values.Length == 0)
				return;

			string[] validNames = _validChannelNames.Values;
			bool nameValid;
			foreach (string name in channelNames)
			{
				nameValid = false;
				foreach (string test in validNames)
				{
					if (name == test)
					{
						nameValid = true;
						break;
					}
				}
				if (!nameValid)
					throw new Exception(string.Format("In profile {0}:\nChannel name \"{1}\" is not valid!", Name, name));
			}
		}

		/// <summary>
		/// Checks the normed names, which are the alias table keys, rather than the aliases
		/// themselves, and checks every member of every channel set.
		/// </summary>
		private void CheckChannelNames()
		{
			string[] channelNames = new string[_channelAliases.Keys.Count];
			int i = 0;
			foreach (string normedChannelName in _channelAliases.Keys)
			{
				channelNames[i++] = normedChannelName;
			}
			CheckChannelNames(channelNames);

			foreach (string setName in _channelSets.Keys)
			{
				CheckChannelNames(((StringList)_channelSets[setName]).Values);
			}
		}


		/// <summary>
		/// Entries are only added, never cleared. If two normed names list the same alias,
		/// whichever is enumerated later wins, and Hashtable enumeration order is not defined.
		/// </summary>
		private void InitReverseChannelAliases()
		{
			IDictionaryEnumerator enumer = _channelAliases.GetEnumerator();
			while (enumer.MoveNext())
			{
				StringList aliasesList = (StringList)enumer.Value;
				string normedName = aliasesList.Name;

				foreach (string alias in aliasesList.Values)
				{
					_reverseChannelAliases[alias] = normedName;
				}
			}
		}

		/// <summary>
		/// Parent keys that the child already has are merged into the child's list by
		/// StringList.Combine. Keys that exist only in the child are left as they are.
		/// </summary>
		private void InheritHashtable(Hashtable own, Hashtable parent)
		{
			StringList ownList;
			foreach (DictionaryEntry item in parent)
			{
				// This holds the child's own list; a key the child lacks takes
				// the parent's list object itself, which is shared, not copied.
				ownList = (StringList)own[item.Key];
				if (ownList == null)
					own[item.Key] = item.Value;
				else
					ownList.Combine((StringList)item.Value);
			}
		}

		/// <summary>
		/// ReadSubElements dispatches each child element to ReadProfile. Class falls back to the
		/// profile name when no class element set it. Only a profile whose Inherits equals
		/// string.Empty is validated here.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			XReader xReader = new XReader(reader);
			_name = xReader.GetAttribute("name", "NO NAME");
			_inherits = xReader.GetAttribute("inherits");
			xReader.ProcessElement += new XmlHandler(ReadProfile);
			xReader.ReadSubElements();
			if (_class == string.Empty)
				_class = _name;

			if (Inherits == string.Empty)
			{
				CheckChannelNames();
				InitReverseChannelAliases();
				_valid = true;
			}
		}

		/// <summary>
		/// Any element name not listed throws, naming the profile, so a misspelt element stops the
		/// load.
		/// </summary>
		private void ReadProfile(XmlReader reader)
		{
			switch (reader.Name)
			{
				case "identification":
					_regExp = reader.GetAttribute("regexp");
					break;
				case "class":
					_class = reader.GetAttribute("name");
					break;
				case "family":
					_family = reader.GetAttribute("name");
					break;
				case "images":
					XReader.ReadSubElements(reader, new XmlHandler(ReadImages));
					break;
				case "virtual_channels":
                    XReader.ReadSubElements(reader, new XmlHandler(ReadVirtualChannels));
					break;
				case "valid_channels":
					// A second valid_channels element replaces the first instead of adding to it.
					_validChannelNames = new StringList();
					_validChannelNames.ReadXml(reader);
					break;
				case "channel_aliases":
                    XReader.ReadSubElements(reader, new XmlHandler(ReadChannelAliases));
					break;
				case "channel_sets":
                    XReader.ReadSubElements(reader, new XmlHandler(ReadChannelSets));
					break;
				case "properties":
                    XReader.ReadSubElements(reader, new XmlHandler(ReadProperties));
					break;
				default:
					throw new Exception(string.Format("In profile {0}: Unrecognized XML element: {1}!", Name, reader.Name));
			}
		}

		/// <summary>
		/// Elements are handled in document order. A "default" element overwrites any file names
		/// set before it, and explicit elements after it override single names.
		/// </summary>
		private void ReadImages(XmlReader reader)
		{
			switch (reader.Name)
			{
				case "path":
					_images.Path = reader.GetAttribute("name");
					break;
				case "neutral":
					_images.Neutral = reader.GetAttribute("name");
					break;
				case "ok":
					_images.Ok = reader.GetAttribute("name");
					break;
				case "error":
					_images.Error = reader.GetAttribute("name");
					break;
				case "com_error":
					_images.ComError = reader.GetAttribute("name");
					break;
				case "overview":
					_images.Overview = reader.GetAttribute("name");
					break;
				case "default":
					SetImagePrefix(reader.GetAttribute("prefix"));
					break;
				default:
					throw new Exception(string.Format("In profile {0}: Unrecognized XML element: {1}!", Name, reader.Name));
			}
		}

		private void ReadProperties(XmlReader reader)
		{
			// Any element name is accepted here. A repeated name keeps the last value, and a
			// missing name attribute stores null.
			_properties[reader.Name] = reader.GetAttribute("name");
		}

		private void ReadVirtualChannels(XmlReader reader)
		{
            switch (reader.Name)
            {
                case "energy_today":
                    _virtualChannels.EnergyToday = reader.GetAttribute("name");
                    break;
                case "energy_total":
                    _virtualChannels.EnergyTotal = reader.GetAttribute("name");
                    break;
                case "energy_output":
                    _virtualChannels.EnergyOutput = reader.GetAttribute("name");
                    break;
                default:
                    throw new Exception(string.Format("In profile {0}: Unrecognized XML element: {1}!", Name, reader.Name));
            }
		}

		private void ReadChannelAliases(XmlReader reader)
		{
			if (reader.Name == "channel")
			{
				StringList aliases = new StringList();
				aliases.ReadXml(reader);
				// A repeated normed channel name replaces the earlier alias list.
				_channelAliases[aliases.Name] = aliases;
			}
			else
				throw new Exception(string.Format("In profile {0}: Unrecognized XML element: {1}!", Name, reader.Name));
		}

		private void ReadChannelSets(XmlReader reader)
		{
			if (reader.Name == "set")
			{
				StringList set = new StringList();
				set.ReadXml(reader);
				_channelSets[set.Name] = set;
			}
			else
				throw new Exception(string.Format("In profile {0}: Unrecognized XML element: {1}!", Name, reader.Name));
		}

		/// <summary>
		/// An unknown property returns string.Empty. A property stored without a name attribute
		/// returns null.
		/// </summary>
		public string GetPropertie(string propertieName)
		{
			if (_properties.Contains(propertieName))
				return (string)_properties[propertieName];
			else
				return string.Empty;
		}

		/// <summary>
		/// Never returns null; an unknown normed name gives an empty array.
		/// </summary>
		public string[] GetChannelAliases(string normedChannelName)
		{
			StringList channelAliases = (StringList)_channelAliases[normedChannelName];
			if (channelAliases == null)
				return new string[0];		// Return empty array
			else
				return channelAliases.Values;
		}

		/// <summary>
		/// Unknown aliases pass through unchanged. Before the reverse map is built, every input is
		/// returned as it is.
		/// </summary>
		public string GetChannelName(string alias)
		{
			string normedChannelName = (string)_reverseChannelAliases[alias];
			if (normedChannelName == null)
				return alias;   // Return the string unchanged
			else
				return normedChannelName;
		}

		public string[] GetChannelSet(string setName)
		{
			StringList channelSet = (StringList)_channelSets[setName];
			if (channelSet == null)
				return new string[0];		// Return empty array
			else
				return channelSet.Values;
		}

		/// <summary>
		/// A null parent throws. An invalid parent returns false and leaves this profile untouched
		/// and invalid. Regexp, Class, Name and properties are not taken from the parent.
		/// </summary>
		public bool Inherit(DeviceProfile parent)
		{
			if (parent == null)
				throw new Exception(string.Format("In profile {0}: Parent profile not valid!", Name));

			if (!parent.Valid)
				return false;

			// Only a family that is still string.Empty takes the parent's value.
			StringUtil.Inherit(ref _family, parent._family);
			_images.Inherit(parent._images);
			
			_virtualChannels.Inherit(parent._virtualChannels);

			// Parent aliases are merged in first; with no aliases at all the child shares the
			// parent's reverse map object, otherwise it is built from the merged aliases.
			InheritHashtable(_channelAliases, parent._channelAliases);
			if (_channelAliases.Count == 0)
				_reverseChannelAliases = parent._reverseChannelAliases;
			else
				InitReverseChannelAliases();

			InheritHashtable(_channelSets, parent._channelSets);
			// Valid names are merged before the check, so inherited aliases and sets are checked
			// against the combined list.
			_validChannelNames.Combine(parent._validChannelNames);
			// If this throws, the merged tables stay in place but _valid remains false.
			CheckChannelNames();
			_valid = true;
			return true;
		}

		/// <summary>
		/// The image lines come from the getters, so they already include the path. The
		/// valid-channel section appears only when that list is non-empty.
		/// </summary>
		public override string ToString()
		{
			StringBuilder strBuilder = new StringBuilder();
			strBuilder.Append(string.Format("Name        = {0}\n", Name));
			strBuilder.Append(string.Format("Inherits    = {0}\n", Inherits));
			strBuilder.Append(string.Format("Family      = {0}\n", Family));
			strBuilder.Append(string.Format("Regexp      = {0}\n", Regexp));

			strBuilder.Append(string.Format("\nImages:\n-------\n"));
			strBuilder.Append(string.Format("Overview    = {0}\n", Image.Overview));
			strBuilder.Append(string.Format("Neutral     = {0}\n", Image.Neutral));
			strBuilder.Append(string.Format("Ok          = {0}\n", Image.Ok));
			strBuilder.Append(string.Format("Error       = {0}\n", Image.Error));
			strBuilder.Append(string.Format("ComError    = {0}\n", Image.ComError));

			strBuilder.Append(string.Format("\nVirtual Channels:\n-----------------\n"));
			strBuilder.Append(string.Format("EnergyToday = {0}\n", VirtualChannel.EnergyToday));
			strBuilder.Append(string.Format("EnergyTotal = {0}\n", VirtualChannel.EnergyTotal));
			strBuilder.Append(string.Format("EnergyOutput= {0}\n", VirtualChannel.EnergyOutput));

			strBuilder.Append(string.Format("\nChannel-aliases:\n----------------\n"));
			foreach (string aliasesName in _channelAliases.Keys)
			{
				strBuilder.Append(string.Format("{0}\n", ((StringList)_channelAliases[aliasesName]).ToString()));
			}

			strBuilder.Append(string.Format("\nChannel-sets:\n-------------\n"));
			foreach (string setName in _channelSets.Keys)
			{
				strBuilder.Append(string.Format("{0}\n", ((StringList)_channelSets[setName]).ToString()));
			}

			if (_validChannelNames.Values.Length > 0)
			{
				strBuilder.Append(string.Format("\nValid channels:\n---------------\n"));
				strBuilder.Append(string.Format("{0}\n", _validChannelNames.ToString()));
			}
			return strBuilder.ToString();
		}
	}
}
