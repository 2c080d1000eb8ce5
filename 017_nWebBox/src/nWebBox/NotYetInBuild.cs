// The members of two classes that the start's files name (cConfig, Info) while the folders of those
// classes join the build only with later issues: nWebBox.Export.ExportCSV (Export/ExportCSV.cs,
// issue E1) and nWebBox.Webserver.Session.cSession (Webserver/Session/cSession.cs, issue D3), which
// do not compile before then. Same members and values as there (without the web server no session
// exists, so the login level is the initial one). Leave this file out of the build when those
// files join it.
namespace nWebBox.Export
{
    public class ExportCSV
    {
        public static string FileNameFormatDefault = "YYYY-MM-DD.csv";
    }
}

namespace nWebBox.Webserver.Session
{
    public class cSession
    {
        private static readonly cPeerManager _peerManager = new cPeerManager();

        public static cPeerManager PeerManager { get { return _peerManager; } }

        public class cPeerManager
        {
            public nSecurity.AccessLevels LoginLevel { get; private set; }
        }
    }
}
