/*
 * A SortedList subclass that maps string keys to object-array rows, with positions laid out by a
 * cColumns list, and converts them to and from XML. Derived tables declare their columns in the
 * constructor and add rows through the protected AddItem. WriteXml writes one element named after
 * the table for each entry, containing a Key child and one child per column, with each value
 * formatted by its runtime type. ReadXml parses that same shape, converts the text by each
 * declared column type, and adds the rows back through AddItem.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
#pragma warning disable

namespace nHashDataBase
{
	/// <summary>
	/// HashDataTable serializes a SortedList in a simple xml file like dataset.
	/// Actually used in DataBase.
	/// </summary>
	public class HashDataTable : SortedList
	{
		private string m_tableName;	// xml schema element for the hash
		internal cColumns Columns
		{
			get { return m_columns; }
		}
		private readonly cColumns m_columns = new cColumns();

		internal HashDataTable(string tableName)
		{
			TableName = tableName;
		}
		
		private string TableName
		{
			get
			{
				return m_tableName;
			}
			set
			{
				m_tableName = value;
			}
		}

		/// <summary>
		/// Returns a separate array of the keys in sorted order, so later changes to the table do
		/// not affect it.
		/// </summary>
		internal string[] KeyList
		{
			get
			{
				string[] keys = new string[this.Count];
				this.Keys.CopyTo(keys, 0);
				return keys;
			}
		}

		protected void AddItem(string key, object[] dat)
		{
			// The indexer adds a new row or replaces the row already under that key.
			this[key] = dat;
		}

		/// <summary>
		/// values must have at least as many elements as there are columns, because each column
		/// index reads values[i].
		/// </summary>
		private void ObjectToXml(string key, object[] values, XmlTextWriter xmlWriter)
		{
			xmlWriter.WriteStartElement(TableName);
				
			xmlWriter.WriteStartElement("Key");
			xmlWriter.WriteString(key);
			xmlWriter.WriteEndElement();
			
			for(int i=0; i<m_columns.Count; i++)
			{
				xmlWriter.WriteStartElement(m_columns.Name(i));

				if (values[i] != null)
				{
					Type type = values[i].GetType();

					// Decimal and other types are written with ToString() in the current culture.
					// DateTime uses the sortable "s" pattern, which has no fraction or zone.
					if (type == typeof(decimal))
						xmlWriter.WriteString(values[i].ToString());
					else if (type == typeof(string))
						xmlWriter.WriteString((string)values[i]);
					else if (type == typeof(DateTime))
						xmlWriter.WriteString(((DateTime)values[i]).ToString("s"));
					else
						xmlWriter.WriteString(values[i].ToString());
				}
				else
					xmlWriter.WriteString(String.Empty);

				xmlWriter.WriteEndElement();
			}
				
			xmlWriter.WriteEndElement();
		}

		public void WriteXml(MemoryStream xmlStream)
		{
			// No root element is written here, and the writer is not closed, so the caller's
			// stream stays open.
			XmlTextWriter xmlStorageFile = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8);
			xmlStorageFile.Formatting = Formatting.Indented;
			xmlStorageFile.Namespaces = false;

			foreach(System.Collections.DictionaryEntry entry in this)
			{
				object[] values = (object[])entry.Value;
				ObjectToXml((string)entry.Key, values, xmlStorageFile);
			}

			xmlStorageFile.Flush();
			// CR and LF are written after the flush, so they follow the last element.
			xmlStream.WriteByte((byte)0x0d);
			xmlStream.WriteByte((byte)0x0a);
		}

		public void ReadXml(MemoryStream xmlStream)
		{
			// The stream is rewound, so reading always starts at the beginning, whatever position
			// the caller left.
			xmlStream.Position = 0;
			XmlTextReader xmlStorageFile = new XmlTextReader(xmlStream);
			// With no resolver, external resources referenced by the XML are not loaded.
			xmlStorageFile.XmlResolver = null;
			bool fTable = false;
			string strKey = String.Empty;
			Hashtable ht = new Hashtable();
			
			try
			{
				while (xmlStorageFile.Read())
				{
					switch (xmlStorageFile.NodeType)
					{
						case XmlNodeType.Element: // The node is an element.

							// A table-named element at depth 1 starts a new row and discards the
							// fields collected for the previous one.
							if ((xmlStorageFile.Depth == 1) && (xmlStorageFile.Name == TableName))
							{
								fTable = true;
								ht.Clear();
							}

							while (xmlStorageFile.MoveToNextAttribute()) ; // Read the attributes.

							// Each child at depth 2, whether "Key" or a column name, becomes the
							// field that the next text is stored under.
							if (xmlStorageFile.Depth == 2)
							{
								if (fTable)
									strKey = xmlStorageFile.Name;
							}

							// An empty element such as <Value/> produces no text node, so an empty
							// string is stored for it explicitly.
							if (xmlStorageFile.IsEmptyElement && (xmlStorageFile.Depth == 2))
							{
								if (fTable)
									ht[strKey] = String.Empty;
							}

							break;

						case XmlNodeType.Text: // Store the text of the element.

							// Text at depth 3 is the content of the current field element.
							if (xmlStorageFile.Depth == 3)
							{
								if (fTable)
									ht[strKey] = xmlStorageFile.Value;
							}

							break;

						// CDATA is stored without the depth and row checks that apply to text.
						case XmlNodeType.CDATA:
							ht[strKey] = xmlStorageFile.Value;
							break;
						
						case XmlNodeType.Whitespace: // Store the text of the element.

							if (xmlStorageFile.Depth == 3)
							{
								if (fTable)
									ht[strKey] = xmlStorageFile.Value;
							}

							break;

						case XmlNodeType.EndElement: // The end of the element.

							// When the row element closes, the collected fields are converted into
							// an array in column order.
							if ((xmlStorageFile.Depth == 1) && (xmlStorageFile.Name == TableName))
							{
								object[] dat = new object[m_columns.Count];

								for (int i=0; i<m_columns.Count; i++)
								{
									// The first missing column stops the fill, and every later
									// position stays null.
									if (!ht.Contains(m_columns.Name(i)))
										break;

									Type type = m_columns.Type(i);

									if (type == typeof(String))
									{
										dat[i] = ht[m_columns.Name(i)];
									}
									else if (type == typeof(DateTime))
									{
										// DateTime.Parse and decimal.Parse use the current
										// culture. A parse failure jumps to the catch, which
										// abandons the rest of the stream; rows already added
										// stay.
										dat[i] = DateTime.Parse((string)ht[m_columns.Name(i)]);
									}
									else if (type == typeof(decimal))
									{
										dat[i] = decimal.Parse((string)ht[m_columns.Name(i)]);
									}
									else break;
								}

								// A row without a Key child is dropped.
								if (ht.Contains(m_columns.KeyName))
									AddItem((string)ht[m_columns.KeyName], dat);
							}
							break;
					}
				}
			}
			catch(Exception ex)
			{
				nWbLogging.cEventLog.Exception("HashDataBase:ReadXml:" + TableName, ex.Message);
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Holds the ordered list of column names and types. A column's index is its position in
		/// every row array.
		/// </summary>
		internal class cColumns
		{
			private struct ColumnItem
			{
				internal string _name;
				internal Type _type;
			}

			private string m_KeyName; // Name of the column that is defined as Key
			public string KeyName
			{
				get { return m_KeyName; }
				private set { m_KeyName = value; }
			}

			private readonly System.Collections.Generic.List<ColumnItem> _columnList = new System.Collections.Generic.List<ColumnItem>();

			internal cColumns()
			{
				// The key column name is fixed as "Key", because its setter is private and only
				// the constructor calls it.
				KeyName = "Key";
			}

			internal int Count
			{
				get { return _columnList.Count; }
			}

			/// <summary>
			/// Names are not checked for duplicates. Order of addition sets the row position.
			/// </summary>
			internal void Add(string columnName, Type type)
			{
				ColumnItem columnItem = new ColumnItem();

				columnItem._name = columnName;
				columnItem._type = type;

				_columnList.Add(columnItem);
			}

			internal Type Type(int colIndex)
			{
				return _columnList[colIndex]._type;
			}
		
			internal String Name(int colIndex)
			{
				return _columnList[colIndex]._name;
			}
		}
	}
}
