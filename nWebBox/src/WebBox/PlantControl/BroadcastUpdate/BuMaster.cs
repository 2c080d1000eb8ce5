using System;
using System.Collections;
using System.IO;
using System.Threading;
using nWbProtocolStack.Protocols.BroadcastUpdate;
using static nWbProtocolStack.Protocols.BroadcastUpdate.BU;
using RENMENO.Data.Odb.Types.Generated;

namespace WebBox.PlantControl.BroadcastUpdate
{
  /// <summary>
  /// One broadcast update run. Start sends the update's file on its own thread, cycle after cycle,
  /// as telegrams of at most MaxSegmentSize bytes: a plain binary through BU (storage address =
  /// TargetBinaryOffset + offset), an update package (.up2) through BU2 (the device requests of the
  /// target SUSy id, the firmware module split into its blocks). After each telegram the line is
  /// left free for its transmission time at BaudRate plus InhibitTime; InterCycleGap seconds lie
  /// between the cycles. OnUpdateFinished is set when the run ends, whatever the reason.
  /// </summary>
  public class BuMaster
  {
    private const uint PACKAGE_HEADER_ID = 977358163u;
    private const ushort SUSY_ID_SOLTRK = 0x5A;
    /// <summary>Bits on the line per byte (start, 8 data, stop).</summary>
    private const int BITS_PER_BYTE = 10;

    private Update update;
    private BU bu;
    private BU2 bu2;
    private UpdateStates state = UpdateStates.IDLE;
    private UpdateStates previousState = UpdateStates.IDLE;
    private bool isFreezed;
    private bool stopped;
    private int cycle;
    private DateTime actualStartTime;
    private DateTime actualEndTime;
    /// <summary>Telegrams of one cycle and the firmware bytes each carries.</summary>
    private ArrayList telegrams = new ArrayList();
    private ArrayList telegramBytes = new ArrayList();
    private bool isPackage;

    public AutoResetEvent OnUpdateFinished;

    public BuMaster(Update Update, BU Bu, BU2 Bu2)
    {
      this.update = Update;
      this.bu = Bu;
      this.bu2 = Bu2;
    }

    public Update Update
    {
      get { return this.update; }
    }

    /// <summary>
    /// Setting a different state keeps the one before in PreviousState (Resume returns to it).
    /// </summary>
    public UpdateStates State
    {
      get { return this.state; }
      set
      {
        if (value != this.state)
        {
          this.previousState = this.state;
          this.state = value;
        }
      }
    }

    public UpdateStates PreviousState
    {
      get { return this.previousState; }
    }

    public bool IsFreezed
    {
      get { return this.isFreezed; }
      set { this.isFreezed = value; }
    }

    public DateTime ScheduledStartTime
    {
      get { return this.update.StartTime; }
    }

    public DateTime ActualStartTime
    {
      get { return this.actualStartTime; }
      set { this.actualStartTime = value; }
    }

    public DateTime ActualEndTime
    {
      get { return this.actualEndTime; }
      set { this.actualEndTime = value; }
    }

    /// <summary>
    /// Start (actual or scheduled) plus the time the cycles take on the line, capped at
    /// MaxDuration minutes.
    /// </summary>
    public DateTime EstimatedEndTime
    {
      get
      {
        DateTime start = this.actualStartTime == DateTime.MinValue ? this.ScheduledStartTime : this.actualStartTime;
        int telegramSize = this.update.MaxSegmentSize + 28;
        double seconds = (double)this.update.MaxCycles * this.update.SegmentsTotal * this.telegramTime(telegramSize) / 1000
                         + (this.update.MaxCycles - 1) * this.update.InterCycleGap + this.update.DelayAfterUpdate;
        return start.AddSeconds(Math.Min(seconds, this.update.MaxDuration * 60.0));
      }
    }

    public TimeSpan ElapsedTime
    {
      get
      {
        if (this.actualStartTime == DateTime.MinValue)
          return TimeSpan.Zero;
        return (this.actualEndTime == DateTime.MinValue ? DateTime.Now : this.actualEndTime) - this.actualStartTime;
      }
    }

    /// <summary>Number of the cycle being sent (after the run: the cycles sent).</summary>
    public int Cycle
    {
      get { return this.cycle; }
    }

    /// <summary>Percent of all cycles' firmware bytes sent.</summary>
    public int Progress
    {
      get
      {
        long total = (long)this.update.BytesTotal * this.update.MaxCycles;
        if (total <= 0 || this.cycle == 0)
          return 0;
        return (int)Math.Min(100, ((long)(this.cycle - 1) * this.update.BytesTotal + this.update.BytesSent) * 100 / total);
      }
    }

    public void Start()
    {
      this.actualStartTime = DateTime.Now;
      this.State = UpdateStates.RUNNING;
      new Thread(new ThreadStart(this.run)).Start();
    }

    /// <summary>Ends the run after the telegram being sent; a frozen run ends too.</summary>
    public void Stop()
    {
      this.stopped = true;
      this.isFreezed = false;
    }

