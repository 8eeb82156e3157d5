/*
 * Keeps a single process-wide table of login sessions keyed by server URI, created once in the
 * static constructor and exposed through Instance. Every read and write of the table happens
 * inside a TimedLock on one shared lock object. Only add, lookup and remove by URI or session id
 * do real work; the remaining interface members either throw NotSupportedException or return fixed
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Login;

namespace PELDEBEX.Deploy.ClientDownload
{
    public class SessionManager : IClientSessionManager
    {
        static SessionManager()
        {
            Instance = new SessionManager();
        }

        public static SessionManager Instance { get; private set; }
        private readonly object m_lockObject = new object();
        private readonly IDictionary<string, SessionInfo> m_sessions = new Dictionary<string, SessionInfo>();

        private SessionManager() { }

        public void AddSession(SessionInfo session)
        {
            using (TimedLock.Lock(m_lockObject))
            {
                // Indexer assignment replaces any earlier session for the same URI instead of
                // throwing on a duplicate.
                m_sessions[session.ServerUri] = session;
            }
        }

        public void RemoveSessionByUri(string sessionUri)
        {
            throw new NotSupportedException();
        }

        public void RemoveSessionBySessionId(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public void UpdateSessionStatus(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public string GetSharedKey(Guid sessionId)
        {
            throw new NotSupportedException();
        }

        public SessionInfo GetSessionByUri(string sessionUri)
        {
            using (TimedLock.Lock(m_lockObject))
            {
                // The dictionary indexer throws KeyNotFoundException when no session was added for
                // this URI.
                return m_sessions[sessionUri];
            }
        }

        public void RemoveSession(string sessionUri)
        {
            using (TimedLock.Lock(m_lockObject))
            {
                // Removing an absent URI is a no-op.
                m_sessions.Remove(sessionUri);
            }
        }

        public void UpdateSessionStatus(string sessionId)
        {
        }

        public string GetSharedKey(string sessionId)
        {
            return null;
        }

        public SessionInfo GetSessionBySessionId(Guid sessionId)
        {
            using (TimedLock.Lock(m_lockObject))
            {
                // Linear scan over all sessions; returns null when none has this id.
                return m_sessions.Values.FirstOrDefault(sessionInfo => sessionInfo.SessionId == sessionId);
            }
        }

        public bool IfRejectRequests { get; set; }
        public string[] ExcludeRejectRequests {
            get
            {
                return new string[0];
            }
        }

        public bool Relogin()
        {
            return true;
        }
    }
}
