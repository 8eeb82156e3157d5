// The InfoFlo server stand-in's remoting services and the server half of the secure channel.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Security.Cryptography;
using System.Text;
using PELDEBEX.Library.Version;
using PELDEBEX.ServerCluster.BinaryFile;
using PELDEBEX.ServerCluster.Channel.Secure;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Login;

namespace InfoFlo.Stubs.Server
{
    public static class RemotingHost
    {
        // session id -> password
        public static readonly ConcurrentDictionary< Guid, string > Sessions = new ConcurrentDictionary< Guid, string >();

        public static void Start( string packageFolder )
        {
            Hashtable tcpProps = new Hashtable { { "name", "tcp" }, { "port", Program.IntSetting( "TcpPort" ) }, { "bindTo", Program.Setting( "Address" ) } };
            ChannelServices.RegisterChannel( new TcpServerChannel( tcpProps, SinkChain() ), false );
            Hashtable httpProps = new Hashtable { { "name", "http" }, { "port", Program.IntSetting( "HttpPort" ) }, { "bindTo", Program.Setting( "Address" ) } };
            ChannelServices.RegisterChannel( new HttpServerChannel( httpProps, SinkChain() ), false );

            RemotingServices.Marshal( new LoginService(), "appService.rem" );
            RemotingServices.Marshal( new AutoUpdateDB( packageFolder ), "autoUpdateDB.rem" );
            RemotingServices.Marshal( new FileServerProxy( packageFolder ), "fileServerProxy.rem" );
        }

        private static IServerChannelSinkProvider SinkChain()
        {
            return new SecureServerChannelSinkProvider { Next = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full } };
        }
    }

    public abstract class Service : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public class LoginService : Service, ILoginService
    {
        public string Handshake( string publicKey, out string serverPassword, out bool useEncryptedChannel )
        {
            Guid sessionId = Guid.NewGuid();
            byte[] passwordBytes = new byte[ 24 ];
            using( RandomNumberGenerator random = RandomNumberGenerator.Create() )
                random.GetBytes( passwordBytes );
            string password = Convert.ToBase64String( passwordBytes );
            RemotingHost.Sessions[ sessionId ] = password;

            using( RSACryptoServiceProvider rsa = new RSACryptoServiceProvider() )
            {
                rsa.FromXmlString( publicKey );
                serverPassword = Convert.ToBase64String( rsa.Encrypt( Encoding.UTF8.GetBytes( password ), false ) );
                useEncryptedChannel = Boolean.Parse( Program.Setting( "UseEncryptedChannel" ) );
                Console.WriteLine( "Handshake: session {0}, encrypted channel: {1}", sessionId, useEncryptedChannel );
                return Convert.ToBase64String( rsa.Encrypt( Encoding.UTF8.GetBytes( sessionId.ToString() ), false ) );
            }
        }
    }

    public class AutoUpdateDB : Service, IAutoUpdateDB
    {
        private readonly string m_packageFolder;

        public AutoUpdateDB( string packageFolder )
        {
            m_packageFolder = packageFolder;
        }

        public VersionInfo CheckVersionInfo( VersionInfo versionInfo )
        {
            VersionInfo current = Program.CurrentVersion();
            return versionInfo != null && String.Equals( versionInfo.Product, current.Product, StringComparison.OrdinalIgnoreCase ) ? current : null;
        }

        public string GetPackagePath( string clientPackage )
        {
            return Path.Combine( m_packageFolder, Path.GetFileName( clientPackage ) );
        }

        public byte[] DownloadTest( int size )
        {
            return new byte[ size ];
        }
    }

    public class FileServerProxy : Service, IFileServerProxy
    {
        private readonly string m_folder;

        public FileServerProxy( string folder )
        {
            m_folder = Path.GetFullPath( folder ) + Path.DirectorySeparatorChar;
        }

        public long GetFileLength( string path )
        {
            return new FileInfo( Served( path ) ).Length;
        }

        public byte[] ReadFile( string path, long offset, int count )
        {
            using( FileStream file = File.OpenRead( Served( path ) ) )
            {
                file.Position = offset;
                byte[] buffer = new byte[ Math.Max( 0, Math.Min( count, file.Length - offset ) ) ];
                int read = 0;
                while( read < buffer.Length )
                    read += file.Read( buffer, read, buffer.Length - read );
                return buffer;
            }
        }

        // Only the package folder is served.
        private string Served( string path )
        {
            string fullPath = Path.GetFullPath( path );
            if( !fullPath.StartsWith( m_folder, StringComparison.Ordinal ) )
                throw new UnauthorizedAccessException( path + " is not served." );
            return fullPath;
        }
    }

    /// <summary>The server half of the secure channel: decrypts a call that carries a session id, and encrypts its answer.</summary>
    public class SecureServerChannelSinkProvider : IServerChannelSinkProvider
    {
        public IServerChannelSinkProvider Next { get; set; }

        public void GetChannelData( IChannelDataStore channelData )
        {
        }

        public IServerChannelSink CreateSink( IChannelReceiver channel )
        {
            return new SecureServerChannelSink( Next.CreateSink( channel ) );
        }
    }

    public class SecureServerChannelSink : IServerChannelSink
    {
        private readonly IServerChannelSink m_next;

        public SecureServerChannelSink( IServerChannelSink next )
        {
            m_next = next;
        }

        public IServerChannelSink NextChannelSink { get { return m_next; } }

        public IDictionary Properties { get { return null; } }

        public ServerProcessing ProcessMessage( IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
            out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream )
        {
            string sessionId = requestHeaders[ EncryptionProvider.SessionIdHeader ] as string;
            if( sessionId == null )
                return m_next.ProcessMessage( sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream );

            string password;
            if( !RemotingHost.Sessions.TryGetValue( new Guid( sessionId ), out password ) )
                throw new RemotingException( "Unknown session " + sessionId );

            EncryptionProvider encryptionProvider = new EncryptionProvider( password );
            Stream plainResponse;
            ServerProcessing processing = m_next.ProcessMessage( sinkStack, requestMsg, requestHeaders, encryptionProvider.Decrypt( requestStream ),
                out responseMsg, out responseHeaders, out plainResponse );
            responseStream = encryptionProvider.Encrypt( plainResponse );
            return processing;
        }

        public void AsyncProcessResponse( IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream )
        {
            throw new NotSupportedException();
        }

        public Stream GetResponseStream( IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers )
        {
            return null;
        }
    }
}
