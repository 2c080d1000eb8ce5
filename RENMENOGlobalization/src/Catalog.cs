/*
 * Maps a catalog XML document onto objects for XmlSerializer. The root Catalog element carries its
 * descriptive values as attributes, and each of its Item child elements becomes one CatalogItem in
 * Items. Translation deserializes files into this shape and copies each item's Meta and Text into
 * its lookup table.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RENMENO.Globalization
{
    [XmlRoot("Catalog")]
    public class Catalog
    {
        private string _created;
        private string _culture;
        private string _simbaApplicationName;
        private string _simbaApplicationVersion;
        private string _catalogName;
        private List<CatalogItem> _item;

        [XmlAttribute("created")]
        public string Created
        {
            get { return _created; }
            set { _created = value; }
        }

        [XmlAttribute("culture")]
        public string Culture
        {
            get { return _culture; }
            set { _culture = value; }
        }

        [XmlAttribute("simbaApplicationName")]
        public string SimbaApplicationName
        {
            get { return _simbaApplicationName; }
            set { _simbaApplicationName = value; }
        }

        [XmlAttribute("simbaApplicationVersion")]
        public string SimbaApplicationVersion
        {
            get { return _simbaApplicationVersion; }
            set { _simbaApplicationVersion = value; }
        }

        [XmlAttribute("catalogName")]
        public string CatalogName
        {
            get { return _catalogName; }
            set { _catalogName = value; }
        }

        /// <summary>
        /// With no wrapping array element, Item elements sit directly under Catalog. A newly
        /// constructed Catalog has a null list because the field has no initializer.
        /// </summary>
        [XmlElement(Type = typeof(CatalogItem), ElementName = "Item")]
        public List<CatalogItem> Items
        {
            get { return _item; }
            set { _item = value; }
        }
    }
    
}
