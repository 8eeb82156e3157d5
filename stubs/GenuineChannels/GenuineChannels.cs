// Stand-in for the Belikov.GenuineChannels library, which no package registry serves: the client channels
// "gtcp" and "ghttp" that the setup wizard registers, doing their work through the framework's remoting
// TCP and HTTP client channels (gtcp://host:port/x goes as tcp://host:port/x, ghttp:// as http://).
// Only what the wizard calls is here; the channels are client-only.
using System;
using System.Collections;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using Belikov.GenuineChannels.Parameters;

namespace Belikov.GenuineChannels.Parameters
{
    /// <summary>Names of channel properties (of these the stand-in keeps DefaultCallTimeout, in milliseconds).</summary>
    public enum GenuineParameter
    {
        SocketConnectionAttemptTimeout,
        DefaultCallTimeout,
        RequestAckTimeout
    }
}

namespace Belikov.GenuineChannels
{
    /// <summary>
    /// A client channel for "scheme://" addresses that hands each call, through the caller's sink providers,
    /// to the transport of an inner framework channel for "innerScheme://" addresses.
    /// </summary>
    public abstract class GenuineClientChannel : IChannelSender
    {
        private readonly string m_scheme;
        private readonly IClientChannelSinkProvider m_clientProvider;

        protected GenuineClientChannel( IDictionary properties, IClientChannelSinkProvider clientProvider, string scheme, string innerScheme,
            Func< IClientChannelSinkProvider, IChannelSender > createInnerChannel )
        {
            ChannelName = (string)properties[ "name" ] ?? scheme;
            m_scheme = scheme + "://";

            object callTimeout = properties[ GenuineParameter.DefaultCallTimeout.ToString() ];
            InnerTransportProvider transport = new InnerTransportProvider( m_scheme, innerScheme + "://", createInnerChannel,
                callTimeout == null ? Timeout.Infinite : Convert.ToInt32( callTimeout ) );
            if( clientProvider == null )
                m_clientProvider = transport;
            else
            {
                IClientChannelSinkProvider last = clientProvider;
                while( last.Next != null )
                    last = last.Next;
                last.Next = transport;
                m_clientProvider = clientProvider;
            }
        }

        public string ChannelName { get; private set; }

        public int ChannelPriority { get { return 1; } }

        public string Parse( string url, out string objectURI )
        {
            objectURI = null;
            if( url == null || !url.StartsWith( m_scheme, StringComparison.OrdinalIgnoreCase ) )
                return null;

            int pathStart = url.IndexOf( '/', m_scheme.Length );
            if( pathStart < 0 )
                return url;

            objectURI = url.Substring( pathStart + 1 );
            return url.Substring( 0, pathStart );
        }

        public IMessageSink CreateMessageSink( string url, object remoteChannelData, out string objectURI )
        {
            if( Parse( url, out objectURI ) == null )
                return null;

            return (IMessageSink)m_clientProvider.CreateSink( this, url, remoteChannelData );
        }

        // The last provider of the chain: the inner channel's transport sink, for the address in the inner scheme.
        private sealed class InnerTransportProvider : IClientChannelSinkProvider
        {
            private readonly string m_scheme;
            private readonly string m_innerScheme;
            private readonly IChannelSender m_innerChannel;

            public InnerTransportProvider( string scheme, string innerScheme, Func< IClientChannelSinkProvider, IChannelSender > createInnerChannel, int callTimeout )
            {
                CallTimeout = callTimeout;
                m_scheme = scheme;
                m_innerScheme = innerScheme;
                m_innerChannel = createInnerChannel( new TransportCaptureProvider( this ) );
            }

            public IClientChannelSinkProvider Next { get; set; }

            public int CallTimeout { get; private set; }

            public IClientChannelSink CreateSink( IChannelSender channel, string url, object remoteChannelData )
            {
                string objectUri;
                return (TransportSink)m_innerChannel.CreateMessageSink( ToInner( url ), remoteChannelData, out objectUri );
            }

            public string ToInner( string url )
            {
                if( url == null || !url.StartsWith( m_scheme, StringComparison.OrdinalIgnoreCase ) )
                    return url;

                return m_innerScheme + url.Substring( m_scheme.Length );
            }
        }

