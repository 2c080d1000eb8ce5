/*
 * Bridges the web frontend to the plant database and the communication master. Device records from
 * cDataBase become tree entries and ChValItem/ChParamItem arrays, and parameters and power limits
 * are written back. Which channels can be read or written depends on access flags derived from the
 * user level given at construction. A synchronous parameter write stores each device's values,
 * triggers the master, waits for its busy flag to clear and then reads the same channels back.
 * Binary transfer calls pass straight through to the master.
 */
using System;
using System.Collections;

using nDataBase;
using nDataBase.Interface.WebServer;
using nSecurity;
using static nRenmenoData.Master.Operations;

namespace nDataBase.Interface
{
  public class DBIF_PlantData
  {
    /// <summary>
    /// Collects power-limit items for SetPowerLimits; SortByMeta orders them by their position in
    /// PowerLimitsDB.eLimitItems.
    /// </summary>
    public class PowerLimits
    {
      // container for PqLimit items
      private ArrayList powerLimits = new ArrayList();
      /// <summary>
      /// Returns the live list, not a copy, so callers can add or reorder items directly.
      /// </summary>
      public ArrayList PQLimits
      {
        get { return  powerLimits; }
      }

      public void AddItem(ChValItem data)
      {
        powerLimits.Add(data);
      }

      public void SortByMeta()
      {
        powerLimits.Sort(new MetaSorter());
      }

      public class MetaSorter : IComparer
      {
        // compare meta name by their index to the dbPowerLimits
        // for display needs in frontend
        int IComparer.Compare(object x, object y)
        {
          int ret = 0;
  
          try
          {
            // Names not defined in eLimitItems keep index 99, and the lookup is case-sensitive.
            // Example: X maps to 2 and Y is unknown, so 2 - 99 = -97 and X sorts first.
            int idxX = 99;
            int idxY = 99;

            // Both items must be ChParamItem. A plain ChValItem or a null Meta makes a call throw,
            // and the catch then reports the pair as equal.
            ChParamItem itemX = (ChParamItem) x;
            ChParamItem itemY = (ChParamItem) y;
    
            if(Enum.IsDefined(typeof(PowerLimitsDB.eLimitItems), itemX.Meta))
              idxX = (int) Enum.Parse(typeof(PowerLimitsDB.eLimitItems), itemX.Meta, false);

            if(Enum.IsDefined(typeof(PowerLimitsDB.eLimitItems), itemY.Meta))
              idxY = (int) Enum.Parse(typeof(PowerLimitsDB.eLimitItems), itemY.Meta, false);
    
            ret = idxX - idxY;
          } // try
          catch(Exception)
          {
            ret = 0;
          }
  
          return ret;
        } // Compare()
      } // class MetaSorter
    } // class PowerLimits

    /// <summary>
    /// Holds one device's key with its process values and parameters; SetParameterSynchron writes
    /// these parameters and reads them back.
    /// </summary>
    public class DeviceItem
    {
      // properties
      public string Key { get; private set; }
      private ArrayList parameters = new ArrayList();
      public ArrayList ProcessData { get; private set; }
      public ChParamItem[] Parameters
      { 
        // Each get returns a new array, so changing its elements' slots does not change the stored
        // list; assign the property to replace the parameters.
        get { return (ChParamItem[]) parameters.ToArray(typeof(ChParamItem)); } 
        set 
        { 
          // The list is cleared before copying, so a null value makes AddRange throw after the
          // list is already empty.
          parameters.Clear();
          parameters.AddRange(value);
        }
      }

      // constructor
      public DeviceItem(string key)
      {
        ProcessData = new ArrayList();

        Key = key;
      }

      // methods
      public void AddProcessDataItem(ChValItem data)
      {
        ProcessData.Add(data);
      }

      public void AddParamItem(ChParamItem parameter)
      {
        parameters.Add(parameter);
      }

      public void Clear()
      {
        ProcessData.Clear();
        parameters.Clear();
      }
    }

