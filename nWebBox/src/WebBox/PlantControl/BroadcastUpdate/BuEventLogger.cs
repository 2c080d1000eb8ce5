/*
 * Keeps one timestamped text log for broadcast updates, in a file named after the hardware serial
 * number and application version inside a directory given on first access. Instance builds the
 * single logger on its first call and ignores the arguments of later calls; the constructor then
 * creates the directory and an empty hidden log file when needed. WriteLine adds a timestamp and
 * passes the text to Write, which appends it as ASCII; writes are dropped while the volume is not
 * ready, logging is inactive or the text is null or empty.
 */
using System;

namespace WebBox.PlantControl.BroadcastUpdate
{
  using nFileManager;

  public class BuEventLogger
  {
    private const uint FILE_ATTRIBUTE_HIDDEN = 2;

    private cVolumeInfo logVolume;
    private cPathInfo logPath;
    private bool active;
    private static BuEventLogger _instance;
    private string logFileName = string.Format("log_{0}_{1}.log", nWebBox.Info.cWebBox.HW_SerialNo, nWebBox.Info.cWebBox.APP_Version);

    private BuEventLogger(cPathInfo LogPathInfo, bool Active)
    {
      this.logPath = LogPathInfo;
      this.logVolume = new cVolumeInfo(this.logPath.Drive);
      this.active = Active;
      this.init();
    }

    /// <summary>
    /// Later calls return the existing logger unchanged, even when given another path or Active
    /// flag.
    /// </summary>
    public static BuEventLogger Instance(cPathInfo LogPathInfo, bool Active)
    {
      if (_instance == null)
      {
        _instance = new BuEventLogger(LogPathInfo, Active);
      }
      return _instance;
    }

    private void init()
    {
      // With the volume not ready nothing is created; the file is not retried until a new logger
      // exists.
      if (!this.logVolume.IsReady)
      {
        return;
      }
      if (!this.logPath.Exists)
      {
        this.logPath.Create();
      }
      if (!cFileManager.cFile.Exists(this.logPath.Drive, this.logPath.Path, this.logFileName))
      {
        cFileManager.cFile.Write(this.logPath.Drive, this.logPath.Path, this.logFileName, new byte[0]);
        cFileManager.cFile.SetFileAttributes(this.logPath.FullName + "\\" + this.logFileName, FILE_ATTRIBUTE_HIDDEN);
        // Runs only for a newly created file, so an existing log keeps its contents across
        // restarts.
        this.WriteLine(string.Format("Logfile created. (FW-Version {0})", nWebBox.Info.cWebBox.APP_Version));
      }
    }

    public void WriteLine(string s)
    {
      if (this.logVolume.IsReady && this.active && !string.IsNullOrEmpty(s))
      {
        string timeStamp = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss");
        this.Write(string.Format("{0}  {1}\r\n", timeStamp, s));
      }
    }

    public void Write(string s)
    {
      if (!this.logVolume.IsReady || !this.active || string.IsNullOrEmpty(s))
      {
        return;
      }
      if (cFileManager.cFile.AppendAsciiString(this.logPath.Drive, this.logPath.Path, this.logFileName, s) < 0)
      {
        // A failed append switches logging off for the rest of this instance's life, since nothing
        // shown sets active again.
        this.active = false;
      }
    }

    public void Clear()
    {
      if (this.logVolume.IsReady && this.active)
      {
        cFileManager.cFile.Write(this.logPath.Drive, this.logPath.Path, this.logFileName, new byte[0]);
        // Clearing empties the file first, so this line becomes its first entry.
        this.WriteLine("Logfile cleared.");
      }
    }
  }
}
