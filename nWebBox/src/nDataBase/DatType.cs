namespace nDataBase
{
  /// <summary> type of data </summary>
  /// <remarks> maps to <see cref="WebBox.DataExchange.DatType"/> </remarks>
  public enum DatType : byte
  {
    /// <summary> dat type spot </summary>
    SPOT,
    /// <summary> dat type parameter </summary>
    PARAMETER,
    /// <summary> dat type test </summary>
    TEST,
    /// <summary> dat type unknown </summary>
    UNKNOWN,
    /// <summary> the spot channels that go into the public mean archive (\public\Mean) </summary>
    MEAN,
    /// <summary> names the callers use: PARAM the parameters, ANALOG and Prv the spot (process) values </summary>
    PARAM = PARAMETER,
    ANALOG = SPOT,
    Prv = SPOT
  }

  /// <summary> type of values </summary>
  /// <remarks> maps to <see cref="WebBox.DataExchange.ValType"/> </remarks>
  public enum ValType : byte
  {
    /// <summary> value type counter </summary>
    COUNTER,
    /// <summary> value type analog </summary>
    ANALOG,
    /// <summary> value type status </summary>
    STATUS,
    /// <summary> value type text </summary>
    TEXT,
    /// <summary> value type unknwon </summary>
    UNKNOWN
  }
  
  /// <summary> Channel data structure used by the WebBox.
  /// </summary> 
  /// <remarks> maps not to <see cref="WebBox.DataExchange.ChanDat"/> because no byte array
  ///   shall be used
  /// </remarks>
  public struct cChanDat
  {
    /// <summary>
    /// Value is kept as an object rather than a byte array, so its runtime type depends on the
    /// channel.
    /// </summary>
    public string ChName;
    public object Value;  
  }
  
  /// <summary> Channel definition structure used by the WebBox.
  /// </summary>
  public struct cChannel
  {
    /// <summary>
    /// Fields follow the same order and types as ChannelItem.
    /// </summary>
    public string DevType;
    public DatType DatType;
    public ValType ValType;
    public string Name;
    public string Unit;
    public decimal MinInc;
    public decimal LoVal;
    public decimal HiVal;
    public string Stati;
    public string Access;
  }
  
  /// <summary> Device structure/class used by the WebBox.
  /// </summary>
  public struct cDevice
  {
    /// <summary> device serial number </summary>
    public uint uiSN;
    /// <summary> device key = bus key, netX key or TCP key 
    /// </summary>
    public string DevKey;
    /// <summary> device type </summary>
    public string DevType;
    /// <summary>
    /// An empty ParentDevKey or one equal to DevKey marks the actual inverter itself rather than a
    /// sub-device.
    /// </summary>
    public string ParentDevKey;  // ParentDevKey = "" or ParentDevKey = DevKey -> eigentlicher Wechselrichter
  }
  
}
