/*
 * Collects one batch of power-control settings as name/value pairs, checks it, and keeps the last
 * accepted set. A caller starts a batch with NewLimits, passes each pair to SetItem, and then
 * calls VerifyLimits. VerifyLimits rejects incomplete phase groups and senders that are not yet
 * master of the affected limit kind, and a rejection rolls the working values back to the accepted
 * ones. An accepted batch writes event-log entries when a value changed. GetLimits packs the
 * working values into a 15-byte block, and WriteDailyLogEntry repeats the log entries once per
 * batch cycle.
 */
using System;
using nWbLogging;

namespace nDataBase.PowerLimitsDB
{
  public class cPowerLimitsDB
  {
    /// <summary>
    /// Count a sender must reach before its batches pass the access checks; an accepted master is
    /// pinned at this value.
    /// </summary>
    protected const UInt32 C_MIN_MASTER_COUNT = 2;

    /// <summary>
    /// Per-batch counts of phase values received for each group; VerifyLimits accepts only 0 or 3
    /// for each.
    /// </summary>
    protected UInt32 m_PLimits;
    protected UInt32 m_QPresets;
    protected UInt32 m_PFactors;
    protected UInt32 m_Excitations;
    
    protected bool m_bNewLimit;
    /// <summary>
    /// Set when a phase value differs from the stored one; decides whether an accepted batch is
    /// logged.
    /// </summary>
    protected bool m_bNewValue;
    /// <summary>
    /// Lets WriteDailyLogEntry log once: NewLimits sets it and WriteDailyLogEntry clears it.
    /// </summary>
    protected bool m_bLimitMasterIsOnline;
    /// <summary>
    /// Master sender for each limit kind (null until one is accepted) and its counter toward
    /// C_MIN_MASTER_COUNT.
    /// </summary>
    protected String m_PLimitMasterID;
    protected UInt32 m_PLimitMasterCount;
    protected String m_QPresetMasterID;
    protected UInt32 m_QPresetMasterCount;
    protected String m_CosPhiMasterID;
    protected UInt32 m_CosPhiMasterCount;
    /// <summary>
    /// HWAddress of the batch being collected; VerifyLimits rejects the batch while it is null.
    /// </summary>
    protected String m_SenderID;

    /// <summary>
    /// Working limit type and values changed by SetItem, and the last accepted pair that
    /// VerifyLimits restores on rejection.
    /// </summary>
    protected eLimitTypes m_ActLimitType;
    protected sLimitItems m_limitItems;
    protected eLimitTypes m_AcceptedLimitType;
    protected sLimitItems m_acceptedItems;

    public cPowerLimitsDB()
    {
      NewLimits();
      m_ActLimitType = eLimitTypes.Invalid_Limit;
      // NewLimits sets this flag, so it is cleared afterwards: no daily entry is written before a
      // batch has been started.
      m_bLimitMasterIsOnline = false;
      m_limitItems = new sLimitItems();
      // The initial state counts as accepted, so a rejected first batch has a state to roll back
      // to.
      m_acceptedItems = m_limitItems;
      m_AcceptedLimitType = m_ActLimitType;

      // reset PowerControl master vars
      m_PLimitMasterID = null;
      m_PLimitMasterCount = 0;
      m_QPresetMasterID = null;
      m_QPresetMasterCount = 0;
      m_CosPhiMasterID = null;
      m_CosPhiMasterCount = 0;
    }

    /// <summary>
    /// Clears the counters, change flags and sender, but keeps m_ActLimitType and m_limitItems, so
    /// new values are compared against the previous batch.
    /// </summary>
    public void NewLimits()
    {
      m_PLimits = 0;
      m_QPresets = 0;
      m_PFactors = 0;
      m_Excitations = 0;
      m_bNewLimit = false;
      m_bNewValue = false;
      m_bLimitMasterIsOnline = true;
      m_SenderID = null;
    }

