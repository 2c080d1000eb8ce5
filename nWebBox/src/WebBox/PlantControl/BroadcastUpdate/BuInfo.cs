using System;
using WebBox.PlantControl.BroadcastUpdate;

namespace nWebBox.Webserver.Html.Pages
{
  /// <summary>
  /// Snapshot of the broadcast update manager for the page BroadcastUpdate: every update as one
  /// string of '|'-separated fields in the order of the page's table columns. The running update
  /// (empty when there is none): device, version, priority, start, end, elapsed time, cycles,
  /// progress, status. Pending updates: device, version, priority, start, end, max. duration,
  /// cycles, status; executed updates the same with the elapsed time for the max. duration.
  /// </summary>
  public class BuInfo
  {
    public string RunningUpdate = string.Empty;
    public bool RunningUpdateFreezed;
    public string[] PendingUpdates;
    public string[] ExecutedUpdates;

    public BuInfo()
    {
      BuManager manager = MainClass.BU_Manager;
      BuMaster running = manager.RunningUpdate;
      if (running != null)
      {
        this.RunningUpdateFreezed = running.IsFreezed;
        this.RunningUpdate = fields(running, running.ActualStartTime == DateTime.MinValue ? running.ScheduledStartTime : running.ActualStartTime,
                                    running.EstimatedEndTime, time(running.ElapsedTime), running.Cycle + "/" + running.Update.MaxCycles,
                                    running.Progress + " %");
      }
      this.PendingUpdates = Array.ConvertAll(manager.PendingUpdates, m => fields(m, m.ScheduledStartTime, m.EstimatedEndTime,
                                                                              m.Update.MaxDurationStr, m.Update.MaxCycles.ToString()));
      this.ExecutedUpdates = Array.ConvertAll(manager.ExecutedUpdates, m => fields(m, m.ActualStartTime, m.ActualEndTime,
                                                                                time(m.ElapsedTime), m.Cycle + "/" + m.Update.MaxCycles));
    }

    private static string fields(BuMaster master, DateTime start, DateTime end, params string[] more)
    {
      return string.Join("|", master.Update.TargetDeviceType, master.Update.Version, master.Update.Priority.ToString(), start.ToString(),
                         end.ToString(), string.Join("|", more), master.State.ToString());
    }

    private static string time(TimeSpan t)
    {
      return string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
    }
  }
}
