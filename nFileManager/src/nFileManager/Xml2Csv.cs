using System;
using System.IO;
using System.Text;
using System.Xml;

namespace nFileManager
{
	/// <summary>
	/// Flattens an XML data set into CSV. Each run of same-named depth-1 elements gets a header
	/// line, followed by one row per element.
	/// </summary>
	public class Xml2Csv
	{
		/// <summary>
		/// Every line ends in CR LF, including the last line written.
		/// </summary>
		private static readonly byte[] LINE_DELIM = new byte[]{ 0x0d, 0x0a };
		private const string VALUE_DELIM = ",";

		public static int Convert(MemoryStream xmlStream, out MemoryStream csvStream)
		{
			try
			{
				csvStream = new MemoryStream();

				// XML reader from the XML MemoryStream
				XmlTextReader xmlReader = new XmlTextReader(xmlStream);
				xmlReader.XmlResolver = null;

				// Used to write to the CSV MemoryStream as bytes
				Encoding asciiEncoding = new ASCIIEncoding();

				// Used to build strings that contain all our columns
				StringBuilder columnHeaders = new StringBuilder();
				StringBuilder currentRow = null;

				// Tracking the current record name and the number of lines written
				string curRecord = string.Empty;
				bool recordStart = false;
				bool elementRead = false;
				int totalRecord = 0;
				int reIndex = 0;

				while (xmlReader.Read())
				{
					switch (xmlReader.Depth)
					{
						case 1: // New element.
							// A depth-1 name that differs from the previous one starts a new
							// table. Its header begins with the table name, and its row index
							// restarts at 1.
							if (xmlReader.Name != string.Empty && curRecord != xmlReader.Name)
							{ // Start a new record and its column header
								curRecord = xmlReader.Name;
								recordStart = true;
								elementRead = false;

								reIndex = 1;
								columnHeaders = new StringBuilder();
								columnHeaders.Append(xmlReader.Name);
							}
							else
							{ // Write current csv row and seek to new line
								if (currentRow != null)
								{
									// The header is written only once the table's first row is
									// complete. A blank line separates it from earlier output.
									if (recordStart)
									{ // Write column header
										if (totalRecord > 0)
										{
											csvStream.Write( LINE_DELIM, 0, LINE_DELIM.Length );
										}

										// The byte count is the string's character length, which
										// matches the ASCII output only when there is one byte per
										// character.
										csvStream.Write(asciiEncoding.GetBytes(columnHeaders.ToString()), 0, columnHeaders.ToString().Length);
										csvStream.Write( LINE_DELIM, 0, LINE_DELIM.Length );
										totalRecord++;
										recordStart = false;
									}

									if (elementRead)
									{ // Write csv body
										csvStream.Write(asciiEncoding.GetBytes(currentRow.ToString()), 0, currentRow.ToString().Length);
										csvStream.Write( LINE_DELIM, 0, LINE_DELIM.Length );

										totalRecord++;
										reIndex++;
										elementRead = false;
									}
								}

								// A depth-1 node with no child values still throws away the row
								// started for it, but reIndex is not advanced.
								currentRow = null;
							}

							// Write to a new body row object
							currentRow = new StringBuilder();
							// Each row starts with its running index, so columns line up under the
							// header that starts with the table name.
							currentRow.Append(reIndex);
							
							break;

						case 2:
							if (currentRow != null)
							{									
								// The header gets a column only while the table's first row is
								// being read. Later records must have the same child elements in
								// the same order.
								if (xmlReader.MoveToContent() == XmlNodeType.Element)
								{									
									// Add the column name to the write buffer
									if (recordStart)
									{ // Write column header
										if (columnHeaders.Length != 0 )
										{
											columnHeaders.Append(VALUE_DELIM);
										}
										columnHeaders.Append( xmlReader.Name );
									}

									// Add the value to the write buffer
									string data = QuoteValue(xmlReader.ReadString());
									if ( currentRow.Length != 0 )
									{
										currentRow.Append(VALUE_DELIM);
									}
									currentRow.Append( data );
									elementRead = true;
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
				csvStream = null;

				// Write the exception and return an error
				Console.WriteLine("{0}", ex.Message);
				return -1;
			}
		}

		/// <summary>
		/// Only values containing a comma are quoted, and embedded quotes are not escaped. For
		/// example, a,b becomes "a,b".
		/// </summary>
		private static string QuoteValue(string val)
		{
			if (val != null && -1 < val.IndexOf(VALUE_DELIM))
			{
				val = "\"" + val + "\"";
			}
			return val;
		}
	}
}
