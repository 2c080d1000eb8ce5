/*
 * Looks up translated texts for web pages, interface items, messages, channel names and channel
 * states. The texts come from a language database loaded from an XML file per language. The
 * database and the language code are static, so every instance shares them, and each constructor
 * replaces the database and reloads it. Lookups and file access all lock on the cInternational
 * type.
 */
using System;
using nInternationalDB;
using nFileManager;
using System.IO;
using OpenNETCF;        
using nHashDataBase;

namespace nWebBox.International 
{
  public class cInternational
  {
    /// <summary>
    /// Shared by all instances; the most recently constructed instance decides which language is
    /// loaded.
    /// </summary>
    internal static cInternationalDB _db;
    private static string _isoLetterCode ="en";

    private static string _filePath = @"\wwwroot\culture";
    private static Drive _fileDrive = Drive.CompactFlash;
    private static string _fileName = "International";

    public cInternational()
    {
      _db = new cInternationalDB();
      ReadFile();
    }

    public cInternational(string isoLetterCode)
    {
      _isoLetterCode = isoLetterCode.ToLower();
      _db = new cInternationalDB();
      ReadFile();
    }

    public string IsoLetterCode
    {
      get { return _isoLetterCode; }
      // Only stores the code in lower case; the database keeps its current texts until ReadFile
      // runs again.
      set { _isoLetterCode = value.ToLower(); }
    }

    public void ReadFile()
    {
      lock (typeof(cInternational))
      {
        MemoryStream xmlStream = new MemoryStream();
        // The file name is the base name, an underscore and the code, so the default is
        // International_en.
        cFileManager.ReadXml(_fileDrive, _filePath, _fileName + "_" + _isoLetterCode, ref xmlStream);
        // Cleared before import, so entries from a previously loaded language do not remain.
        _db.Clear();
        _db.ImportXml(xmlStream);
      }
    }

    public void WriteFile()
    {
      lock (typeof(cInternational))
      {
        MemoryStream xmlStream = new MemoryStream();
        _db.ExportXml(xmlStream);
        cFileManager.WriteXml(_fileDrive, _filePath, _fileName, xmlStream);
      }
    }

    public string TranslateWebPageText(string meta)
    {
      lock (typeof(cInternational))
      {
        return _db.GetWebPageText(meta);
      }
    }

    public string TranslateWebInterfaceItem(string meta)
    {
      lock (typeof(cInternational))
      {
        return _db.GetWebInterfaceItem(meta);
      }
    }

    public string TranslateLowLevelMsg(string meta)
    {
      lock (typeof(cInternational))
      {
        return _db.GetLowLevelMsg(meta);
      }
    }

    public void TranslateHelpMsg(string meta, ref string shortText, ref string longText)
    {
      lock (typeof(cInternational))
      {
        shortText = _db.GetLowLevelMsg(meta);
        // The long text is looked up under the same key with "_help" appended.
        longText = _db.GetLowLevelMsg(meta + "_help");
      }
    }

    public string TranslateEventMsg(string code, string meta)
    {
      lock (typeof(cInternational))
      {
        string result;
        // Codes below 100 are returned untranslated; int.Parse throws for a code that is not a
        // number.
        if (int.Parse(code) < 100)
        {
          return meta;
        }
        else
        {
          // Keys join code and text, so code 120 with "Foo" gives "120:Foo". An unknown key is
          // added with the text itself, so it exists in the table for WriteFile and later lookups.
          result = _db.GetTEventMsg(code + ":" + meta);
          if (result == String.Empty)
          {
            _db.dtEventMsg.AddItem(code + ":" + meta, meta);
            return meta;
          }
          else
          {
            return result;
          }
        }
      }
    }

    public string TranslateEventMsgArg(string meta)
    {
      lock (typeof(cInternational))
      {
        return _db.GetEventMsgArg(meta);
      }
    }

    public string TranslateChannelName(string meta)
    {
      lock (typeof(cInternational))
      {
        return _db.GetChannelName(meta);
      }
    }

    public string TranslateChannelState(string meta)
    {
      lock (typeof(cInternational))
      {
        return _db.GetChannelState(meta);
      }
    }

    public string CultureSetting(string meta)
    {
      lock (typeof(cInternational))
      {
        return _db.GetCultureSetting(meta);
      }
    }

    public void CheckLowLevelMessages(Type enumType)
    {
      lock (typeof(cInternational))
      {
        // only for debugging
        string[] names = EnumEx.GetNames(enumType);

        foreach (string n in names)
        {
          // Each name is looked up only to exercise the lookup; the results are not used.
          TranslateLowLevelMsg(n);
        }
      }
    }

    public void CheckEventMessages(Type enumType)
    {
      lock (typeof(cInternational))
      {
        // only for debugging
        string[] names = EnumEx.GetNames(enumType);
        // Runs every enum value through TranslateEventMsg, so values of 100 or more without an
        // entry get one. The nested lock is re-entrant for the same thread.
        Enum[] values = EnumEx.GetValues(enumType);

        for (int i = 0; i < names.Length; i++)
        {
          Console.WriteLine(">" + (int)values.GetValue(i) + "=" + values[i].ToString());
          TranslateEventMsg(((int)values.GetValue(i)).ToString(), values[i].ToString());
        }
      }
    }
  }
}
