using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

namespace nWebBox.Interfaces.Json
{
    /// <summary>
    /// Base of the JSON value tree. Indentation depth lives in one static counter shared by every
    /// value and thread, so nested objects and arrays raise and lower it around their own output.
    /// </summary>
    public abstract class Json_Value
    {
        public const string NewLine = "\r\n";
        public const char IndentChar = ' ';
        /// <summary>
        /// With an indent size of zero every indent string is empty, so output only gets line
        /// breaks, never leading spaces.
        /// </summary>
        public const int IndentSize = 0;
        protected static int _indentLevel = 0;
        protected abstract void BuildJsonString(ref StringBuilder jsonBuilder);

        /// <summary>
        /// Converts the value to its json string
        /// </summary>
        /// <returns>Json content</returns>
        public string ToJsonString()
        {
            StringBuilder jsonBuilder = new StringBuilder();
            BuildJsonString(ref jsonBuilder);
            return jsonBuilder.ToString();
        }

        /// <summary>
        /// Parses a Json content string and creates the json value found at the start index
        /// </summary>
        /// <param name="jstring">Json content</param>
        /// <returns>Parsed json value</returns>
        public static Json_Value Parse(string jstring, ref int startIndex)
        {
            // Rejects texts shorter than two characters, since the smallest container or string,
            // such as "{}" or a pair of quotes, has two.
            if (jstring == null || 2 > jstring.Length)
                throw new ApplicationException("Parameter must not be null or empty! " + startIndex.ToString());

            // search start char of object
            Match m = valueContent.Match(jstring, startIndex);
            if (!m.Success)
                throw new ApplicationException("Parse: No value! " + startIndex.ToString());

            // Skips everything before the first character that can start a value, so whitespace,
            // colons and commas before it are ignored.
            startIndex = m.Index;
            Json_Value val = null;
            switch(jstring[startIndex])
            {
                case '{': val = Json_Object.Parse(jstring, ref startIndex); break;
                case '[': val = Json_Array.Parse(jstring, ref startIndex); break;
                case '"': val = Json_String.Parse(jstring, ref startIndex); break;
                case 't': val = Json_Bool.Parse(jstring, ref startIndex); break;
                case 'f': val = Json_Bool.Parse(jstring, ref startIndex); break;
                // A literal null only moves the index past its four letters and yields a null
                // reference, so callers must accept null entries.
                case 'n': startIndex += 4; val = null; break;
                // A minus sign or a digit starts a number; characters that the start pattern does
                // not match are passed over.
                default: val = Json_Number.Parse(jstring, ref startIndex); break;
            }
            return val;
        }

        /// <summary>
        /// Characters that can begin a value: brace, bracket, quote, the first letters of true,
        /// false and null, a minus sign or a digit.
        /// </summary>
        private static Regex valueContent = new Regex("[\\{\\[\"tfn0-9-]", RegexOptions.Compiled); // get start tag of object

    }

    /*
     * A JSON object denotes an unordered collection of name/value pairs in the form ""name":value". 
     */
    public class Json_Object : Json_Value
    {
        /// <summary>
        /// Hashtable keeps no order, so properties are written back in hash order, not the order
        /// they were parsed or added in.
        /// </summary>
        private Hashtable elems = new Hashtable();

        public Json_Value this[string key]
        {
            get { return elems[key] as Json_Value;  }
            set { elems[key] = value; }
        }

        public Hashtable Content
        {
            get { return elems; }
        }

        public void Add(string key, Json_Value val)
        {
            // Adding an existing key replaces its value instead of throwing.
            elems[key] = val;
        }

        protected override void BuildJsonString(ref StringBuilder jsonBuilder)
        { 
            _indentLevel ++;
            string indent = new string(IndentChar, IndentSize * _indentLevel);
            jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @"{{{0}", NewLine); // open obj

            int oldStringLength = jsonBuilder.Length;
            foreach (DictionaryEntry property in elems)
            {
                // A separator is written only once something has been appended after the opening
                // brace, so the first property gets no leading comma.
                if (jsonBuilder.Length > oldStringLength)
                    jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @",{0}", NewLine); // property separator

                Json_String key = new Json_String(property.Key as string); 
                jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @"{0}{1}:", indent, key.ToJsonString());

                if (property.Value != null)
                {
                    Type valType = property.Value.GetType();
                    
                    // check object or array
                    if (valType == typeof(Json_Object) || valType == typeof(Json_Array))
                        jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @"{0}{1}", NewLine, indent);

