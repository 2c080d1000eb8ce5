/*
 * Walks the child elements of an XmlReader's current element and passes each start tag to a
 * ProcessElement handler. ReadSubElements reads forward until the end tag named like the starting
 * element, raising the event for every element met, nested ones included unless the handler reads
 * past them. The static overload attaches a handler and runs this in one call.
 */
using System.Xml;

namespace nWebBox.DeviceProfiles
{
	public class XReader
	{
		private XmlReader _reader;

		private event XmlHandler _processElement;

		public event XmlHandler ProcessElement
		{
			add
			{
				_processElement += value;
			}
			remove
			{
				_processElement -= value;
			}
		}

		public XReader(XmlReader reader)
		{
			_reader = reader;
		}

		/// <summary>
		/// Returns deflt when the attribute is absent; the reader is moved back to the element in
		/// either case.
		/// </summary>
		public static string GetAttribute(XmlReader reader, string name, string deflt)
		{
			string result = deflt;
			if (reader.HasAttributes)
			{
				while (reader.MoveToNextAttribute())
					if (reader.Name == name)
					{
						result = reader.Value;
						break;
					}
			}
			reader.MoveToElement();
			return result;
		}

		public static string GetAttribute(XmlReader reader, string name)
		{
			return GetAttribute(reader, name, string.Empty);
		}

		public string GetAttribute(string name)
		{
			return XReader.GetAttribute(_reader, name);
		}

		public string GetAttribute(string name, string deflt)
		{
			return XReader.GetAttribute(_reader, name, deflt);
		}

		public void ReadSubElements()
		{
			// An empty element has no end tag, so reading on would leave its scope.
			if (_reader.IsEmptyElement)
			{
				return;
			}
			string head = _reader.Name;
			while (_reader.Read())
			{
				switch (_reader.NodeType)
				{
					case XmlNodeType.Element:
						_processElement(_reader);
						break;
					case XmlNodeType.EndElement:
						if (_reader.Name == head)
							return;
						break;
				}
			}
		}

		public static void ReadSubElements(XmlReader reader, XmlHandler xmlHandler)
		{
			XReader xr = new XReader(reader);
			xr.ProcessElement += xmlHandler;
			xr.ReadSubElements();
		}
	}
}
