/*
 * Finds broadcast firmware updates described in *.bu! XML files in the configured update
 * directories, queues them and runs them one at a time. CheckForUpdates rebuilds the spread queue
 * from those files, leaving out the running update, duplicates, recently executed ones and SolTrk
 * versions already spread. Start launches a worker thread that takes each BuMaster from the queue,
 * waits for its scheduled start, starts it and blocks on an AutoResetEvent handed to the master
 * until the update finishes, then records it in a short history of executed updates. Freeze,
 * Resume and Stop act on the current master from outside the worker, and Stop also ends its loop.
 * Manual and online packages are unpacked from the RAM download directory into the first update
 * directory before a rescan.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Threading;
using System.Globalization;
using static nWbProtocolStack.Protocols.BroadcastUpdate.BU;

namespace WebBox.PlantControl.BroadcastUpdate
{
  using nFileManager;

  public class BuManager
  {
    private const int EXECUTED_UPD_QUEUE_SIZE = 5;
    private Thread queueProcessor;
    /// <summary>
    /// Loop flag of the worker thread; cleared by Stop or when setCurrentMaster finds the queue
    /// empty.
    /// </summary>
    private bool spreadQueueProcessingOn = true;
    private Queue spreadQueue = new Queue();
    /// <summary>
    /// History of finished or canceled masters, oldest at the head, capped by
    /// enqueueExecutedUpdates.
    /// </summary>
    private Queue executedUpdates = new Queue(EXECUTED_UPD_QUEUE_SIZE);
    private Update[] updates;
    /// <summary>
    /// Auto-reset, so each WaitOne in the worker consumes exactly one completion signal from the
    /// current master.
    /// </summary>
    private AutoResetEvent onUpdateFinished = new AutoResetEvent(false);
    /// <summary>
    /// The master being waited on or run; null when nothing is running.
    /// </summary>
    private BuMaster currentMaster;
    /// <summary>
    /// The first entry is used throughout: its drive is checked for readiness, it holds the event
    /// log, receives unzipped packages and its path names the download directory.
    /// </summary>
    private cPathInfo[] updateDirectories;
    /// <summary>
    /// Written by getNodes for each file and read by parseNodes, so a file's nodes must be parsed
    /// right after they are loaded.
    /// </summary>
    private string updateSetVersion;
    private BuEventLogger eventLog;

    private const int CHECK_FOR_START_PERIOD = 1000;
    private const ushort SUSY_ID_SOLTRK = 0x5A;

    /// <summary>
    /// Set by Requeue so that the next SolTrk check does not skip an already spread version;
    /// cleared by that check.
    /// </summary>
    private bool repeatSolTrkUpdate = false;

    private static BuManager _instance;
    private BuManager(params cPathInfo[] UpdateDirectories)
    {
      this.updateDirectories = UpdateDirectories;
    }

    /// <summary>
    /// Returns a snapshot of waiting masters in the order they will run; the head runs next.
    /// </summary>
    public BuMaster[] PendingUpdates
    {
      get
      {
        int i = 0;
        BuMaster[] array = new BuMaster[this.spreadQueue.Count];
        lock (this.spreadQueue.SyncRoot)
        {
          foreach (BuMaster item in this.spreadQueue)
          {
            array[i++] = item;
          }
        }
        return array;
      }
    }

    public BuMaster RunningUpdate
    {
      get
      {
        return this.currentMaster;
      }
    }

    /// <summary>
    /// Reverses the history so the newest entry comes first: A, B, C enqueued in that order give {
    /// C, B, A }.
    /// </summary>
    public BuMaster[] ExecutedUpdates
    {
      get
      {
        lock (this.executedUpdates.SyncRoot)
        {
          BuMaster[] array = new BuMaster[this.executedUpdates.Count];
          int j = this.executedUpdates.Count - 1;
          foreach (BuMaster item in this.executedUpdates)
          {
            array[j--] = item;
          }

          return array;
        }
      }
    }

    /// <summary>
    /// Readiness is tested on the first update directory's drive, but the returned directory uses
    /// the same path on the RAM drive. Returns null when no directories are set or the volume is
    /// not ready.
    /// </summary>
    public cPathInfo DownloadDirectory
    {
      get
      {
        cPathInfo cPathInfo = null;
        if (this.updateDirectories != null && this.updateDirectories.Length > 0)
        {
          cVolumeInfo cVolumeInfo = new cVolumeInfo(this.updateDirectories[0].Drive);
          if (cVolumeInfo.IsReady)
          {
            string text = this.updateDirectories[0].Path;
            cPathInfo = new cPathInfo(Drive.RAM, text);
            if (!cPathInfo.Exists)
            {
              try
              {
                // Directory creation is bracketed by the SD/MMC lock, released in finally even
                // when Create throws.
                nWebBox.DataManager.LockSDMMC();
                cPathInfo.Create();
              }
              finally
              {
                nWebBox.DataManager.UnlockSDMMC();
              }
            }
          }
        }
        return cPathInfo;

      }
    }

    /// <summary>
    /// The directories of the first call are kept; later arguments are ignored.
    /// </summary>
    public static BuManager Instance(params cPathInfo[] UpdateDirectories)
    {
      if (_instance == null)
      {
        _instance = new BuManager(UpdateDirectories);
      }
      return _instance;
    }
    /// <summary>
    /// Worker loop: polls once a second while the scheduled start lies ahead, then runs the master
    /// and blocks until it signals completion. It exits when no master is current or the flag is
    /// cleared.
    /// </summary>
    private void processSpreadQueue()
    {
      string text = "BuManager: Entered spread queue processor.";
      nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Information, nWbLogging.cEventLog.AccessLevel.Partner, "DEBUG", "WebBox", "EventLOG", evt.DebugString, text);
      eventLog.WriteLine(text);
      while (this.spreadQueueProcessingOn)
      {
        if (this.currentMaster == null)
        {
          this.spreadQueueProcessingOn = false;
          eventLog.WriteLine("Current master undefined.");
        }
        else
        {
          DateTime t = DateTime.Now;
          if (t.Ticks < this.currentMaster.ScheduledStartTime.Ticks)
          {
            this.currentMaster.State = UpdateStates.WAITING;
            // The state is set again on every poll, so a waiting master keeps showing WAITING
            // until its start time.
            Thread.Sleep(1000);
          }
          else
          {
            text = string.Format("Starting Update: {0}.", (object)this.currentMaster.Update.ID);
            eventLog.WriteLine(text);
            this.currentMaster.Start();
            // Blocks until the master sets the event handed to it in setCurrentMaster; Stop relies
            // on this wait ending for the worker to leave.
            this.onUpdateFinished.WaitOne();

            this.enqueueExecutedUpdates(this.currentMaster);
            text = string.Format("Update: {0} finished.", (object)this.currentMaster.Update.ID);
            eventLog.WriteLine(text);
            // Dequeues the next master unless Stop cleared the flag; false ends the loop once the
            // queue is drained.
            if (this.spreadQueueProcessingOn)
            {
              this.spreadQueueProcessingOn = this.setCurrentMaster();
            }
            else
            {
              // After Stop the running master is still recorded in the history above, then dropped
              // here so the loop exits.
              this.currentMaster = null;
            }
          }
        }
      }
      text = "BuManager: Left spread queue processor";
      nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Information, nWbLogging.cEventLog.AccessLevel.Partner, "DEBUG", "WebBox", "EventLOG", evt.DebugString, text);
      eventLog.WriteLine(text);
      // Clearing the thread reference lets a later Start launch a new worker.
      this.queueProcessor = null;
    }

    /// <summary>
    /// Drops the oldest entry when five are held, so the history never grows past five masters.
    /// </summary>
    private void enqueueExecutedUpdates(BuMaster Master)
    {
      lock (this.executedUpdates.SyncRoot)
      {
        if (this.executedUpdates.Count == 5)
        {
          this.executedUpdates.Dequeue();
        }
        this.executedUpdates.Enqueue(Master);
      }
    }
    /// <summary>
    /// Always clears the current master first; returns false with it left null when the queue is
    /// empty, otherwise hands the dequeued master the shared completion event.
    /// </summary>
    private bool setCurrentMaster()
    {
      this.currentMaster = null;
      lock (this.spreadQueue.SyncRoot)
      {
        if (this.spreadQueue.Count > 0)
        {
          this.currentMaster = (BuMaster)this.spreadQueue.Dequeue();
          this.currentMaster.OnUpdateFinished = this.onUpdateFinished;
          this.currentMaster.State = UpdateStates.WAITING;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Matches by update ID with string.Compare; the ref parameters are only read.
    /// </summary>
    private bool isAlreadyEnqueued(ref Queue Queue, ref Update TestUpd)
    {
      lock (Queue.SyncRoot)
      {
        foreach (BuMaster buMaster in Queue)
        {
          if (string.Compare(buMaster.Update.ID, TestUpd.ID) == 0)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// True only for a SolTrk update (SusyID 90 decimal, 0x5A) when neither IgnoreVersion nor
    /// ForceUpdate is set, CompareVersion does not rank its version above the last spread one, and
    /// no repeat was requested. With last spread "1.2", a test version equal to it is skipped when
    /// CompareVersion returns 0 for equal versions.
    /// </summary>
    private bool isSolTrkAlreadySpreaded(ref Update TestUpd, bool IgnoreVersion)
    {
      bool flag = false;

      flag = (TestUpd.TargetSusyID == SUSY_ID_SOLTRK) ? true : false;

      if (IgnoreVersion || TestUpd.ForceUpdate)
      {
        flag = false;
      }
      else
      {
        // Only the version comparison is skipped by IgnoreVersion or ForceUpdate; both make the
        // result false before the repeat flag is looked at.
        flag = flag && !(Update.CompareVersion(TestUpd.Version, nWebExchange.cWebExchange.BU_LastSpreadedSolTrkVersion) > 0);
      }

      flag = flag && (!this.repeatSolTrkUpdate);

      if (flag)
      {
        string text = string.Format("Skipped SoltTrk update {0}. Last spreaded version was {1}", TestUpd.Version, nWebExchange.cWebExchange.BU_LastSpreadedSolTrkVersion);
        nWbLogging.cEventLog.Add(nWbLogging.cEventLog.EvType.Information, nWbLogging.cEventLog.AccessLevel.Partner, "DEBUG", "WebBox", "EventLOG", evt.DebugString, text);
      }
      // Only a check of a SolTrk update consumes the repeat request.
      if (TestUpd.TargetSusyID == SUSY_ID_SOLTRK)
      {
        this.repeatSolTrkUpdate = false;
      }
      return flag;
    }

    public void CheckForUpdates()
    {
      this.CheckForUpdates(false);
    }

    /// <summary>
    /// Rebuilds the queue from scratch, so masters queued earlier but not found again are dropped.
    /// Returns false only when no update could be read; true even if every update was filtered out.
    /// </summary>
    public bool CheckForUpdates(bool IgnoreVersion)
    {
      BuMaster buMaster = null;
      bool solTrkAlreadySpreaded = false;
      lock (this.spreadQueue.SyncRoot)
      {
        this.spreadQueue.Clear();
      }
      this.updates = this.getUpdates();
      if (this.updates == null)
      {
        return false;
      }
      // SortCriterion is static; after this method it stays set to TargetSusyID for every later
      // sort of Update objects.
      Update.SortCriterion = SortCriteria.Version;
      Array.Sort(this.updates);
      Update.SortCriterion = SortCriteria.TargetSusyID;
      Array.Sort(this.updates);
      for (int i = 0; i < this.updates.Length; i++)
      {
        // The running update is matched by ID and not queued a second time.
        if (this.currentMaster == null || !(this.currentMaster.Update.ID == this.updates[i].ID))
        {
          solTrkAlreadySpreaded = this.isSolTrkAlreadySpreaded(ref this.updates[i], IgnoreVersion);

          // Checking the executed history keeps a recent update from running again until
          // DeleteExecuted or Requeue clears that history.
          if (!solTrkAlreadySpreaded && !this.isAlreadyEnqueued(ref this.spreadQueue, ref this.updates[i]) && !this.isAlreadyEnqueued(ref this.executedUpdates, ref this.updates[i]))
          {
            lock (this.spreadQueue.SyncRoot)
            {
              // Each master is bound to both BU protocol masters of the communication manager and
              // starts in IDLE; setCurrentMaster later moves it to WAITING.
              buMaster = new BuMaster(this.updates[i],
                                      nWebBox.MainClass.ComManager.MngMaster.BU,
                                      nWebBox.MainClass.ComManager.MngMaster.BU2);
              buMaster.State = UpdateStates.IDLE;
              this.spreadQueue.Enqueue(buMaster);
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// Deletes every file in the download directory except .log files and UpdateFile, unpacks what
    /// remains and rescans ignoring versions. If the rescan finds nothing, the same cleanup runs
    /// again using the listing taken before unpacking. Returns true when there is no download
    /// directory.
    /// </summary>
    public bool CheckManualUpdates(string UpdateFile)
    {
      cPathInfo downloadDirectory = this.DownloadDirectory;
      if (downloadDirectory != null)
      {
        cFileInfo[] fileInfos = downloadDirectory.GetFileInfos();
        cFileInfo[] array = fileInfos;
        for (int i = 0; i < array.Length; i++)
        {
          cFileInfo cFileInfo = array[i];
          if (!cFileInfo.Name.EndsWith(".log") && !cFileInfo.Name.Equals(UpdateFile))
          {
            cFileManager.cFile.Delete(cFileInfo.Drive, cFileInfo.Path, cFileInfo.Name);
          }
        }
        this.prepareDownloadedUpdates();
        if (!this.CheckForUpdates(true))
        {
          cFileInfo[] array2 = fileInfos;
          for (int j = 0; j < array2.Length; j++)
          {
            cFileInfo cFileInfo2 = array2[j];
            if (!cFileInfo2.Name.EndsWith(".log") && !cFileInfo2.Name.Equals(UpdateFile))
            {
              cFileManager.cFile.Delete(cFileInfo2.Drive, cFileInfo2.Path, cFileInfo2.Name);
            }
          }
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Asks the portal for periphery updates (identifier PERIPHERY, any version) and downloads every
    /// one offered into the download directory as &lt;identifier&gt;.upd, then unpacks them into the
    /// first update directory as manual updates are. The caller rescans with CheckForUpdates.
    /// </summary>
    public void CheckForUpdatesOnline()
    {
      cPathInfo downloadDirectory = this.DownloadDirectory;
      nPortalExchange.cPortalExchange portal = nWebBox.MainClass.PortalExchange;
      if (downloadDirectory == null || portal == null)
      {
        return;
      }
      nWebBox.MelroBex.RegisterI2.BinaryI2 request = new nWebBox.MelroBex.RegisterI2.BinaryI2();
      request.Version = nWebBox.Info.cWebBox.APP_Version;
      request.Device = portal.DeviceClass;
      request.BinaryVersion = new nWebBox.MelroBex.RegisterI2.BinaryVersion();
      request.BinaryVersion.Revision = nWebBox.MelroBex.RegisterI2.BINARYREVISION.RELEASE;
      request.Identifier = "PERIPHERY";
      // The one-slot array is passed by ref so the portal call can fill or replace it with the
      // offered binaries.
      nWebBox.MelroBex.RegisterI2.BinaryI2[] offered = new nWebBox.MelroBex.RegisterI2.BinaryI2[1];
      if (portal.CheckForUpdates(nWebBox.Info.cWebBox.SUSyId, new nWebBox.MelroBex.RegisterI2.BinaryI2[] { request }, ref offered))
      {
        foreach (nWebBox.MelroBex.RegisterI2.BinaryI2 binary in offered)
        {
          // Only offers whose identifier begins with the requested one are downloaded; null
          // entries are skipped.
          if (binary != null && binary.Identifier.StartsWith(request.Identifier))
          {
            portal.DownloadFile(downloadDirectory.Drive, downloadDirectory.Path, binary.Identifier + ".upd", nWebBox.Info.cWebBox.SUSyId,
                                binary.Identifier, binary.BinaryVersion, binary.Length);
          }
        }
      }
      // Runs even when the portal call fails, so packages already in the download directory are
      // still unpacked.
      this.prepareDownloadedUpdates();
    }

    public void Start()
    {
      this.Start(false);
    }

    /// <summary>
    /// An automatic start only goes ahead when the first queued update targets SolTrk; every other
    /// target needs ManualStart.
    /// </summary>
    public void Start(bool ManualStart)
    {
      // Reads the first update directory, so at least one directory must have been given to
      // Instance.
      cVolumeInfo cVolumeInfo = new cVolumeInfo(this.updateDirectories[0].Drive);
      if (cVolumeInfo.IsReady)
      {
        // The event log is created here, on the first start with a ready volume; later calls
        // return the same logger.
        this.eventLog = BuEventLogger.Instance(this.updateDirectories[0], true);
      }
      // No second worker starts while one is running, and an empty queue starts nothing.
      if (this.queueProcessor == null && this.spreadQueue.Count > 0)
      {
        // The decision uses the head of the spread queue, which is the update that will run first.
        if (!ManualStart && ((BuMaster)this.spreadQueue.Peek()).Update.TargetSusyID != SUSY_ID_SOLTRK)
        {
          return;
        }

        if (ManualStart)
        {
          nWbLogging.cEventLog.Installer.Information(evt.MsgBuStart);
        }
        // The head of the queue becomes current before the thread exists, so the worker starts
        // with a master.
        this.spreadQueueProcessingOn = this.setCurrentMaster();
        this.queueProcessor = new Thread(new ThreadStart(this.processSpreadQueue));
        this.queueProcessor.Start();
      }
    }

    /// <summary>
    /// Only a RUNNING master can be frozen; in any other state nothing happens.
    /// </summary>
    public void Freeze()
    {
      if (this.currentMaster != null && this.currentMaster.State == UpdateStates.RUNNING)
      {
        this.currentMaster.State = UpdateStates.FREEZED;
        this.currentMaster.IsFreezed = true;
        nWbLogging.cEventLog.Installer.Information(evt.MsgBuFreeze);
        this.eventLog.WriteLine("Running Update freezed by user.");
      }
    }

    /// <summary>
    /// Restores the master's PreviousState whatever its present state, so it also acts on a master
    /// that was never frozen.
    /// </summary>
    public void Resume()
    {
      if (this.currentMaster != null)
      {
        this.currentMaster.IsFreezed = false;
        this.currentMaster.State = this.currentMaster.PreviousState;
        nWbLogging.cEventLog.Installer.Information(evt.MsgBuResume);
        this.eventLog.WriteLine("Running Update resumed by user.");
      }
    }

    /// <summary>
    /// A master still waiting for its start time is recorded at once with scheduled times as actual
    /// ones, because the worker never ran it; a running master stays current and the worker records
    /// it after its completion signal.
    /// </summary>
    public void Stop()
    {
      if (this.currentMaster != null)
      {
        this.currentMaster.Stop();
        if (this.currentMaster.State == UpdateStates.WAITING)
        {
          this.currentMaster.ActualStartTime = this.currentMaster.ScheduledStartTime;
          this.currentMaster.ActualEndTime = this.currentMaster.EstimatedEndTime;
          this.currentMaster.State = UpdateStates.CANCELED;
          this.enqueueExecutedUpdates(this.currentMaster);
          this.currentMaster = null;
        }
        else
        {
          this.currentMaster.State = UpdateStates.CANCELED;
        }
        // With the flag cleared the worker does not dequeue the next master, leaving the rest of
        // the queue pending.
        this.spreadQueueProcessingOn = false;
        nWbLogging.cEventLog.Installer.Information(evt.MsgBuStop);
        this.eventLog.WriteLine("Running Update canceled by user.");
      }
    }

    /// <summary>
    /// Emptying the history lets the next CheckForUpdates queue those updates again.
    /// </summary>
    public void DeleteExecuted()
    {
      lock (this.executedUpdates.SyncRoot)
      {
        this.executedUpdates.Clear();
      }
    }

    /// <summary>
    /// Clears the history and sets the repeat flag, so the next CheckForUpdates can queue executed
    /// updates again, including a SolTrk version already spread.
    /// </summary>
    public void Requeue(string ID)
    {
      lock (this.executedUpdates.SyncRoot)
      {
        this.executedUpdates.Clear();
      }
      this.repeatSolTrkUpdate = true;
    }

    /// <summary>
    /// A .upd file is stripped of its header into a .zip, which is unpacked into the first update
    /// directory; both are then deleted. A plain .zip is unpacked and deleted; other files stay.
    /// </summary>
    private void prepareDownloadedUpdates()
    {
      cFileInfo[] fileInfos = this.DownloadDirectory.GetFileInfos();
      foreach (cFileInfo cFileInfo in fileInfos)
      {
        if (cFileInfo.Name.EndsWith(".upd"))
        {
          this.removeUpdHeader(cFileInfo);
          cFileManager.UnzipFiles(cFileInfo.Drive, cFileInfo.Path, cFileInfo.Name.Replace(".upd", ".zip"), updateDirectories[0].Drive, updateDirectories[0].Path);
          cFileManager.cFile.Delete(cFileInfo.Drive, cFileInfo.Path, cFileInfo.Name);
          cFileManager.cFile.Delete(cFileInfo.Drive, cFileInfo.Path, cFileInfo.Name.Replace(".upd", ".zip"));
        }
        else if (cFileInfo.Name.EndsWith(".zip"))
        {
          cFileManager.UnzipFiles(cFileInfo.Drive, cFileInfo.Path,
                                  cFileInfo.Name, updateDirectories[0].Drive, updateDirectories[0].Path);
          cFileManager.cFile.Delete(cFileInfo.Drive, cFileInfo.Path, cFileInfo.Name);
        }
      }
    }

    /// <summary>
    /// Copies every byte after the first 57 into a .zip of the same name, replacing any existing
    /// one; a 1000-byte .upd gives a 943-byte .zip.
    /// </summary>
    private void removeUpdHeader(cFileInfo FileInfo)
    {
      FileStream fileStream = null;
      FileStream fileStream2 = null;
      byte[] array = null;
      try
      {
        fileStream = new FileStream(FileInfo.FullName, FileMode.Open);
        fileStream.Seek(57, SeekOrigin.Begin);
        array = new byte[(int)(fileStream.Length - 57)];
        fileStream.Read(array, 0, (int)fileStream.Length - 57);
        fileStream2 = new FileStream(FileInfo.FullName.Replace(".upd", ".zip"), FileMode.Create);
        fileStream2.Write(array, 0, array.Length);
      }
      finally
      {
        if (fileStream != null)
        {
          fileStream.Flush();
          fileStream.Close();
        }
        if (fileStream2 != null)
        {
          fileStream2.Flush();
          fileStream2.Close();
        }
      }
    }

    /// <summary>
    /// Parses each *.bu! file in every existing update directory. A file that fails to parse is
    /// logged and skipped while the others still count; returns null when no update was collected.
    /// </summary>
    private Update[] getUpdates()
    {
      Update[] result = null;
      ArrayList arrayList = new ArrayList(1);
      ArrayList arrayList2 = new ArrayList();
      arrayList.Add("*.bu!");
      if (this.updateDirectories != null)
      {
        nFileManager.cPathInfo[] array = this.updateDirectories;
        foreach (cPathInfo cPathInfo in array)
        {
          if (cPathInfo.Exists)
          {
            foreach (string searchStr in arrayList)
            {
              cFileInfo[] array3 = cPathInfo.GetFileInfos(searchStr);
              cFileInfo[] array4 = array3;
              foreach (cFileInfo cFileInfo in array4)
              {
                try
                {
                  this.parseNodes(this.getNodes(cFileInfo), cPathInfo, ref arrayList2);
                }
                catch
                {
                  result = null;
                  nWbLogging.cEventLog.Installer.Warning(evt.WarnBuFile, new object[]
                  {
                    cFileInfo.FullName
                  });
                  string s = string.Format("Error while parsing update file {0}", cFileInfo.FullName);
                  if (this.eventLog != null)
                  {
                    this.eventLog.WriteLine(s);
                  }
                }
              }
            }
          }
        }
      }
      if (arrayList2.Count > 0)
      {
        result = new Update[arrayList2.Count];
        for (int j = 0; j < arrayList2.Count; j++)
        {
          result[j] = (Update)arrayList2[j];
        }
      }
      return result;
    }
    /// <summary>
    /// Reads the update elements of one file using the format chosen by the root's version
    /// attribute: "1.0" reads child elements by position, "2.0" by name. Any other version adds
    /// nothing. Comment children of the root are skipped.
    /// </summary>
    private void parseNodes(XmlNodeList nodes, cPathInfo BinFileDir, ref ArrayList arrUpdates)
    {
      XmlNode xmlNode = null;
      XmlNode xmlNode2 = null;
      int startIndex = 0;
      string text;
      switch (text = this.updateSetVersion)
      {
        case "1.0":
          {
            for (int i = 0; i < nodes.Count; i++)
            {
              xmlNode2 = nodes[i];
              Update update = new Update();
              if (xmlNode2.NodeType != XmlNodeType.Comment)
              {
                // Format 1.0 needs the children in this fixed order; a missing child makes the
                // next InnerText throw, which fails the whole file.
                xmlNode = xmlNode2.FirstChild;
                update.TargetDeviceClass = xmlNode.InnerText;
                this.getNextNode(ref xmlNode);
                update.TargetDeviceType = xmlNode.InnerText;
                this.getNextNode(ref xmlNode);
                // Trim strips spaces, colons and hyphens only at the ends, so the hex digits must
                // be contiguous: "0x00A0…" gives bytes 0x00, 0xA0 and so on, two digits per byte.
                string text2 = xmlNode.InnerText.Trim(new char[]
                {
                  ' ',
                  ':',
                  '-'
                });
                if (text2.StartsWith("0x") || text2.StartsWith("0X"))
                {
                  text2 = text2.Remove(0, 2);
                }
                startIndex = 0;
                for (int j = 0; j < update.TargetMacAddr.Length; j++)
                {
                  update.TargetMacAddr[j] = byte.Parse(text2.Substring(startIndex, 2), NumberStyles.HexNumber);
                  startIndex += 2;
                }
                this.getNextNode(ref xmlNode);
                // Parsed as decimal: "90" gives 0x5A, the SolTrk target.
                update.TargetSusyID = ushort.Parse(xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                if (xmlNode.InnerText.StartsWith("0x") || xmlNode.InnerText.StartsWith("0X"))
                {
                  xmlNode.InnerText = xmlNode.InnerText.Remove(0, 2);
                }
                // Parsed as hex with an optional 0x prefix, so "0x1000" gives 4096.
                update.TargetBinaryOffset = int.Parse(xmlNode.InnerText, NumberStyles.HexNumber);
                this.getNextNode(ref xmlNode);
                // The file size is read now, so the binary must exist beside the .bu! file when it
                // is parsed.
                update.BinFile = string.Format("{0}\\{1}", BinFileDir.FullName, xmlNode.InnerText);
                nFileManager.cFileInfo cFileInfo = new nFileManager.cFileInfo(BinFileDir.Drive, BinFileDir.Path, xmlNode.InnerText);
                update.BinFileSize = cFileInfo.Size;
                this.getNextNode(ref xmlNode);
                update.Version = xmlNode.InnerText;
                this.getNextNode(ref xmlNode);
                update.StartTime = DateTime.Parse(xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                update.MaxDuration = int.Parse(xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                update.MaxCycles = int.Parse(xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                update.BaudRate = int.Parse(xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                update.InhibitTime = int.Parse(xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                update.MaxSegmentSize = int.Parse(xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                update.TransMissionMode = xmlNode.InnerText;
                this.getNextNode(ref xmlNode);
                update.Priority = (Priorties)OpenNETCF.EnumEx.Parse(typeof(Priorties), xmlNode.InnerText);
                this.getNextNode(ref xmlNode);
                update.InterCycleGap = int.Parse(xmlNode.InnerText);
                // The last field is optional: a missing or non-numeric value leaves ForceUpdate
                // false, and only "1" sets it true.
                try
                {
                  this.getNextNode(ref xmlNode);
                  update.ForceUpdate = int.Parse(xmlNode.InnerText) == 1;
                }
                catch (Exception)
                {
                  update.ForceUpdate = false;
                }

                arrUpdates.Add(update);
              }
            }

            return;
          }
        case "2.0":
          {
            for (int i = 0; i < nodes.Count; i++)
            {
              xmlNode2 = nodes[i];
              Update update = new Update();
              if (xmlNode2.NodeType != XmlNodeType.Comment)
              {
                xmlNode = xmlNode2.FirstChild;
                // Format 2.0 accepts the elements in any order and matches names
                // case-insensitively; unknown names are ignored and missing ones keep the Update
                // defaults.
                while (xmlNode != null)
                {
                  switch (xmlNode.Name.ToUpper())
                  {
                    case "TARGETDEVICECLASS":
                      update.TargetDeviceClass = xmlNode.InnerText;
                      break;
                    case "TARGETDEVICETYPE":
                      update.TargetDeviceType = xmlNode.InnerText;
                      break;
                    case "TARGETMACADDR":
                      {
                        string text3 = xmlNode.InnerText.Trim(new char[]
                        {
                          ' ',
                          ':',
                          '-'
                        });
                        if (text3.StartsWith("0x") || text3.StartsWith("0X"))
                        {
                          text3 = text3.Remove(0, 2);
                        }
                        startIndex = 0;
                        for (int j = 0; j < update.TargetMacAddr.Length; j++)
                        {
                          update.TargetMacAddr[j] = byte.Parse(text3.Substring(startIndex, 2), NumberStyles.HexNumber);
                          startIndex += 2;
                        }
                        break;
                      }
                    case "TARGETSUSYID":
                      update.TargetSusyID = ushort.Parse(xmlNode.InnerText);
                      break;
                    case "TARGETBINARYOFFSET":
                      {
                        if (xmlNode.InnerText.StartsWith("0x") || xmlNode.InnerText.StartsWith("0X"))
                        {
                          xmlNode.InnerText = xmlNode.InnerText.Remove(0, 2);
                        }
                        update.TargetBinaryOffset = int.Parse(xmlNode.InnerText, NumberStyles.HexNumber);
                        break;
                      }
                    case "BINARYFILE":
                      {
                        update.BinFile = string.Format("{0}\\{1}", BinFileDir.FullName, xmlNode.InnerText);
                        nFileManager.cFileInfo cFileInfo = new nFileManager.cFileInfo(BinFileDir.Drive, BinFileDir.Path, xmlNode.InnerText);
                        update.BinFileSize = cFileInfo.Size;
                        break;
                      }
                    case "VERSION":
                      update.Version = xmlNode.InnerText;
                      break;
                    case "STARTTIME":
                      update.StartTime = DateTime.Parse(xmlNode.InnerText);
                      break;
                    case "MAXDURATION":
                      update.MaxDuration = int.Parse(xmlNode.InnerText);
                      break;
                    case "MAXCYCLES":
                      update.MaxCycles = int.Parse(xmlNode.InnerText);
                      break;
                    case "BAUDRATE":
                      update.BaudRate = int.Parse(xmlNode.InnerText);
                      break;
                    case "INHIBITTIME":
                      update.InhibitTime = int.Parse(xmlNode.InnerText);
                      break;
                    case "MAXSEGMENTSIZE":
                      update.MaxSegmentSize = int.Parse(xmlNode.InnerText);
                      break;
                    case "TRANSMISSIONMODE":
                      update.TransMissionMode = xmlNode.InnerText;
                      break;
                    case "PRIORITY":
                      update.Priority = (Priorties)OpenNETCF.EnumEx.Parse(typeof(Priorties), xmlNode.InnerText);
                      break;
                    case "INTERCYCLEGAP":
                      update.InterCycleGap = int.Parse(xmlNode.InnerText);
                      break;
                    case "FORCEUPDATE":
                      update.ForceUpdate = int.Parse(xmlNode.InnerText) == 1;
                      break;
                    case "DELAYAFTERUPDATE":
                      update.DelayAfterUpdate = int.Parse(xmlNode.InnerText);
                      break;
                  }
                  this.getNextNode(ref xmlNode);
                }
                // Values found inside the package itself override MaxCycles and BinFileSize read
                // from the XML.
                this.ScanValuesFromUp2(ref update);
                arrUpdates.Add(update);
              }
            }

            return;
          }
        default:
          return;
      }
    }
    /// <summary>
    /// Advances to the next sibling that is not a comment; leaves node null after the last one.
    /// </summary>
    private void getNextNode(ref XmlNode node)
    {
      // skip comment nodes
      do
      {
        node = node.NextSibling;
        if (node == null)
          return;
      }
      while (node.NodeType == XmlNodeType.Comment);
    }
    /// <summary>
    /// Returns the root's child nodes and stores its version attribute for parseNodes; null when
    /// the file does not exist. Any failure, including a missing version attribute, is logged and
    /// rethrown with the file name.
    /// </summary>
    private XmlNodeList getNodes(cFileInfo xmlFile)
    {
      XmlTextReader xmlTextReader = null;
      XmlNodeList result = null;
      XmlNode xmlNode = null;
      try
      {
        if (!xmlFile.Exists)
        {
          return null;
        }
        MemoryStream xmlMemStream = new MemoryStream();
        cFileManager.ReadXmlAnySuffix(xmlFile.Drive, xmlFile.Path, xmlFile.Name, ref xmlMemStream);
        XmlDocument doc = new XmlDocument();
        // Without a resolver the document loads no external DTDs or entities.
        doc.XmlResolver = null;
        doc.Load(xmlMemStream);
        xmlNode = doc.DocumentElement;

        XmlAttribute at = xmlNode.Attributes["version"];
        updateSetVersion = at.InnerText;
        result = xmlNode.ChildNodes;
      }
      catch (Exception ex)
      {
        nWbLogging.cEventLog.Exception("BuManager:GetNodes", ex.Message);
        throw new Exception("BuManager GetNodes for " + xmlFile.FullName + " failed.\n" + ex.Message);
      }
      finally
      {
        if (xmlTextReader != null)
        {
          xmlTextReader.Close();
        }
      }
      return result;
    }

    /// <summary>
    /// Reads the package file named by BinFile and walks its modules to take cycle count and
    /// firmware size from it. Returns with the update unchanged if the file is missing, a read
    /// comes up short or the header id is not the expected one.
    /// </summary>
    public void ScanValuesFromUp2(ref Update upd)
    {
      cFileInfo zip_file = new cFileInfo(upd.BinFile);
      int offset = 0;
      int loop_len_offs = 0;

      if (!zip_file.Exists)
      {
        return;
      }

      RENMENO.Update.Packager.UpdatePackagerControl packager = new RENMENO.Update.Packager.UpdatePackagerControl();
      byte[] updatePackage = null;

      using (FileStream updFileStream = File.OpenRead(upd.BinFile))
      {
        updatePackage = new byte[updFileStream.Length];
        if (updFileStream.Read(updatePackage, 0, updatePackage.Length) != updFileStream.Length)
        {
          return;
        }
      }

      RENMENO.Data.Odb.Types.Generated.UpdatePackageHeaderFmt header = new RENMENO.Data.Odb.Types.Generated.UpdatePackageHeaderFmt();
      header.Deserialize(updatePackage, ref offset);

      // check if version of update package file is correct
      if (977358163u != header.HeaderId.Value)
      {
        // not correct package file
        return;
      }

      // Each step reads a module header; the next module starts Len bytes after that header, so
      // Len counts only the module body. The walk stops when less than one module header is left.
      for (RENMENO.Data.Odb.Types.Generated.UpdatePackageModuleFmt moduleHeader = new RENMENO.Data.Odb.Types.Generated.UpdatePackageModuleFmt();
        offset < updatePackage.GetLength(0) - moduleHeader.Size();
        offset = loop_len_offs + (int)moduleHeader.Len.Value)
      {
        moduleHeader.Deserialize(updatePackage, ref offset);
        loop_len_offs = offset;

        switch ((RENMENO.Update.Packager.ModuleType)moduleHeader.Type.Value)
        {
          case RENMENO.Update.Packager.ModuleType.LoopEndMt:
            RENMENO.Data.Odb.Types.Generated.LoopEndFmt endloop = new RENMENO.Data.Odb.Types.Generated.LoopEndFmt();
            endloop.Deserialize(updatePackage, ref offset);
            upd.MaxCycles = (int)endloop.Loops.Value;
            break;
          case RENMENO.Update.Packager.ModuleType.FwChkMt:
            RENMENO.Data.Odb.Types.Generated.FwChkFmt fwChk = new RENMENO.Data.Odb.Types.Generated.FwChkFmt();
            fwChk.Deserialize(updatePackage, ref offset);
            // Size covers blocks BlkFirst to BlkLast at 128 bytes each: blocks 0 to 9 give 1280.
            upd.BinFileSize = (long)((fwChk.BlkLast.Value - fwChk.BlkFirst.Value + 1) * 128u);
            break;
          default:
            // nothing to do here
            break;
        }
      }
    }
  }
}
