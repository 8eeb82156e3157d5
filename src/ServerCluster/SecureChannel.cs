/*
 * Client remoting sinks that, once the client has a session with a server and
 * ClientChannelSettings asks for encryption, tag each request with the session id, encrypt its
 * body with a key derived from the session password and decrypt the response.
 * SecureClientChannelSinkProvider makes one sink per server address, and on each call the sink
 * looks the session up by that address and lets EncryptionProviderFactory decide whether a
 * provider is made. Without a session, or with encryption off, the call passes through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Text;
using PELDEBEX.ServerCluster.Login;

namespace PELDEBEX.ServerCluster.Channel.Secure
{
    public class ClientChannelSettings
    {
        /// <summary>
        /// The single shared settings object, created when the type is first used; the factory
        /// reads UseEncryptedChannel on every call, so a change applies to the next call.
        /// </summary>
        static ClientChannelSettings()
        {
            Instance = new ClientChannelSettings();
        }

        public static ClientChannelSettings Instance { get; private set; }

        /// <summary>Whether calls to a server that the client has a session with travel encrypted (the server says so at the handshake).</summary>
        public bool UseEncryptedChannel { get; set; }
    }

    /// <summary>
    /// Encrypts a message stream with a session's password: AES-256 (CBC), the key the SHA-256 of the password,
    /// a random IV in front of the cipher text.
    /// </summary>
    public class EncryptionProvider
    {
        /// <summary>The transport header that carries the session id of an encrypted call.</summary>
        public const string SessionIdHeader = "X-Session-Id";

        private readonly byte[] m_key;

        public EncryptionProvider( string password )
        {
            // The 32-byte hash fills AES's 256-bit key, and the same password always gives the
            // same key.
            using( SHA256 sha = SHA256.Create() )
                m_key = sha.ComputeHash( Encoding.UTF8.GetBytes( password ) );
        }

        public Stream Encrypt( Stream plain )
        {
            using( Aes aes = Aes.Create() )
            {
                aes.Key = m_key;
                aes.GenerateIV();
                // The whole request is read into memory from its current position. Aes.Create
                // defaults to CBC with PKCS7 padding, so a 20-byte message becomes 16 IV bytes
                // followed by 32 cipher bytes.
                byte[] data = ReadAll( plain );
                MemoryStream result = new MemoryStream();
                result.Write( aes.IV, 0, aes.IV.Length );
                using( ICryptoTransform encryptor = aes.CreateEncryptor() )
                {
                    byte[] cipher = encryptor.TransformFinalBlock( data, 0, data.Length );
                    result.Write( cipher, 0, cipher.Length );
                }

                // Rewound so that the next sink reads the message from its first byte.
                result.Position = 0;
                return result;
            }
        }

        public Stream Decrypt( Stream cipher )
        {
            using( Aes aes = Aes.Create() )
            {
                byte[] data = ReadAll( cipher );
                // BlockSize is 128 bits, so the first 16 bytes are taken as the IV and the rest as
                // cipher text.
                byte[] iv = new byte[ aes.BlockSize / 8 ];
                Buffer.BlockCopy( data, 0, iv, 0, iv.Length );
                aes.Key = m_key;
                aes.IV = iv;
                using( ICryptoTransform decryptor = aes.CreateDecryptor() )
                    return new MemoryStream( decryptor.TransformFinalBlock( data, iv.Length, data.Length - iv.Length ) );
            }
        }

        private static byte[] ReadAll( Stream stream )
        {
            MemoryStream buffer = new MemoryStream();
            // Copies from the stream's current position to its end.
            stream.CopyTo( buffer );
            return buffer.ToArray();
        }
    }

    public interface IEncryptionProviderFactory
    {
        /// <summary>The provider for a session's calls, or null when calls pass unencrypted.</summary>
        EncryptionProvider CreateEncryptionProvider( SessionInfo session );
    }

    public class EncryptionProviderFactory : IEncryptionProviderFactory
    {
        private readonly ClientChannelSettings m_settings;

        public EncryptionProviderFactory( ClientChannelSettings settings )
        {
            m_settings = settings;
        }

        public EncryptionProvider CreateEncryptionProvider( SessionInfo session )
        {
            // Makes a new provider on each call, and returns null to tell the sink to send the
            // call unencrypted.
            return m_settings.UseEncryptedChannel ? new EncryptionProvider( session.Password ) : null;
        }
    }

    /// <summary>Client channel sinks that encrypt the calls to a server once the client has a session with it.</summary>
    public class SecureClientChannelSinkProvider : IClientChannelSinkProvider
    {
        private readonly IEncryptionProviderFactory m_encryptionProviderFactory;
        private readonly IClientSessionManager m_sessionManager;

        public SecureClientChannelSinkProvider( IEncryptionProviderFactory encryptionProviderFactory, IClientSessionManager sessionManager )
        {
            m_encryptionProviderFactory = encryptionProviderFactory;
            m_sessionManager = sessionManager;
        }

        public IClientChannelSinkProvider Next { get; set; }

        public IClientChannelSink CreateSink( IChannelSender channel, string url, object remoteChannelData )
        {
            // Next must already be set by the channel that holds this provider, and the secure
            // sink is placed in front of the sink it returns.
            IClientChannelSink next = Next.CreateSink( channel, url, remoteChannelData );
            return new SecureClientChannelSink( next, ServerPart( url ), m_encryptionProviderFactory, m_sessionManager );
        }

        // "scheme://host:port/object.rem" -> "scheme://host:port"
        private static string ServerPart( string url )
        {
            int schemeEnd = url.IndexOf( "://", StringComparison.Ordinal );
            // Looks for the first "/" after "://", searching from the start when there is no
            // scheme; a URL with no path is kept whole.
            int pathStart = url.IndexOf( '/', schemeEnd < 0 ? 0 : schemeEnd + 3 );
            return pathStart < 0 ? url : url.Substring( 0, pathStart );
        }
    }

    public class SecureClientChannelSink : IClientChannelSink
    {
        private readonly IClientChannelSink m_next;
        private readonly string m_serverUri;
        private readonly IEncryptionProviderFactory m_encryptionProviderFactory;
        private readonly IClientSessionManager m_sessionManager;

        public SecureClientChannelSink( IClientChannelSink next, string serverUri, IEncryptionProviderFactory encryptionProviderFactory, IClientSessionManager sessionManager )
        {
            m_next = next;
            m_serverUri = serverUri;
            m_encryptionProviderFactory = encryptionProviderFactory;
            m_sessionManager = sessionManager;
        }

        public IClientChannelSink NextChannelSink { get { return m_next; } }

        public IDictionary Properties { get { return null; } }

        public void ProcessMessage( IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream )
        {
            SessionInfo session;
            try
            {
                session = m_sessionManager.GetSessionByUri( m_serverUri );
            }
            catch( KeyNotFoundException )
            {
                // With no session, as before a handshake, the call goes unencrypted, while other
                // exceptions from the session manager propagate.
                session = null;
            }

            EncryptionProvider encryptionProvider = session == null ? null : m_encryptionProviderFactory.CreateEncryptionProvider( session );
            if( encryptionProvider == null )
            {
                m_next.ProcessMessage( msg, requestHeaders, requestStream, out responseHeaders, out responseStream );
                return;
            }

            // Set before the call so that the session id travels as a plain transport header
            // beside the encrypted body.
            requestHeaders[ EncryptionProvider.SessionIdHeader ] = session.SessionId.ToString();
            Stream encryptedResponse;
            m_next.ProcessMessage( msg, requestHeaders, encryptionProvider.Encrypt( requestStream ), out responseHeaders, out encryptedResponse );
            // The whole response is decrypted into a new memory stream before it goes back up the
            // chain.
            responseStream = encryptionProvider.Decrypt( encryptedResponse );
        }

        public void AsyncProcessRequest( IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream )
        {
            // Only the synchronous ProcessMessage is handled, so asynchronous calls through this
            // sink fail.
            throw new NotSupportedException( "Asynchronous calls are not supported by the secure channel." );
        }

        public void AsyncProcessResponse( IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream )
        {
            throw new NotSupportedException( "Asynchronous calls are not supported by the secure channel." );
        }

        public Stream GetRequestStream( IMessage msg, ITransportHeaders headers )
        {
            // Supplies no stream of its own, so the request is serialized elsewhere and reaches
            // ProcessMessage as requestStream.
            return null;
        }
    }
}
