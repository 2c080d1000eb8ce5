using System.Xml.Serialization;


namespace nWebBox.MelroBex.RegisterI2
{
  /// <summary> Revision level used within i2  </summary>
  [XmlType(Namespace="www.melrobex.de/WebServices/MelroBexWebBoxBaseService")]
  public enum BINARYREVISION
  {
    /// <summary> XmlElement RevLevel = "00" </summary>
    NOREV,
    /// <summary> XmlElement RevLevel = "01" </summary>
    EXPERIMENTAL,
    /// <summary> XmlElement RevLevel = "02" </summary>
    ALPHA,
    /// <summary> XmlElement RevLevel = "03" </summary>
    BETA,
    /// <summary> XmlElement RevLevel = "04" </summary>
    RELEASE,
    /// <summary> XmlElement RevLevel = "05" </summary>
    SPECIAL
  }
}
