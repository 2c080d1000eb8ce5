/*
 * Describes one channel of a Modbus register profile, read from and written to XML as a "channel"
 * element whose attributes become the public properties. The constructor sets defaults and, on the
 * first instance only, fills a static table of type names that the "type" attribute uses to set
 * size and signedness. The "scale" and "disp" setters multiply a shared factor, so the final
 * factor is the product of both. The "mapping" attribute is parsed into a lookup table that the
 * two MapValue methods use to translate between list positions and register values.
 * GetChannelInformation fills datType and valType from the database.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

using nDataBase;

namespace XMLModbusProfile
{
  [System.Serializable, XmlRoot("channel")]
  public class ModbusProfileChannel
  {
    /// <summary> Register formats of the built-in channels, as their size in registers. </summary>
    public enum Format : ushort
    {
      DateTime = 2,
      TagID = 2,
      U32 = 2,
      U64 = 4
    }

    public ModbusProfileChannel()
      : this(0, null)
    {
    }
    public ModbusProfileChannel(int ChannelAddress, string ChannelName)
      : this(ChannelAddress, ChannelName, 1, false)
    {
    }
    public ModbusProfileChannel(int ChannelAddress, string ChannelName, ushort ChannelSize, bool ChannelWrite)
    {
      this.address = ChannelAddress;
      this.name = ChannelName;
      this.size = ChannelSize;
      this.write = ChannelWrite;
      this.datType = DatType.UNKNOWN;
      this.valType = String.Empty;
      this.scale = 1;
      this.disp = "UNKNOWN";
      this.factor = 1;
      // An empty mapping splits into one empty piece, which fails to parse, so a new channel's
      // table holds a single 0xFFFF entry.
      this.mapping = String.Empty;
      this.signed = false;

      // The table is static and shared by all instances, so it is filled only once, by whichever
      // construction runs first.
      if (TypeData_.Count == 0)
      {
        TypeData_.Add(new TypeConverter("U16", false, 1));
        TypeData_.Add(new TypeConverter("S16", true, 1));
        TypeData_.Add(new TypeConverter("U32", false, 2));
        TypeData_.Add(new TypeConverter("S32", true, 2));
        TypeData_.Add(new TypeConverter("U64", false, 4));
        TypeData_.Add(new TypeConverter("S64", true, 4));
      }
    }
    public override bool Equals(object obj)
    {
      bool equals = false;

      if (object.ReferenceEquals(this, obj))
      {
        equals = true;
      }
      else
      {
        ModbusProfileChannel rhs = obj as ModbusProfileChannel;
        if ((object)rhs != null)
        {
          // mappingTable is not compared; it is built from mapping, so equal mapping strings give
          // equal tables.
          if (
            (this.address == rhs.address)
            && (this.name == rhs.name)
            && (this.size == rhs.size)
            && (this.write == rhs.write)
            && (this.datType == rhs.datType)
            && (this.valType == rhs.valType)
            && (this.scale == rhs.scale)
            && (this.disp == rhs.disp)
            && (this.factor == rhs.factor)
            && (this.mapping == rhs.mapping)
            && (this.signed == rhs.signed)
           )
          {
            equals = true;
          }
        }
      }

      return equals;
    }
    public override int GetHashCode()
    {
      // Equal channels always share an address, so this hash agrees with Equals.
      return this.address;
    }
    public static bool operator ==(ModbusProfileChannel lhs, ModbusProfileChannel rhs)
    {
      bool equals = false;

      // This also makes two nulls equal, while a null compared with a non-null instance is
      // unequal.
      if (object.ReferenceEquals(lhs, rhs))
      {
        equals = true;
      }
      else if (((object)lhs != null) && ((object)rhs != null))
      {
        equals = lhs.Equals(rhs);
      }

      return equals;
    }
    public static bool operator !=(ModbusProfileChannel lhs, ModbusProfileChannel rhs)
    {
      return (!(lhs == rhs));
    }

    [XmlAttribute("address")]
    public int address
    {
      set { addressValue = value; }
      get { return addressValue; }
    }
    [XmlAttribute("name")]
    public string name
    {
      set { nameValue = value; }
      get { return nameValue; }
    }
    [XmlAttribute("size")]
    public ushort size
    {
      set { sizeValue = value; }
      get { return sizeValue; }
    }
    [XmlAttribute("write")]
    public bool write
    {
      set { writeValue = value; }
      get { return writeValue; }
    }
    [XmlAttribute("scale")]
    public decimal scale
    {
      // Each set multiplies factor rather than replacing it: scale 0.5 with disp FIX1 gives 1 ×
      // 0.5 × 10 = 5, in either order.
      set { _scale = value; factor *= value; }
      get { return _scale; }
    }
    [XmlAttribute("disp")]
    public string disp
    {
      set
      {
        _disp = value;
        // Any other text, such as "UNKNOWN", leaves factor unchanged.
        switch (_disp)
        {
          case "FIX1":
          case "TEMP":
            this.factor *= 10;
            break;
          case "FIX2":
            this.factor *= 100;
            break;
          case "FIX3":
            this.factor *= 1000;
            break;
        }
      }
      get
      {
        return _disp;
      }
    }
    [XmlAttribute("mapping")]
    public string mapping
    {
      set
      {
        _mapping = value;
        // Split always returns at least one piece for a non-null string. Unparsable pieces are
        // stored as 65535 so later entries keep their positions: "5;x;7" gives [5, 65535, 7].
        string[] arrayStrings = value.Split(new char[] { ';' });
        if (arrayStrings.Length > 0)
        {
          if (mappingTable != null)
          {
            this.mappingTable.Clear();
          }
          else
          {
            this.mappingTable = new System.Collections.ArrayList();
          }
          for (int i = 0; i < arrayStrings.Length; i++)
          {
            try
            {
              this.mappingTable.Add(System.Convert.ToUInt16(arrayStrings[i]));
            }
            catch (System.Exception)
            {
              this.mappingTable.Add((UInt16)65535);
            }
          }
        }
      }
      get { return _mapping; }
    }

    [XmlAttribute("type")]
    public string type
    {
      set
      {
        // The match ignores case, and a name not in the table leaves size and signed unchanged.
        for (int i = 0; i < TypeData_.Count; i++)
        {
          if (string.Compare(value, TypeData_[i].Value, true) == 0)
          {
            size = TypeData_[i].Size;
            signed = TypeData_[i].Signed;
            break;
          }
        }
      }
      get
      {
        string strRetVal = String.Empty;
        // The search runs to the end, so the last match wins. Size 1 unsigned gives "U16", and a
        // size with no entry, such as 3, gives an empty string.
        for (int i = 0; i < TypeData_.Count; i++)
        {
          if ((TypeData_[i].Size == size) && (TypeData_[i].Signed == signed))
          {
            strRetVal = TypeData_[i].Value;
          }
        }

        return strRetVal;
      }
    }

    public bool signed
    {
      set { signedValue = value; }
      get { return signedValue; }
    }

    public DatType datType
    {
      set { datTypeValue = value; }
      get { return datTypeValue; }
    }

    public string valType
    {
      set { valTypeValue = value; }
      get { return valTypeValue; }
    }

    public decimal factor
    {
      set { factorValue = value; }
      get { return factorValue; }
    }

    /// <summary>
    /// Treats value as a position in the table, truncated to an int. With mapping "10;20;30", 1
    /// gives 20 and 3 gives 0xFFFF.
    /// </summary>
    internal decimal MapValueD1toD2(decimal value)
    {
      UInt16 strOut = 0xFFFF;

      if ((mappingTable != null) && ((int)value < mappingTable.Count))
      {
        strOut = (UInt16)mappingTable[(int)value];
      }

      return strOut;
    }

    /// <summary>
    /// The reverse lookup: with mapping "10;20;30", value 20 becomes 1 and the method returns true.
    /// If nothing matches, value is left as it was. A value outside 0 to 65535 throws
    /// OverflowException at the cast.
    /// </summary>
    internal bool MapValueD2toD1(ref decimal value)
    {
      bool IsMapped = false;
      if (mappingTable != null)
      {
        // The cast is needed because the table holds boxed UInt16 values and IndexOf matches only
        // equal boxed values, returning the first one.
        int mapIndex = mappingTable.IndexOf((UInt16)value);
        if (-1 != mapIndex)
        {
          IsMapped = true;
          value = mapIndex;
        }
      }
      return IsMapped;
    }

    internal void GetChannelInformation(string key)
    {
      DatType datType = DatType.UNKNOWN;
      string valType = String.Empty;
      // The lookup uses this channel's name together with the given key.
      cDataBase.GetValAndDatType(key, name, ref valType, ref datType); 
      this.valType = valType;
      this.datType = datType;
    }

    //
    // Private Members
    //
    private int addressValue;
    private string nameValue;
    private UInt16 sizeValue;
    private bool writeValue;
    private bool signedValue;
    private DatType datTypeValue;
    private string valTypeValue;
    private decimal factorValue;

    private decimal scaleValue;
    private decimal _scale
    {
      set { scaleValue = value; }
      get { return scaleValue; }
    }
    private string dispValue;
    private string _disp
    {
      set { dispValue = value; }
      get { return dispValue; }
    }
    private string mappingValue;
    private string _mapping
    {
      set { mappingValue = value; }
      get { return mappingValue; }
    }

    // 
    // Data
    //
    private System.Collections.ArrayList mappingTable;
    private static System.Collections.Generic.List<TypeConverter> TypeData_ = new System.Collections.Generic.List<TypeConverter>();
    private class TypeConverter
    {
      public string Value;
      public bool Signed;
      public ushort Size;
      public TypeConverter(string vValue, bool vSigned, ushort vSize)
      {
        Value = vValue;
        Signed = vSigned;
        Size = vSize;
      }
    }
  }
}
