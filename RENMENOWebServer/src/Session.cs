/*
 * Holds one PeerManager, created with the session and never replaced.
 */
namespace RENMENO.Web.Server
{
    public class Session
    {
        private readonly PeerManager _peerManager = new PeerManager();

        public PeerManager PeerManager
        {
            get { return _peerManager; }
        }
    }
}
