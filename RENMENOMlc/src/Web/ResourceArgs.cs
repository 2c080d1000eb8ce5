/*
 * Collects what a resource request carries: the plant time, the requested file, page parameters
 * and the decoded query-string items. SetQueryItems splits a raw query string on '&' and '=', then
 * percent-decodes each part with DecodeQueryString, which checks the UTF-8 byte patterns itself.
 * Afterwards it takes the device key from the reserved __deviceKey item if one was sent.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using RENMENO.Web.Server;

namespace RENMENO.Mlc.Web
{
    /// <summary>
    ///   description
    /// </summary>
    public class ResourceArgs
    {
        private List<ResourcePageParameter> _pageParameter;
        private readonly Dictionary<string, string> _queryItems = new Dictionary<string, string>();
        /// <summary>
        /// Has no setter; SetQueryItems is its only change after construction, and it also takes an
        /// empty __deviceKey value as the key.
        /// </summary>
        private string _deviceKey = DeviceKeyMe;

        /// <summary>
        /// Initializes a new instance of the ResourceArgs class.
        /// </summary>
        public ResourceArgs()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ResourceArgs class.
        /// </summary>
        /// <param name="plantTime"></param>
        public ResourceArgs(DateTime plantTime)
        {
            PlantTime = plantTime;
        }

        /// <summary>
        /// Gets DeviceKey.
        /// </summary>
        public string DeviceKey
        {
            get { return _deviceKey; }
        }

        /// <summary>
        /// Gets or sets PageParameter.
        /// </summary>
        public List<ResourcePageParameter> PageParameter
        {
            get
            {
                // Created lazily so callers can add to PageParameter without first assigning a
                // list; assigning null through the setter just makes the next read create a fresh
                // empty list.
                if (_pageParameter == null)
                {
                    _pageParameter = new List<ResourcePageParameter>();
                }

                return _pageParameter;
            }

            set { _pageParameter = value; }
        }

        /// <summary>
        /// Gets PlantTime.
        /// </summary>
        public DateTime PlantTime { get; private set; }

        /// <summary>
        /// Gets QueryItems.
        /// </summary>
        public Dictionary<string, string> QueryItems
        {
            get { return _queryItems; }
        }

        /// <summary>
        /// Gets or sets ResourceFileInfo.
        /// </summary>
        public FileInfo ResourceFileInfo { get; set; }

        /// <summary>
        ///   parses the query string to url encoded strings
        /// </summary>
        /// <param name="queryString"> query string which will be decoded. </param>
        public void SetQueryItems(string queryString)
        {
            // Strings shorter than three characters are ignored entirely, so "a=" adds nothing
            // while "a=b" adds one item; a null string throws here.
            if (queryString.Length < 3)
                return;

            // Plus signs become spaces before decoding, so only a literal '+' turns into a space,
            // while an encoded %2B survives as '+'.
            queryString = queryString.Replace("+", " ");

            // Splitting happens before decoding, so an encoded %26 or %3D inside a name or value
            // stays part of it instead of starting a new item or value.
            string[] querys = queryString.Split('&');

            string[] parameters;

            foreach (string query in querys)
            {
                parameters = query.Split(new[] { '=' });

                for (int i = 0; i < parameters.Length; i++)
                {
                    DecodeQueryString(ref parameters[i]);
                }

                // A repeated name keeps its last value, and a part without '=' gets an empty
                // value. With more than one '=', everything after the second is dropped, so
                // "a=1=2" stores a as "1". An empty segment from "&&" stores an empty name.
                _queryItems[parameters[0]] = parameters.Length > 1 ? parameters[1] : string.Empty;
            }

            if (_queryItems.ContainsKey(DeviceKeyMeta))
            {
                _deviceKey = _queryItems[DeviceKeyMeta];
            }
        }

        /// <summary>
        /// device key
        /// </summary>
        public const string DeviceKeyMe = "0:0:p";

        /// <summary>
        /// reserved meta information for device key
        /// </summary>
        public const string DeviceKeyMeta = "__deviceKey";

        /// <summary>
        /// Decodes %XX escapes in place as UTF-8. It reads the first escaped byte and uses its high
        /// bits to decide how many escapes form one character, then decodes that group with
        /// Encoding.UTF8 and puts the result in its place. A lone continuation byte, an invalid
        /// lead byte, or a group whose later escapes are missing is removed one escape at a time.
        /// Example: "%C3%A9" has lead byte 0xC3, pattern 110x xxxx, so two escapes are read, "é" is
        /// inserted and six characters are removed.
        /// </summary>
        private static void DecodeQueryString(ref string queryString)
        {
            var part = new byte[4];
            queryString = queryString.Replace("+", " ");

            int begin = queryString.IndexOf("%", 0);

            // The loop stops at a '%' in the last position, which is left in place because it
            // cannot start an escape.
            while (begin >= 0 && begin < (queryString.Length - 1))
            {
                string result = string.Empty;

                if (!TryParseEscape(queryString, begin + 1, out part[0]))
                {
                    // A '%' not followed by two hex digits stays as literal text, and the search
                    // moves past it.
                    begin = queryString.IndexOf("%", begin + 1);
                    continue;
                }

                if ((part[0] >= 0xC0 && part[0] <= 0xC1) || // 1100 000x 
                    (part[0] >= 0xF5 && part[0] <= 0xF7) || // 1111 01xx
                    (part[0] >= 0xF8 && part[0] <= 0xFB) || // 1111 10xx
                    (part[0] >= 0xFC && part[0] <= 0xFD) || // 1111 110x
                    (part[0] >= 0xFE && part[0] <= 0xFF)) // 1111 1110 or 1111 1111
                {
                    queryString = queryString.Remove(begin, 3);
                    begin = queryString.IndexOf("%", begin);
                    continue;
                }
                else if ((part[0] & 0x80) == 0x80 && (part[0] | 0xBF) == 0xBF) // 10xx xxxx
                {
                    queryString = queryString.Remove(begin, 3);
                    begin = queryString.IndexOf("%", begin);
                    continue;
                }
                else if ((part[0] & 0xF0) == 0xF0 && (part[0] | 0xF7) == 0xF7) // 1111 0xxx
                {
                    if (!TryParseEscape(queryString, begin + 4, out part[1]) ||
                        !TryParseEscape(queryString, begin + 7, out part[2]) ||
                        !TryParseEscape(queryString, begin + 10, out part[3]))
                    {
                        queryString = queryString.Remove(begin, 3);
                        begin = queryString.IndexOf("%", begin);
                        continue;
                    }
                    result = Encoding.UTF8.GetString(part, 0, 4);

                    // A group of four escapes takes three characters each: the later bytes are
                    // read at begin+4, +7 and +10, and twelve characters are removed.
                    queryString = queryString.Remove(begin, 12);
                }
                else if ((part[0] & 0xE0) == 0xE0 && (part[0] | 0xEF) == 0xEF) // 1110 xxxx
                {
                    if (!TryParseEscape(queryString, begin + 4, out part[1]) ||
                        !TryParseEscape(queryString, begin + 7, out part[2]))
                    {
                        queryString = queryString.Remove(begin, 3);
                        begin = queryString.IndexOf("%", begin);
                        continue;
                    }
                    result = Encoding.UTF8.GetString(part, 0, 3);
                    queryString = queryString.Remove(begin, 9);
                }
                else if ((part[0] & 0xC0) == 0xC0 && (part[0] | 0xDF) == 0xDF) // 110x xxxx
                {
                    if (!TryParseEscape(queryString, begin + 4, out part[1]))
                    {
                        queryString = queryString.Remove(begin, 3);
                        begin = queryString.IndexOf("%", begin);
                        continue;
                    }
                    result = Encoding.UTF8.GetString(part, 0, 2);
                    queryString = queryString.Remove(begin, 6);
                }
                else if ((part[0] & 0x80) == 0x00) // 0xxx xxxx
                {
                    result = Encoding.UTF8.GetString(part, 0, 1);
                    queryString = queryString.Remove(begin, 3);
                }

                queryString = queryString.Insert(begin, result);
                // Searching from begin+1 keeps a '%' produced by decoding %25 from being read as
                // the start of a new escape.
                begin = queryString.IndexOf("%", begin + 1);
            }
        }

        /// <summary>
        /// True only when a '%' sits just before index and two hex digits follow within the string;
        /// on false, value is 0. The index &gt; 0 test keeps text[index - 1] inside the string.
        /// </summary>
        private static bool TryParseEscape(string text, int index, out byte value)
        {
            value = 0;
            return index > 0 && index + 2 <= text.Length && text[index - 1] == '%' &&
                   byte.TryParse(text.Substring(index, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value);
        }
    }
}
