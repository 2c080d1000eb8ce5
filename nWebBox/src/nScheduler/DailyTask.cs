/////////////////////////////////////////////////////////////////////////
// File:     DailyTask.cs
//
// Summary:  Daily task classes.
/////////////////////////////////////////////////////////////////////////

using System;
using System.Collections.Generic;

using System.Threading;
using nHardware;
using nWbLogging;

namespace nScheduler
{
    /// <summary>
    /// Runs a delegate on its own thread inside a daily time-of-day window. A caller polls
    /// ExecuteNow to decide whether the task is due, then calls Execute to start Run on a new
    /// thread. The static _taskList and _taskCount coordinate all instances: a task whose name is
    /// listed is not started again, and RunExclusive tasks wait until no other operation is
    /// counted.
    /// </summary>
    public class DailyTask
    {
        private const string LogDevice = "WebBox";
        private const string LogCategory = "Scheduler";
        private const string LogModule = "DailyTask";

        /// <summary>
        /// Timeout in seconds handed to the watchdog when Run starts.
        /// </summary>
        private const int TaskTimeout = 3 * 60 * 60; // 10800 seconds ~ 3h
        /// <summary>
        /// Seconds to sleep between checks while an exclusive task waits for other operations to
        /// finish.
        /// </summary>
        private const int TaskRecall = 3 * 60;       //   180 seconds ~ 3 min
        /// <summary>
        /// Modulus for the random start delay, giving 0 to 10 minutes. ExecuteNow also adds it as
        /// grace minutes after the window end.
        /// </summary>
        private const int DelayTimeSpan = 11;
        /// <summary>
        /// Names of tasks whose Run is in progress. Also the lock object guarding _taskCount. Two
        /// tasks with the same name block each other in ExecuteNow.
        /// </summary>
        private static List<string> _taskList = new List<string>();

        public IWatchdog wdTask;

        /// <summary>
        /// Runs per day as set by the second constructor; 32767 for "MAX". The value 1 moves the
        /// earliest start to the window end in ExecuteNow. It stays 0 with the first constructor or
        /// an unparsable cycle.
        /// </summary>
        private int DialUpCycle { get; set; }

        public bool RunExclusive { get; set; }

        public bool IsRandomDelay { get; set; }

        /// <summary>
        /// Shared count of operations currently running across all tasks; RunExclusive tasks wait
        /// while it is non-zero. It is read and changed under a lock on _taskList.
        /// </summary>
        private static int _taskCount = 0;
        /// <summary>
        /// Return 0 for success; any other value counts as a failed attempt.
        /// </summary>
        public delegate int TaskOperation();

        private readonly TaskOperation _operation;
        
        private DateTime _from;
        public DateTime From
        {
            get { return _from; }
            // Subtracting the date's ticks keeps only the time of day, so it compares directly
            // with the other time-of-day values in ExecuteNow.
            set { _from = value - (new TimeSpan(value.Date.Ticks)); }
        }

        private DateTime _to;

        /// <summary>
        /// Stored in milliseconds to compare with tick-count differences; Period reads and writes
        /// it in minutes, so 15 minutes is 900000.
        /// </summary>
        private int _period;
        public int Period
        {
            get { return _period / (60 * 1000); }
            set { _period = value * (60 * 1000); }
        }

        /// <summary>
        /// Attempts allowed since the last success or reset before ExecuteNow stops returning true.
        /// </summary>
        private int maxRepeat;
        public int MaxRepeat
        {
            get { return maxRepeat; }
            set { maxRepeat = value; }
        }

        private int curRepeat;
        public int CurrentRepeat
        {
            get { return curRepeat; }
            private set { curRepeat = value; }
        }

        /// <summary>
        /// Holds Environment.TickCount values in milliseconds. It is compared only through
        /// differences with the current tick count.
        /// </summary>
        private int lastTime;
        public int LastExecution
        {
            get { return lastTime; }
            private set { lastTime = value; }
        }
        private int lastSuccess;
        public int LastSuccessfulExecution
        {
            get { return lastSuccess; }
            private set { lastSuccess = value; }
        }
        private string name;
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        private int totalTurns;
        public int TotalTurns
        {
            get { return totalTurns; }
            private set { totalTurns = value; }
        }

        /// <summary>
        /// Defaults: exclusive, a 15-minute period and 2 attempts. From and to are left at their
        /// default values and DialUpCycle at 0.
        /// </summary>
        public DailyTask(string id, TaskOperation op)
        {
            RunExclusive = true;
            Name = id;
            _operation = op;
            _period = 15 * 60 * 1000;
            MaxRepeat = 2;
        }

