namespace nWebBox.DeviceProfiles
{
	using System;
	using System.Xml;
	using System.Collections;

	/// <summary>
	/// Represents an xml element (= string array) 
	/// of the device profile.
	/// </summary>
	public class StringList
	{
		private bool _inherit = true;
		private string _name = String.Empty;
		private string[] _values = new string[0];
		private ArrayList _tmpValues = null;

		public string Name
		{
			get { return _name; }
		}

		public string[] Values
		{
			get { return _values; }
		}

		public StringList()
		{
		}

		public void ReadXml(XmlReader reader)
		{
			XReader oXr = new XReader(reader);

			_name = oXr.GetAttribute("name");
			// Any mode other than "replace", including a missing attribute, keeps inheritance on,
			// so Combine will append the base list.
			_inherit = (oXr.GetAttribute("mode") != "replace");
			_tmpValues = new ArrayList();	//clear temp list

			oXr.ProcessElement += new XmlHandler(ReadListElement);

			oXr.ReadSubElements();

			// The temporary list lives only while one ReadXml call runs; ReadListElement relies on
			// it being non-null.
			_values = new string[_tmpValues.Count];  _tmpValues.CopyTo(_values); //copy temp list to final array
			_tmpValues = null;	//clear temp list
		}

		private void ReadListElement(XmlReader reader)
		{
			switch (reader.Name)
			{
				case "channel":
				case "alias":

					_tmpValues.Add(XReader.GetAttribute(reader, "name"));

					break;

				default:

					// Only channel and alias children are accepted; any other child element aborts
					// reading the whole list.
					throw new Exception("Unrecognized XML element!");
			}
		}

		/// <summary>
		/// Combines this list with a list that was inherited from a 
		/// base device.
		/// </summary>
		/// <remarks>
		/// We need this extra method to garantee that any secondary 
		/// attributes (xml-attributes that were read by XReader.ProcessOneAttribute)
		/// are not lost.
		/// </remarks>
		/// <param name="source"></param>
		public void Combine(StringList source)
		{
			// Own entries come first and inherited ones are appended, e.g. own [a,b] plus base [c]
			// gives [a,b,c]. In replace mode the source is ignored.
			if (_inherit)
			{
				// empty source list ?
				if (_values.Length == 0)
				{
					//use directly the source lists
					_values = source.Values;
				}
				else
				{
					//combine both value lists to a new array
					string[] newValues = new string[_values.Length + source.Values.Length];
					_values.CopyTo(newValues, 0);
					source._values.CopyTo(newValues, _values.Length);

					_values = newValues;
				}
			}
		}

		public override string ToString()
		{
			System.Text.StringBuilder oSb = new System.Text.StringBuilder();

			if (_name.Length == 0)
			{
				oSb.Append("[ ");
			}
			else
			{
				oSb.Append(string.Format("{0} = [", _name));
			}

			foreach(string value in _values)
			{
				oSb.Append(string.Format(" \"{0}\"", value));
			}

			oSb.Append(" ]");

			return oSb.ToString();
		}
	}
}
