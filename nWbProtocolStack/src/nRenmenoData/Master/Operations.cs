/*
 * Acts as the bus master for a set of field devices. It finds devices and checks their identity
 * and address, and it loads each device type's channel layout. It also stamps a shared sync time,
 * polls spot, parameter and test values, writes parameters and limits, and runs a chunked transfer
 * of binary areas. Every request goes through PRenmenoData.Request, results are kept in Pdb's
 * device and type lists, and subscribers get them through the events, each stamped with
 * _localSyncTime. Order matters: GetChannelInfo must have loaded a device's type before GetData
 * can read it, and MasterSyncDataTime must run before polling, because GetData rejects answers
 * that carry a different sync time. BinDataDevice holds the one binary job, which PollAllData
 * starts and PollBinDataDevice moves on by one step per cycle.
 */
using System;
using System.Collections;
using System.IO;
using nWbLogging;

namespace nRenmenoData.Master
{  
  public class Operations
  {
    /// <summary>
    /// The one current binary-area job. Starting a new job replaces this instance, and PollAllData
    /// locks on whatever instance it holds at that moment.
    /// </summary>
    public BinDataPollDevice BinDataDevice = new BinDataPollDevice();
    /// <summary>
    /// Key of a device that gets extra polling, with the time it was set. The FavoriteDevice getter
    /// drops it 30 seconds after that time.
    /// </summary>
    private string _FavoriteDevKey = string.Empty;
    private DateTime _FavoriteDevKeyStartup = DateTime.MinValue;

    /// <summary>
    /// Signature of the value events. Each passes _localSyncTime, the device key and a list:
    /// ChannelDataArray entries for spot, parameter and test values, or the area list for bin info.
    /// </summary>
    public delegate bool UploadData(DateTime timeStamp, string devKey, ArrayList dataValues);
    public event UploadData EvNewSpotValues;
    public event UploadData EvNewParameterValues;
    public event UploadData EvNewTestValues;
    public event UploadData EvNewBinInfoValues;

    /// <summary>
    /// Raised once for each chunk a read job receives, with the area index, the absolute start and
    /// the chunk length.
    /// </summary>
    public delegate bool UploadBinData(DateTime timeStamp, string devKey, byte index, int position, int size, byte[] dataValues);
    public event UploadBinData EvNewBinDataValues;
    /// <summary>
    /// Fills the list with ChannelDataArray entries that should be written to the given device.
    /// SetAllParameter calls it with no null check, so it must be assigned before that call.
    /// </summary>
    public delegate bool DownloadData(string DevKey, ref ArrayList DataValues);
    /// <summary>
    /// Fills the 15-byte buffer that SetLimits then sends to the devices. It must be assigned
    /// before SetLimits runs.
    /// </summary>
    public delegate bool DownloadLimitsData(byte[] binData);
    /// <summary>
    /// Looked up with the property name "BInfoSupport" in PollBinDataDevice, where the result is
    /// compared to "true" without regard to case.
    /// </summary>
    public delegate string GetDevProperty(string key, string property);
    /// <summary>
    /// Raised just before a new read job for an area is set up, with the area's start and size.
    /// </summary>
    public delegate bool UploadBinDataConfig(DateTime timeStamp, string devKey, byte index, int start, int size);
    public event UploadBinDataConfig EvNewBinDataValuesConfig;

    /// <summary>
    /// Raised after the last chunk of an internal read job, but only when that chunk held data.
    /// </summary>
    public delegate bool UploadBinDataComplete(DateTime timeStamp, string devKey, byte index, int size);
    public event UploadBinDataComplete EvNewBinDataValuesComplete;
    /// <summary>
    /// Gets each validated GetData response as raw bytes, before its channels are parsed.
    /// </summary>
    internal delegate void UploadRawData(nRenmenoData.RenmenoData.cDevInfo DevInfo, byte[] buf);
    internal event UploadRawData EvNewRawData;
    /// <summary>
    /// Set by ForceSetLimits. It is cleared in PollAllData after SetLimits has run.
    /// </summary>
    bool bSetLimits = false;

    public DownloadData DownloadParameter;
    public DownloadLimitsData DownloadLimits;

    /// <summary>
    /// Source of the time sent to the devices. It must be assigned before MasterSyncDataTime is
    /// called.
    /// </summary>
    public delegate DateTime GetSystemTimestamp();
    public GetSystemTimestamp SystemTimestamp;

    public GetDevProperty GetDeviceProperty;

    /// <summary>
    /// Optional cache for channel-info blobs, keyed by CInfoType. Both are checked for null before
    /// use.
    /// </summary>
    public RenmenoDataMaster.StoreBinary storeCInfo;
    public RenmenoDataMaster.ReadBinary readCInfo;

    /// <summary>
    /// _unixSyncTime holds the seconds since 1970 that were last sent with SyncOnline.
    /// _localSyncTime holds the local clock at that moment and timestamps every event raised here.
    /// </summary>
    uint _unixSyncTime;
    DateTime _localSyncTime = DateTime.MinValue;

    RenmenoData PRenmenoData;
    DataBase Pdb;

    public Operations(RenmenoData hdlRenmenoData, DataBase hdlDB)
    {
      this.PRenmenoData = hdlRenmenoData;
      this.Pdb = hdlDB;
    }

    private void  UserMessage(msg msgIdx, params object[] args)
    {
      Messages.UserMessage(msgIdx, args);
    }

