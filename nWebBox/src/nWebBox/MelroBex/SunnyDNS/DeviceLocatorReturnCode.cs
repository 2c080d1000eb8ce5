using System.Xml.Serialization;


namespace nWebBox.MelroBex.SunnyDNS
{
  /// <summary> enumeration of error numbers </summary>
  [XmlType(Namespace = "com.melrobex.de/DeviceLocator")]
  public enum DeviceLocatorReturnCode
  {
    /// <summary> -- not defined -- </summary>
    NONE,
    /// <summary> Successful </summary>
    OK,
    /// <summary> One of the parameters is invalid, not complete, too long or too short </summary>
    PARAMETER_ERROR,
    /// <summary> General error, e.g. Database, find in log files </summary>
    ERROR,
    /// <summary> Unexpected internal error </summary>
    INTERNAL_ERROR,
    /// <summary> Wrong key was delivered </summary>
    WRONG_KEY
  }
}
