/*
 * Keeps the set of logged-in peers in a hashtable keyed by IP string. Add registers a peer and
 * subscribes to its lease timeout. When that timeout fires on a timer thread, HandleTimeout drops
 * the entry and re-raises it as OnPeerTimeout, while Remove ends a peer explicitly by stopping its
 * timer before deleting it. Writes and the PeerList enumeration lock the table's SyncRoot because
 * timeouts arrive from other threads.
 */
using System.Collections;
using System.Net;
using System.Text;

namespace RENMENO.Web.Server
{
    /// <summary>
    ///   Maintains Peers
    /// </summary>
    public class PeerManager
    {
        private readonly Hashtable _peerList = new Hashtable();
        private string _peerToLogOut = string.Empty;
        private string _recentLoggedOutPeer = string.Empty;

        /// <summary>
        ///   Occurs when Peer Timeout
        ///   Peer Removed
        /// </summary>
        public event System.EventHandler<Peer> OnPeerTimeout;

        /// <summary>
        ///   Gets number of peers 
        /// </summary>
        public int PeerCount
        {
            get { return _peerList.Count; }
        }

        /// <summary>
        ///   Gets a list of peers
        /// </summary>
        public string PeerList
        {
            get
            {
                var oBuilder = new StringBuilder(20);
                lock (_peerList.SyncRoot)
                {
                    foreach (DictionaryEntry oPeer in _peerList)
                    {
                        oBuilder.Append(oPeer.Key);
                        oBuilder.Append(", ");
                    }
                }
                // Each key is followed by ", ", so the tail is trimmed: keys A and B give "A, B",
                // and an empty table gives an empty string. Order follows hashtable enumeration,
                // not login order.
                return oBuilder.ToString().TrimEnd(',', ' ');
            }
        }

        /// <summary>
        ///   Peer to Log out, used when multiple logins are not allowed
        /// </summary>
        public string PeerToLogOut
        {
            get { return _peerToLogOut; }
            set { _peerToLogOut = value; }
        }

        /// <summary>
        ///   List of Peers, HashTable
        /// </summary>
        public Hashtable Peers
        {
            // Returns the live table itself, not a copy.
            get { return _peerList; }
        }

        /// <summary>
        ///   Most recent logged out peer
        /// </summary>
        public string RecentLoggedOutPeer
        {
            get { return _recentLoggedOutPeer; }
            set { _recentLoggedOutPeer = value; }
        }

        /// <summary>
        ///   Gets or Sets Request Peer
        /// </summary>
        public IPEndPoint RequestingPeer
        { get; set; }

        /// <summary>
        ///   Add Peer to Peer List
        /// </summary>
        /// <param name="peer"> Peer to add </param>
        public void Add(Peer peer)
        {
            // Hashtable.Add throws ArgumentException for an IP already present, so an existing
            // entry must be removed first.
            lock (_peerList.SyncRoot) _peerList.Add(peer.IpAddress, peer);
            // This subscription is what lets an expired lease take the peer out of the table.
            peer.OnLeaseTimeout += HandleTimeout;
        }

        /// <summary>
        ///   Check whether the peer is already logged in
        /// </summary>
        /// <param name="ipAddress"> IPAddress of peer </param>
        /// <returns> true, if already logged in </returns>
        public bool IsLoggedIn(string ipAddress)
        {
            return _peerList.ContainsKey(ipAddress);
        }

        /// <summary>
        ///   Remove Peer from Peer list
        /// </summary>
        /// <param name="peerIpAddress"> IP address of peer to Remove </param>
        public void Remove(string peerIpAddress)
        {
            lock (_peerList.SyncRoot)
            {
                // An IP not in the table is ignored.
                if (_peerList.ContainsKey(peerIpAddress))
                {
                    ((Peer)_peerList[peerIpAddress]).Terminate();
                    _peerList.Remove(peerIpAddress);
                }
            }
        }

        /// <summary>
        ///   Trigger Peer specified as timer event
        /// </summary>
        /// <param name="peerIpAddress"> IPAddress of peer </param>
        public void TriggerPeer(string peerIpAddress)
        {
            ((Peer)Peers[peerIpAddress]).TriggerTimer();
        }

        /// <summary>
        ///   Handle Timer Callback for a peer
        /// </summary>
        /// <param name="sender"> Timer Object </param>
        /// <param name="peer"> Peer </param>
        private void HandleTimeout(object sender, Peer peer)
        {
            // Runs on the timer's thread; removing an IP that is already gone is a no-op, and the
            // event is raised outside the lock.
            lock (_peerList.SyncRoot) _peerList.Remove(peer.IpAddress);

            // Raise OnPeerTimeout Event
            if (OnPeerTimeout != null) OnPeerTimeout(this, peer);
        }
    }
}
