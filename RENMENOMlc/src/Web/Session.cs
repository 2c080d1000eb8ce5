/*
 * Tracks one login and ends it after a period without activity. The constructor taking level,
 * timeout and address starts a worker thread that waits on a reset event. Each Trigger signals the
 * event and restarts the idle wait; a wait that runs out marks the session logged out and raises
 * AutoLogoutEvent. Logout ends the session at once and wakes the worker so it leaves its loop. The
 * other two constructors start no thread, so their sessions never time out on their own.
 */
using System;
using System.Threading;
using RENMENO.Data.Odb.AccessLayer;
using RENMENO.Diagnostics;

namespace RENMENO.Mlc.Web
{
    internal class Session
    {
        private readonly int _autoLogoutMilliSeconds;
        private readonly Thread _autoLogoutThread;
        private readonly string _ipaddress = String.Empty;
        private readonly UserLevel _level;
        private readonly ManualResetEvent _resetAutoLogoutTimer = new ManualResetEvent(false);
        private bool _autoLogout;
        private DateTime _autoLogoutDate;

        /// <summary>
        /// Constructor which sets the Autologout flag at true
        /// </summary>
        public Session()
        {
            // A session made this way is invalid from the start, and Trigger on it throws.
            _autoLogout = true;
            _autoLogoutDate = RenmenoDateTime.Now;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="autoLogout">
        /// initial auto logout state
        /// </param>
        public Session(bool autoLogout)
        {
            _autoLogout = autoLogout;
            _autoLogoutDate = RenmenoDateTime.Now;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="level">
        /// user level
        /// </param>
        /// <param name="autoLogoutSeconds">
        /// idle seconds until auto logout
        /// </param>
        /// <param name="ipaddress">
        /// ip address of the client
        /// </param>
        public Session(UserLevel level, int autoLogoutSeconds, string ipaddress)
        {
            try
            {
                _level = level;
                // Seconds become milliseconds for WaitOne, so 300 gives 300000. Zero makes every
                // wait time out at once unless a Trigger is already pending, and values above
                // 2147483 overflow the int product.
                _autoLogoutMilliSeconds = autoLogoutSeconds * 1000;
                _ipaddress = ipaddress;
                _autoLogoutThread = new Thread(AutoLogoutThreadFunction);
                // The worker is a foreground thread that runs until the session times out or
                // Logout is called. A failure here is only logged, which can leave an object with
                // no running worker.
                _autoLogoutThread.Start();
            }
            catch (Exception ex)
            {
                Logging.WriteMessage(new LogMessage
                                         {
                                             Function = "RENMENO.Mlc.Web.Session.Session",
                                             MessageType = MessageType.Error,
                                             Message = "Error while creating Session Object: " + ex.Message
                                         });
            }
        }

        /// <summary>
        /// event handler raised at session timeout
        /// </summary>
        public event EventHandler<EventArgs> AutoLogoutEvent;

        /// <summary>
        /// Gets IpAddress.
        /// </summary>
        public string IpAddress
        {
            get { return _ipaddress; }
        }

        /// <summary>
        /// Gets a value indicating whether Valid.
        /// </summary>
        public bool Valid
        {
            get { return !_autoLogout; }
        }

        /// <summary>
        /// Logout
        /// </summary>
        public void Logout()
        {
            // Setting the event after the flag wakes the worker, which sees the flag and ends its
            // loop instead of waiting out the timeout; no AutoLogoutEvent is raised for this kind
            // of logout.
            _autoLogout = true;
            _resetAutoLogoutTimer.Set();
            _autoLogoutDate = RenmenoDateTime.Now;
        }

        /// <summary>
        /// Trigger
        /// </summary>
        public void Trigger()
        {
            if (_autoLogout)
            {
                // Activity after logout is refused with an exception that names the logout time.
                throw new Exception("Session invalid, auto logout occured at " + _autoLogoutDate);
            }

            _resetAutoLogoutTimer.Set();
        }

        private void AutoLogoutThreadFunction()
        {
            while (!_autoLogout)
            {
                // WaitOne returns false only when neither Trigger nor Logout signalled within the
                // timeout, which is the idle case.
                if (!_resetAutoLogoutTimer.WaitOne(_autoLogoutMilliSeconds, false))
                {
                    _autoLogout = true;
                    _autoLogoutDate = RenmenoDateTime.Now;
                    // Handlers run on the worker thread, not on the thread that created or
                    // triggered the session.
                    OnAutoLogoutEvent(new SessionAutoLogoutEventArgs
                                          {
                                              Level = _level,
                                              Timeout = _autoLogoutDate,
                                              IpAddress = _ipaddress
                                          });
                }

                // Clearing the signal makes the next wait measure a full new idle period.
                _resetAutoLogoutTimer.Reset();
            }
        }

        private void OnAutoLogoutEvent(EventArgs e)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null reference.
            var handler = AutoLogoutEvent;
            if (handler != null)
                handler(this, e);
        }

        #region Nested type: SessionAutoLogoutEventArgs

        /// <summary>
        /// EventArgs for SessionAutoLogout
        /// </summary>
        public class SessionAutoLogoutEventArgs : EventArgs
        {
            /// <summary>
            /// Gets or sets IpAddress.
            /// </summary>
            public string IpAddress { get; set; }

            /// <summary>
            /// Gets or sets Level.
            /// </summary>
            public UserLevel Level { get; set; }

            /// <summary>
            /// Gets or sets Timeout.
            /// </summary>
            public DateTime Timeout { get; set; }
        }

        #endregion
    }
}
