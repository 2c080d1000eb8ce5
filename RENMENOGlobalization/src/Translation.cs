/*
 * Loads translation catalog XML files into an in-memory key-to-text table and answers lookups from
 * it, returning a fallback when a key is missing or empty. Each instance rereads all its added
 * files on every load and merges them into one dictionary. A static registry maps file names to
 * instances so UpdateDictionaries can reload them all, and each completed load raises
 * OnCultureChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using RENMENO.Diagnostics;


namespace RENMENO.Globalization
{
    public delegate void CultureChangedEventCallbackHandler();

    public class Translation: ITranslation
    {
        /// <summary>
        /// Keyed by file name only, not full path, so instances loading same-named files share one
        /// slot and the later registration wins.
        /// </summary>
        private static readonly Dictionary<string, Translation> _instances = new Dictionary<string, Translation>();

        /// <summary>
        /// Loads only add or overwrite entries and never clear it, so keys dropped from a file keep
        /// their old text.
        /// </summary>
        private readonly Dictionary<string, string> _dictionary = new Dictionary<String, String>();
        private readonly List<FileInfo> _catalog  = new List<FileInfo>();


        public Translation(string catalogLocation)
        {
            AddToDictionary(catalogLocation);
        }

        ~Translation()
        {
            lock (_instances)
            {
                foreach (FileInfo catalog in _catalog)
                {
                    Translation registered;
                    // Removes only names still pointing at this instance, leaving any name since
                    // taken over by another instance.
                    if(_instances.TryGetValue(catalog.Name, out registered) && ReferenceEquals(registered, this))
                    {
                        _instances.Remove(catalog.Name);
                    }
                }
            }
        }

        public static void UpdateDictionaries()
        {
            lock (_instances)
            {
                // An instance registered under several catalog names appears once per name, so one
                // with two registered catalogs reloads twice.
                foreach (KeyValuePair<string, Translation> instance in _instances)
                {
                    instance.Value.LoadDictionary();
                }
            }
        }

        /// <summary>
        /// Adds the specified catalog to this translation instance. 
        /// </summary>
        /// <param name="catalogLocation">The catalog's absolut file address.</param>
        public void AddToDictionary(string catalogLocation)
        {
            _catalog.Add(new FileInfo(catalogLocation));

            // Registers only the newest file name, and only when every listed file exists; a load
            // that throws propagates to the caller.
            if (LoadDictionary())
            {
                lock (_instances)
                {
                    _instances[_catalog[_catalog.Count - 1].Name] = this;
                }
            }
        }

        /// <summary>
        /// Translates the specified meta key.
        /// </summary>
        /// <param name="metaKey"> The meta key.</param>
        /// <returns>The associated translation</returns>
        /// <remarks>If the dictionary catalog does not contain the given key, 
        /// the meta key will be returned</remarks>
        public string Translate(string metaKey)
        {
            return Translate(metaKey, metaKey);
        }

        /// <summary>
        /// Translates the specified meta key.
        /// </summary>
        /// <param name="metaKey">The meta key.</param>
        /// <param name="defaultText">The default text.</param>
        /// <returns>The associated translation</returns>
        /// <remarks>If the dictionary catalog does not contain the given key, 
        /// the default text string will be returned</remarks>
        public string Translate(string metaKey, string defaultText)
        {
            String translatedString = String.Empty;
            String msg = String.Empty;

            lock (_dictionary)
            {
                // An entry whose text is the empty string counts as missing, so the fallback is
                // returned; a null metaKey makes ContainsKey throw ArgumentNullException.
                if (_dictionary.ContainsKey(metaKey) && _dictionary[metaKey] != String.Empty)
                    translatedString = msg + _dictionary[metaKey];
                else
                {
                    translatedString = translatedString + defaultText;
                }
            }
            return translatedString;
        }

        private bool LoadDictionary()
        {
            // Files load in the order they were added; when a key appears in several files, the
            // later file's text wins.
            foreach (FileInfo file in _catalog)
            {
                if (!File.Exists(file.FullName))
                {
                    Logging.WriteLine(MessageType.Warning, "RENMENO.Globalization.Translation.LoadDictionary: Language catalog " + file.FullName +
                        " does not exist!)");
                    // Stops at the first missing file, so later files are not reread and
                    // OnCultureChanged is not raised.
                    return false;
                }

                // load culture
                try
                {
                    using (StreamReader sr = new StreamReader(file.FullName))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof (Catalog));
                        XmlReaderSettings settings = new XmlReaderSettings();
                        // DTDs are skipped and, with no resolver, no external entities or
                        // documents are fetched while reading.
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        settings.XmlResolver = null;
                        Catalog catalog;
                        using (XmlReader reader = XmlReader.Create(sr, settings))
                        {
                            catalog = (Catalog) xmlSerializer.Deserialize(reader);
                        }
                        lock (_dictionary)
                        {
                            for (int i = 0; i < catalog.Items.Count; i++)
                            {
                                // Writes take the same lock as Translate, so reloading while
                                // another thread translates is synchronized.
                                _dictionary[catalog.Items[i].Meta] = catalog.Items[i].Text;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    Logging.WriteLine(MessageType.Warning, "Can't load dictionary " + file.FullName);
                    throw;
                }

                // The count is the whole dictionary, not this file: loading 10 keys and then 5 new
                // ones logs 10, then 15.
                Logging.WriteLine(MessageType.Information,
                        (string.Format("RENMENO.Globalization.Translation: LoadDictionary: Dictionary {0} successfully loaded. ({1} items)",
                                       file.Name, _dictionary.Count)));    
            }

            // Raised once per load after all files are read, outside the dictionary lock; under
            // UpdateDictionaries the registry lock is still held.
            if (OnCultureChanged != null)
            {
                OnCultureChanged();
            }

            return true;
        }

        public event CultureChangedEventCallbackHandler OnCultureChanged;
    }
}
