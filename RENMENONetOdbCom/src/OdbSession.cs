/*
 * Abstract base whose subclasses supply OpenSession and CloseSession, while the session data they
 * read lives in one static struct shared by all of them.
 */
using RENMENO.Net.OdbCom;

namespace RENMENO.Net.OdbCom
{
    public abstract class OdbSession
    {
        protected ushort _sessionID;
        /// <summary>
        /// Because this is static, every instance and subclass sees the same session, and both
        /// SessionID and SesID read its SessionID field.
        /// </summary>
        protected static odb_SessionStruct _session = new odb_SessionStruct();

        public abstract short OpenSession();
        public abstract short CloseSession();

        /// <summary>
        /// Returns the session informations
        /// </summary>
        public static odb_SessionStruct SessionInfo
        {
            get { return _session; }
        }

        /// <summary>
        /// Returns the current session id
        /// </summary>
        public static ushort SessionID
        {
            get { return _session.SessionID; }
        }

        public ushort SesID
        {
            get { return _session.SessionID; }
        }
    }
}