    /// <summary>
    /// Repeats a full scan for as long as a round finds new devices and the count is still below
    /// Settings.Devices. A round scans through the proxy until the count stops growing, asks
    /// top-level gateways for their children, and then scans again without the proxy. Example: with
    /// Devices 5, round one finds 3 (before 0), so a second round runs; if that round still finds
    /// 3, the loop stops and the message reports 2 still missing. If GetNetStart fails in the first
    /// round, both counts stay 0 and the loop ends.
    /// </summary>
    public void DetectDevices(nHardware.IWatchdog watchdog)
    {
      int uiCntPre = 0;
      int uiCntPost = 0;

      if (!PRenmenoData.IsActive) { return; }

      UserMessage(msg.Device_detection_started_for_maximal__devices, Pdb.Settings.Devices);

      do
      {
        uiCntPre = Pdb.DeviceList.DeviceCount;

        RenmenoData.cDevInfo[] DevInfos;
        PRenmenoData.Request.UseProxy = true;
        if (PRenmenoData.Request.GetNetStart(out DevInfos))
        {
          GotDevices(DevInfos);
          // The count is taken before each GetNet, so the loop runs once more whenever that call
          // added a device. It stops after a call that adds none.
          do
          {
            uiCntPost = Pdb.DeviceList.DeviceCount;
            if (PRenmenoData.Request.GetNet(out DevInfos)) { GotDevices(DevInfos); }
          } while (uiCntPost != Pdb.DeviceList.DeviceCount);

          // The keys are copied first, so children added during this loop are not enumerated in
          // this pass.
          string[] DevKeys = Pdb.DeviceList.DeviceKeys;
          foreach (string DevKey in DevKeys)
          {
            RenmenoData.cDevInfo GatewayDevInfo;
            // Devices flagged as gateways that have no parent key are asked for their child
            // devices through the proxy.
            if (!Pdb.DeviceList.GetDevice(DevKey, out GatewayDevInfo) || (GatewayDevInfo.GatewayFlag && (GatewayDevInfo.ParentDevKey == string.Empty)))
            {
              PRenmenoData.Request.UseProxy = true;
              if (PRenmenoData.Request.GetNetChilds(GatewayDevInfo, out DevInfos))
              {
                GotDevices(DevInfos);
                // The watchdog is triggered after each successful child query, so a scan over many
                // gateways keeps it fed.
                if (watchdog != null) { watchdog.Trigger(); }
              }
            }
          }

          // A second scan without the proxy picks up devices that answer directly.
          PRenmenoData.Request.UseProxy = false;
          if (PRenmenoData.Request.GetNetStart(out DevInfos))
          {
            GotDevices(DevInfos);
            do
            {
              uiCntPost = Pdb.DeviceList.DeviceCount;
              PRenmenoData.Request.UseProxy = false;
              if (PRenmenoData.Request.GetNet(out DevInfos)) { GotDevices(DevInfos); }
            } while (uiCntPost != Pdb.DeviceList.DeviceCount);
          }
        }
      } while (uiCntPost < Pdb.Settings.Devices && uiCntPost != uiCntPre);

      // Reports the final count, then either reports that all configured devices were found or how
      // many are still missing.
      UserMessage(msg.Detection_test_found__devices_Found, Pdb.DeviceList.DeviceCount);
      if (Pdb.DeviceList.DeviceCount >= Pdb.Settings.Devices) { UserMessage(msg.Detection_Found_all_devices); }
      else { UserMessage(msg.Detection_Search_for__more, Pdb.Settings.Devices - Pdb.DeviceList.DeviceCount); }
    }

    /// <summary>
    /// Adds each answered device, then reads back the stored copy, since AddDevice may have
    /// adjusted it, and configures its network address. If CfgNetAdr fails, the list's VerifyNetAdr
    /// is applied to that copy.
    /// </summary>
    private void GotDevices(RenmenoData.cDevInfo[] DevInfos)
    {
      for (int idx = 0; idx < DevInfos.Length; idx++)
      {
        RenmenoData.cDevInfo DevInfo = DevInfos[idx];
        Pdb.DeviceList.AddDevice(DevInfo);
        RenmenoData.cDevInfo newDevInfo;
        if (Pdb.DeviceList.GetDevice(DevInfo.DevKey, out newDevInfo))
        {
          if (PRenmenoData.Request.CfgNetAdr(newDevInfo) == false)
          {
            Pdb.DeviceList.VerifyNetAdr(ref newDevInfo);
          }
        }
      }
    }

    /// <summary>
    /// Convenience overload that verifies the device but throws away the updated key.
    /// </summary>
    public void VerifyDevice(string DevKey)
    {
      VerifyDevice(ref DevKey);
    }

    /// <summary>
    /// Asks the device with SearchDev to describe itself. If the same serial answers, the stored
    /// entry is updated to the reported type and address, and DevKey returns the entry's key
    /// afterwards. Callers such as SetParameter compare DevKey before and after the call to see
    /// whether the entry was re-keyed. An inactive stack, an unknown key, a failed search or a
    /// different serial leaves everything as it was.
    /// </summary>
    public void VerifyDevice(ref string DevKey)
    {
      if (!PRenmenoData.IsActive) { return; }

      DataBase.cDeviceItem DevItem = null;
      if (!Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem))
      {
        return;
      }
      RenmenoData.cDevInfo newDevInfo;

      // Devices that sit behind a parent are reached through the proxy.
      PRenmenoData.Request.UseProxy = DevItem.cDevInfo.HasParent;

      // A clone is passed in as the prototype, so the answer fills the clone and leaves the stored
      // info alone until ChangeDevice.
      RenmenoData.cDevInfo Prototype = DevItem.cDevInfo.Clone();
      if (PRenmenoData.Request.SearchDev(DevItem.cDevInfo, ref Prototype))
      {
        // A different serial means another device answered, so the stored entry is kept as it is.
        if (DevItem.cDevInfo.uiDevSn != Prototype.uiDevSn)
        {
          return;
        }

        #region Update DevInfos

        // The address the device answered from is kept, because VerifyNetAdr may change
        // Prototype.usNetAdr. The two values are compared in the next step.
        ushort usAnswerAdr = Prototype.usNetAdr;
        Pdb.DeviceList.VerifyNetAdr(ref Prototype);

        // If type and address are unchanged, only the access time is refreshed. A device that
        // answered from another address (0 after a restart) is given its address again.
        if (DevItem.cDevInfo.DevType == Prototype.DevType &
          DevItem.cDevInfo.usNetAdr == Prototype.usNetAdr)
        {
          // Only devices without a parent are given their address again with CfgNetAdr.
          if (usAnswerAdr != Prototype.usNetAdr && !Prototype.HasParent) { PRenmenoData.Request.CfgNetAdr(Prototype); }
          DevItem.UpdateAccessTime();
          return;
        }

        if (DevItem.cDevInfo.DevType != Prototype.DevType)
        {
          UserMessage(msg.Verify_device__failed_types_are_ne, DevItem.cDevInfo.DevType, Prototype.DevType);
          // The new device type is written into CInfoType in place of the old one, so channel info
          // is looked up under the new type.
          Prototype.CInfoType = Prototype.CInfoType.Replace(DevItem.cDevInfo.DevType, Prototype.DevType);
        }

        if (DevItem.cDevInfo.usNetAdr != Prototype.usNetAdr)
        {
          cEventLog.DebugMsg("RenmenoStack", "Dev {0} NetAdr {1} => {2}", DevItem.cDevInfo.DevKey, new RenmenoData.cNetAddress(DevItem.cDevInfo.usNetAdr).ToString(), new RenmenoData.cNetAddress(Prototype.usNetAdr).ToString());
        }

        // The entry is replaced under the old key, then read back by the prototype's key, which
        // becomes the caller's new DevKey.
        Pdb.DeviceList.ChangeDevice(DevKey, Prototype);

        Pdb.DeviceList.GetDevice(Prototype.DevKey, out newDevInfo);

        // Only devices without a parent get their address configured here.
        if (newDevInfo.HasParent == false)
        {
          PRenmenoData.Request.CfgNetAdr(newDevInfo);
        }
        DevKey = newDevInfo.DevKey;
        #endregion
      }
    }

