namespace nWebBox.Interfaces.ModBus
{
  /// <summary> Protocol used for Modbus interface </summary>
  public enum PROTOCOLS
  {
    /// <summary> UDP protocol on modbus interface </summary>
    UDP,
    /// <summary> TCP protocol on modbus interface </summary>
    TCP
  }

  /// <summary> Usage of device for manufacturer or customer on modbus interface </summary>
  public enum COMSUMERS
  {
    /// <summary> Device is used by customer </summary>
    PUBLIC,
    /// <summary> Device is used by manufacturer </summary>
    RENMENO,
    /// <summary> Manufacturer's packet (its layout version 1.2.01.38) </summary>
    RENMENO_1_2_01_38 = RENMENO
  }

  /// <summary> Display usage </summary>
  public enum DISPLAYUSAGE
  {
    /// <summary> Display is connected </summary>
    WITH_DISPLAY,
    /// <summary> Display is not connected </summary>
    WITHOUT_DISPLAY
  }
}
