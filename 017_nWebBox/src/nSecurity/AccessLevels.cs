namespace nSecurity
{
  /// <summary> access levels of the logged in user </summary>
  public enum AccessLevels : byte
  {
    /// <summary>
    /// Ordered by rank with fixed byte values, so a numeric comparison gives the higher access
    /// level.
    /// </summary>
    NONE      = 0,
    LOCKED    = 1,
    USER      = 2,
    INSTALLER = 3,
    SERVICE   = 4,
    DEVELOPER = 5,

    // Names other code uses for the levels above.
    ADMIN = SERVICE
  }
}