    public class ChValItem
    {
      /// <summary>
      /// True for any non-null Value, including an empty string.
      /// </summary>
      public bool HasValue
      {
        get 
        {
          if(this.Value != null)
            return true;
          else
            return false;
        }
      }
      public string Meta { get; set; }
      public nDataBase.Interface.WebServer.NormedItem.DatType ValueType;
      public string Unit { get; set;}
      public object Value;
    } // class ChValItem


    /// <summary>
    /// Ranges are kept as text built from the channel's low and high values; Options is set only
    /// for status channels.
    /// </summary>
    public class ChParamItem : ChValItem
    {
      public string MaxRange { get; set; }
      public string MinRange { get; set; }
      public string[] Options { get; set; }
    } // class ChParamItem
  

    // The master of the plant (it was named by a using alias, which cannot name a member).
    static nWebBox.Communication.cComManager.cMngMaster nNetMaster => nWebBox.MainClass.ComManager.MngMaster;

    // access level of the actual user
    private AccessLevels _UserLevel;

    public DBIF_PlantData()
    {
    }

    /// <summary>
    /// The level chosen here decides which channels the read and write flags below allow.
    /// </summary>
    public DBIF_PlantData(AccessLevels UserLevel)
    {
      _UserLevel = UserLevel;
    }

    // Read Accessrights
    private DevicesDB.AccessFlags ActualReadAccessFlag
    {
      get 
      {
        // SERVICE and DEVELOPER share the service flag; any level not listed falls back to user
        // read rights.
        switch (_UserLevel)
        {
          case AccessLevels.INSTALLER:
            return DevicesDB.AccessFlags.InstallerRead;
          case AccessLevels.SERVICE:
          case AccessLevels.DEVELOPER:
            return DevicesDB.AccessFlags.ServiceRead;
          default:
            return DevicesDB.AccessFlags.UserRead;
        }
      }
    }

    // Write Accessrights
    private DevicesDB.AccessFlags ActualWriteAccessFlag
    {
      get 
      {
        // Same mapping as the read flag, using the write rights.
        switch (_UserLevel)
        {
          case AccessLevels.INSTALLER:
            return DevicesDB.AccessFlags.InstallerWrite;
          case AccessLevels.SERVICE:
          case AccessLevels.DEVELOPER:
            return DevicesDB.AccessFlags.ServiceWrite;
          default:
            return DevicesDB.AccessFlags.UserWrite;
        }
      }
    }
    // interface to database

    public void GetDeviceKeys(ref Hashtable DeviceList)
    {
      // Adds or overwrites one entry per valid device, keyed by device key. The table is not
      // cleared first, so entries from earlier calls remain.
      string[] devKeys = cDataBase.DeviceKeys();

      cDataBase.cDeviceInfo devInfo;

      // get info for all devices
      foreach (string key in devKeys)
      {
        devInfo = new cDataBase.cDeviceInfo(key);

        if(devInfo.IsValid)
        {
          nWebExchange.PlantControl.cTreeDevice treeDevice = new nWebExchange.PlantControl.cTreeDevice();

          treeDevice.Key  = devInfo.Key;
          treeDevice.Type = devInfo.Type;
          treeDevice.SerialNo = devInfo.SerialNo;
          treeDevice.Name = devInfo.Key;
          treeDevice.ParentKey = devInfo.ParentKey;

          // root devkey
          if(treeDevice.ParentKey == String.Empty)
            treeDevice.ParentKey = "deviceTree";

          // read device profile
          treeDevice.Profile = nWebBox.DeviceProfiles.ProfileManager.GetProfile(treeDevice.Type);

          treeDevice.IsOnline = cDataBase.IsDeviceOnline(treeDevice.Key);

          // The timestamp starts at DateTime.MinValue and is passed by reference to HasSpotValues.
          DateTime axTimeStamp = DateTime.MinValue;
          cDataBase.HasSpotValues(treeDevice.Key, ref axTimeStamp);
          treeDevice.LastAccess = nWebExchange.Format.DateTimeToLongTimeString(axTimeStamp);

          string unit = "W";
          decimal dummy;
          decimal power = devInfo.Power;
          // A power equal to the device's NoValue marker is shown as ---.
          if(power == devInfo.NoValue)
            treeDevice.Power = "---";
          else
          {
            // From 10000 W on, power is shown in kW with two decimals, e.g. 12346 W becomes 12.35
            // kW; lower values are rounded to whole watts, e.g. 850.4 becomes 850 W. decimal.Round
            // rounds midpoints to even.
            if(power >= 10000)
            {
              dummy = decimal.Round((power = power/1000),2);
              unit = "kW";
            }
            else
              dummy = decimal.Round(power, 0);
            
            treeDevice.Power = nWebExchange.Format.DecValueToHumanReadable(dummy) + " " + unit;
          }

          decimal energyToday = devInfo.EnergyToday;
          // Negative energy values are shown as ---.
          treeDevice.YieldToday =  (energyToday < 0)? "---" : nWebExchange.Format.DecValueToHumanReadable(energyToday) + " kWh";

          decimal energyTotal = devInfo.EnergyTotal;
          treeDevice.YieldTotal = (energyTotal < 0)? "---" : nWebExchange.Format.DecValueToHumanReadable(energyTotal) + " kWh";

          // Operation state is queried only for online devices.
          if(treeDevice.IsOnline)
            treeDevice.OperationState = cDataBase.DeviceOperationState(treeDevice.Key);
          else
            treeDevice.OperationState = "---";

          DeviceList[treeDevice.Key] = treeDevice;

        } // IsValid
        
      } // foreach
    } // GetDeviceKeys()