        /// <summary>
        /// Reduces from and to to time of day. Cycle and attempts are either "MAX" or an integer;
        /// an unparsable value leaves int.MaxValue and, for cycle, DialUpCycle at 0. The period is
        /// the window length divided by cycle minus one, at least 900 s. Example: 08:00 to 20:00
        /// with cycle 5 gives 43200 / 4 = 10800 s, so a 180-minute period.
        /// </summary>
        public DailyTask(string id, TaskOperation op, DateTime from, DateTime to, string cycle, string attemps)
        {
            // zeit des tages
            int cycleNum = int.MaxValue;
            int attempsNum = int.MaxValue;
            int periodTime = 15 * 60;
            DateTime toTime = to - (new TimeSpan(to.Date.Ticks)); ;
            DateTime fromTime = from - (new TimeSpan(from.Date.Ticks)); ;
            RunExclusive = true;

            DateTime checkTime = toTime;
            if (fromTime >= toTime)
            {
                // A window that crosses midnight, such as 22:00 to 02:00, is measured to the next
                // day's end, giving 4 hours.
                checkTime = toTime.AddDays(1);
            }

            if (attemps != "MAX")
            {
                try
                {
                    attempsNum = int.Parse(attemps);
                }
                catch
                {
                }
            }
            if (cycle != "MAX")
            {
                try
                {
                    cycleNum = int.Parse(cycle);
                    DialUpCycle = cycleNum;
                }
                catch
                {
                }
            }
            else
            {
                DialUpCycle = 32767;
            }

            // Bei einem Retry muss die dauer innerhalb des zeitzeitraum sein.
            if (cycleNum != 0)
            {

                TimeSpan tsDuration = checkTime - fromTime;
                // DialUpCycle
                // der erste wird am Beginn durchgeführt. somit ist der letzte zum endzeitpunkt.
                //  per Cycle sollte mindestens 900 sekunden sein.
                // FromTime immer im selben tag.
                // to time ist am selben Tag ist to dann ist das Ende nicht to, der Start wird to.


                if (cycleNum > 1)
                {
                    periodTime = (int)tsDuration.TotalSeconds / (cycleNum - 1);
                    // A value of 0 disables the period check in ExecuteNow, so the first run can
                    // happen at once.
                    LastSuccessfulExecution = 0;
                }
                else
                {
                    periodTime = (int)tsDuration.TotalSeconds;
                    // Bei nur einen Anruf am Tag
                    // den Zeitstempel auf den Zeitpunkt des tages stellen.
                    DateTime currTime = DateTime.Now;
                    currTime = currTime - (new TimeSpan(currTime.Date.Ticks));
                    // For a single daily run, places the reference at the tick count matching
                    // today's from time: in the future if it has not come yet, in the past if it
                    // has. At 07:00 with from 08:00, that is TickCount + 3600000.
                    LastSuccessfulExecution = Environment.TickCount + ((int)((fromTime.Ticks - currTime.Ticks) / TimeSpan.TicksPerMillisecond));
                }
                if (periodTime < 15 * 60)
                {
                    periodTime = 15 * 60;
                }
            }

            Name = id;
            _operation = op;

            _from = fromTime;
            _to = toTime;
            MaxRepeat = attempsNum;
            _period = periodTime * 1000;

            string msg = String.Format("Created task {0} from {1} to {2} every {3} minutes, {4} attemps", Name, _from.ToString("HH:mm"), _to.ToString("HH:mm"), Period, MaxRepeat);
            cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Debug, LogCategory, LogDevice, LogModule, evt.Success, msg);
        }

        public void Execute()
        {
            // Starts Run on a new thread without checking ExecuteNow; the caller is expected to
            // have asked first.
            Thread t = new Thread(this.Run);
            t.Name = Name;
            t.Start();
        }

        public void TriggerWD()
        {
            if (wdTask != null)
            {
                wdTask.Trigger();
            }
        }

        /// <summary>
        /// Registers the name, arms the watchdog and counts the attempt. It then applies an
        /// optional delay, waits for exclusivity and runs the operation. The finally block undoes
        /// the watchdog, counter and list entry.
        /// </summary>
        private void Run()
        {
            
            lock (_taskList)
            {
                _taskList.Add(Name);
            }
            wdTask = cHardware.CreateWatchdog(Name);
            wdTask.StartTask(TaskTimeout);

            TotalTurns++;
            CurrentRepeat++;
            LastExecution = Environment.TickCount;

            // Bei einem zufälligen Execution Zeitpunkt 
            // bei einem Task am Tag soll eine Verteilung des E-Mail versandes aller WebBoxen sein.
            // Daher wird die Zeitpunkt des Logger Anfang verzögert.
            if (IsRandomDelay)
            {
                // Delay bis  maximal Delaytime Minuten;
                int modulusTime = Math.Abs(LastExecution % DelayTimeSpan);// [0;10]
                // Delay in minutes is the tick count modulo 11; Math.Abs covers negative tick
                // counts. A tick count of 123456 gives remainder 3, so 3 minutes.
                Thread.Sleep(60 * 1000 * modulusTime);
            }
            // Exclusive tasks loop until no operation is counted. Non-exclusive tasks always pass,
            // and once counted they also keep exclusive tasks waiting.
            while (true)
            {
                lock (_taskList)
                {
                    if (_taskCount == 0 || !RunExclusive)
                    {
                        _taskCount++;
                        break;
                    }
                }
                cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Developer, LogCategory, LogDevice, LogModule, evt.Undefined,
                    "{0}: {1} task(s) still active, wait {2}s", Name, _taskCount, TaskRecall);
                Thread.Sleep(TaskRecall * 1000);
            }

