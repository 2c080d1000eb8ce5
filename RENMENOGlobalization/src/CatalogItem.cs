/*
 * Holds one catalog entry, read from Meta and Text child elements; Translation uses Meta as the
 * lookup key and Text as the returned string.
 */
using System.Xml.Serialization;

namespace RENMENO.Globalization
{
    public class CatalogItem
    {
        private string _meta;
        private string _text;

        [XmlElement(Type = typeof(string), ElementName = "Meta")]
        public string Meta
        {
            get { return _meta; }
            set { _meta = value; }
        }

        [XmlElement(Type = typeof(string), ElementName = "Text")]
        public string Text
        {
            get { return _text; }
            set { _text = value; }
        }
    }
}