    /// <summary>
    /// Lists the analog channels of the device's type that the current user may read.
    /// </summary>
    public string[] GetProcessDataChannelKeys(string devKey)
    {
      // get all available process data channels

      // get device type
      string typeName = new cDataBase.cDeviceInfo(devKey).FullTypeName;

      // get all available channels depending on user level
      return cDataBase.ChannelNames(typeName, DatType.ANALOG, ActualReadAccessFlag);
    }
    
    public ChValItem[] GetProcessData(string devKey, string[] channelKeys)
    {
      // get process data from database for the specified channeks of the device an present for the usage in the frontend

      if(channelKeys == null || channelKeys.Length == 0)
        channelKeys = GetProcessDataChannelKeys(devKey);
      
      // A null or empty key list was replaced above by all readable channels, so the result then
      // covers every such channel.
      ChValItem[] processData = new ChValItem[channelKeys.Length];

      for (int i = 0; i < channelKeys.Length; i++)
      {
        processData[i] = new ChValItem();
        processData[i].Meta = channelKeys[i];
      }

      for (int i = 0; i < processData.Length; i++)
      {
        processData[i].ValueType = NormedItem.DatType.TEXT;
        string valText = string.Empty;
        string unit = string.Empty;
        // If the read fails, value and unit stay empty. For an offline device the value text is
        // blanked but the unit is kept.
        if(cDataBase.GetValueText(devKey, processData[i].Meta, ActualReadAccessFlag, ref valText, ref unit) == true)
        {
          processData[i].Unit = unit;
          if(cDataBase.IsDeviceOnline(devKey) == false)
            valText = string.Empty;
        }
        processData[i].Unit  = unit;
        processData[i].Value = valText;
      }
  
      return processData;
    }


    /// <summary>
    /// Same as GetProcessDataChannelKeys but for parameter channels.
    /// </summary>
    public string[] GetParameterChannelKeys(string devKey)
    {
      string typeName = new cDataBase.cDeviceInfo(devKey).FullTypeName;

      return cDataBase.ChannelNames(typeName, DatType.PARAM, ActualReadAccessFlag); ;
    }

    public ChParamItem[] GetParameter(string devKey)
    {
      // Reads every parameter channel the current user may read.
      return GetParameter(devKey, GetParameterChannelKeys(devKey));
    }
    
