using System.Collections;
using System.IO;

using nFileManager;
using nInternationalDB;
using nWebExchange;

namespace nWebBox.Webserver.Culture
{
    /// <summary>
    /// Texts of the web pages in the active language, and the languages whose catalogues
    /// (International_&lt;iso&gt;.xml in \wwwroot\culture) are on the device. Each catalogue names
    /// its language and its version in the culture settings "Language_Name" and "Catalog_Version".
    /// </summary>
    public class cLanguage
    {
        private const string CulturePath = @"\wwwroot\culture";
        private const string CatalogPrefix = "International_";

        /// <summary>
        /// Language and catalogue version of one catalogue
        /// </summary>
        public class LanguageInfo
        {
            public string Name;
            public string IsoLetterCode;
            public string CatalogVersion;
        }

        /// <summary>
        /// The text of a key in the active language; a key without text gives the key itself.
        /// </summary>
        public static string t(string key)
        {
            return Translation.TWebPageText(key);
        }

        /// <summary>
        /// Version of the catalogue of the active language
        /// </summary>
        public static string Version
        {
            get { return MainClass.International.CultureSetting("Catalog_Version"); }
        }

        /// <summary>
        /// One LanguageInfo per catalogue, or null when there is none.
        /// </summary>
        public static ArrayList AvailableLanguages
        {
            get
            {
                string[] files = cFileManager.cDirectory.GetFiles(Drive.CompactFlash, CulturePath, CatalogPrefix + "*.xml");
                if (files.Length == 0)
                {
                    return null;
                }
                ArrayList languages = new ArrayList(files.Length);
                foreach (string file in files)
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    MemoryStream xml = new MemoryStream();
                    if (cFileManager.ReadXml(Drive.CompactFlash, CulturePath, name, ref xml) < 0)
                    {
                        continue;
                    }
                    cInternationalDB catalog = new cInternationalDB();
                    catalog.ImportXml(xml);
                    LanguageInfo info = new LanguageInfo();
                    info.IsoLetterCode = name.Substring(CatalogPrefix.Length).ToLower();
                    info.Name = catalog.GetCultureSetting("Language_Name");
                    info.CatalogVersion = catalog.GetCultureSetting("Catalog_Version");
                    languages.Add(info);
                }
                return languages;
            }
        }
    }
}