                    jsonBuilder.Append((property.Value as Json_Value).ToJsonString());
                }
                else
                    jsonBuilder.Append("null");
            }

            jsonBuilder.Append(NewLine);
            _indentLevel--;
            jsonBuilder.Append(new string(IndentChar, IndentSize * _indentLevel));
            jsonBuilder.Append(@"}"); // close obj
        }

        /// <summary>
        /// Parses a Json content string and adds the string - value pairs to a new json object
        /// </summary>
        /// <param name="jstring">Json content</param>
        /// <returns>Parsed json object</returns>
        public static Json_Object Parse(string jstring, ref int startIndex)
        {
            if (jstring == null || 2 > jstring.Length)
                throw new ApplicationException("Parameter must not be null or empty!" + startIndex);

            Json_Object jobject = new Json_Object();
            while (true)
            {
                // search start/end tags of key or object
                Match m = objectContent.Match(jstring, startIndex);
                if (!m.Success)
                    throw new ApplicationException("Missing object content near: " + startIndex);

                startIndex = m.Index;
                // A closing brace ends the object and the index is left just past it for the
                // caller.
                if (jstring[startIndex] == '}')
                {
                    startIndex++;
                    break; // end of object
                }

                Json_String key = Json_String.Parse(jstring, ref startIndex); // get key       

                // Jumps to the colon after the key; the value search then starts at the colon and
                // skips over it.
                startIndex = jstring.IndexOf(':', startIndex); // next must be a value
                Json_Value val = Json_Value.Parse(jstring, ref startIndex); // next value      

                jobject[key.Content] = val;
            }

            return jobject;
        }

        /// <summary>
        /// A comma, a quote starting the next key, or the closing brace of the object.
        /// </summary>
        private static Regex objectContent = new Regex("[,\"}]", RegexOptions.Compiled);
    }

    /*
     * A JSON array is an ordered sequence of values . Array element separator is ','.
     */   
    public class Json_Array : Json_Value
    {
        private ArrayList elems = new ArrayList();
        public ArrayList Content
        {
            get { return elems; }
        }

        protected override void BuildJsonString(ref StringBuilder jsonBuilder)
        { 
            // An empty array is written as null, not as empty brackets.
            if (elems.Count == 0)
            {
                jsonBuilder.Append("null");
                return;
            }

            _indentLevel ++;
            string indent = new string(IndentChar, IndentSize * _indentLevel);
            jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @"[{0}", NewLine); // array start

            int oldStringLength = jsonBuilder.Length;
            foreach (Json_Value elem in elems)
            {
                if (jsonBuilder.Length > oldStringLength)
                    jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @",{0}", NewLine); // elems separator
                 
                jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @"{0}{1}", indent, 
                                                                        elem.ToJsonString());   // array elem
            }

            jsonBuilder.Append(NewLine);
            _indentLevel--;
            jsonBuilder.Append(new string(IndentChar, IndentSize * _indentLevel));
            jsonBuilder.Append(@"]"); // array end
        }

        /// <summary>
        /// Parses a Json content string and creates an accessible list of json- objects
        /// </summary>
        /// <param name="jstring">Json content</param>
        /// <returns>List of array elements</returns>
        public static Json_Array Parse(string jstring, ref int startIndex)
        {
            if (jstring == null || 2 > jstring.Length)
                throw new ApplicationException("Parameter must not be null or empty!" + startIndex);

            // search start/end tags of array or elements
            Match m = arrayContent.Match(jstring, jstring.IndexOf('[', startIndex) + 1);
            // The first match is not checked for success; a failed match has index 0.
            startIndex = m.Index;
            
            Json_Array list = new Json_Array();
            if (jstring[startIndex] == ']')
            {
                startIndex++;
                return list; // empty array
            }
            while (-1 != startIndex)
            {
                // Commas only move the index forward; every other match is parsed as one element.
                if (',' != jstring[startIndex] )
                {
                    Json_Value val = Json_Value.Parse(jstring, ref startIndex); // get list entry
                    list.Add(val);
                }
                else
                    startIndex++; // another list entry
 
                m = arrayContent.Match(jstring, startIndex); // search next ',' or ']'
                if (!m.Success)
                    throw new ApplicationException("Missing array content near:" + startIndex);

                startIndex = m.Index;
                if (jstring[startIndex] == ']')
                    {
                        startIndex++;
                        break; // end of array
                    }
            } 
            return list;
        }

        public void Add(Json_Value val)
        {
            elems.Add(val);
        }

        /// <summary>
        /// Characters that can start an element, plus the comma and closing bracket that end one.
        /// </summary>
        private static Regex arrayContent = new Regex(@"[,""\{\[tfn0-9\]-]", RegexOptions.Compiled);

    }

    public class Json_String : Json_Value
    {
        private string content;
        public string Content { get { return content; } }

        public Json_String(string content) 
        {
            this.content = content; 
        }

        protected override void BuildJsonString(ref StringBuilder jsonBuilder)
        { 
            // A null content becomes the quoted word null, which reads back as a string, not as a
            // null value.
            if (content != null)
                jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @"""{0}""", Escape(content));
            else
                jsonBuilder.AppendFormat(CultureInfo.InvariantCulture, @"""{0}""", @"null");
        }

        /// <summary>
        /// Parses a Json content string and creates a json string from the quoted text
        /// </summary>
        /// <param name="jstring">Json content</param>
        /// <returns>Parsed json string</returns>
        public static Json_String Parse(string jstring, ref int startIndex)
        {
            if (jstring == null || 2 > jstring.Length)
                throw new ApplicationException("Parameter must not be null or empty! " + startIndex.ToString());

            // search start/end tag of key
            Match m = stringMatcher.Match(jstring, startIndex);
            if (!m.Success)
                throw new ApplicationException("Parse: No string! " + startIndex.ToString());

            string val = m.Value;
            // Strips the surrounding quotes and resolves the escape sequences, which
            // BuildJsonString writes again.
            Json_String jstr = new Json_String(Regex.Unescape(val.Substring(1, val.Length - 2))); // remove '"'
            // Adds the match length to the index the search started from, not to where the match
            // was found, so this is only correct when the quote is at the start index.
            startIndex += val.Length; // increment start index
            return jstr;
        }

        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ')
                    sb.AppendFormat(CultureInfo.InvariantCulture, "\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        private static string regularChars = @"([^""\\]|\\.)";
        private static string stringPattern = @"""(" + regularChars + @")*""";
        private static Regex stringMatcher = new Regex(stringPattern, RegexOptions.Compiled); // matches: ".*" (matches spaces and linebreaks)
    }

    public class Json_Number : Json_Value
    {
        decimal ci;

        public decimal Value 
        { 
            get { return ci; }
            private set { ci = value; }
        }
        public Json_Number(decimal val) 
        { 
            this.Value = val; 
        }

        protected override void BuildJsonString(ref StringBuilder jsonBuilder)
        { 
            jsonBuilder.Append(this.Value.ToString(CultureInfo.InvariantCulture));
        }

        public static Json_Number Parse(string jstring, ref int startIndex)
        {
            decimal val = 0.0M; // default element

            try
            {
               // parse int or decimal
                int subLen = jstring.IndexOfAny(new char[] { ',', ']', '}' }, startIndex) - startIndex;
                // Parses with the invariant culture, so the decimal separator is always a dot.
                val = decimal.Parse(jstring.Substring(startIndex, subLen), CultureInfo.InvariantCulture);
                startIndex += subLen;
            }
            catch (Exception e)
            {
                nWbLogging.cEventLog.Exception("Json",
                                            "Error parsing Number: {0}", e.Message);
                throw new ApplicationException("Missing or invalid number value near: " + startIndex.ToString());
            }
            return new Json_Number(val);
        }

    }

    public class Json_Bool : Json_Value
    {
        private bool val;

        public Json_Bool(bool val) 
        { 
            this.val = val; 
        }
     
        protected override void BuildJsonString(ref StringBuilder jsonBuilder)
        { 
            // Written in lower case, as JSON requires.
            jsonBuilder.Append(val ? "true" : "false");
        }

        public static Json_Bool Parse(string jstring, ref int startIndex)
        {
            bool val = false; // default element

            try
            {
                // parse bool true or false
                if (0 == String.Compare("true", 0, jstring, startIndex, 4))
                {
                    val = (Boolean.Parse(jstring.Substring(startIndex, 4)));
                    startIndex += 4;
                }
                else
                    if (0 == String.Compare("false", 0, jstring, startIndex, 5))
                {
                    val = (Boolean.Parse(jstring.Substring(startIndex, 5)));
                    startIndex += 5;
                }
                else 
                    throw new ApplicationException();
            }
            catch (Exception e)
            {
                nWbLogging.cEventLog.Exception("Json",
                                            "Error parsing bool: {0}", e.Message);
                throw new ApplicationException("Missing or invalid bool value near: " + startIndex.ToString());
            }

            return new Json_Bool(val);
        }
    }
}