    private void run()
    {
      try
      {
        nWbLogging.cEventLog.Installer.Information(evt.BU_Update_Started, this.update.TargetDeviceType, this.update.Version);
        if (!File.Exists(this.update.BinFile) || !this.buildTelegrams())
        {
          this.State = UpdateStates.NO_BIN_FILE;
        }
        else
        {
          for (this.cycle = 1; this.cycle <= this.update.MaxCycles && !this.stopped; this.cycle++)
          {
            this.update.BytesSent = 0;
            if (this.cycle > 1)
              this.wait(this.update.InterCycleGap * 1000);
            for (int i = 0; i < this.telegrams.Count && !this.stopped; i++)
            {
              while (this.isFreezed)
                Thread.Sleep(100);
              if (DateTime.Now > this.actualStartTime.AddMinutes(this.update.MaxDuration))
              {
                this.State = UpdateStates.TIMEOUT;
                this.stopped = true;
                break;
              }
              byte[] telegram = (byte[])this.telegrams[i];
              if (this.isPackage)
                this.bu2.Send(telegram);
              else
                this.bu.Send(telegram);
              this.update.BytesSent += (int)this.telegramBytes[i];
              this.wait(this.telegramTime(telegram.Length));
            }
          }
          this.cycle--;
          if (!this.stopped)
          {
            this.wait(this.update.DelayAfterUpdate * 1000);
            this.State = UpdateStates.FINISHED;
            // BuManager skips SolTrk updates that are not newer than the last one spread.
            if (this.update.TargetSusyID == SUSY_ID_SOLTRK)
              nWebExchange.cWebExchange.BU_LastSpreadedSolTrkVersion = this.update.Version;
          }
        }
      }
      catch (Exception ex)
      {
        this.State = UpdateStates.ERROR;
        nWbLogging.cEventLog.Exception("BuMaster", ex.Message);
      }
      this.actualEndTime = DateTime.Now;
      nWbLogging.cEventLog.Installer.Information(evt.BU_Update_Finished, this.update.TargetDeviceType, this.update.Version, this.state);
      if (this.OnUpdateFinished != null)
        this.OnUpdateFinished.Set();
    }

    /// <summary>Milliseconds a telegram of the given size keeps the line busy, plus the inhibit time.</summary>
    private int telegramTime(int size)
    {
      return size * BITS_PER_BYTE * 1000 / this.update.BaudRate + this.update.InhibitTime;
    }

    /// <summary>Sleeps, but returns early on Stop.</summary>
    private void wait(int milliseconds)
    {
      DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
      while (!this.stopped && DateTime.Now < end)
        Thread.Sleep(Math.Max(1, Math.Min(100, (int)(end - DateTime.Now).TotalMilliseconds)));
    }

    /// <summary>
    /// Fills the telegrams of one cycle from the file; false when it holds nothing for the target.
    /// </summary>
    private bool buildTelegrams()
    {
      byte[] file = File.ReadAllBytes(this.update.BinFile);
      int offset = 0;
      UpdatePackageHeaderFmt header = new UpdatePackageHeaderFmt();
      if (file.Length >= header.Size())
        header.Deserialize(file, ref offset);
      this.isPackage = header.HeaderId.Value == PACKAGE_HEADER_ID;
      if (!this.isPackage)
      {
        for (offset = 0; offset < file.Length; offset += this.update.MaxSegmentSize)
        {
          BU.Telegram telegram = new BU.Telegram(this.update.TargetSusyID, this.update.TargetMacAddr);
          telegram.TargetStorageAddr = this.update.TargetBinaryOffset + offset;
          telegram.Payload = new byte[Math.Min(this.update.MaxSegmentSize, file.Length - offset)];
          Array.Copy(file, offset, telegram.Payload, 0, telegram.Payload.Length);
          this.add(telegram.Value, telegram.Payload.Length);
        }
        return this.telegrams.Count > 0;
      }
      // The modules of the package as ScanValuesFromUp2 walks them; the device requests
      // (login, condition and firmware checks, firmware, logout) of the target are sent.
      UpdatePackageModuleFmt module = new UpdatePackageModuleFmt();
      for (int next = offset; offset < file.Length - module.Size(); offset = next)
      {
        module.Deserialize(file, ref offset);
        next = offset + (int)module.Len.Value;
        uint type = module.Type.Value;
        if (module.SusyId.Value != this.update.TargetSusyID || type < (uint)RENMENO.Update.Packager.ModuleType.LoginMt
            || type > (uint)RENMENO.Update.Packager.ModuleType.LogoutMt)
          continue;
        // All device requests start with the 28 bytes of a logout request: the address header
        // (22 bytes, the BU2 telegram header without status, return and counters), DatLen and P0.
        int start = offset;
        LogoutFmt request = new LogoutFmt();
        request.Deserialize(file, ref offset);
        int dataStart = start + 22;
        int blockSize = 0;
        int blocksPerTelegram = 1;
        if (type == (uint)RENMENO.Update.Packager.ModuleType.FirmwareMt)
        {
          // The firmware blocks (4 bytes block id, then the data) follow the firmware header;
          // as many whole blocks as fit into a segment go into one telegram.
          dataStart = start + new FirmwareFmt().Size();
          blockSize = request.DatLen.Value;
          blocksPerTelegram = Math.Max(1, this.update.MaxSegmentSize / (blockSize - 4));
        }
        int length = blockSize == 0 ? next - dataStart : blockSize * blocksPerTelegram;
        for (int pos = dataStart; pos < next; pos += length)
        {
          BU2.Telegram telegram = new BU2.Telegram(request.Ctrl.Value, request.DstSusy.Value, request.DstSer.Value,
                                                   request.DstDev.Value, request.DstFkt.Value, request.SrcSusy.Value,
                                                   request.SrcSer.Value, request.SrcDev.Value, request.SrcFkt.Value,
                                                   request.Cmd.Value, request.PCnt.Value, request.ObjNum.Value);
          telegram.Payload = new byte[Math.Min(length, next - pos)];
          Array.Copy(file, pos, telegram.Payload, 0, telegram.Payload.Length);
          this.add(telegram.Value, blockSize == 0 ? 0 : telegram.Payload.Length / blockSize * (blockSize - 4));
        }
      }
      return this.telegrams.Count > 0;
    }

    private void add(byte[] telegram, int firmwareBytes)
    {
      this.telegrams.Add(telegram);
      this.telegramBytes.Add(firmwareBytes);
    }
  }
}