    /// <summary>
    /// Runs VerifyDevice only for devices that are currently not accessible, and logs each device's
    /// address on the way.
    /// </summary>
    public void VerifyDevices()
    {
      if (!PRenmenoData.IsActive) { return; }

      string[] DevKeys = Pdb.DeviceList.DeviceKeys;
      foreach (string DevKey in DevKeys)
      {
        DataBase.cDeviceItem DevItem = null;
        // A key that can no longer be found ends the whole loop, not just this device.
        if (!Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem)) { break; }
        cEventLog.DebugMsg("RenmenoStack", "Dev {0} NetAdr {1}", DevItem.cDevInfo.DevKey, new RenmenoData.cNetAddress(DevItem.cDevInfo.usNetAdr).ToString());
        if(!DevItem.IsAccessable){VerifyDevice(DevKey);}
      }
    }

    /// <summary>
    /// Makes sure every device type in use has its channel layout in Pdb.DevTypeList. It takes the
    /// layout from readCInfo if that can supply it; otherwise it reads it from an accessible
    /// device, then stores it with storeCInfo. Once a type is added, later devices of the same type
    /// are skipped by the Contains check. Devices with an empty CInfoType, and inaccessible devices
    /// that are not cached, are skipped without counting as failures. It returns false if any
    /// device read failed or threw.
    /// </summary>
    public bool GetChannelInfo(nHardware.IWatchdog watchdog)
    {
      bool bRet = true;
      RenmenoData.cChInfo[] ChannelInfo;

      if (!PRenmenoData.IsActive) { return false; }
      DataBase.cDeviceItem DevItem = null;
      string[] DevKeys = Pdb.DeviceList.DeviceKeys;
      foreach (string DevKey in DevKeys)
      {
        if (Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem))
        {
          if (!Pdb.DevTypeList.Contains(DevItem.cDevInfo.CInfoType))
          {
            if (DevItem.cDevInfo.CInfoType != string.Empty)
            {
              byte[] binData = new byte[0];
              if (readCInfo != null && readCInfo(DevItem.cDevInfo.CInfoType, out binData))
              {
                PRenmenoData.DeserializeCInfo(binData, out ChannelInfo);
                Pdb.DevTypeList.AddDeviceType(DevItem.cDevInfo.CInfoType, ChannelInfo);
              }
              else if (DevItem.IsAccessable)
              {
                UserMessage(msg.GetCInfo__Reading_CInfo_format__, DevItem.cDevInfo.DevType);
                PRenmenoData.Request.UseProxy = DevItem.cDevInfo.HasParent;
                if (PRenmenoData.Request.GetCInfo(DevItem.cDevInfo, out binData))
                {
                  try
                  {
                    PRenmenoData.DeserializeCInfo(binData, out ChannelInfo);
                    Pdb.DevTypeList.AddDeviceType(DevItem.cDevInfo.CInfoType, ChannelInfo);
                    if (storeCInfo != null)
                    {
                      storeCInfo(DevItem.cDevInfo.CInfoType, binData);
                    }
                    // Success skips the failure handling below for this device.
                    continue;
                  }
                  catch (Exception) { }
                }
                // Reached when GetCInfo fails or any step in the try block throws. The watchdog is
                // still fed, and the overall result becomes false.
                if (watchdog != null) { watchdog.Trigger(); }
                bRet = false;
              }
            }
          }
        }
      }
      return bRet;
    }

    /// <summary>
    /// Records the local time, converts SystemTimestamp() to seconds since 1970-01-01 and
    /// broadcasts that value with SyncOnline. Example: a timestamp of 00:01:40.7 on that first day
    /// gives 100, because the cast drops the fraction. GetData later requires answers to carry
    /// exactly this value, so callers wait a second after the sync before polling.
    /// </summary>
    public bool MasterSyncDataTime()
    {
      if (!PRenmenoData.IsActive) { return false; }
      _localSyncTime = DateTime.Now;
      TimeSpan tsSynctime = SystemTimestamp() - new DateTime(1970,1,1,0,0,0,0);
      _unixSyncTime = (uint)tsSynctime.TotalSeconds;
      return PRenmenoData.Request.SyncOnline(_unixSyncTime);
    }

    #region Bin section
    /// <summary>
    /// Reads a device's list of binary areas into binAreaInfo. When the request fails and the
    /// device is no longer accessible for binary transfers, it resets the pending manual state that
    /// matches the job, logs a warning and sets ForceAbort. A response is accepted only when
    /// DeserializeBInfo returns 0; a negative result fails at once, and a positive one clears the
    /// list and counts as a communication failure.
    /// </summary>
    bool GetBinInfo(DataBase.cDeviceItem devItem, ref ArrayList binAreaInfo)
    {
      bool bRet = true;
      PRenmenoData.Request.UseProxy = devItem.cDevInfo.HasParent;

      byte[] respData;
      bRet = PRenmenoData.Request.GetBInfo(devItem.cDevInfo, out respData);
      // The reader is used only to report the response length in the error texts below.
      MemoryStream mStream = new MemoryStream(respData);
      BinaryReader binReader = new BinaryReader(mStream);
      int size;
      if (!bRet)
      {
        if (respData.Length != 0)
        {
          Messages.Exception("RenmenoDataMaster:GetBinInfo", string.Format("Device {0}:{1} response is faulty!", devItem.cDevInfo.DevType, devItem.cDevInfo.uiDevSn));
        }
        devItem.CommFailed();
        if (!devItem.IsAccessable4Bin)
        {
          // The error-log state is checked first, then the event-log state; a matching job Index
          // selects the same branch. Index 3 resets the text state so the text area is looked for
          // again later.
          if (devItem.cDevInfo.ManGetErrStat != RenmenoData.cDevInfo.manState.IDLE || BinDataDevice.Index == 1)
          {
            devItem.cDevInfo.ManGetErrStat = RenmenoData.cDevInfo.manState.IDLE;
            cEventLog.User.Warning("WebBox", "SERCOM", "BinLog", evt.D_DEV_NOT_ACCESSIBLE_ERR, devItem.DevKey);
            BinDataDevice.ForceAbort = true;
          }
          else if (devItem.cDevInfo.ManGetEvtStat != RenmenoData.cDevInfo.manState.IDLE || BinDataDevice.Index == 2)
          {
            devItem.cDevInfo.ManGetEvtStat = RenmenoData.cDevInfo.manState.IDLE;
            cEventLog.User.Warning("WebBox", "SERCOM", "BinLog", evt.D_DEV_NOT_ACCESSIBLE_EVT, devItem.DevKey);
            BinDataDevice.ForceAbort = true;
          }
          else if (BinDataDevice.Index == 3)
          {
            devItem.cDevInfo.TextState = RenmenoData.cDevInfo.textState.NOTHING;
            BinDataDevice.ForceAbort = true;
          }
        }
        return false;
      }
      if (bRet)
      {
        size = PRenmenoData.DeserializeBInfo(respData, out binAreaInfo);
        if (0 > size)
        {
          bRet = false;
          Messages.Exception("RenmenoDataMaster:GetBinInfo", string.Format("Device {0}:{1} ({2})response has wrong data size ({3}Bytes)!", devItem.cDevInfo.DevType, devItem.cDevInfo.uiDevSn, new RenmenoData.cNetAddress(devItem.cDevInfo.usNetAdr).ToString(), binReader.BaseStream.Length));
          return false;
        }
        if (size > 0)
        {
          bRet = false;
          Messages.Exception("RenmenoDataMaster:GetBinInfo", string.Format("Device {0}:{1} ({2})response has wrong data size ({3}Bytes)!", devItem.cDevInfo.DevType, devItem.cDevInfo.uiDevSn, new RenmenoData.cNetAddress(devItem.cDevInfo.usNetAdr).ToString(), binReader.BaseStream.Length));
        }
      }
      if (bRet)
      {
        devItem.UpdateAccessTime();
        devItem.CommSucceeded();
        return true;
      }
      // The list is cleared so the caller never sees a half-filled area list.
      binAreaInfo.Clear();
      devItem.CommFailed();
      return false;
    }

    /// <summary>
    /// Reads one chunk of an area, or writes binDataPart there when the job is a SET_BIN.
    /// </summary>
    bool GetBinData(DataBase.cDeviceItem devItem, byte index, int start, ref int size, ref byte[] binDataPart)
    {
      bool bRet = true;
      // In write mode size is only sent and binDataPart holds the outgoing bytes. In read mode the
      // answer may change size and replaces binDataPart.
      bool write = BinDataDevice.Command == BinDataPollDevice.Cmd.SET_BIN;
      PRenmenoData.Request.UseProxy = devItem.cDevInfo.HasParent;

      bRet = write ? PRenmenoData.Request.SetBinData(devItem.cDevInfo, index, start, size, binDataPart)
        : PRenmenoData.Request.GetBinData(devItem.cDevInfo, index, start, ref size, out binDataPart);
      if (!bRet)
      {
        // A faulty-response message is logged only for reads that returned some bytes.
        if (binDataPart.Length != 0 && !write)
        {
          Messages.Exception("RenmenoDataMaster:GetBinData", string.Format("Device {0}:{1} response is faulty!", devItem.cDevInfo.DevType, devItem.cDevInfo.uiDevSn));
        }
        devItem.CommFailed();
        if (!devItem.IsAccessable4Bin)
        {
          // The manual state to reset is chosen by the job's Index alone. ForceAbort is set for
          // every index, so the running job stops.
          switch (BinDataDevice.Index)
          {
            case 1:
              devItem.cDevInfo.ManGetErrStat = RenmenoData.cDevInfo.manState.IDLE;
              cEventLog.User.Warning("WebBox", "SERCOM", "BinLog", evt.D_DEV_NOT_ACCESSIBLE_ERR, devItem.DevKey);
              break;
            case 2:
              devItem.cDevInfo.ManGetEvtStat = RenmenoData.cDevInfo.manState.IDLE;
              cEventLog.User.Warning("WebBox", "SERCOM", "BinLog", evt.D_DEV_NOT_ACCESSIBLE_EVT, devItem.DevKey);
              break;
            case 3: 
              devItem.cDevInfo.TextState = RenmenoData.cDevInfo.textState.NOTHING;
              break;
          }
          BinDataDevice.ForceAbort = true;
        }
        return false;
      }
      if (bRet)
      {
        devItem.UpdateAccessTime();
        devItem.CommSucceeded();
        return true;
      }
      devItem.CommFailed();
      return false;
    }
    #endregion

    /// <summary>
    /// Reads the channels of one type mask and channel number. The device is not asked at all when
    /// its type layout is unknown or no channel matches. The answer starts with the type, number
    /// and mask; type and number must repeat the request. When bit 0x400 of usMask is clear, a
    /// further 8 bytes follow, and their first uint32 must equal _unixSyncTime. Matching channels
    /// are then parsed in layout order. A parse failure, or bytes left over at the end, clears
    /// DataArr and fails. Example: a 20-byte answer that ends parsing at position 18 is rejected.
    /// </summary>
    bool GetData(DataBase.cDeviceItem DevItem, ushort usMask, byte bChNo, ref ArrayList DataArr)
    {
      bool bRet = true;

      ushort usType, usAskMask;
      byte bNo;
      uint unixSyncTime;
      bool bAvailable = false;
      byte[] reqData;
      RenmenoData.cChInfo[] ChArr;
      if (Pdb.DevTypeList.GetDeviceType(DevItem.cDevInfo.CInfoType, out ChArr))
      {
        foreach (RenmenoData.cChInfo ChInfo in ChArr)
        {
          if (PRenmenoData.IsChInMask(ChInfo, usMask, bChNo))
          {
            bAvailable = true;
            break;
          }
        }
      }
      else { return false; }
      if (!bAvailable) { return false; }

      PRenmenoData.Request.UseProxy = DevItem.cDevInfo.HasParent;
      bRet = PRenmenoData.Request.GetData(DevItem.cDevInfo, usMask, bChNo, out reqData);
      decimal[] decData;

      MemoryStream mStream = new MemoryStream(reqData);
      BinaryReader binReader = new BinaryReader(mStream);
      if (bRet)
      {
        binReader.BaseStream.Position = 0;
        usType = binReader.ReadUInt16();
        bNo = binReader.ReadByte();
        usAskMask = binReader.ReadUInt16();
        if (usType != usMask || bNo != bChNo) { bRet = false; }

        if ((usMask & 0x400) != 0x400)
        {
          unixSyncTime = binReader.ReadUInt32();
          binReader.ReadUInt32();//bNo,dataMask
          if (unixSyncTime != _unixSyncTime) { bRet = false; }
        }
      }
      if (!bRet)
      {
        if (reqData.Length != 0)
        {
          Messages.Exception("RenmenoDataMaster:GetData", string.Format("Device {0}:{1} response is faulty!", DevItem.cDevInfo.DevType, DevItem.cDevInfo.uiDevSn));
        }
        DevItem.CommFailed();
        return false;
      }
      if (bRet)
      {
        // Raw bytes go out before the channels are parsed, so subscribers get them even when a
        // size check below rejects the response.
        if(EvNewRawData != null){EvNewRawData(DevItem.cDevInfo, reqData);}
        RenmenoDataMaster.ChannelDataArray ChannelDataFormat = new RenmenoDataMaster.ChannelDataArray();
        foreach (RenmenoData.cChInfo ChInfo in ChArr)
        {
          if (PRenmenoData.IsChInMask(ChInfo, usMask, bChNo))
          {
            if (PRenmenoData.DeserializeChData(ChInfo, binReader, out decData))
            {
              ChannelDataFormat.ChName = ChInfo.ChName;
              ChannelDataFormat.decArr = decData;
              DataArr.Add(ChannelDataFormat);
            }
            else
            {
              bRet = false;
              Messages.Exception("RenmenoDataMaster:GetData", string.Format("Device {0}:{1} ({2})response has wrong data size ({3}Bytes)!", DevItem.cDevInfo.DevType, DevItem.cDevInfo.uiDevSn, new RenmenoData.cNetAddress(DevItem.cDevInfo.usNetAdr).ToString(), binReader.BaseStream.Length));
              break;
            }
          }
        }
        // Every byte of the response must have been used by the channel parsing.
        int sizeDiff = (int)binReader.BaseStream.Length - (int)binReader.BaseStream.Position;
        if (sizeDiff > 0)
        {
          bRet = false; Messages.Exception("RenmenoDataMaster:GetData", string.Format("Device {0}:{1} ({2})response has wrong data size ({3}Bytes)!", DevItem.cDevInfo.DevType, DevItem.cDevInfo.uiDevSn, new RenmenoData.cNetAddress(DevItem.cDevInfo.usNetAdr).ToString(), binReader.BaseStream.Length));
        }
      }
      if (bRet)
      {
        DevItem.UpdateAccessTime();
        DevItem.CommSucceeded();
        return true;
      }
      // The list is cleared so the caller never sees a half-parsed result.
      DataArr.Clear();
      DevItem.CommFailed();
      return false;
    }

    #region Poll Methods
    /// <summary>
    /// Moves the binary job on by one step for each call, and PollAllData makes one call per cycle.
    /// A pending ForceAbort resets the job to idle. A job with no device key becomes idle.
    /// Otherwise the step runs only for a device whose "BInfoSupport" property is "true", that is
    /// accessible and has a job that is not idle. GET_BINFO reads the area list, and GET_BIN or
    /// SET_BIN moves one chunk.
    /// </summary>
    private void PollBinDataDevice()
    {
      if (BinDataDevice.ForceAbort)
      {
        BinDataDevice.ForceAbort = false; BinDataDevice.DevKey = string.Empty; BinDataDevice.Status = BinDataPollDevice.status.idle;
      }
      else
      {
        if (string.IsNullOrEmpty(BinDataDevice.DevKey))
        {
          BinDataDevice.Status = BinDataPollDevice.status.idle; return;
        }

        DataBase.cDeviceItem DevItem = null;
        if (!Pdb.DeviceList.GetDeviceItem(BinDataDevice.DevKey, ref DevItem)) { return; }

        // GetDeviceProperty must be assigned and must not return null here.
        if (GetDeviceProperty(DevItem.DevKey, "BInfoSupport").Equals("true", StringComparison.OrdinalIgnoreCase))
        {
          if (!DevItem.IsAccessable) { return; }
          if (BinDataDevice.Idle) { return; }
          switch (BinDataDevice.Command)
          {
            default: return;
            case BinDataPollDevice.Cmd.GET_BINFO:
              PollBinInfo(DevItem);
              break;
            case BinDataPollDevice.Cmd.GET_BIN:
            case BinDataPollDevice.Cmd.SET_BIN:
              PollBinData(DevItem);
              break;
          }
        }
      }
    }

    /// <summary>
    /// Reads the area list and picks the next area to fetch. The text area comes first, then the
    /// error log, then the event log. A RenmenoDataException is retried once, and a second one is
    /// rethrown.
    /// </summary>
    private void PollBinInfo(DataBase.cDeviceItem DevItem)
    {
      ArrayList binAreaInfo = new ArrayList();
      bool again = false;
      do
      {
        // This check sits outside the try block, so the ABORT exception reaches the caller instead
        // of being retried.
        if (BinDataDevice.ForceAbort)
        {
          BinDataDevice.ForceAbort = false; throw new RenmenoData.RenmenoDataException(RenmenoData.Result.ABORT);
        }

        try
        {
          if (GetBinInfo(DevItem, ref binAreaInfo))
          {
            // Subscribers get the full area list before any follow-up job is chosen.
            if (EvNewBinInfoValues != null) { EvNewBinInfoValues(_localSyncTime, DevItem.DevKey, binAreaInfo); }

            // Only internal jobs go on to pick an area; other clients only get the list.
            if (BinDataDevice.BinClient == BinDataPollDevice.Client.INTERN)
            {
              // The text area is looked for once. If it is missing, NOTAVAILABLE stops further
              // searches; after a completed transfer, PollBinData sets it to RECEIVED.
              if (DevItem.cDevInfo.TextState == RenmenoData.cDevInfo.textState.NOTHING)
              {
                foreach (RenmenoData.cBinAreaInfo binArea in binAreaInfo)
                {
                  if (binArea.Index == 3)
                  {
                    if (EvNewBinDataValuesConfig != null) { EvNewBinDataValuesConfig(_localSyncTime, DevItem.DevKey, binArea.Index, (int)binArea.Start, (int)binArea.Size); }
                    // The current job is replaced by a fresh one for this device, starting at
                    // position 0 with status reading. The return skips the ready and idle settings
                    // below.
                    BinDataDevice = new BinDataPollDevice(DevItem.DevKey);
                    BinDataDevice.ConfigGetBin(binArea.Index, (int)binArea.Start, (int)binArea.Size);
                    BinDataDevice.StartOperation(BinDataPollDevice.Cmd.GET_BIN, BinDataPollDevice.Client.INTERN);
                    return;
                  }
                }
                DevItem.cDevInfo.TextState = RenmenoData.cDevInfo.textState.NOTAVAILABLE;
              }
              foreach (RenmenoData.cBinAreaInfo binArea in binAreaInfo)
              {
                if (binArea.Index == 1)
                {
                  // The error log is fetched when its change counter differs from the last one
                  // fetched and automatic fetching is on, or when a manual request is WAITING.
                  // Example: LastBIErrNo 4 and area Change 5 starts a fetch and stores 5.
                  if ((DevItem.cDevInfo.LastBIErrNo != binArea.Change && Pdb.Settings.boolAutoGetBin) || DevItem.cDevInfo.ManGetErrStat == RenmenoData.cDevInfo.manState.WAITING)
                  {
                    DevItem.cDevInfo.LastBIErrNo = binArea.Change;
                    if (DevItem.cDevInfo.ManGetErrStat == RenmenoData.cDevInfo.manState.WAITING) { DevItem.cDevInfo.ManGetErrStat = RenmenoData.cDevInfo.manState.ACTIVE; }
                    if (EvNewBinDataValuesConfig != null) { EvNewBinDataValuesConfig(_localSyncTime, DevItem.DevKey, binArea.Index, (int)binArea.Start, (int)binArea.Size); }
                    BinDataDevice = new BinDataPollDevice(DevItem.DevKey);
                    BinDataDevice.ConfigGetBin(binArea.Index, (int)binArea.Start, (int)binArea.Size);
                    BinDataDevice.StartOperation(BinDataPollDevice.Cmd.GET_BIN, BinDataPollDevice.Client.INTERN);
                    return;
                  }
                }
                else if (binArea.Index == 2)
                {
                  // The event log is fetched only on a manual request.
                  if (DevItem.cDevInfo.ManGetEvtStat == RenmenoData.cDevInfo.manState.WAITING)
                  {
                    DevItem.cDevInfo.ManGetEvtStat = RenmenoData.cDevInfo.manState.ACTIVE;
                    if (EvNewBinDataValuesConfig != null) { EvNewBinDataValuesConfig(_localSyncTime, DevItem.DevKey, binArea.Index, (int)binArea.Start, (int)binArea.Size); }
                    BinDataDevice = new BinDataPollDevice(DevItem.DevKey);
                    BinDataDevice.ConfigGetBin(binArea.Index, (int)binArea.Start, (int)binArea.Size);
                    BinDataDevice.StartOperation(BinDataPollDevice.Cmd.GET_BIN, BinDataPollDevice.Client.INTERN);
                    return;
                  }
                }
              }
            }
            BinDataDevice.Status = BinDataPollDevice.status.ready;
            again = false;
          }
        }
        catch (RenmenoData.RenmenoDataException e)
        {
          if (again) { throw e; }
          again = true;
        }
      } while (again);
      // Reached when no follow-up job was started, including when GetBinInfo failed.
      BinDataDevice.Status = BinDataPollDevice.status.idle;
    }

    /// <summary>
    /// Fetches one chunk of the current area, starting at Start + Position and at most
    /// SUBPACKETSIZE long. For example, with Size 2500 and Position 2048 the request is 452 bytes.
    /// A SET_BIN job writes its data the same way, in chunks of one packet (the data after index,
    /// start and size). Retrying works as in PollBinInfo.
    /// </summary>
    private void PollBinData(DataBase.cDeviceItem DevItem)
    {
      bool again = false;
      bool write = BinDataDevice.Command == BinDataPollDevice.Cmd.SET_BIN;
      // Start is the absolute address of the next chunk: the area start plus the bytes already
      // moved.
      int start = BinDataDevice.Start + BinDataDevice.Position;
      int reqSize = write ? RenmenoData.MAX_DATA_SIZE - 7 : BinDataPollDevice.SUBPACKETSIZE;
      if (BinDataDevice.Size - BinDataDevice.Position < reqSize)
      {
        reqSize = BinDataDevice.Size - BinDataDevice.Position;
      }
      byte[] binData = new byte[reqSize];
      // For writes, the slice that begins at the current position is copied out of the job's data.
      if (write) { Array.Copy(BinDataDevice.Data, BinDataDevice.Position, binData, 0, reqSize); }
      do
      {
        if (BinDataDevice.ForceAbort)
        {
          BinDataDevice.ForceAbort = false; throw new RenmenoData.RenmenoDataException(RenmenoData.Result.ABORT);
        }
        try
        {
          // For reads, reqSize may come back smaller than requested; that length drives both the
          // event and the position update. If the call fails, the position stays put, and the same
          // chunk is tried again next cycle unless ForceAbort ends the job.
          if (GetBinData(DevItem, BinDataDevice.Index, start, ref reqSize, ref binData))
          {
            if (EvNewBinDataValues != null && reqSize > 0 && !write){EvNewBinDataValues(_localSyncTime, DevItem.DevKey, BinDataDevice.Index, start, reqSize, binData);}
            // Returns true once the transfer is complete. A zero-length answer also ends it.
            if (BinDataDevice.UpdatePosition(reqSize))
            {
              if (BinDataDevice.BinClient == BinDataPollDevice.Client.INTERN)
              {
                if (EvNewBinDataValuesComplete != null && reqSize > 0) { EvNewBinDataValuesComplete(_localSyncTime, DevItem.DevKey, BinDataDevice.Index, BinDataDevice.Size); }
                switch (BinDataDevice.Index)
                {
                  case 1:
                    // A completed manual fetch goes back to IDLE; a completed text area is marked
                    // RECEIVED.
                    if (DevItem.cDevInfo.ManGetErrStat == RenmenoData.cDevInfo.manState.ACTIVE) { DevItem.cDevInfo.ManGetErrStat = RenmenoData.cDevInfo.manState.IDLE; } break;
                  case 2:
                    if (DevItem.cDevInfo.ManGetEvtStat == RenmenoData.cDevInfo.manState.ACTIVE) { DevItem.cDevInfo.ManGetEvtStat = RenmenoData.cDevInfo.manState.IDLE; } break;
                  case 3: DevItem.cDevInfo.TextState = RenmenoData.cDevInfo.textState.RECEIVED; break;
                }
              }
            }
            again = false;
          }
        }
        catch (RenmenoData.RenmenoDataException e)
        {
          if (again) { throw e; }
          again = true;
        }
      } while (again);
    }

    /// <summary>
    /// Reads spot values (mask 0x91F, channel 0) from an accessible device and raises
    /// EvNewSpotValues. SpotTime is set to the last sync time, not to the time the read finished.
    /// </summary>
    public bool PollSpotData(string DevKey)
    {
      if (!PRenmenoData.IsActive) { return false; }
      DataBase.cDeviceItem DevItem = null;
      if (!Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem)) { return false; }
      if (!DevItem.IsAccessable) { return false; }
      ArrayList DataArray = new ArrayList();
      if (GetData(DevItem, 0x91F, 0, ref DataArray))
      {
        if (EvNewSpotValues != null) { EvNewSpotValues(_localSyncTime, DevItem.DevKey, DataArray); }
        DevItem.SpotTime = _localSyncTime;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Same as PollSpotData, with mask 0x290F. It raises EvNewTestValues and updates TestTime.
    /// </summary>
    public bool PollTestData(string DevKey)
    {
      if (!PRenmenoData.IsActive) { return false; }
      DataBase.cDeviceItem DevItem = null;
      if (!Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem)) { return false; }
      if (!DevItem.IsAccessable) { return false; }
      ArrayList DataArray = new ArrayList();
      if (GetData(DevItem, 0x290F, 0, ref DataArray))
      {
        if (EvNewTestValues != null) { EvNewTestValues(_localSyncTime, DevItem.DevKey, DataArray); }
        DevItem.TestTime = _localSyncTime;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Same as PollSpotData, with mask 0x40F. It raises EvNewParameterValues and updates
    /// ParameterTime.
    /// </summary>
    public bool PollParameterData(string DevKey)
    {
      if (!PRenmenoData.IsActive) { return false; }
      DataBase.cDeviceItem DevItem = null;
      if (!Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem)) { return false; }
      if (!DevItem.IsAccessable) { return false; }
      ArrayList DataArray = new ArrayList();
      if (GetData(DevItem, 0x40F, 0, ref DataArray))
      {
        if (EvNewParameterValues != null) { EvNewParameterValues(_localSyncTime, DevItem.DevKey, DataArray); }
        DevItem.ParameterTime = _localSyncTime;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Setting a key starts a 30-second window. Example: a key set at time t reads back as empty
    /// after t+30s, and reading it then also clears the stored key.
    /// </summary>
    public string FavoriteDevice
    {
      get
      {
        if (_FavoriteDevKey != string.Empty)
        {
          if (_FavoriteDevKeyStartup.AddSeconds(30) < DateTime.Now)
          {
            _FavoriteDevKey = string.Empty;
          }
        }
        return _FavoriteDevKey;
      }
      set
      {
        _FavoriteDevKey = value;
        _FavoriteDevKeyStartup = DateTime.Now;
      }
    }

    /// <summary>
    /// Gives the favorite device faster updates. When its spot values are more than 10 seconds old,
    /// it syncs the time again, waits one second and reads them. When its test values are more than
    /// a minute old, it reads those too. A failed sync or spot read ends the call.
    /// </summary>
    private void PollFavoriteDevice()
    {
      string DevKey = FavoriteDevice;
      if (DevKey == string.Empty) { return; }
      DataBase.cDeviceItem DevItem = null;
      if (!Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem)) { return; }
      if (!DevItem.IsAccessable) { return; }

      DateTime LastSpot = DevItem.SpotTime;
      if (LastSpot.AddSeconds(10) < DateTime.Now)
      {
        if (!MasterSyncDataTime()) { return; }

        System.Threading.Thread.Sleep(1000);
        if (!PollSpotData(DevKey)) { return; }
      }
      if (DevItem.TestTime.AddMinutes(1) < DateTime.Now)
      {
        PollTestData(DevKey);
      }
    }

    /// <summary>
    /// Runs one poll cycle. It syncs the time once and waits a second, then for each accessible
    /// device it may start a binary-info job and reads spot, parameter and test values. It also
    /// gives the favorite device its turn and sends pending limits. The cycle ends with one step of
    /// the binary job.
    /// </summary>
    public void PollAllData(bool bSpot, bool bParam, bool bTest)
    {
      bool bGetBin = false;
      if (!PRenmenoData.IsActive) { return; }
      if (!MasterSyncDataTime()) { return; }
      System.Threading.Thread.Sleep(1000);
      DataBase.cDeviceItem DevItem = null;

      string[] DevKeys = Pdb.DeviceList.DeviceKeys;

      foreach (string DevKey in DevKeys)
      {
        if (Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem))
        {
          if (DevItem.IsAccessable)
          {
            // Binary info is requested when automatic fetching is on or a manual request is
            // waiting, and only for devices that support it.
            if (Pdb.Settings.boolAutoGetBin || DevItem.cDevInfo.ManGetErrStat == RenmenoData.cDevInfo.manState.WAITING || DevItem.cDevInfo.ManGetEvtStat == RenmenoData.cDevInfo.manState.WAITING)
            {
              if (DevItem.cDevInfo.BinSupported)
              {
                lock (BinDataDevice)
                {
                  // Only an idle job can be replaced. Once a job starts, no other device starts
                  // one in the same cycle.
                  if (BinDataDevice.Idle)
                  {
                    bGetBin = false;
                    if (DevItem.cDevInfo.ManGetErrStat == RenmenoData.cDevInfo.manState.WAITING || DevItem.cDevInfo.ManGetEvtStat == RenmenoData.cDevInfo.manState.WAITING)
                    {
                      bGetBin = true;
                    }
                    else
                    {
                      // Without a manual request, NextBICnt counts down. Example: 1 goes to 0 and
                      // starts a job, then the counter is reset to 3, so the next job starts on
                      // the third eligible cycle after that.
                      if (--DevItem.cDevInfo.NextBICnt <= 0)
                      {
                        DevItem.cDevInfo.NextBICnt = 3;
                        bGetBin = true;
                      }
                    }
                    if (bGetBin)
                    {
                      if (DevItem.IsAccessable)
                      {
                        BinDataDevice = new BinDataPollDevice(DevKey);
                        BinDataDevice.StartOperation(BinDataPollDevice.Cmd.GET_BINFO, BinDataPollDevice.Client.INTERN);
                      }
                    }
                  }
                }
              }
            }

            // When bSpot is set, a failed spot read skips the rest of this device.
            if (!bSpot || PollSpotData(DevKey))
            {
              Random r = new Random();
              // Random threshold of 10 to 599 minutes; the upper bound of Next is exclusive.
              int size = r.Next(10, 600);

              // Parameters are read only when older than the random threshold. Example: values 120
              // minutes old are read again with a threshold of 90 but not with 300. A failed read
              // skips test values, favorite polling and limits for this device.
              if (!(DevItem.ParameterTime.AddMinutes(size) < DateTime.Now) || PollParameterData(DevKey))
              {
                if (DevItem.TestTime.AddMinutes(15) < DateTime.Now)
                {
                  PollTestData(DevKey);
                }
                PollFavoriteDevice();
                // Pending limits are sent once, at the first device that gets this far in the
                // cycle.
                if (bSetLimits) { SetLimits(); bSetLimits = false; }
              }
            }
          }
        }
      }
      // One step of the binary job runs after all devices have been polled.
      PollBinDataDevice();
    }
    #endregion

    #region set parameters
    /// <summary>
    /// Gets pending parameter changes for each device from DownloadParameter and writes the devices
    /// whose list is not empty.
    /// </summary>
    public void SetAllParameter()
    {
      if (!PRenmenoData.IsActive) { return; }
      ArrayList DataArr = new ArrayList();
      string[] DevKeys = Pdb.DeviceList.DeviceKeys;

      foreach (string DevKey in DevKeys)
      {  //Download DataArr
        DataArr.Clear();
        DownloadParameter(DevKey, ref DataArr);
        if (DataArr.Count > 0)
        {
          SetParameter(DevKey, DataArr);
        }
      }
      UserMessage(msg.SetParameter_Finished);
    }

    /// <summary>
    /// Writes each channel. An exception on one channel is ignored and the next channel is written.
    /// The device is then verified again; if its key changed, the new key is verified as well and
    /// channel info is reloaded. Last, the parameters are read back, and the outcome is reported.
    /// </summary>
    public void SetParameter(string DevKey, ArrayList ParamChanges)
    {
      if (!PRenmenoData.IsActive) { return; }
      UserMessage(msg.SetParameter_for_device___, DevKey);
      foreach (RenmenoDataMaster.ChannelDataArray Param in ParamChanges)
      {
        try
        {
          SetParameter(DevKey, Param.ChName, Param.decArr);
        }
        catch {}
      }
      RenmenoData.cDevInfo DevInfo;
      Pdb.DeviceList.GetDevice(DevKey,out DevInfo);
      string OldKey = DevKey;
      VerifyDevice(ref DevKey);
      if (OldKey != DevKey)
      {
        VerifyDevice(DevKey);
        GetChannelInfo(null);
      }
      UserMessage(msg.SetParameter_reading_values_from, DevKey);
      if (PollParameterData(DevKey))
      {
        UserMessage(msg.SetParameter_Read_Values_succeeded);
      }
      else
      {
        UserMessage(msg.SetParameter_Read_Values_failed);
      }
    }

    /// <summary>
    /// Turns values into state names for a message. States are '|'-separated, and each value picks
    /// one by index; out-of-range values are skipped, and the names are joined with no separator.
    /// Example: "Off|On" gives "On" for [1], "OffOn" for [0,1], "On" for [1.5] and "" for [2]. With
    /// no states, only the first value is shown.
    /// </summary>
    string DecimalsToString(string states, decimal[] decValues)
    {
      if (states == string.Empty)
      {
        return decValues[0].ToString();
      }
      string[] StateArr = states.Split(new char[] { '|' });
      string retString = string.Empty;
      foreach (decimal value in decValues)
      {
        if (value >= 0 && value < StateArr.Length) { retString += StateArr[(int)value]; }
      }
      return retString;
    }

    /// <summary>
    /// Writes one channel. The device must be known and accessible, and the channel must exist in
    /// its type layout. A single value must lie within fParaLo..fParaHi; for example, 150 is
    /// refused when the range is 0..100. Arrays of more than one value are not range-checked. The
    /// serialized data goes out with SetData under the channel's type and number, and any exception
    /// returns false.
    /// </summary>
    public bool SetParameter(string DevKey, string ChName, decimal[] decArrValue)
    {
      if (!PRenmenoData.IsActive) { return false; }

      DataBase.cDeviceItem DevItem = null;
      RenmenoData.cChInfo ChInfo;
      byte[] binData;
      bool bRetval;

      if (!Pdb.DeviceList.GetDeviceItem(DevKey, ref DevItem))
      {
        UserMessage(msg.SetParameter_failed_because_is_not_in_database, DevKey);
        return false;
      }
      if (!DevItem.IsAccessable)
      {
        UserMessage(msg.SetParameter_failed_because_it_is_not_acce, DevKey);
        return false;
      }

      try
      {
        if (!Pdb.DevTypeList.GetChannelInfo(DevItem.cDevInfo.CInfoType, ChName, out ChInfo))
        {
          UserMessage(msg.SetParameter_failed_because_is_not_in_database, DevKey);
          return false;
        }
        UserMessage(msg.SetParameter_channel_to_set_is___status, ChName, DecimalsToString(ChInfo.StatTxt, decArrValue), ChInfo.Unit);
        if (decArrValue.Length == 1)
        {
          if (decArrValue[0] < (decimal)ChInfo.fParaLo || decArrValue[0] > (decimal)ChInfo.fParaHi)
          {
            UserMessage(msg.SetParameter_failed__Valid_range_is______, (decimal)ChInfo.fParaLo, (decimal)ChInfo.fParaHi, ChInfo.Unit);
            return false;
          }
        }

        if (!PRenmenoData.SerializeChData(ChInfo, decArrValue, out binData))
        {
          UserMessage(msg.SetParameter_failed);
          return false;
        }
        PRenmenoData.Request.UseProxy = DevItem.cDevInfo.HasParent;
        bRetval = PRenmenoData.Request.SetData(DevItem.cDevInfo, ChInfo.usType, ChInfo.bNo, binData);
      }
      catch
      {
        return false;
      }
      return bRetval;
    }
    #endregion

    #region limits
    /// <summary>
    /// Fills a 15-byte buffer with DownloadLimits and sends it with PdeLimit. The result of
    /// PdeLimit becomes the return value.
    /// </summary>
    public bool SetLimits()
    {
      if (!PRenmenoData.IsActive) { return false; }
      byte[] binLimitsData = new byte[15];
      DownloadLimits(binLimitsData);
      if (!PRenmenoData.Request.PdeLimit(binLimitsData)) { return false; }
      return true;
    }

    /// <summary>
    /// Only sets a flag. The limits are sent during a later PollAllData cycle, once a device passes
    /// its spot and parameter checks.
    /// </summary>
    public void ForceSetLimits()
    {
      bSetLimits = true;
    }
    #endregion

    /// <summary>
    /// State of one binary-area job: the target device, the area index, start, size and current
    /// position, the bytes to write, the command, the status, the requesting client, progress and
    /// the abort flag.
    /// </summary>
    public class BinDataPollDevice
    {
      /// <summary>
      /// Largest chunk a read job requests at once.
      /// </summary>
      public const int SUBPACKETSIZE = 1024;
      string _DevKey;
      byte _Index;
      int _Position;
      int _Start;
      int _Size;
      byte[] _Data;
      private bool _forceAbort = false;
      int _Progress;
      Cmd _Command;
      status _Status;
      Client _BinClient;

      public BinDataPollDevice() { }
      public BinDataPollDevice(string devKey)
      {
        DevKey = devKey;
      }

      /// <summary>
      /// Sets up a read of one area and resets the position to 0.
      /// </summary>
      public void ConfigGetBin(byte index, int start, int size)
      {
        Position = 0;
        Index = index;
        Start = start;
        Size = size;
      }

      /// <summary>
      /// Adds the bytes just moved to the position and recomputes progress in whole percent.
      /// Example: with Size 2500, 1024 bytes give 40 and 2048 give 81. When length is 0 or the
      /// position reaches Size, progress becomes 100, the status ready and the key empty. A job of
      /// Size 0 completes on its first update, and the empty key makes the next PollBinDataDevice
      /// call set the job idle.
      /// </summary>
      public bool UpdatePosition(int length)
      {
        Position += length;
        if (Size > 0) { Progress =  100 * Position / Size; }
        if (length == 0 || Position >= Size)
        {
          Progress = 100;
          Status = status.ready;
          DevKey = string.Empty;
          return true;
        }
        return false;
      }
      

      /// <summary>
      /// Jobs started without a client are tagged RPC.
      /// </summary>
      public void StartOperation(Cmd command)
      { StartOperation(command, Client.RPC); }
      /// <summary>
      /// Sets command, client and zero progress. Reading commands get status reading and SET_BIN
      /// gets writing; any other command leaves the status unchanged. Position is not reset here;
      /// ConfigGetBin does that.
      /// </summary>
      public void StartOperation(Cmd command, Client client)
      {
        Command = command;
        Progress = 0;
        BinClient = client;
        switch (Command)
        {
          default:
            return;
          case Cmd.GET_BINFO:
          case Cmd.GET_BIN:
            Status = status.reading;
            break;
          case Cmd.SET_BIN:
            Status = status.writing;
            break;
        } 
      }

      #region properties

      public string DevKey
      {
        get { return _DevKey; }
        set { _DevKey = value; }
      }

      public byte Index
      {
        get { return _Index; }
        set { _Index = value; }
      }

      public int Position
      {
        get { return _Position; }
        set { _Position = value; }
      }

      public int Start
      {
        get { return _Start; }
        set { _Start = value; }
      }

      public int Size
      {
        get { return _Size; }
        set { _Size = value; }
      }

      /// <summary>
      /// The bytes of a SET_BIN job, Size long.
      /// </summary>
      public byte[] Data
      {
        get { return _Data; }
        set { _Data = value; }
      }

      public bool ForceAbort
      {
        get { return _forceAbort; }
        set { _forceAbort = value; }
      }
      public int Progress
      {
        get { return _Progress; }
        set { _Progress = value; }
      }

      public BinDataPollDevice.Cmd Command
      {
        get { return _Command; }
        set { _Command = value; }
      }

      public BinDataPollDevice.status Status
      {
        get { return _Status; }
        set { _Status = value; }
      }

      public Client BinClient
      {
        get { return _BinClient; }
        set { _BinClient = value; }
      }
      /// <summary>
      /// Only the idle status counts as idle. Ready, reading and writing jobs are all busy for
      /// PollAllData.
      /// </summary>
      public bool Idle
      { get { return Status == status.idle; } }

      #endregion
      /// <summary>
      /// Resets progress, status and key; position, command and area settings are kept.
      /// </summary>
      public void Clear()
      {
        Progress = 0;
        Status = status.idle;
        DevKey = string.Empty;
      }

      public enum Cmd
      {
        NOTHING, GET_BINFO, GET_BIN, SET_BIN, GET_BIN_STATUS,
        CmdRenmenoRead = GET_BIN // name of 017's JSON-RPC GetBin
      }

      public enum Client
      {
        NOTHING, INTERN, RPC
      }

      /// <summary>
      /// idle has the value 0, so a new instance with no other setup reads as idle.
      /// </summary>
      public enum status
      {
        not_available = -1, idle, reading, writing, ready
      }
    }
  }
}
