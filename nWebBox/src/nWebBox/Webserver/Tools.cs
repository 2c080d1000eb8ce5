using System;
using System.Text.RegularExpressions;

namespace nWebBox.Webserver
{
    /// <summary>
    /// Checks of the values the user enters.
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// One '@' with a name before it and a domain with a dot after it, no blanks.
        /// </summary>
        public static bool IsEmail(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// Empty, or e-mail addresses separated by ',' or ';'.
        /// </summary>
        public static bool IsXEmail(string text)
        {
            if (text == null)
                return false;
            if (text.Trim().Length == 0)
                return true;
            foreach (string address in text.Split(',', ';'))
            {
                if (!IsEmail(address.Trim()))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Digits with blanks, '-', '/', '(' or ')' between them, at least three digits, optionally
        /// a leading '+'.
        /// </summary>
        public static bool IsPhoneNo(string text)
        {
            return text != null && Regex.IsMatch(text, @"^\+?[0-9 ()/-]+$") && Regex.Matches(text, "[0-9]").Count >= 3;
        }

        /// <summary>
        /// Four numbers 0..255 separated by dots.
        /// </summary>
        public static bool IsIpAddr(string text)
        {
            return ToBytes(text) != null;
        }

        /// <summary>
        /// An address a device can have: no network 0, no loopback, no multicast or reserved
        /// address and not the broadcast address.
        /// </summary>
        public static bool IsValidIpAddr(string text)
        {
            byte[] ip = ToBytes(text);
            return ip != null && ip[0] != 0 && ip[0] != 127 && ip[0] < 224;
        }

        /// <summary>
        /// A subnet mask: ones from the left, then only zeros; neither all zeros nor all ones.
        /// </summary>
        public static bool IsValidPvSubnetMask(string text)
        {
            byte[] mask = ToBytes(text);
            if (mask == null)
                return false;
            uint bits = (uint)(mask[0] << 24 | mask[1] << 16 | mask[2] << 8 | mask[3]);
            return bits != 0 && bits != 0xFFFFFFFF && ((~bits + 1) & ~bits) == 0;
        }

        /// <summary>
        /// A number 1..65535.
        /// </summary>
        public static bool IsValidPort(string text)
        {
            int port;
            return text != null && Regex.IsMatch(text, "^[0-9]+$") && int.TryParse(text, out port) && port >= 1 && port <= 65535;
        }

        /// <summary>
        /// A host name or address, or an absolute http/https URL.
        /// </summary>
        public static bool IsValidUri(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            if (Uri.CheckHostName(text) != UriHostNameType.Unknown)
                return true;
            Uri uri;
            return Uri.TryCreate(text, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private static byte[] ToBytes(string text)
        {
            if (text == null || !Regex.IsMatch(text, @"^[0-9]{1,3}(\.[0-9]{1,3}){3}$"))
                return null;
            string[] parts = text.Split('.');
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                int value = int.Parse(parts[i]);
                if (value > 255)
                    return null;
                bytes[i] = (byte)value;
            }
            return bytes;
        }
    }
}