    public ChParamItem[] GetParameter(string devKey, string[] channelKeys)
    {
      if(channelKeys == null || channelKeys.Length == 0)
        channelKeys = GetParameterChannelKeys(devKey);

      ChParamItem[] parameter = new ChParamItem[channelKeys.Length];

      for (int i = 0; i < channelKeys.Length; i++)
      {
        parameter[i] = new ChParamItem();
        parameter[i].Meta = channelKeys[i];
      }

      for (int i = 0; i < parameter.Length; i++)
      {
        // These defaults make a channel with no channel record come back as a text item with empty
        // value, unit and ranges.
        parameter[i].ValueType = NormedItem.DatType.TEXT;
        parameter[i].MinRange = string.Empty;
        parameter[i].MaxRange = string.Empty;
        parameter[i].Unit = string.Empty;
        parameter[i].Value = string.Empty;
        string valText = string.Empty;
        string unit = string.Empty;
        DevicesDB.ChannelItem item = new DevicesDB.ChannelItem();
        if(cDataBase.GetChannelItem(devKey, parameter[i].Meta, ref item) == true)
        {
          parameter[i].MinRange = item.LoVal.ToString();
          parameter[i].MaxRange = item.HiVal.ToString();
          // Analog and counter channels are marked numeric for the frontend; every other type is
          // text.
          switch(item.ValType)
          {
            case ValType.ANALOG:
            case ValType.COUNTER: parameter[i].ValueType = NormedItem.DatType.NUMERIC;
              break;
            default: parameter[i].ValueType = NormedItem.DatType.TEXT;
              break;
          }
          // Status options come from a '|' separated list, e.g. "Off|On" gives two options.
          if((item.Stati.Length > 0) && (item.ValType == ValType.STATUS))
            parameter[i].Options = item.Stati.Split(new char[]{'|'});
          if(cDataBase.GetValueText(devKey, parameter[i].Meta, ActualReadAccessFlag, ref valText, ref unit) == true)
            parameter[i].Unit = unit;
          parameter[i].Unit = unit;
          parameter[i].Value = valText;
        }
      }

      return parameter;
    }

    /// <summary>
    /// Writes only the channels the user may write for this device type; others in the list are
    /// skipped without notice. Each Value is cast to string, so a non-string value throws.
    /// </summary>
    public void SetParameter(string devKey, ChParamItem[] chanParamItemList)
    {
      // get device type
      string typeName = new cDataBase.cDeviceInfo(devKey).FullTypeName;

      // get all available channels to be written for actual user depending on user level
      string[] storageNames = cDataBase.ChannelNames(typeName, DatType.PARAM, ActualWriteAccessFlag);
      
      // convert to ArrayList to have contain capabilities
      ArrayList keys = new ArrayList(storageNames);
      // write valid channels
      foreach (ChParamItem param in chanParamItemList)
      {
        // Reject changes to channels that are not accessable for the user
        if(keys.Contains(param.Meta))
          cDataBase.SetParameter(devKey, param.Meta, (string) param.Value);
      }
    }


    public bool SetPowerLimits(ref PowerLimits powerLimits)
    {
      bool ret = false;

      // New limits are started before any SetPowerLimit call. The collected values are then
      // checked together, and the master applies them only if the check succeeds.
      cDataBase.NewLimits(); // create new limits

      // prepare power limits to be transferred to control
      for (int i = 0; i < powerLimits.PQLimits.Count; i++)
      {
        // Each item must be a ChParamItem with a string Value, or the casts throw.
        ChParamItem pqLimit = (ChParamItem) powerLimits.PQLimits[i];
        cDataBase.SetPowerLimit(pqLimit.Meta, (string) pqLimit.Value);
      } // for all PQLimits

      // verify limits to be valid for this installation
      ret = cDataBase.VerifyLimits();

      if(ret == true) nWebBox.MainClass.ComManager.MngMaster.ForceSetLimits();
      
      return ret;
     }


    /// <summary>
    /// This and the binary transfer methods below pass straight through to the master and return
    /// its results.
    /// </summary>
    public bool GetBinActivity()
    {
      return nNetMaster.GetBinActivity();
    }

    public bool TestActivity(string devKey, BinDataPollDevice.Cmd cmd, ref int progress, ref int status)
    {
      return nNetMaster.TestActivity(devKey, cmd, ref progress, ref status);
    }

