using System;
using System.Timers;

namespace XMLModbusProfile.XMLNames
{
  /// <summary>  XML names for some element <b>attributes</b>.
  ///            
  /// </summary>
  /// <example>
  ///   <code>
  ///   writer.WriteStartAttribute (Attribute.Name, null);
  ///   writer.WriteString (this.Name);
  ///   writer.WriteEndAttribute ();
  ///   </code>
  /// </example>
  /// <seealso cref="XMLModbusProfile.XMLNames.Element"/>
  internal static class Attribute
  {
    /// <summary> XML attribute for address. </summary>
    public const string Address     = "address";
    /// <summary> XML attribute for name. </summary>
    public const string Name        = "name";
    /// <summary> XML attribute for factor. </summary>
    public const string Factor      = "factor";
    /// <summary> XML attribute for size. </summary>
    public const string Size        = "size";
    /// <summary> XML attribute for type. </summary>
    public const string Type        = "type";
    /// <summary> XML attribute for write. </summary>
    public const string Write       = "write";
    /// <summary> XML attribute for version. </summary>
    public const string Version     = "version";
    /// <summary> XML attribute for scale. </summary>
    public const string Scale       = "scale";
    /// <summary> XML attribute for disp. </summary>
    public const string Disp        = "disp";
    /// <summary> XML attribute for main model. </summary>
    public const string MainModel   = "mainmodel";
    /// <summary> XML attribute for model. </summary>
    public const string Model       = "model";
    /// <summary> XML attribute for developer. </summary>
    public const string Developer   = "developer";
    /// <summary> XML attribute for mapping. </summary>
    public const string Mapping     = "mapping";
  }

  /// <summary>  XML names for some element names.
  ///            
  /// </summary>
  /// <example>
  ///   <code>
  ///   switch (reader.Name.ToLower ())
  ///   {
  ///     case Element.Channel:
  ///       this.Channel = new Channel (reader);
  ///       break;
  ///   }
  ///   </code>
  /// </example>
  /// <seealso cref="XMLModbusProfile.XMLNames.Attribute"/>
  internal static class Element
  {
    /// <summary> XML element name for channel. </summary>
    public const string Channel       = "channel";
    /// <summary> XML element name for device. </summary>
    public const string Device        = "device";
    /// <summary> XML element name for modbusprofile. </summary>
    public const string Modbusprofile = "modbusprofile";
  }
}
