using System;
using System.Collections.Generic;

namespace RENMENO.Data.Xml.Transformation
{
    /// <summary>
    /// What a request sets on its page: the plant time, the "__" settings of the query and the
    /// attributes to set on page elements (the member name without "set_" is the attribute).
    /// </summary>
    public class Configure
    {
        private readonly Dictionary<string, string> _generalSettings = new Dictionary<string, string>();
        private readonly List<ConfigureValue> _values = new List<ConfigureValue>();

        public DateTime RequestPlantTime { get; set; }

        public Dictionary<string, string> GeneralSettings
        {
            get { return _generalSettings; }
        }

        public List<ConfigureValue> Values
        {
            get { return _values; }
        }

        public void AddValue(string objId, string memberName, object value)
        {
            _values.Add(new ConfigureValue { ObjId = objId, MemberName = memberName, Value = value });
        }

        /// <summary>
        /// Tab paths are the tab ids per level joined by '_'; the new tab ids replace the deepest
        /// levels of the selected path.
        /// </summary>
        public string SelectTabs(string[] selected, string[] newTab)
        {
            var tabs = new List<string>(selected);
            tabs.RemoveRange(Math.Max(0, tabs.Count - newTab.Length), Math.Min(tabs.Count, newTab.Length));
            tabs.AddRange(newTab);
            return string.Join("_", tabs.ToArray());
        }

        public class ConfigureValue
        {
            public string ObjId;
            public string MemberName;
            public object Value;
        }
    }
}