    /// <summary>
    /// Returns false only for an unknown name. Phase values are taken only if m_ActLimitType allows
    /// their group at the time of the call, so LimitType should come first in a batch; otherwise
    /// the type left from the previous batch decides. Convert throws FormatException or
    /// OverflowException for text that is not a number in range, e.g. "200" for a signed byte.
    /// </summary>
    public bool SetItem(String meta, String value)
    {
      bool lRetVal = true;

      switch (meta)
      {
        case "HWAddress":
          m_SenderID = value;
          break;

        case "LimitType":
        {
          Byte bVal = System.Convert.ToByte(value);
          if (bVal != m_limitItems.LimitType)
          {
            m_limitItems.LimitType = bVal;
            m_bNewLimit = true;
          }
          // The limit type sits in bits 4 to 6, e.g. 0x25 & 0x70 = 0x20, and shifting right by 4
          // gives 2.
          m_ActLimitType = (eLimitTypes) ((m_limitItems.LimitType & 0x70) >> 4);
        }
        break;

        case "PLimitL1":
          if ((m_ActLimitType == eLimitTypes.PLimit) || (m_ActLimitType == eLimitTypes.PLimit_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_QPreset))
          {
            SByte bVal = System.Convert.ToSByte(value);
            if (bVal != m_limitItems.PLimitL1)
            {
              m_limitItems.PLimitL1 = bVal;
              m_bNewValue = true;
            }
            // Counted even when the value is unchanged, so a repeated value still completes the
            // group of three.
            m_PLimits++;
          }
          break;

        case "PLimitL2":
          if ((m_ActLimitType == eLimitTypes.PLimit) || (m_ActLimitType == eLimitTypes.PLimit_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_QPreset))
          {
            SByte bVal = System.Convert.ToSByte(value);
            if (bVal != m_limitItems.PLimitL2)
            {
              m_limitItems.PLimitL2 = bVal;
              m_bNewValue = true;
            }
            m_PLimits++;
          }
          break;

        case "PLimitL3":
          if ((m_ActLimitType == eLimitTypes.PLimit) || (m_ActLimitType == eLimitTypes.PLimit_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_QPreset))
          {
            SByte bVal = System.Convert.ToSByte(value);
            if (bVal != m_limitItems.PLimitL3)
            {
              m_limitItems.PLimitL3 = bVal;
              m_bNewValue = true;
            }
            m_PLimits++;
          }
          break;

        case "OffgridStatus":
          // Stored without a type check, change flag or counter, so it neither causes a log entry
          // nor fails verification.
          m_limitItems.OffgridStatus = System.Convert.ToByte(value);
          break;

        case "QPresetL1":
          if ((m_ActLimitType == eLimitTypes.QPreset) || (m_ActLimitType == eLimitTypes.QPreset_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_QPreset))
          {
            SByte iVal = System.Convert.ToSByte(value);
            if (iVal != m_limitItems.QPresetL1)
            {
              m_limitItems.QPresetL1 = iVal;
              m_bNewValue = true;
            }
            m_QPresets++;
          }
          break;

        case "QPresetL2":
          if ((m_ActLimitType == eLimitTypes.QPreset) || (m_ActLimitType == eLimitTypes.QPreset_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_QPreset))
          {
            SByte iVal = System.Convert.ToSByte(value);
            if (iVal != m_limitItems.QPresetL2)
            {
              m_limitItems.QPresetL2 = iVal;
              m_bNewValue = true;
            }
            m_QPresets++;
          }
          break;

        case "QPresetL3":
          if ((m_ActLimitType == eLimitTypes.QPreset) || (m_ActLimitType == eLimitTypes.QPreset_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_QPreset))
          {
            SByte iVal = System.Convert.ToSByte(value);
            if (iVal != m_limitItems.QPresetL3)
            {
              m_limitItems.QPresetL3 = iVal;
              m_bNewValue = true;
            }
            m_QPresets++;
          }
          break;

        case "PowerfactorL1":
          if ((m_ActLimitType == eLimitTypes.CosPhi) || (m_ActLimitType == eLimitTypes.QPreset_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_CosPhi))
          {
            // Parsed as a signed 16-bit decimal number; the log entries scale it by 0.0001.
            Int16 iVal = System.Convert.ToInt16(value, 10);
            if (iVal != m_limitItems.PowerfactorL1)
            {
              m_limitItems.PowerfactorL1 = iVal;
              m_bNewValue = true;
            }
            m_PFactors++;
          }
          break;

        case "PowerfactorL2":
          if ((m_ActLimitType == eLimitTypes.CosPhi) || (m_ActLimitType == eLimitTypes.QPreset_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_CosPhi))
          {
            Int16 iVal = System.Convert.ToInt16(value, 10);
            if (iVal != m_limitItems.PowerfactorL2)
            {
              m_limitItems.PowerfactorL2 = iVal;
              m_bNewValue = true;
            }
            m_PFactors++;
          }
          break;

        case "PowerfactorL3":
          if ((m_ActLimitType == eLimitTypes.CosPhi) || (m_ActLimitType == eLimitTypes.QPreset_CosPhi) || (m_ActLimitType == eLimitTypes.PLimit_CosPhi))
          {
            Int16 iVal = System.Convert.ToInt16(value, 10);
            if (iVal != m_limitItems.PowerfactorL3)
            {
              m_limitItems.PowerfactorL3 = iVal;
              m_bNewValue = true;
            }
            m_PFactors++;
          }
          break;

        case "ExcitationL1":
          // Each phase owns one bit of Excitation (L1 0x01, L2 0x02, L3 0x04): a nonzero value
          // sets it and zero clears it. These items are counted for any limit type and never set
          // the change flag.
          if (System.Convert.ToByte(value) != 0)
            m_limitItems.Excitation |= 0x01;
          else
            m_limitItems.Excitation &= unchecked((byte) ~0x01);
          m_Excitations++;
          break;

        case "ExcitationL2":
          if (System.Convert.ToByte(value) != 0)
            m_limitItems.Excitation |= 0x02;
          else
            m_limitItems.Excitation &= unchecked((byte) ~0x02);
          m_Excitations++;
          break;

        case "ExcitationL3":
          if (System.Convert.ToByte(value) != 0)
            m_limitItems.Excitation |= 0x04;
          else
            m_limitItems.Excitation &= unchecked((byte) ~0x04);
          m_Excitations++;
          break;

        default:
          lRetVal = false;
          break;
      }
      return lRetVal;
    }