        // Given to the inner channel, which puts its own transport provider after it: hands back that transport.
        private sealed class TransportCaptureProvider : IClientChannelSinkProvider
        {
            private readonly InnerTransportProvider m_owner;

            public TransportCaptureProvider( InnerTransportProvider owner )
            {
                m_owner = owner;
            }

            public IClientChannelSinkProvider Next { get; set; }

            public IClientChannelSink CreateSink( IChannelSender channel, string url, object remoteChannelData )
            {
                return new TransportSink( Next.CreateSink( channel, url, remoteChannelData ), m_owner );
            }
        }

        // The inner transport, with each call's request address turned into the inner scheme.
        private sealed class TransportSink : IClientChannelSink, IMessageSink
        {
            private readonly IClientChannelSink m_transport;
            private readonly InnerTransportProvider m_owner;

            public TransportSink( IClientChannelSink transport, InnerTransportProvider owner )
            {
                m_transport = transport;
                m_owner = owner;
            }

            public IClientChannelSink NextChannelSink { get { return m_transport; } }

            public IDictionary Properties { get { return m_transport.Properties; } }

            public IMessageSink NextSink { get { return null; } }

            public void ProcessMessage( IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream )
            {
                ToInner( msg, requestHeaders );
                ITransportHeaders transportHeaders = null;
                Stream transportResponse = null;
                Task call = Task.Run( () => m_transport.ProcessMessage( msg, requestHeaders, requestStream, out transportHeaders, out transportResponse ) );
                try
                {
                    if( !call.Wait( m_owner.CallTimeout ) )
                        throw new RemotingTimeoutException( "The server did not answer in time." );
                }
                catch( AggregateException ex )
                {
                    ExceptionDispatchInfo.Capture( ex.InnerException ).Throw();
                }
                responseHeaders = transportHeaders;

                // Read to the end and closed, the response gives its connection back: Mono's HTTP transport
                // leaves that to the caller, and the third call to a server would wait for a free connection.
                MemoryStream response = new MemoryStream();
                using( transportResponse )
                    transportResponse.CopyTo( response );
                response.Position = 0;
                responseStream = response;
            }

            public void AsyncProcessRequest( IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream )
            {
                ToInner( msg, headers );
                m_transport.AsyncProcessRequest( sinkStack, msg, headers, stream );
            }

            public void AsyncProcessResponse( IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream )
            {
                m_transport.AsyncProcessResponse( sinkStack, state, headers, stream );
            }

            public Stream GetRequestStream( IMessage msg, ITransportHeaders headers )
            {
                return m_transport.GetRequestStream( msg, headers );
            }

            // The inner channel's server only knows its own scheme: the message's and the request's address must use it.
            private void ToInner( IMessage msg, ITransportHeaders headers )
            {
                msg.Properties[ "__Uri" ] = m_owner.ToInner( msg.Properties[ "__Uri" ] as string );
                headers[ CommonTransportKeys.RequestUri ] = m_owner.ToInner( headers[ CommonTransportKeys.RequestUri ] as string );
            }

            public IMessage SyncProcessMessage( IMessage msg )
            {
                throw new NotSupportedException();
            }

            public IMessageCtrl AsyncProcessMessage( IMessage msg, IMessageSink replySink )
            {
                throw new NotSupportedException();
            }
        }
    }
}

namespace Belikov.GenuineChannels.GenuineTcp
{
    public class GenuineTcpChannel : GenuineClientChannel
    {
        public GenuineTcpChannel( IDictionary properties, IClientChannelSinkProvider clientSinkProvider, IServerChannelSinkProvider serverSinkProvider )
            : base( properties, clientSinkProvider, "gtcp", "tcp", transport => new TcpClientChannel( new Hashtable(), transport ) )
        {
        }
    }
}

namespace Belikov.GenuineChannels.GenuineHttp
{
    public class GenuineHttpClientChannel : GenuineClientChannel
    {
        public GenuineHttpClientChannel( IDictionary properties, IClientChannelSinkProvider clientSinkProvider, IServerChannelSinkProvider serverSinkProvider )
            : base( properties, clientSinkProvider, "ghttp", "http", transport => new HttpClientChannel( new Hashtable(), transport ) )
        {
        }
    }
}
