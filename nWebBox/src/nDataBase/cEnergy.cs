/*
 * Keeps daily energy values per device in one shared in-memory store and saves it as an XML file.
 * The constructor loads the file. Add records a value and writes the file only when the device
 * count changed and more than a minute has passed since the last load or write; Store writes
 * unconditionally. One lock on the class type guards all access.
 */
using System;
using nFileManager;
using nDataBase.EnergyDB;
using System.IO;

namespace nDataBase
{
  /// <summary>
  /// reads and writes the energy values of the devices
  /// </summary>
  public class cEnergy
  {
    /// <summary>
    /// Static, so every cEnergy instance shares the same store.
    /// </summary>
    static private readonly cEnergyDB _db = new cEnergyDB();
    private const Drive EnergyDrive = Drive.FFS;
    private const string EnergyPath = "";
    private const string EnergyFile = "Daily";
    int _storeDeviceCount;
    int _storeTimeStamp;

    public cEnergy()
    {
      ReadFile();
    }
		
    public void Add(DateTime timeStamp, string devKey, decimal decVal)
    {
      lock(typeof(cEnergy))
      {
        // add new daily value
        _db.AddDaily(devKey, timeStamp, decVal);

        // Example: if a new device appears 30 s after the last write, nothing is saved until a
        // later Add past the 60 s mark, or Store.
        if(_db.DeviceCount != _storeDeviceCount)
          if(Environment.TickCount > _storeTimeStamp + 60000L) // store max 1 per Minute
            WriteFile();
      }
    } // Add()

    public decimal EnergyDay(string devKey, DateTime dtDate)
    {
      decimal ret;

      lock(typeof(cEnergy))
      {
        // determine energy for one day
        ret = _db.EnergyDay(devKey, dtDate);
      }
      return ret;
    }

    public decimal EnergyTotal(string devKey)
    {
      decimal ret;

      lock(typeof(cEnergy))
      {
        // determine total energy
        ret = _db.EnergyTotal(devKey);
      }

      return ret;
    }

    private void ReadFile()
    {
      MemoryStream fileImage;

      lock(typeof(cEnergy))
      {
        fileImage = new MemoryStream();

        cFileManager.ReadXml(EnergyDrive, EnergyPath, EnergyFile, ref fileImage);
        _db.ImportXml(fileImage);

        _storeDeviceCount = _db.DeviceCount;
        _storeTimeStamp = Environment.TickCount;
      }
    }

    private void WriteFile()
    {
      MemoryStream fileImage;

      lock(typeof(cEnergy))
      {
        fileImage = new MemoryStream();

        _db.ExportXml(fileImage);
        cFileManager.WriteXml(EnergyDrive, EnergyPath, EnergyFile, fileImage);
        cFileManager.DriveBackup(EnergyDrive);

        _storeDeviceCount = _db.DeviceCount;
        _storeTimeStamp = Environment.TickCount;
      }
    }

    public void Store()
    {
      lock(typeof(cEnergy))
      {
        // Monitor locks are re-entrant, so WriteFile's own lock on the same type does not block
        // here.
        WriteFile();
      }
    }
  }
}
