/*
 * Runs a one-minute timer that hands each tick to subscriber delegates: some fire every minute,
 * others on minutes divisible by 2, 5, 10, 15, 30 or 45, on the full hour, or on a change of date.
 * All callbacks of a tick get the same timestamp and the same fresh table. Subscribers attach
 * through the internal events, Start creates the timer and Abort disposes it. Two static watchdogs
 * guard the loop: the outer one is started in the constructor and in Start, triggered on every
 * tick and stopped in Abort. The inner one exists only while a tick's callbacks run.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;


using nWbLogging;
using nHardware;

namespace nScheduler
{
    /// <summary>
    /// The watchdogs are static, so all instances share them, while the callbacks, the timer and
    /// the current date belong to each instance.
    /// </summary>
    public class cScheduler
    {
        #region constants
        /// <summary>
        /// Alle 60 Sekunden löst der Timer für den Scheduler aus.
        /// </summary>
        private const int SystemInterval = 60000;
        
        //Watchdogwerte
        private const int InnerWatchdogInterval = 120;
        /// <summary>
        /// Passed unchanged to StartTask: the inner value when a tick creates its watchdog, the
        /// outer value in the constructor and in Start.
        /// </summary>
        private const int OuterWatchdogInterval = 180;

        /// <summary>
        /// Device and category are written with every error a tick logs, whether it is a slow run
        /// or an exception.
        /// </summary>
        private const string LogDevice = "WebBox";
        private const string LogCategory = "Scheduler";
        #endregion
        #region private members

        /// <summary>
        /// Delegate für SystemTimerCallBack.
        /// </summary>
        public delegate void SystemTimerCallback(DateTime time, Hashtable execTimes);
        /// <summary>
        /// Delegate für SystemTimer im ein-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _minuteCallback;
        /// <summary>
        /// Delegate für SystemTimer im zwei-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _twoMinutesCallback;
        /// <summary>
        /// Delegate für SystemTimer im fünf-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _fiveMinutesCallback;
        /// <summary>
        /// Delegate für SystemTimer im zehn-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _tenMinutesCallback;
        /// <summary>
        /// Delegate für SystemTimer im fünfzehn-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _fifteenMinutesCallback;
        /// <summary>
        /// Delegate für SystemTimer im 30-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _thirtyMinutesCallback;
        /// <summary>
        /// Delegate für SystemTimer im 45-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _fortyFiveMinutesCallback;
        /// <summary>
        /// Delegate für SystemTimer im 60-Minuten-Takt.
        /// </summary>
        private SystemTimerCallback _sixtyMinutesCallback;
        /// <summary>
        /// Delegate für SystemTimer im jedem neuen Tag.
        /// </summary>
        private SystemTimerCallback _endOfDayCallback;
        /// <summary>
        /// Timer für das Aufrufen der Delegates
        /// </summary>
        private System.Threading.Timer _systemIntervalTimer;
        /// <summary>
        /// DateTime für aktuellen Tag
        /// </summary>
        private DateTime _currentDate;

        /// <summary>
        /// Created only by the first constructor and then shared, so Start and Abort of any
        /// instance start and stop this same task.
        /// </summary>
        private static IWatchdog _outerWatchdog;
        /// <summary>
        /// Non-null only while a tick runs its callbacks; the finally block sets it back to null,
        /// so each tick creates a fresh one.
        /// </summary>
        private static IWatchdog _innerWatchdog;

        private static int _lastCallSecond = 0;
        #endregion

        #region public members
        #region properties
        #region public events
        /// <summary>
        /// Each accessor is Synchronized, which locks the instance for add and remove, while
        /// dispatch in the timer callback locks typeof(cScheduler) instead. The other events work
        /// the same way, each on its own delegate field.
        /// </summary>
        internal event SystemTimerCallback EvTimerMinute
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _minuteCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _minuteCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimer2Minutes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _twoMinutesCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _twoMinutesCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimer5Minutes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _fiveMinutesCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _fiveMinutesCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimer10Minutes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _tenMinutesCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _tenMinutesCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimer15Minutes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _fifteenMinutesCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _fifteenMinutesCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimer30Minutes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _thirtyMinutesCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _thirtyMinutesCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimer45Minutes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _fortyFiveMinutesCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _fortyFiveMinutesCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimer60Minutes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _sixtyMinutesCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _sixtyMinutesCallback -= value;
            }
        }

        internal event SystemTimerCallback EvTimerEndOfDay
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _endOfDayCallback += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _endOfDayCallback -= value;
            }
        }
        #endregion
        #endregion
        #region constructor/destructor
        /// <summary>
        /// Scheduler-Konstruktor.
        /// </summary>
        public cScheduler()
        {
            // Date baseline for the end-of-day test; the first tick on a later date runs
            // EvTimerEndOfDay.
            _currentDate = System.DateTime.Now.Date;
            if (_outerWatchdog == null)
                _outerWatchdog = cHardware.CreateWatchdog("OuterWatchdog");

            // The outer task starts here before any timer exists, so Trigger calls only begin once
            // Start has created the timer.
            _outerWatchdog.StartTask(OuterWatchdogInterval);
        }
        #endregion
        #region public functions
        /// <summary>
        /// Steuerung der Scheduler-Callbacks.
        /// </summary>
        private void SystemIntervalTimerCallback(object state)
        {
            // Taken once, before the watchdog and the lock, so every callback and the later
            // re-timing use the same instant even if waiting for the lock takes time.
            DateTime now = DateTime.Now;

            // Triggered before the lock is taken, so the outer watchdog is fed even while an
            // earlier tick still holds the lock.
            _outerWatchdog.Trigger();

            // Locks on the type, so the ticks of all instances run their callbacks one at a time.
            lock (typeof(cScheduler))
            {
                // A new table for each tick, handed to every callback of this tick; nothing in it
                // carries over to the next tick.
                Hashtable execTimes = new Hashtable();

                _lastCallSecond = now.Second;

                // Normally null here, because the finally block of the previous tick cleared it.
                if (_innerWatchdog == null)
                {
                    _innerWatchdog = cHardware.CreateWatchdog("InnerWatchdog");
                    _innerWatchdog.StartTask(InnerWatchdogInterval);
                }

                // All callbacks get the same time and table; a callback that throws stops the
                // later ones, but the inner watchdog is still removed.
                try
                {
                    if (_minuteCallback != null)
                        _minuteCallback(now, execTimes);
                    // Each interval test uses the minute of now. For example, at 10:30 the 1, 2,
                    // 5, 10, 15 and 30 minute callbacks run, and at 10:45 the 1, 5, 15 and 45
                    // minute ones run.
                    if (now.Minute % 2 == 0 && _twoMinutesCallback != null)
                        _twoMinutesCallback(now, execTimes);
                    if (now.Minute % 5 == 0 && _fiveMinutesCallback != null)
                        _fiveMinutesCallback(now, execTimes);
                    if (now.Minute % 10 == 0 && _tenMinutesCallback != null)
                        _tenMinutesCallback(now, execTimes);
                    if (now.Minute % 15 == 0 && _fifteenMinutesCallback != null)
                        _fifteenMinutesCallback(now, execTimes);
                    if (now.Minute % 30 == 0 && _thirtyMinutesCallback != null)
                        _thirtyMinutesCallback(now, execTimes);
                    // Only minutes 0 and 45 are divisible by 45, so this fires twice an hour, at
                    // minute 0 and at minute 45.
                    if (now.Minute % 45 == 0 && _fortyFiveMinutesCallback != null)
                        _fortyFiveMinutesCallback(now, execTimes);
                    // Minute 0 passes every test above, so a tick at the full hour runs all
                    // interval callbacks in order, ending with this one.
                    if (now.Minute == 0 && _sixtyMinutesCallback != null)
                        _sixtyMinutesCallback(now, execTimes);
                    if (now.Date != _currentDate && _endOfDayCallback != null)
                    {
                        // The date is advanced before the callback runs, so a throwing callback is
                        // not called again on the next tick. With no subscriber the date stays
                        // unchanged and the test stays true.
                        _currentDate = now.Date;
                        _endOfDayCallback(now, execTimes);
                    }

                    // 0.9 minutes is 54 s; callbacks that take longer than that are logged as an
                    // error, but the tick goes on.
                    if (DateTime.Now > now.AddMinutes(0.9))
                        cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.AdvancedUser, LogCategory, LogDevice, "Scheduler:TimerCallBack", evt.FREE_MESSAGE, "Bad performance!");

                    execTimes.Clear();
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the timer keeps running and later ticks call all
                    // callbacks again.
                    cEventLog.Add(cEventLog.EvType.Error, cEventLog.AccessLevel.AdvancedUser, LogCategory, LogDevice, "Scheduler:TimerCallBack", evt.FREE_MESSAGE, ex.Message);
                }
                finally
                {
                    // Watchdog abschalten
                    if (_innerWatchdog != null)
                    {
                        // Stop and delete run both on success and on exception, so once a tick's
                        // callbacks return, the inner task is no longer left running.
                        _innerWatchdog.StopTask();
                        _innerWatchdog.DeleteTask();
                        _innerWatchdog = null;
                    }
                }
            }

            // Only ticks that arrive in the first or last ten seconds of a minute are re-timed;
            // ticks at seconds 10 to 50 keep the 60 s period.
            if (now.Second < 10)
            {
                // Example: a tick at 12:00:05 gives 85 s, so the next tick comes at 12:01:30 and
                // then every 60 s.
                int countDown = 90 - now.Second;

                _systemIntervalTimer.Change(countDown * 1000, SystemInterval);
            }
            else if (now.Second > 50)
            {
                // Example: a tick at 12:00:55 gives 5 s, so the next tick comes at 12:01:00, where
                // the branch above then moves the following tick to 12:02:30.
                int countDown = 60 - now.Second;

                _systemIntervalTimer.Change(countDown * 1000, SystemInterval);
            }
        }
        /// <summary>
        /// Startet den Scheduler.
        /// </summary>
        public void Start()
        {
            TimerCallback tcb = new TimerCallback(SystemIntervalTimerCallback);
            // Puts the first tick at second 30. At second 0 the delay is 90 % 60 = 30 s, at second
            // 40 it is 50 s, and at second 30 it is 0, so the timer fires at once.
            int countDown = (90 - System.DateTime.Now.Second) % 60;

            // Started again here after an Abort stopped it.
            _outerWatchdog.StartTask(OuterWatchdogInterval);
            // The callback later calls Change on this field to re-time the ticks.
            _systemIntervalTimer = new System.Threading.Timer(tcb, null, countDown * 1000, SystemInterval);
        }
        /// <summary>
        /// Stoppt den Scheduler.
        /// </summary>
        public void Abort()
        {
            // The timer that triggers the outer watchdog is released, so the watchdog is stopped too.
            if (_systemIntervalTimer != null)
                _systemIntervalTimer.Dispose();
            _outerWatchdog.StopTask();
        }
        #endregion
        #endregion
    }
}
