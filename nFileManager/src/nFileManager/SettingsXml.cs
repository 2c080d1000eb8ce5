using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using nXmlEncoder; // Write owc settings 

namespace nFileManager
{
	/// <summary>
	/// This class provides import and export functions for general
	/// settings.xml based applications.
	/// </summary>
	public class SettingsXml
	{
		/// <summary>
		/// This class is used to store a settings entry from within a settings file
		/// </summary>
		public class SettingObj
		{
			private string _Table;
			private string _Key;
			private string _Value;
			/// <summary>
			/// Define a database table that this settingsobject belongs to as default
			/// table in export command
			/// 
			/// Combine Table with Key to ensure uniqueness!
			/// </summary>
			public string Table
			{
				get { return _Table; }
			}
			/// <summary>
			/// Key is unique on Table
			/// </summary>
			public string Key
			{
				get { return _Key; }
			}
			/// <summary>
			/// Value of object
			/// </summary>
			public string Value
			{
				get { return _Value; }
				set { _Value = value; }
			}
			/// <summary>
			/// Initialize a new settings object
			/// </summary>
			/// <param name="table">Table name to associate with this value</param>
			/// <param name="key">Key for value; Combine (table,key) to ensure unique values</param>
			/// <param name="val">Value in array</param>
			public SettingObj(string table, string key, string val)
			{
				_Table = table;
				_Key = key;
				_Value = val;
			}

		}

		/// <summary>
		/// Import a settings.xml based file into SettingObj array
		/// </summary>
		/// <param name="drive">Drive where the settings xml file is stored</param>
		/// <param name="path">Virtual or real driectory</param>
		/// <param name="xmlFileName">Filename of xml input file; already in settings standard format
		/// '&lt;WebBox&gt;&lt;settingstable..'</param>
		/// <param name="Settings">Settings objects are output links to settings collection
		/// where the file outputs a collection of settings at exit of function</param>
		/// <returns>Whether importing settings was successful</returns>
		public static bool ImportSettings(Drive drive, string path, string xmlFileName, out SettingObj[] Settings)
		{

			try
			{
				if (!(cFileManager.cFile.Exists(drive, path, xmlFileName)))
				{
					Settings = new SettingObj[0];
					return false;
				}

				byte[] data; // Get file contents

				if (cFileManager.cFile.Read(drive, path, xmlFileName, out data) != 0)
				{
					Settings = new SettingObj[0];
					return false;
				}

				System.IO.MemoryStream memory = new System.IO.MemoryStream(data);

				XmlTextReader XReader = new XmlTextReader(memory);
				// With no resolver, no external entity or DTD is fetched while parsing.
				XReader.XmlResolver = null; // Do not resolve external entities

				ArrayList Entries = new ArrayList();
				string ParentNodeName = String.Empty;
				string NodeName = String.Empty;
				string NodeValue = String.Empty;

				SettingObj NewSetting;

				while (XReader.Read())
				{
					// Depth 1 is a table element directly under the root. Its name becomes the
					// table of each following add entry.
					switch (XReader.Depth)
					{						
						case 1:
							NodeName = XReader.Name; // <LastError> id data </LastError> => NodeName = "LastError"
							ParentNodeName = NodeName;
							break;
						// Add entries are taken at depth 2 or 3; a missing key or value attribute
						// gives a null field.
						case 2: case 3 : // Root Stuff -> without '<msgdata...' etc.
							NodeName = XReader.Name;
							NodeValue = XReader.Value;

							// Read out each configuration file entry table part
							if (NodeName == "add") 
							{
								NewSetting = new SettingObj(ParentNodeName, XReader.GetAttribute("key"), XReader.GetAttribute("value"));
								Entries.Add(NewSetting);
							}
							break;
						// Anything else would be the root node, because it does not contain data at all!
					}
				}


				// Entries keep the order they appear in the file.
				Settings = new SettingObj[Entries.Count];
				Entries.CopyTo(Settings);

				return true;
			}
			catch
			{
				Settings = new SettingObj[0];
				return false;
			}
		}
		/// <summary>
		/// Export settings to a xml based file for .Net as file resource
		/// </summary>
		/// <remarks>Settings of the same table should follow each other.</remarks>
		/// <example>
		/// SettingObj[] settings = new SettingObj[4];
		/// 
		/// SettingObj Setting1 = new SettingObj("testtable","id","1");
		///	settings[0] = Setting1;
		///	SettingObj Setting2 = new SettingObj("testtable","data","Test Data");
		///	settings[1] = Setting2;
		///	SettingObj Setting3 = new SettingObj("table2","id","1");
		///	settings[2] = Setting3;
		///	SettingObj Setting4 = new SettingObj("table2","data","Testsite 2");
		///	settings[3] = Setting4;
		///	
		///	canAccessAll = nFileManager.SettingsXml.ExportSettings(drive, path, "testsettings.xml", settings);
		///</example>
		/// <param name="drive">Drive where to store resource</param>
		/// <param name="path">Path where to store directory</param>
		/// <param name="xmlFileName">Filename that where to export the sttings</param>
		/// <param name="Settings">The settings that should be content of remote file</param>
		/// <returns>Whether export was successful</returns>
		public static bool ExportSettings(Drive drive, string path, string xmlFileName, SettingObj[] Settings)
		{
			try
			{
				string tablename = string.Empty;

				// Write out a memory stream to hold
				MemoryStream memory = new MemoryStream();

				// Generate XmlTextWriter for standard UTF-8 encoded memory
				XmlTextWriter XWriter = new XmlTextWriter(memory, Encoding.UTF8);
				XWriter.Formatting = Formatting.Indented; // Allows better control on xml
				XWriter.Namespaces = false;

				// Write out the XML data prefix
				XWriter.WriteStartDocument();  // Add <?xml version..        

				// Create the root element <WebBox>, which will contain all other configuration
				// settings.
				// <WebBox>
				XWriter.WriteStartElement("WebBox"); 

				// With no settings the table name stays empty, and writing an element with an
				// empty name throws, so export returns false.
				if (Settings.Length>0) tablename = Settings[0].Table;
				
				XWriter.WriteStartElement(tablename); 
                
			foreach (SettingObj Setting in Settings)
			{
				// A new table element is started each time the table changes, so settings of one
				// table must come one after another or the table appears twice.
				if (tablename != Setting.Table)
				{
					XWriter.WriteEndElement();
					tablename = Setting.Table;
					XWriter.WriteStartElement(tablename); 
				}

				XWriter.WriteStartElement("add");
				XWriter.WriteAttributeString("key", null, Setting.Key);
				XWriter.WriteAttributeString("value", null, Setting.Value);
				XWriter.WriteEndElement();
			}
				XWriter.WriteEndElement();
				XWriter.WriteEndElement();

				XWriter.Flush(); // So that you can include the file directly

				// GetBuffer can be longer than the data, so only memory.Length bytes are written.
				if (cFileManager.cFile.Write(drive,path,xmlFileName,memory.GetBuffer(), 0, (int)memory.Length) == 0) // Write out the file 
					return true;
			}
			catch{}

			return false;
		}
	}
}
