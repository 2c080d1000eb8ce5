using System;


using System.Xml.Serialization;

using nWebBox.DeviceProfiles;


namespace nDataBase.DevicesDB
{
  /// <summary> access flags used for channel access levels </summary>
  public enum AccessFlags
  {
    /// <summary> bit-shift for user name read access flag </summary>
    UserRead         = 0,
    /// <summary> bit-shift for user name write access flag </summary>
    UserWrite        = 1,
    /// <summary> bit-shift for installer read access flag </summary>
    InstallerRead    = 2,
    /// <summary> bit-shift for installer write access flag </summary>
    InstallerWrite   = 3,
    /// <summary> bit-shift for service read access flag </summary>
    ServiceRead      = 4,
    /// <summary> bit-shift for service access flag </summary>
    ServiceWrite     = 5
  }
  
  /// <summary>
  /// Stati holds several status texts in one string, separated by StatiSeparator.
  /// </summary>
  public struct ChannelItem
  {
    /// <summary> separation character in status string </summary>
    public const char StatiSeparator = '|';

    /// <summary>
    /// Key identifying the channel.
    /// </summary>
    public string ChKey;
    
    /// <summary> device type </summary>
    public string DevType;

    /// <summary> channel's data type </summary>
    public DatType DatType;
    
    /// <summary> channel's value type </summary>
    public ValType ValType;
    
    public string Name;
    
    public string Unit;
    
    public decimal MinInc;
    
    public decimal LoVal;
    
    public decimal HiVal;
    
    /// <summary>
    /// Status texts joined with StatiSeparator, e.g. "Off|On".
    /// </summary>
    public string Stati;
    
    /// <summary>
    /// Access level text for the channel; AccessFlags values are bit positions, so for example
    /// InstallerWrite is the mask 1 &lt;&lt; 3 = 8.
    /// </summary>
    public string Access;
    }

  public struct DeviceItem
  {    
    /// <summary>
    /// Key identifying the device.
    /// </summary>
    public string DevKey;

    public uint SerialNo;

    public string DevType;

    /// <summary>
    /// Key of the parent device, in the manner of ParentDevKey in cDevice.
    /// </summary>
    public string ParentKey;

    public DateTime Created;
        
    public string StackName;
  }
}
