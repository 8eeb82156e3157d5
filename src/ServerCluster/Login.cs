using System;

namespace PELDEBEX.ServerCluster.Login
{
    /// <summary>The server's login service (remoting object "appService.rem").</summary>
    public interface ILoginService
    {
        /// <summary>
        /// Opens a session: returns the new session id and gives the session's password, both encrypted
        /// with <paramref name="publicKey"/>, and whether the server wants later calls encrypted.
        /// </summary>
        string Handshake( string publicKey, out string serverPassword, out bool useEncryptedChannel );
    }

    /// <summary>The sessions that a client holds, one for each server it shook hands with.</summary>
    public interface IClientSessionManager
    {
        /// <summary>The session of a server ("scheme://host:port"); throws when there is none.</summary>
        SessionInfo GetSessionByUri( string sessionUri );
    }

    public class SessionInfo
    {
        public SessionInfo( Guid sessionId, string password, string serverUri )
        {
            SessionId = sessionId;
            Password = password;
            ServerUri = serverUri;
        }

        public Guid SessionId { get; private set; }
        public string Password { get; private set; }
        public string ServerUri { get; private set; }
    }
}
