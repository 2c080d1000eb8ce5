/*
 * Fetches a firmware packet from a web portal and stores it as a local .upd file. The public
 * DownloadUpdate asks the portal which packet is newer than installedPacket. The private overload
 * then pulls the file in flash-block-sized pieces through DownloadPacket, appending each to the
 * file, raising ReceivePacketEvent per piece and finally confirming the download to the portal.
 * Every portal call has one variant keyed by device class and serial number and one keyed by SUSy
 * id; which one is used depends on whether the chosen constructor left deviceClass null.
 */
using System;
using System.IO;


using nWbHardware;
using nWbLogging;
using nWebBox.MelroBex.RegisterI2;

namespace nWbSUSy
{
	public class WebserviceUpdateI2
	{
    /// <summary>
    /// Reports progress per stored piece; duration is the milliseconds the piece took, and packetNo
    /// starts at 1.
    /// </summary>
    public delegate void ReceivedPacket(object sender, int totalPackets, int packetNo, int paketSize, int duration, int offset);
    public event ReceivedPacket ReceivePacketEvent;
    private const int SUSyHeaderSize = 36;
    private const int WebServiceTimeout = 120000;
    private MelroBexWebBoxBaseService portal;
    private int susyId;
    private string deviceClass;
    private string plantId;
    private string userId;
    private string serialNumber;
    private string fileName;
    private BinaryVersion fileVersion;
    private string installedPacket;
    private string installedOS;
    private string downloadFile;
    private string downloadPath;
    private byte[] macAddress;

    public WebserviceUpdateI2(string downloadPath, 
      string deviceClass, string plantId, string userId, byte[] macAddress, 
      string serialNumber, string installedPacket, string installedOS)
    {
      // A non-null, upper-cased device class selects the serial-number variants of the portal
      // calls.
      this.deviceClass = deviceClass.ToUpper();
      this.susyId = int.MinValue;
      this.serialNumber = serialNumber;
      this.plantId = plantId;
      this.userId = userId;
      this.installedPacket = installedPacket;
      this.installedOS = installedOS;
      this.downloadPath = downloadPath;
      this.macAddress = macAddress;

      portal = new MelroBexWebBoxBaseService();
      portal.Timeout = WebServiceTimeout;
    }

    public WebserviceUpdateI2(string downloadPath, 
      int susyId, string plantId, string userId, byte[] macAddress, 
      string serialNumber, string installedPacket, string installedOS)
    {
      // A null device class makes the portal calls use the SUSy id instead.
      this.deviceClass = null;
      this.susyId = susyId;
      this.serialNumber = serialNumber;
      this.plantId = plantId;
      this.userId = userId;
      this.installedPacket = installedPacket;
      this.installedOS = installedOS;
      this.downloadPath = downloadPath;
      this.macAddress = macAddress;

      portal = new MelroBexWebBoxBaseService();
      portal.Timeout = WebServiceTimeout;
    }