            // execution start
            DateTime execStart = DateTime.Now;
            // round down to start of minute
            LastExecution -= execStart.Second * 1000;
            LastExecution -= execStart.Millisecond;
            // Measures only the operation's own duration, excluding the delay and the waiting.
            int taskStart = Environment.TickCount;

            cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Debug, LogCategory, LogDevice, LogModule, evt.Undefined,
                "Execute TaskCnt{0} {1} turn: {2}, total: {3}", _taskCount, Name, CurrentRepeat, TotalTurns);

            try
            {                    
                int result = _operation();

                TimeSpan execTime = TimeSpan.FromMilliseconds(Environment.TickCount - taskStart);
                // Drops the millisecond part so the log shows whole seconds.
                execTime = execTime.Subtract(TimeSpan.FromMilliseconds(execTime.Milliseconds));

                if (result == 0)
                {
                    // On success, the period in ExecuteNow counts from this start, and the attempt
                    // counter is cleared. On failure CurrentRepeat stays raised, so retries
                    // continue until MaxRepeat.
                    LastSuccessfulExecution = LastExecution;
                    CurrentRepeat = 0;
                    cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Debug, LogCategory, LogDevice, LogModule, evt.Undefined,
                        "Task {0} SUCCEEDED after about {1}.", Name, execTime);
                }
                else
                {
                    cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.Debug, LogCategory, LogDevice, LogModule, evt.Undefined,
                        "Task {0} FAILED after about {1}.", Name, execTime);
                }
            }
            catch (Exception e)
            {
                cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.Debug, LogCategory, LogDevice, LogModule, evt.Undefined,
                    "Exception in task {0}! Message: {1}", Name, e.Message);
                // Counts as a failed turn; the finally block releases the watchdog, the counter and
                // the list entry.
            }
            finally
            {                
                this.wdTask.StopTask();
                this.wdTask.DeleteTask();
                lock (_taskList)
                {
                    _taskCount--;
                    // Taskliste update
                    _taskList.Remove(Name);
                }
            }
        }

        /// <summary>
        /// Returns true only when the task is not running, a period has passed since the last
        /// success (or there was none), and the time of day lies between the start and the end plus
        /// grace. The attempt count must also still be below MaxRepeat.
        /// </summary>
        public bool ExecuteNow()
        {
            
            // Zeit des Tages
            DateTime currTime = DateTime.Now - (new TimeSpan(DateTime.Now.Date.Ticks));
           
            // dialup
            DateTime dialStart;
            DateTime toTime;

            bool active;
            lock (_taskList)
            {
                active = _taskList.Contains(Name);
            }
            if (active)
            {
                cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Debug, LogCategory, LogDevice, LogModule, evt.Undefined,
                    "Task {0} is still active", Name);
                return false;
            }

            if (_from < _to)
            {
                // Window within one day: the end stays as set. Otherwise the end moves to the next
                // day, and a current time before from is shifted a day ahead too. For 22:00 to
                // 02:00, 01:00 becomes next-day 01:00 and falls inside the window, while 10:00
                // falls outside.
                toTime = _to;
            }
            else
            {
                // to time > from time soll im nächsten Tag geprüft werden.
                toTime = _to.AddDays(1);

                // time am nächsten Tag
                if (currTime < _from)
                    currTime = currTime.AddDays(1);
            }
            if (1 == DialUpCycle)
            {
                // With one run per day, the task may start only from the window end until the
                // grace minutes run out.
                dialStart = toTime;
            }        
            else
            {
                dialStart = _from;
            }
            // (gäbe nur) bei zufälligen Execution Zeitpunkt +10min
            if (IsRandomDelay)
                toTime = toTime.AddMinutes(DelayTimeSpan);
            else
            {
                toTime = toTime.AddMinutes(10);

            }
            // Per tag Logger
            if (_period <= (Environment.TickCount - LastSuccessfulExecution) && CurrentRepeat >= MaxRepeat)
            {
               // Periode der Event zeirstempel abgelaufen.
               // ein neuer Tag kann gestartet werden. daher fehleranzahl stzurücksetzen

                LastSuccessfulExecution = LastExecution;
                // Reached when a full period has passed since the reference and all attempts are
                // used. Moving the reference to the last attempt and clearing the counter starts a
                // new turn.
                CurrentRepeat = 0;
                cEventLog.Add(cEventLog.EvType.Information, cEventLog.AccessLevel.Debug, LogCategory, LogDevice, LogModule, evt.Undefined,
                "Start new turn for task {0}", Name);
            }

            Thread.Sleep(20);

            // Example: with a 180-minute period and a success 60 minutes ago, the task is not due.
            if (_period > Environment.TickCount - LastSuccessfulExecution && LastSuccessfulExecution != 0)
                return false;

            if (currTime < dialStart)
                return false;

            if (currTime > toTime)
                return false;
            if (CurrentRepeat >= MaxRepeat)
                return false;

            return true;
        }
    }
}
