using System;

namespace nDataBase.PowerLimitsDB
{  
  /// <summary>
  /// Wrapper structure accessing the limit items as struct item instead of an value array
  /// </summary>
  public struct sLimitItems
  {
    /// <summary> Byte value corresponding to limit type enumeration </summary>
    public byte LimitType;
    
    /// <summary> sbyte value of active power in % of nominal active power </summary>
    public sbyte PLimitL1;
    /// <summary>
    /// Same unit as PLimitL1, for the other phases.
    /// </summary>
    public sbyte PLimitL2;
    public sbyte PLimitL3;
    
    /// <summary> Byte value corresponding to offgrid enumeration </summary>
    public byte OffgridStatus;
    
    /// <summary> sbyte value of reactive power in % of nominal active power </summary>
    public sbyte QPresetL1;
    /// <summary>
    /// Same unit as QPresetL1, for the other phases.
    /// </summary>
    public sbyte QPresetL2;
    public sbyte QPresetL3;
    
    /// <summary> short value of power factor multiplied by 1000 </summary>
    public short PowerfactorL1;
    /// <summary>
    /// Same scaling as PowerfactorL1, e.g. 950 stands for 0.95.
    /// </summary>
    public short PowerfactorL2;
    public short PowerfactorL3;
    
    /// <summary> Byte value corresponding to excitation enumeration </summary>
    public byte Excitation;
    }
  
  /// <summary>
  /// Indexes into a limit value array; PLimitL1 to QPresetL3 take one slot each (1 to 7), and power
  /// factors take two slots each, hence the explicit 8, 10, 12 and 14.
  /// </summary>
  public enum eLimitItems
  {
    /// <summary>
    /// Maximum active power per phase in percent of nominal power follows from here.
    /// </summary>
    LimitType=0,    
    
    PLimitL1,      // max. Wirkleistung in % von Pn
    PLimitL2,      // max. Wirkleistung in % von Pn
    PLimitL3,      // max. Wirkleistung in % von Pn
    
    /// <summary>
    /// Offgrid status.
    /// </summary>
    OffgridStatus,  // Offgrid Status
    
    /// <summary>
    /// Reactive power per phase in percent of nominal power.
    /// </summary>
    QPresetL1,   // von Blindleistung in % von Pn
    QPresetL2,   // von Blindleistung in % von Pn
    QPresetL3,   // von Blindleistung in % von Pn
    
    /// <summary>
    /// The explicit values must match the two-slot width of each short power factor.
    /// </summary>
    PowerfactorL1 = 8,    //  von CP bzw. ExtVltgMon 1.24 u+i
    PowerfactorL2 = 10,   //  von CP bzw. ExtVltgMon
    PowerfactorL3 = 12,   //  von CP bzw. ExtVltgMon
    
    /// <summary>
    /// Follows the 2-slot PowerfactorL3 at 12 and 13.
    /// </summary>
    Excitation = 14       // von CP bzw. ExtVltgMon

  }

  /// <summary>
  /// Invalid_Limit must stay last, since it follows all combinations.
  /// </summary>
  public enum eLimitTypes
  {
    PLimit,
    QPreset,
    CosPhi,
    PLimit_QPreset,
    PLimit_CosPhi,
    QPreset_CosPhi,
    Invalid_Limit
  }
}