    public string Url
    {
      get
      {
        return portal.Url;
      }
      set
      {
        // A null URL keeps the current one.
        if(value != null)
        {
          portal.Url = value;
        }
      }
    }
    /// <summary>
    /// Downloads the latest packet the portal offers for this device.
    /// </summary>
    /// <returns>Returns 0 if it succeeds (or nothing is new) or -1 otherwise.</returns>
    public int DownloadUpdate()
    {
      BinaryI2[] bvs = new BinaryI2[1];
      bvs[0] = new BinaryI2();
      bvs[0].Identifier = "PACKET";
      bvs[0].Version = this.installedPacket;

      UpdateListResultI2 ret = new UpdateListResultI2();
      ret.ReturnCode = -1;
      // Makes up to five attempts; exceptions are swallowed, and the loop stops at the first
      // ReturnCode of 0.
      for(int i = 0; i < 5 && ret.ReturnCode != 0; i++)
      {
        try
        {
          ret = deviceClass != null
            ? portal.RequestUpdateListBySerial(plantId, userId, macAddress, serialNumber, deviceClass, bvs)
            : portal.RequestUpdateListBySusy(plantId, userId, macAddress, serialNumber, susyId, bvs);
        }
        catch{}
      }
      if(ret.ReturnCode != 0)
      {
        return -1;
      }
      // An empty list means nothing is newer than installedPacket, and this counts as success.
      if(ret.BinaryI2VersionList.Length == 0)
      {
        cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.All, "SYSUPD", "WebBox", "Update", (evt)0, "No new updates available!");
        return 0;
      }
      // Only the first offered entry is downloaded; its identifier becomes the file name used in
      // the later portal calls.
      this.fileName = ret.BinaryI2VersionList[0].Identifier;
      return this.DownloadUpdate(ret.BinaryI2VersionList[0].BinaryVersion, ret.BinaryI2VersionList[0].Length);
    }
    private int DownloadUpdate(string version)
    {
      BinaryI2[] bvs = new BinaryI2[1];
      bvs[0] = new BinaryI2();
      bvs[0].Identifier = "PACKET";
      bvs[0].Version = this.installedPacket;

      UpdateListResultI2 ret = portal.RequestUpdateListBySerial(
        plantId, userId, macAddress, serialNumber,
        deviceClass, bvs);

      // Picks the offered entry whose version string equals version, or returns -1 if none
      // matches.
      foreach(BinaryI2 bv in ret.BinaryI2VersionList)
      {
        if(bv.Version == version)
        {
          this.fileName = bv.Identifier;

          return this.DownloadUpdate(bv.BinaryVersion, bv.Length);
        }
      }
      return -1;
    }
    private int DownloadUpdate(BinaryVersion version, int size)
    {
      // The piece size equals the flash block size.
      int blockSize = nHardware.cHardware.GetFlash().BlockSize;
      int ticks = Environment.TickCount;
      int packetNo = 0;
      int offset = 0;

      int packetSize = 0;
      int length = size;

      this.fileVersion = version;

      // Example: version parts 1, 2, 3 and 4 give "1.234", so the file becomes
      // downloadPath/deviceClass_1.234.upd.
      string ver = string.Format("{0}.{1}{2}{3}",
        version.MajorVersion, version.MinorVersion, version.Revision,
        version.BuildNumber);
    
      downloadFile = string.Format("{0}/{1}_{2}.upd", 
        this.downloadPath, 
        this.deviceClass, 
        ver);

      // Pieces are appended, so an old file of the same name is removed first.
      if(File.Exists(this.downloadFile))
      {
        File.Delete(this.downloadFile);
      }

      // Example: 10000 bytes with 4096-byte blocks give 3 pieces, at offsets 0, 4096 and 8192 with
      // sizes 4096, 4096 and 1808.
      int packetTotal = (length / blockSize) + 1;

      try
      {
        while(length > 0)
        {
          offset = packetNo * blockSize;

          if(length >= blockSize)
          {
            packetSize = blockSize;
          }

          else
          {
            packetSize = length;
          }

          int start = Environment.TickCount;
          // DownloadPacket either returns 0 or throws, so each pass stores one piece and advances.
          if(DownloadPacket(offset, packetSize) == 0)
          {
            // Subtracting a full block even after the shorter last piece drives length to zero or
            // below, which ends the loop.
            length -= blockSize;
            // Listener exceptions are swallowed so they cannot abort the download.
            if(ReceivePacketEvent != null) 
              try
              {
                this.ReceivePacketEvent(this, packetTotal, packetNo + 1, 
                  packetSize, Environment.TickCount - start, offset);
              }
              catch{}
            packetNo++;
          }
        }

        try
        {
          if(deviceClass != null)
          {
            this.portal.UpdateDownloaded(plantId, userId, macAddress, 
              serialNumber, deviceClass, fileName, version);
          }
          else
          {
            this.portal.UpdateDownloaded(plantId, userId, macAddress, 
              serialNumber, susyId, fileName, version);
          }
        }
        catch
        {
          // A failed confirmation is only logged, and the download still returns 0.
          cEventLog.Exception("SYSUPD", "Download confirmation failed");
        }

        return 0;
      }

      catch(Exception e)
      {
        // Logs the 1-based number of the piece that failed, deletes the partial file and rethrows.
        evt myEvent = (evt)ErrCode.SYSUPD_DOWNLOAD_FAILED;
        cEventLog.Installer.Warning(myEvent, packetNo + 1);

        if(File.Exists(this.downloadFile))
        {
          File.Delete(this.downloadFile);
        }
        throw e;
      }
    }

    private int DownloadPacket(int offset, int size)
    {
      FileStream f = null;
      int i;

      // Makes three attempts; a non-zero return code or an exception is logged, and the same
      // offset is requested again.
      for(i = 0; i < 3; i++)
      {
        try
        {
          UpdateResultI2 ret;
          
          if(this.deviceClass != null)
          {
            ret = portal.GetUpdateBySerial(plantId, userId, macAddress, 
              serialNumber, deviceClass, fileName, fileVersion, offset, size);
          }
          else
          {
            ret = portal.GetUpdateBySusy(plantId, userId, macAddress, 
              serialNumber, susyId, fileName,  fileVersion, offset, size);
          }

          if(ret.ReturnCode == 0)
          {
            try
            {
              f = new FileStream(this.downloadFile, FileMode.Append);
              // Writes ByteCount bytes of the returned buffer, and the file is closed after each
              // piece.
              f.Write(ret.Update, 0, ret.ByteCount);
            }

            finally
            {
              if(f != null)
              {
                f.Close();
              }
            }
            return 0;
          }

          else
          {
            cEventLog.Exception("SYSUPD", "Download failed at offset {0}. " +
              "Returncode {1}.", offset, ret.ReturnCode);
          }
        }

        catch(Exception e)
        {
          cEventLog.Exception("SYSUPD", "Download failed at offset {0}: {1}.", 
            offset, e.Message);
        }
      }

      // After three failed attempts, this exception reaches the catch in DownloadUpdate, which
      // deletes the partial file.
      throw new ApplicationException(string.
        Format("Download failed offset {0}", offset));
    }
  }
}
