/*
 * Tracks one logged-in peer by IP address, with a lease timer that expires after a set number of
 * idle seconds. Each TriggerTimer call restarts the countdown. If it runs out, the timer's
 * thread-pool callback raises OnLeaseTimeout and then disposes the timer, after which the peer is
 * inert. The peer serves as its own event argument.
 */
using System;
using System.Threading;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Represent a Peer have some Login details
    /// </summary>
    public class Peer : EventArgs
    {
        private readonly string _IPAddress;
        private readonly int _leaseTime;
        private readonly DateTime _loginTime;
        private readonly TimerCallback _timerDelegate;
        private Timer _leaseTimer;

        /// <summary>
        ///   Occurs when Lease Timeout
        /// </summary>
        public event EventHandler<Peer> OnLeaseTimeout;

        /// <summary>
        ///   Initializes a new instance of the <see cref="Peer" /> class.
        /// </summary>
        /// <param name="ipAddress"> IP Address </param>
        /// <param name="loginTime"> Time when login occurs </param>
        /// <param name="leaseTime"> Lease time in Seconds </param>
        public Peer(string ipAddress, DateTime loginTime, int leaseTime)
        {
            _IPAddress = ipAddress;
            _loginTime = loginTime;
            // Seconds become milliseconds, e.g. 30 becomes 30000, used as both the first due time
            // and the period.
            _leaseTime = leaseTime * 1000;

            _timerDelegate = LoginTimerCallback;
            _leaseTimer = new Timer(_timerDelegate, null, _leaseTime, _leaseTime);
        }

        /// <summary>
        ///   Gets IP Address of peer
        /// </summary>
        public string IpAddress
        {
            get { return _IPAddress; }
        }

        /// <summary>
        ///   Gets Login time
        /// </summary>
        public DateTime LoginTime
        {
            get { return _loginTime; }
        }

        /// <summary>
        ///   Terminate peer
        /// </summary>
        public void Terminate()
        {
            Dispose();
        }

        /// <summary>
        ///   Trigger Peer Timer
        ///   It will Reset Timer
        /// </summary>
        public void TriggerTimer()
        {
            // After a timeout or Terminate the timer is null, so this silently does nothing.
            if (_leaseTimer != null) _leaseTimer.Change(_leaseTime, _leaseTime);
        }

        /// <summary>
        ///   Dispose Peer Timer
        /// </summary>
        private void Dispose()
        {
            if (_leaseTimer != null)
            {
                // Change(-1, -1) is Timeout.Infinite, stopping further callbacks before disposal;
                // nulling the field makes repeated calls harmless.
                _leaseTimer.Change(-1, -1);
                _leaseTimer.Dispose();
                _leaseTimer = null;
            }
        }

        /// <summary>
        ///   Fire when Timeout 
        ///   Raise when time out occurs
        ///   Will Dispose Timer too
        /// </summary>
        private void LoginTimerCallback(object status)
        {
            // Sender and argument are both this peer; disposing right after raising keeps the
            // periodic timer from repeating.
            if (OnLeaseTimeout != null) OnLeaseTimeout(this, this);

            Dispose();
        }
    }
}
