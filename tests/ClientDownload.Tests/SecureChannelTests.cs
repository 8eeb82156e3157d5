/*
 * Drives the client half of the secure channel by hand, with no network between the sinks. A
 * Transport sink is put after the secure client sink; it records the headers and request bytes it
 * receives and answers through a function each case swaps in. The test registers a session for
 * ServerUri and runs three cases through the same chain: encryption on, encryption off, and a
 * server that has no session. ClientChannelSettings.Instance is shared by the whole process, so
 * its earlier value is restored in finally whatever the outcome.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using System.Text;
using PELDEBEX.ServerCluster.Channel.Secure;
using PELDEBEX.ServerCluster.Login;
using Xunit;

namespace PELDEBEX.Deploy.ClientDownload.Tests
{
    [Collection( "stand-in server" )]
    public class SecureChannelTests
    {
        private const string ServerUri = "gtcp://secure-test:1";

        [Fact]
        public void Calls_TravelEncryptedWithTheSessionOnlyWhenTheServerAskedForIt()
        {
            // Saved because other tests in the collection read this setting; WizardTests asserts
            // on it.
            bool wasEncrypted = ClientChannelSettings.Instance.UseEncryptedChannel;
            try
            {
                // The session is keyed by ServerUri, so only sinks created for URLs on that server
                // find it.
                SessionInfo session = new SessionInfo( Guid.NewGuid(), "session password", ServerUri );
                SessionManager.Instance.AddSession( session );
                // Plays the server's part with the same password that the client's session holds.
                EncryptionProvider serverSide = new EncryptionProvider( session.Password );
                Transport transport = new Transport();
                // No channel and no channel data are passed; Transport.CreateSink returns itself,
                // so the chain ends at the transport.
                IClientChannelSink sink = new SecureClientChannelSinkProvider( new EncryptionProviderFactory( ClientChannelSettings.Instance ), SessionManager.Instance ) { Next = transport }
                    .CreateSink( null, ServerUri + "/appService.rem", null );

                ClientChannelSettings.Instance.UseEncryptedChannel = true;
                // The answer decrypts the request, prefixes it and encrypts the result, so "answer
                // to call" comes back only if the client both encrypted the request and decrypted
                // the reply.
                transport.Answer = request => serverSide.Encrypt( new MemoryStream( Encoding.UTF8.GetBytes( "answer to " + Read( serverSide.Decrypt( request ) ) ) ) );
                Assert.Equal( "answer to call", Call( sink ) );
                // The header value is the session id as a string, the form the server side parses
                // back into a Guid.
                Assert.Equal( session.SessionId.ToString(), transport.Headers[ EncryptionProvider.SessionIdHeader ] );
                // The raw bytes that reached the transport must not contain the plain text of the
                // call.
                Assert.DoesNotContain( "call", transport.LastRequest );

                ClientChannelSettings.Instance.UseEncryptedChannel = false;
                // With encryption off, the request is answered as it stands, with no decryption.
                transport.Answer = request => new MemoryStream( Encoding.UTF8.GetBytes( "answer to " + Read( request ) ) );
                Assert.Equal( "answer to call", Call( sink ) );
                // Call passes a fresh, empty TransportHeaders each time, so a null here means the
                // sink added no session id.
                Assert.Null( transport.Headers[ EncryptionProvider.SessionIdHeader ] );

                // No session with that server yet: unchanged, whatever the setting.
                ClientChannelSettings.Instance.UseEncryptedChannel = true;
                // SessionManager holds no session for other-server, and Answer is still the plain
                // one from the previous case, so the call succeeds only if it passes through
                // unencrypted.
                IClientChannelSink otherServer = new SecureClientChannelSinkProvider( new EncryptionProviderFactory( ClientChannelSettings.Instance ), SessionManager.Instance ) { Next = transport }
                    .CreateSink( null, "gtcp://other-server:1/appService.rem", null );
                Assert.Equal( "answer to call", Call( otherServer ) );
                Assert.Null( transport.Headers[ EncryptionProvider.SessionIdHeader ] );
            }
            finally
            {
                ClientChannelSettings.Instance.UseEncryptedChannel = wasEncrypted;
            }
        }

        private static string Call( IClientChannelSink sink )
        {
            ITransportHeaders responseHeaders;
            Stream response;
            // No IMessage is passed; the request body is the UTF-8 bytes of "call", and the
            // response is read back as text.
            sink.ProcessMessage( null, new TransportHeaders(), new MemoryStream( Encoding.UTF8.GetBytes( "call" ) ), out responseHeaders, out response );
            return Read( response );
        }

        private static string Read( Stream stream )
        {
            return new StreamReader( stream ).ReadToEnd();
        }

        // The next sink: notes what reaches it and answers.
        private sealed class Transport : IClientChannelSinkProvider, IClientChannelSink
        {
            /// <summary>
            /// Set by each case; it receives the request rewound to its start and returns the
            /// response stream the sink chain reads.
            /// </summary>
            public Func< Stream, Stream > Answer;
            public ITransportHeaders Headers;
            public string LastRequest;

            public IClientChannelSinkProvider Next { get; set; }
            public IClientChannelSink NextChannelSink { get { return null; } }
            public IDictionary Properties { get { return null; } }

            public IClientChannelSink CreateSink( IChannelSender channel, string url, object remoteChannelData )
            {
                return this;
            }

            public void ProcessMessage( IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream )
            {
                // The header object itself is kept, so the test sees whatever the secure sink
                // added to it.
                Headers = requestHeaders;
                MemoryStream request = new MemoryStream();
                // The request is copied into memory so its bytes can be recorded as text and still
                // be handed to Answer.
                requestStream.CopyTo( request );
                LastRequest = Encoding.UTF8.GetString( request.ToArray() );
                // Rewound because the UTF-8 decoding above read from the array, but CopyTo left
                // the position at the end; without this Answer would read nothing.
                request.Position = 0;
                responseHeaders = new TransportHeaders();
                responseStream = Answer( request );
            }

            public void AsyncProcessRequest( IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream )
            {
                throw new NotSupportedException();
            }

            public void AsyncProcessResponse( IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream )
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// In .NET remoting a sink returns null here when it doesn't supply the request stream
            /// itself.
            /// </summary>
            public Stream GetRequestStream( IMessage msg, ITransportHeaders headers )
            {
                return null;
            }
        }
    }
}