    /// <summary>
    /// Passes if no PLimit master exists yet, or if the sender is the master with a full count, and
    /// then makes the sender master. A different sender becomes the candidate with count 0 and is
    /// rejected, and the same candidate is rejected again while its count is below 2, raising it
    /// each time. So a new sender's batches 1 to 3 are rejected and its fourth in a row is
    /// accepted, while one batch from another sender restarts the count. Each rejection is logged
    /// before the exception passes on to VerifyLimits.
    /// </summary>
    protected void CheckPLimitAccessRights()
    {
      try
      {
        if (m_PLimitMasterID != null)
        {
          if (m_SenderID != m_PLimitMasterID)
          {
            m_PLimitMasterID = m_SenderID;
            m_PLimitMasterCount = 0;

            throw (new ApplicationException("SetLimit: Duplicate HWAddress for PLimit error"));
          }
          else if (C_MIN_MASTER_COUNT > m_PLimitMasterCount)
          {
            m_PLimitMasterCount++;

            throw (new ApplicationException("SetLimit: Duplicate HWAddress for PLimit error"));
          }
        }
      }
      catch (Exception e)
      {
        cEventLog.User.Error(evt.PowerControl_PLimit_Conflict);
        throw e;
      }

      m_PLimitMasterCount = C_MIN_MASTER_COUNT;
      m_PLimitMasterID = m_SenderID;
    }

