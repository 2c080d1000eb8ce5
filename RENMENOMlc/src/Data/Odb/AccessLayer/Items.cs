using System;
using System.Collections.Generic;

namespace RENMENO.Data.Odb.AccessLayer
{
    public class ItemCollection : List<ItemBase>
    {
    }

    /// <summary>
    /// One ODB entry and its value as text.
    /// </summary>
    public class ItemBase
    {
        public OdbAddress OdbAddress { get; set; }

        public string ValueString { get; set; }
    }

    /// <summary>
    /// A value to write.
    /// </summary>
    public class Item : ItemBase
    {
        public DateTime Timestamp { get; set; }
    }

    /// <summary>
    /// A value read from the ODB: numbers scaled by their description, texts, and states whose
    /// children are the possible tags ("1" for the set one).
    /// </summary>
    public class XmlItem : ItemBase
    {
        private readonly ItemCollection _children = new ItemCollection();

        public decimal BaseValue { get; set; }

        public string TagNameSerialize { get; set; }

        public SubValueType? SubValueType { get; set; }

        public ItemCollection Children
        {
            get { return _children; }
        }

        public XmlItem GetSubValueBySubValueType(SubValueType subValueType)
        {
            foreach (XmlItem child in _children)
            {
                if (child.SubValueType == subValueType)
                    return child;
            }
            return null;
        }
    }
}
