using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

using nWbLogging;
using nWebBox;
using nWebBox.Config;

namespace nSecurity
{
  /// <summary>
  /// The passwords of the device (from the configuration) and who is logged in with which access
  /// level. A login is kept per client address until its logout.
  /// </summary>
  public class cSecurity
  {
    public static string UserPassword
    {
      get { return MainClass.Config.Get(CfgKey.Security_UserPassword); }
    }

    public static string InstallerPassword
    {
      get { return MainClass.Config.Get(CfgKey.Security_InstallerPassword); }
    }

    /// <summary>
    /// Typed while another client is logged in, it logs that client out. The installer password
    /// serves for it, so the installer can always reach the device.
    /// </summary>
    public static string ForceLogoutPassword
    {
      get { return InstallerPassword; }
    }

    /// <summary>
    /// The passwords of the service and developer levels are the maker's, not in the
    /// configuration: here the settings WEBBOX_SERVICEPASSWORD and WEBBOX_DEVELOPERPASSWORD
    /// (none when empty).
    /// </summary>
    private static readonly string ServicePassword = Environment.GetEnvironmentVariable("WEBBOX_SERVICEPASSWORD");
    private static readonly string DeveloperPassword = Environment.GetEnvironmentVariable("WEBBOX_DEVELOPERPASSWORD");

    /// <summary>
    /// The level a password gives: the installer password is tested first, so that with both
    /// passwords alike (as by default) the installer can log in.
    /// </summary>
    private static AccessLevels LevelOf(string password)
    {
      if (!string.IsNullOrEmpty(DeveloperPassword) && password == DeveloperPassword)
        return AccessLevels.DEVELOPER;
      if (!string.IsNullOrEmpty(ServicePassword) && password == ServicePassword)
        return AccessLevels.SERVICE;
      if (password == InstallerPassword)
        return AccessLevels.INSTALLER;
      if (password == UserPassword)
        return AccessLevels.USER;
      return AccessLevels.LOCKED;
    }

    /// <summary>
    /// Logs the client in with the level of the password; a wrong password gives LOCKED and
    /// changes nothing.
    /// </summary>
    public static AccessLevels Login(string username, string password)
    {
      AccessLevels level = LevelOf(password);
      if (level > AccessLevels.LOCKED)
      {
        AccessManager.Set(username, level);
        cEventLog.User.Information(evt.SECURITY_Login_ok_2, username, level);
      }
      else
      {
        cEventLog.User.Warning(evt.SECURITY_Login_failed_1, username);
      }
      return level;
    }

    /// <summary>
    /// False when the client was not logged in.
    /// </summary>
    public static bool Logout(string username)
    {
      if (AccessManager.Remove(username))
      {
        cEventLog.User.Information(evt.SECURITY_Logout_ok_1, username);
        return true;
      }
      cEventLog.User.Warning(evt.SECURITY_Logout_failed_1, username);
      return false;
    }

    /// <summary>
    /// Level of a password sent as the hexadecimal MD5 hash of its UTF-8 bytes (JSON-RPC);
    /// NONE when it matches no password.
    /// </summary>
    public static AccessLevels AuthenticateMD5(string passwordMD5)
    {
      if (string.Equals(passwordMD5, MD5Hex(InstallerPassword), StringComparison.OrdinalIgnoreCase))
        return AccessLevels.INSTALLER;
      if (string.Equals(passwordMD5, MD5Hex(UserPassword), StringComparison.OrdinalIgnoreCase))
        return AccessLevels.USER;
      return AccessLevels.NONE;
    }

    private static string MD5Hex(string text)
    {
      using (MD5 md5 = MD5.Create())
      {
        return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
      }
    }

    /// <summary>
    /// Strength of a password: the bits of a random password of that length over the character
    /// classes it uses (lower case, upper case, digits, others). Below 20 it is very unsafe, each
    /// further 20 bits is one step safer (unsafe, middle, safe, very safe).
    /// </summary>
    public static int GetPasswordstrength(string password)
    {
      if (string.IsNullOrEmpty(password))
        return 0;
      int pool = 0;
      bool lower = false, upper = false, digit = false, other = false;
      foreach (char c in password)
      {
        if (c >= 'a' && c <= 'z') lower = true;
        else if (c >= 'A' && c <= 'Z') upper = true;
        else if (c >= '0' && c <= '9') digit = true;
        else other = true;
      }
      if (lower) pool += 26;
      if (upper) pool += 26;
      if (digit) pool += 10;
      if (other) pool += 33;
      return (int)(password.Length * Math.Log(pool, 2));
    }

    /// <summary>
    /// The access level of each logged-in client address
    /// </summary>
    public static class AccessManager
    {
      private static readonly Dictionary<string, AccessLevels> _levels = new Dictionary<string, AccessLevels>();

      /// <summary>
      /// LOCKED for a client that is not logged in
      /// </summary>
      public static AccessLevels GetAccessLevel(string ipAddress)
      {
        lock (_levels)
        {
          AccessLevels level;
          return _levels.TryGetValue(ipAddress, out level) ? level : AccessLevels.LOCKED;
        }
      }

      internal static void Set(string ipAddress, AccessLevels level)
      {
        lock (_levels)
        {
          _levels[ipAddress] = level;
        }
      }

      internal static bool Remove(string ipAddress)
      {
        lock (_levels)
        {
          return _levels.Remove(ipAddress);
        }
      }
    }
  }
}
