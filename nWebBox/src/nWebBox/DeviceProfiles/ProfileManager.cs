/*
 * Keeps a process-wide registry of device profiles read from XML files. LoadProfiles resets all
 * state and parses every matching file, recording profile elements by name and reading the version
 * element's numbers. It then resolves inheritance until no profile changes. Valid profiles sit in
 * a stack, so key lookups try the most recently added profile first, and the first whose regular
 * expression matches is cached per key. The lookups and ProfileCount need LoadProfiles to have run
 * first, since the collections start as null.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using nFileManager;

namespace nWebBox.DeviceProfiles
{
  /// <summary>
  /// Summary description for ProfileManager.
  /// </summary>
  public class ProfileManager
  {
    /// <summary>
    /// Defaults until a version element is parsed; LoadProfiles does not reset them.
    /// </summary>
    private static int _majorVersion = 1;
    private static int _minorVersion = 0;
    private static int _profileVersion = 0;

    /// <summary>
    /// Every parsed profile by name, valid or not.
    /// </summary>
    private static Hashtable _profiles = null;
    /// <summary>
    /// Key to matched profile, filled by GetProfile and replaced on every LoadProfiles.
    /// </summary>
    private static Hashtable _profileCache = null;
    /// <summary>
    /// Only valid profiles; the top of the stack is searched first by GetProfile.
    /// </summary>
    private static Stack _profileOrder = null;

    /// <summary>
    /// Filled on first access and kept across later loads.
    /// </summary>
    private static DeviceProfile _default = null;
    private static DeviceProfile _webBox = null;

    static string _currentProfileZip = string.Empty;

    public static int ProfileCount
    {
      get
      {
        return _profiles.Count;
      }
    }

    /// <summary>
    /// Resolved by key match through GetProfile, not by profile name.
    /// </summary>
    public static DeviceProfile WebBox
    {
      get
      {
        if (_webBox == null)
        {
          _webBox = GetProfile("WEBBOX");
        }

        return _webBox;
      }
    }

    public static int MajorVersion
    {
      get
      {
        return _majorVersion;
      }
    }

    public static int MinorVersion
    {
      get
      {
        return _minorVersion;
      }
    }

    public static int ProfileVersion
    {
      get
      {
        return _profileVersion;
      }
    }


    public static DeviceProfile Default
    {
      get
      {
        if (_default == null)
        {
          _default = GetProfile("DefaultProfile");
        }

        return _default;
      }
    }

    /// <summary>
    /// Unpacks the archive with the highest name into targetPath, which is cleared first, then
    /// reloads all profiles. When no file matches, the installed profiles stay as they are.
    /// </summary>
    public static void UpdateProfiles(Drive sourceDrive, string sourcePath, Drive targetDrive, string targetPath)
    {
      string pattern = "profiles.zip";
      string latestVersion = String.Empty;

      if (cFileManager.cDirectory.Exists(sourceDrive, sourcePath))
      {
        string[] zipFiles = cFileManager.cDirectory.GetFiles(sourceDrive, sourcePath, pattern);

        foreach (string entry in zipFiles)
        {
          // String.Compare with ignoreCase false is culture-sensitive and case-sensitive; any
          // non-empty name sorts after the empty start value, so the first entry is always taken.
          if (String.Compare(entry, latestVersion, false) > 0)
          {
            latestVersion = entry;
          }
        }

        if (latestVersion == String.Empty)
          return;

        _currentProfileZip = latestVersion;

        // The target directory is removed before unzipping so files from an earlier archive do not
        // survive.
        cFileManager.cDirectory.Delete(targetDrive, targetPath);
        cFileManager.UnzipFiles(sourceDrive, sourcePath, _currentProfileZip, targetDrive, targetPath);
        LoadProfiles(targetDrive, targetPath, "*.xml");
      }
    }

    /// <summary>
    /// Assumption: profiles are syntactically correct - no error checking is done!
    /// </summary>
    public static void LoadProfiles(Drive drive, string path, string pattern)
    {
      // New collections are created before the path check, so a missing directory still leaves an
      // empty registry when the exception is thrown.
      _profiles = new Hashtable();
      _profileCache = new Hashtable();
      _profileOrder = new Stack();

      if (cFileManager.cDirectory.Exists(drive, path))
      {
        //  1. Read xml contents
        foreach (string entry in cFileManager.cDirectory.GetFiles(drive, path, pattern))
        {
          // Each file is read into its own buffer before parsing.
          MemoryStream buffer = new MemoryStream();

          cFileManager.ReadXmlAnySuffix(drive, path, entry, ref buffer);

          XmlTextReader readerProfile = new XmlTextReader(buffer);
          // Clearing the resolver stops the reader from fetching external DTDs or entities.
          readerProfile.XmlResolver = null;
          ReadXml(readerProfile);
        }

        //  2. Handle inheritance
        ResolveInheritance();
      }
      else
      {
        throw new Exception("Path does not exist!");
      }
    }

    #region XML Parser

    /// <summary>
    /// Scans the whole document; each profile element is parsed by DeviceProfile.ReadXml, and the
    /// version element sets the version numbers.
    /// </summary>
    private static void ReadXml(XmlReader reader)
    {
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          switch (reader.Name)
          {
            case "profile":
              {
                DeviceProfile profile = new DeviceProfile();
                profile.ReadXml(reader);

                // make sure there is only one profile with a given name
                DeviceProfile previous = (DeviceProfile)_profiles[profile.Name];
                // A same-named profile loaded earlier is replaced; if it had entered the order
                // stack it is taken out first, so only the newest copy can match.
                if (previous != null && previous.Valid)
                {
                  RemoveFromOrder(previous);
                }
                _profiles[profile.Name] = profile;

                // make sure we have a syntactically complete profile
                if (profile.Valid)
                {
                  // Profiles still waiting on a base type are pushed later by ResolveInheritance.
                  _profileOrder.Push(profile);
                }
                break;
              }
            // Attributes are taken by position, not by name: the first three set the major, minor
            // and profile version, and any others are ignored. int.Parse throws on non-numeric
            // text.
            case "version":
              // <version major="2" minor="1" profile="4">version 2.10 Fix04</version>
              for (int i = 0; (i < reader.AttributeCount) && (i < 4); i++)
              {
                switch (i)
                {
                  case 0:
                    _majorVersion = int.Parse(reader.GetAttribute(i));
                    break;
                  case 1:
                    _minorVersion = int.Parse(reader.GetAttribute(i));
                    break;
                  case 2:
                    _profileVersion = int.Parse(reader.GetAttribute(i));
                    break;
                }
              }
              break;
          }
        }
      }
    }

    /// <summary>
    /// Stack.ToArray lists the top first, so walking it from the end pushes the bottom first and
    /// keeps the original order minus the removed profile.
    /// </summary>
    private static void RemoveFromOrder(DeviceProfile profile)
    {
      object[] items = _profileOrder.ToArray();
      _profileOrder.Clear();
      for (int i = items.Length - 1; i >= 0; i--)
      {
        if (items[i] != profile)
        {
          _profileOrder.Push(items[i]);
        }
      }
    }

    /// <summary>
    /// Repeats passes while any Inherit call reports a change, so a profile whose base is still
    /// unresolved simply waits for a later pass, whatever the file order. Each profile that becomes
    /// valid is pushed on top of the order. If fewer profiles are ordered than known when the loop
    /// ends, some profile never became valid and an exception is thrown.
    /// </summary>
    private static void ResolveInheritance()
    {
      bool changed = false;
      do
      {
        changed = false;

        // ATTENTION: Hashtable's enumeration order is not guaranteed!
        // Therefore we have to sort the result by ourselves afterwards.
        foreach (DictionaryEntry entry in _profiles)
        {
          DeviceProfile profile = (DeviceProfile)entry.Value;

          if (!profile.Valid)
          {
            // An unknown base name yields null here.
            DeviceProfile basetype = (DeviceProfile)_profiles[profile.Inherits];
            changed |= profile.Inherit(basetype);

            if (profile.Valid)
            {
              _profileOrder.Push(profile);
            }
          }
        }
      } while (changed);

      if (_profileOrder.Count != _profiles.Count)
      {
        throw new Exception("Unresolved profile descriptions!");
      }
    }

    #endregion

    public static string ToString()
    {
      StringBuilder sb = new StringBuilder();

      // Lists ordered profiles from the top of the stack down, which is also lookup order.
      IEnumerator enumerator = _profileOrder.GetEnumerator();
      while (enumerator.MoveNext() == true)
      {
        sb.Append(string.Format("{0}\n-----------------------------------------------\n\n", ((DeviceProfile)enumerator.Current).ToString()));
      }

      sb.Append("\n");
      return sb.ToString();
    }

    public static DeviceProfile GetProfile(string key)
    {
      // A cache hit returns at once; on a miss, the stack is searched top first and the first
      // non-empty pattern that matches the key wins.
      DeviceProfile profile = (DeviceProfile)_profileCache[key];

      if (profile == null)
      {
        // ATTENTION: Hashtable's enumeration order is not guaranteed!
        // Therefore we have to sort the result by ourselves afterwards (here)
        IEnumerator profiles2 = _profileOrder.GetEnumerator();

        while (profiles2.MoveNext())
        {
          string regExp = ((DeviceProfile)profiles2.Current).Regexp;

          if (regExp != string.Empty && Regex.IsMatch(key, regExp))
          {
            profile = (DeviceProfile)profiles2.Current;
            break;
          }
        }

        // A null result is stored too, but Hashtable returns null for it just as for a missing
        // key, so unmatched keys are searched again on every call.
        _profileCache[key] = profile;
      }

      return profile;
    }

    public static DeviceProfile GetProfileByName(string name)
    {
      // Exact name lookup that also returns profiles that never became valid; it throws rather
      // than returning null.
      DeviceProfile profile = (DeviceProfile)_profiles[name];
      if (profile == null) throw new Exception(string.Format("Profile {0} not found!", name));
      return profile;
    }

    public static string GetVersion()
    {
      // Pads minor and profile version to two digits: major 2, minor 1, profile 4 → "2.01F04".
      return string.Format("{0}.{1:00}F{2:00}",
        _majorVersion,
        _minorVersion,
        _profileVersion
      );
    }
  }
}
