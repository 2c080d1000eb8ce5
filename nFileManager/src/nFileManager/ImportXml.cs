using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace nFileManager
{
	/// <summary>
	/// Gathers the chosen columns of one named table from an XML data set. Each record is added as
	/// a string array in the order given by columnNames.
	/// </summary>
	public class ImportXml
	{
		/// <summary>
		/// Reads the records of the given table from an xml stream,
		/// collects the requested columns of each record into a string array
		/// and adds the arrays to the list provided in the ref parameter.
		/// </summary>
		public static int ParseXml(MemoryStream xmlStream, string tableName, string[] columnNames, ref ArrayList dataList)
		{
			try
			{
				string curRecord = string.Empty;
				XmlTextReader xmlReader = new XmlTextReader(xmlStream);
				xmlReader.XmlResolver = null;
				Encoding asciiEncoding = new ASCIIEncoding();

				int columnSize = columnNames.Length;
				int columnCount = 0;
				string[] curData = new string[columnSize];

				for (int i = 0; i < columnSize; i++)
				{
					curData[i] = null;
				}

				while (xmlReader.Read())
				{
					switch (xmlReader.Depth)
					{
						case 1: // New element.
							// When a new table name appears, the rows in progress are dropped.
							// Rows are added only when a repeat of the same name is seen.
							if (xmlReader.Name != string.Empty && curRecord != xmlReader.Name)
							{ // Remember the name of the new record
								curRecord = xmlReader.Name;
							}
							else if (columnCount == columnSize)
							{ // Save current row and create new row buffer
								dataList.Add( curData );
								// Clearing curRecord makes the next depth-1 node count as a new
								// table. That node only sets the name and adds nothing, so the
								// record after an added row is skipped.
								curRecord = string.Empty;
							}

							curData = new string[columnSize];

							for (int i = 0; i < columnSize; i++)
							{
								curData[i] = null;
							}

							columnCount = 0;
							break;

						case 2:
							// Check table and field names.
							if (tableName == curRecord)
							{
								if (xmlReader.MoveToContent() == XmlNodeType.Element)
								{							
									for (int i =0 ; i < columnSize; i++)
									{
										// A repeated column name keeps only its first value, so
										// duplicates do not push columnCount past columnSize.
										if (columnNames[i] == xmlReader.Name && curData[i] == null)
										{
											curData[i] = xmlReader.ReadString();
											columnCount++;
											break;
										}
									}
								}
							}
							
							break;
					}
				}

				// Return zero for success
				return 0;
			}
			catch (Exception ex)
			{
				// Reset data list for exception
				dataList.Clear();

				// Write the exception and return an error
				Console.WriteLine("{0}", ex.Message);
				return -1;
			}
		}
	}
}
