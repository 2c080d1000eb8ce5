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
    }
}