    /// <summary>
    /// Same handshake as CheckPLimitAccessRights, with its own master and counter for QPreset
    /// values.
    /// </summary>
    protected void CheckQPresetAccessRights()
    {
      try
      {
        if (m_QPresetMasterID != null)
        {
          if (m_SenderID != m_QPresetMasterID)
          {
            m_QPresetMasterID = m_SenderID;
            m_QPresetMasterCount = 0;

            throw (new ApplicationException("SetLimit: Duplicate HWAddress for QPreset/Powerfactor error"));
          }
          else if (C_MIN_MASTER_COUNT > m_QPresetMasterCount)
          {
            m_QPresetMasterCount++;

            throw (new ApplicationException("SetLimit: Duplicate HWAddress for QPreset error"));
          }
        }
      }
      catch (Exception e)
      {
        cEventLog.User.Error(evt.PowerControl_ReactivePower_Conflict);
        throw e;
      }

      m_QPresetMasterCount = C_MIN_MASTER_COUNT;
      m_QPresetMasterID = m_SenderID;
    }

    /// <summary>
    /// Same handshake again, with its own master and counter for power factor values.
    /// </summary>
    protected void CheckCosPhiAccessRights()
    {
      try
      {
        if (m_CosPhiMasterID != null)
        {
          if (m_SenderID != m_CosPhiMasterID)
          {
            m_CosPhiMasterID = m_SenderID;
            m_CosPhiMasterCount = 0;

            throw (new ApplicationException("SetLimit: Duplicate HWAddress for Powerfactor error"));
          }
          else if (C_MIN_MASTER_COUNT > m_CosPhiMasterCount)
          {
            m_CosPhiMasterCount++;

            throw (new ApplicationException("SetLimit: Duplicate HWAddress for Powerfactor error"));
          }
        }
      }
      catch (Exception e)
      {
        cEventLog.User.Error(evt.PowerControl_Powerfactor_Conflict);
        throw e;
      }

      m_CosPhiMasterCount = C_MIN_MASTER_COUNT;
      m_CosPhiMasterID = m_SenderID;
    }

    /// <summary>
    /// Returns true on acceptance and otherwise throws, so callers must catch the exception rather
    /// than test the result.
    /// </summary>
    public bool VerifyLimits()
    {
      try
      {
        if (m_SenderID == null)
          throw (new ApplicationException("SetLimit: HWAddress error"));
        // A group must be absent or complete for all three phases, e.g. two PLimit values give a
        // count of 2 and fail.
        if ((m_PLimits != 0) && (3 != m_PLimits))
          throw (new ApplicationException("SetLimit: PLimit error"));
        if ((m_QPresets != 0) && (3 != m_QPresets))
          throw (new ApplicationException("SetLimit: QPreset error"));
        if ((m_PFactors != 0) && (3 != m_PFactors))
          throw (new ApplicationException("SetLimit: Powerfactor error"));
        if ((m_Excitations != 0) && (3 != m_Excitations))
          throw (new ApplicationException("SetLimit: Excitation error"));

        switch (m_ActLimitType)
        {
          case eLimitTypes.PLimit:
            CheckPLimitAccessRights();
            break;
          case eLimitTypes.QPreset:
            CheckQPresetAccessRights();
            break;
          case eLimitTypes.CosPhi:
            CheckCosPhiAccessRights();
            break;
          // With two kinds, the second check runs only if the first one passes, so a rejection by
          // the first leaves the second kind's counter unchanged.
          case eLimitTypes.QPreset_CosPhi:
            CheckQPresetAccessRights();
            CheckCosPhiAccessRights();
            break;
          case eLimitTypes.PLimit_QPreset:
            CheckPLimitAccessRights();
            CheckQPresetAccessRights();
            break;
          case eLimitTypes.PLimit_CosPhi:
            CheckPLimitAccessRights();
            CheckCosPhiAccessRights();
            break;
          default:
            throw (new ApplicationException("SetLimit: LimitType error"));
        }
      }
      catch (Exception e)
      {
        // A rejected batch must not be logged, and the values SetItem stored for it are replaced
        // by the last accepted ones.
        m_bNewValue = false;
        m_limitItems = m_acceptedItems;
        m_ActLimitType = m_AcceptedLimitType;
        throw e;
      }

      // The accepted state is saved only after every check has passed; the log uses this batch's
      // change flag.
      WriteLogEntry(m_bNewValue);
      m_acceptedItems = m_limitItems;
      m_AcceptedLimitType = m_ActLimitType;

      return true;
    }

