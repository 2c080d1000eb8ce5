/*
 * Loads Modbus profiles from XML files and caches them by file path. The indexer returns a cached
 * profile or has ReadProfile deserialize the file into the cache first. Any exception during
 * loading is swallowed, leaving the cache unchanged, so the indexer yields null.
 */
namespace Modbus.Data
{
    using nFileManager;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using XMLModbusProfile;

    internal class ProfileManager
    {
        /// <summary>
        /// Cache keyed by profile file path; entries are only added, never removed.
        /// </summary>
        Dictionary<string, ModbusProfile> Data_;

        public ProfileManager()
        {
            Data_ = new Dictionary<string, ModbusProfile>();
        }

        /// <summary>
        /// Only the pair's Value is used, as both the file path and the cache key; the Key is
        /// ignored.
        /// </summary>
        public ModbusProfile this[KeyValuePair<string, string> Data]
        {
            get
            {
                ModbusProfile Ret = null;
                if (Data_.ContainsKey(Data.Value) || (!Data_.ContainsKey(Data.Value) && ReadProfile(Data)))
                {
                    Ret = Data_[Data.Value];
                }
                return Ret;
            }
        }

        private bool ReadProfile(KeyValuePair<string, string> Data)
        {
            bool Ret = false;
            if (!Data_.ContainsKey(Data.Value))
            {
                try
                {
                    TextReader xtr = new StreamReader(Data.Value);
                    if (xtr != null)
                    {
                        XmlSerializer xs = new XmlSerializer(typeof (ModbusProfile));
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // DTDs are parsed, but with a null resolver no external resources are
                        // fetched.
                        settings.ProhibitDtd = false;
                        settings.XmlResolver = null;
                        XmlReader xr = XmlReader.Create(xtr, settings);
                        ModbusProfile mp = (ModbusProfile) xs.Deserialize(xr);
                        xtr.Close();
                        Data_[Data.Value] = mp;
                        Ret = true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return Ret;
        }
    }
}