    public void GetBinStatus(ref string devKey, ref string status, ref int progress)
    {
      nNetMaster.GetBinStatus(ref devKey, ref status, ref progress);
    }

    public bool BinAbort()
    {
      return nNetMaster.BinAbort();
    }

    public bool WaitForReady()
    {
      return nNetMaster.WaitForReady();
    }

    public bool GetBinInfoList(string devKey)
    {
      return nNetMaster.GetBinInfoList(devKey);
    }

    public bool GetBinData(string devKey, byte index, int start, int size)
    {
      return nNetMaster.GetBinData(devKey, index, start, size);
    }
    public bool SetBinData(string devKey, byte index, int start, int size, byte[] data)
    {
      return nNetMaster.SetBinData(devKey, index, start, size, data);
    }
    /// <summary>
    /// Runs a full write cycle: store values per device, trigger the master, block until it
    /// finishes, then replace each device's Parameters with freshly read values. Returns true
    /// whenever no exception is thrown.
    /// </summary>
    public bool SetParameterSynchron(ref DeviceItem[] devices)
    {
      // set values
      for(int i = 0; i < devices.Length; i++)
      {
        SetParameter(devices[i].Key, devices[i].Parameters);
      }

      SetParameterStartOperation(); // tigger master to propagate to all devices
      SetParameterWaitOperationDone(); // wait for completion

      // get hopefully new values back
      for (int i = 0; i < devices.Length; i++)
      {
        // Only the submitted channels are read back. A device with no parameters gets all readable
        // parameter channels, because GetParameter falls back to those on an empty key list.
        ArrayList keys = new ArrayList();
        foreach (ChParamItem param in devices[i].Parameters)
          keys.Add(param.Meta);
        
        devices[i].Parameters = GetParameter(devices[i].Key, (string[]) keys.ToArray(typeof(string)));
      }
      return true;
    }

    public void SetParameterStartOperation()
    {
      nNetMaster.ForceSetParameter();
      // Blocks the caller for one second after triggering, before any wait on the busy flag.
      System.Threading.Thread.Sleep(1000);

    }
    public void SetParameterWaitOperationDone()
    {
      // Polls every 100 ms with no time limit, so the caller stays blocked as long as the master
      // reports an active parameter setting.
      while(nNetMaster.ActiveParamSetting == true)
        System.Threading.Thread.Sleep(100);
    }

    /// <summary>
    /// Returns five fixed entries in this order: power, energy today, energy total, operating state
    /// and message. The last two are always empty.
    /// </summary>
    public ChValItem[] GetPlantOverview()
    {
      // create array
      ChValItem[] overview = new ChValItem[5];

      // create objects for array items
      for (int i = 0; i < 5; i++)
      {
        overview[i] = new ChValItem();
      }

      // plant power
      overview[0].Meta = "GriPwr";
      overview[0].Unit = "W";
      overview[0].ValueType = NormedItem.DatType.TEXT;
      // Plant values use plain ToString, unlike the formatted values in GetDeviceKeys.
      overview[0].Value = cDataBase.PlantPower.ToString();

      // plant energy today
      overview[1].Meta = "GriEgyTdy";
      overview[1].Unit = "kWh";
      overview[1].ValueType = NormedItem.DatType.TEXT;
      overview[1].Value = cDataBase.PlantEnergyToday.ToString();

      // plant energy total
      overview[2].Meta = "GriEgyTot";
      overview[2].Unit = "kWh";
      overview[2].ValueType = NormedItem.DatType.TEXT;
      overview[2].Value = cDataBase.PlantEnergyTotal.ToString();

      // device state
      overview[3].Meta = "OpStt";
      overview[3].Unit = string.Empty;
      overview[3].ValueType = NormedItem.DatType.TEXT;
      overview[3].Value = string.Empty;

      // attended error state
      overview[4].Meta = "Msg";
      overview[4].Unit = string.Empty;
      overview[4].ValueType = NormedItem.DatType.TEXT;
      overview[4].Value = string.Empty;

      return overview;
    }
  }
}