    /// <summary>
    /// Writes bytes 0 to 14, so binData needs at least 15 entries. Signed values keep their bit
    /// pattern, e.g. -1 becomes 0xFF, and each power factor takes two bytes in BitConverter's
    /// platform byte order.
    /// </summary>
    public bool GetLimits(Byte[] binData)
    {
      binData.SetValue(m_limitItems.LimitType, 0);
      binData.SetValue((byte) m_limitItems.PLimitL1, 1);
      binData.SetValue((byte) m_limitItems.PLimitL2, 2);
      binData.SetValue((byte) m_limitItems.PLimitL3, 3);
      binData.SetValue(m_limitItems.OffgridStatus, 4);
      binData.SetValue((byte) m_limitItems.QPresetL1, 5);
      binData.SetValue((byte) m_limitItems.QPresetL2, 6);
      binData.SetValue((byte) m_limitItems.QPresetL3, 7);
      BitConverter.GetBytes(m_limitItems.PowerfactorL1).CopyTo(binData, 8);
      BitConverter.GetBytes(m_limitItems.PowerfactorL2).CopyTo(binData, 10);
      BitConverter.GetBytes(m_limitItems.PowerfactorL3).CopyTo(binData, 12);
      binData.SetValue(m_limitItems.Excitation, 14);

      return true;
    }

    public void WritePLimitLogEntry()
    {
      // Logs nothing until a PLimit master has been accepted, and the master's ID is logged with
      // the three phase values.
      if (m_PLimitMasterID != null)
        cEventLog.User.Information(evt.PowerControl_PLimit, 
                                    m_limitItems.PLimitL1, 
                                    m_PLimitMasterID,
                                    m_limitItems.PLimitL2,
                                    m_limitItems.PLimitL3);
    }

    public void WriteQPresetLogEntry()
    {
      if (m_QPresetMasterID != null)
        cEventLog.User.Information(evt.PowerControl_ReactivePower, 
                                    m_limitItems.QPresetL1, 
                                    m_QPresetMasterID,
                                    m_limitItems.QPresetL2,
                                    m_limitItems.QPresetL3);
    }

    public void WriteCosPhiLogEntry()
    {
      // Converts the stored integers to fractions, e.g. 9500 is logged as 0.95.
      if (m_CosPhiMasterID != null)
        cEventLog.User.Information(evt.PowerControl_Powerfactor, 
                                    m_limitItems.PowerfactorL1 * 0.0001,
                                    m_CosPhiMasterID,
                                    m_limitItems.PowerfactorL2 * 0.0001,
                                    m_limitItems.PowerfactorL3 * 0.0001);
    }

    /// <summary>
    /// Derives the type from the LimitType byte the same way SetItem does and writes one entry for
    /// each kind it contains; a type outside the six combinations logs nothing.
    /// </summary>
    public void WriteLogEntry(bool bNewValue)
    {
      if (bNewValue)
      {
        switch ((eLimitTypes) ((m_limitItems.LimitType & 0x70) >> 4))
        {
          case eLimitTypes.PLimit:
            WritePLimitLogEntry();
            break;
          case eLimitTypes.QPreset:
            WriteQPresetLogEntry();
            break;
          case eLimitTypes.CosPhi:
            WriteCosPhiLogEntry();
            break;
          case eLimitTypes.PLimit_QPreset:
            WritePLimitLogEntry();
            WriteQPresetLogEntry();
            break;
          case eLimitTypes.PLimit_CosPhi:
            WritePLimitLogEntry();
            WriteCosPhiLogEntry();
            break;
          case eLimitTypes.QPreset_CosPhi:
            WriteQPresetLogEntry();
            WriteCosPhiLogEntry();
            break;
        }
      }
    }

    /// <summary>
    /// Logs the current values whether they changed or not, at most once between calls to
    /// NewLimits, since it clears the flag that NewLimits sets.
    /// </summary>
    public void WriteDailyLogEntry()
    {
      if (m_bLimitMasterIsOnline)
      {
        WriteLogEntry(true);
        m_bLimitMasterIsOnline = false;
      }
    }
  }
}
