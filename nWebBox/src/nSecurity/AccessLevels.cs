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
    ADMIN = SERVICE,

    // Level names of the web pages. A page of level User is open to every visitor (the home
    // pages with the login form), which the web server's check gives only to NONE; LOGIN, GUEST
    // and WebBisPeerUser are the level of a visitor who is not logged in. Pages of level Service
    // (broadcast update, the frame error counts of the plant settings) belong to the installer,
    // who sees their menu entries and tables.
    User = NONE,
    LOGIN = LOCKED, GUEST = LOCKED, WebBisPeerUser = LOCKED,
    Installer = INSTALLER, Service = INSTALLER,
    Admin = SERVICE, POWER = SERVICE, AdvancedUser = SERVICE,
    System = DEVELOPER,
    // Modbus parameter writes (as 013's AccessLevel.Expert)
    Expert = SERVICE,
    // JSON-RPC without a password
    NO_ACCESS = NONE
  }
}
