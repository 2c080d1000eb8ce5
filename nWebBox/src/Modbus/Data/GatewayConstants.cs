using System;

using nWebBox;
using nWebBox.Interfaces.ModBus;

using Modbus.Data;

using nDataBase.DevicesDB;
    
namespace Modbus.Data
{
  /// <summary> Define constants for Sunny Solar Gateway devices. </summary>
  static class GatewayConstants
  {
    /// <summary> attributes of each device. </summary>
    public enum GatewayDeviceValue
    {
      /// <summary>
      /// Values are register offsets within one device block; SerialNumber spans two registers, so
      /// UnitID starts at offset 3 and End gives the block size of 4.
      /// </summary>
      SusyID = 0,       // sizeof(UInt16)
      SerialNumber = 1, // sizeof(UInt32)
      UnitID = 3,       // sizeof(UInt16)
      /// <summary>
      /// End must stay one past the last register, because DeviceSize is derived from it; device n
      /// starts at StartRegister + n * 4, e.g. device 2 at 42117.
      /// </summary>
      End = 4
    }
    
    /// <summary> start modbus register. </summary>
    public const UInt16 StartRegister      = 42109;
    /// <summary> number of registers used for each device. </summary>
    public const UInt16 DeviceSize         = (UInt16) GatewayDeviceValue.End;
    /// <summary> mininal modbus unit id program will accept. </summary>
    public const UInt16 MininalUnitID      = 3;
    /// <summary> maximal modbus unit id program will accept. </summary>
    public const UInt16 MaximalUnitID      = 247;
  }

}
