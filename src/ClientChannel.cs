/*
 * Registers two Genuine Channels remoting channels, one TCP and one HTTP client. Each is
 * registered only if no channel with its name exists yet, so repeated calls add nothing. Both get
 * the same timeouts and a binary client formatter whose next sink is a secure sink built from the
 * session manager singleton and an encryption provider factory. Both also get a binary server
 * formatter with full type filtering. Before building the HTTP channel, the code can install a
 * process-wide default web proxy from the UseProxy, ProxyServerIP and ProxyServerPort app
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using log4net;
using PELDEBEX.ServerCluster.Login;
using PELDEBEX.ServerCluster.Channel.Secure;
using Belikov.GenuineChannels.GenuineHttp;
using Belikov.GenuineChannels.GenuineTcp;
using Belikov.GenuineChannels.Parameters;
using System.Configuration;
using System.Net;

namespace PELDEBEX.Deploy.ClientDownload
{
    public class ClientChannel
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void RegisterChannel()
        {
            m_logger.Info("Registering channel...");
            // Register TCP channel
            if (ChannelServices.GetChannel("gtcp") == null)
            {
                // The name key is what GetChannel looks up above, so it must stay "gtcp" for the
                // duplicate check to work.
                IDictionary tcpProps = new Hashtable();
                tcpProps["name"] = "gtcp";
                tcpProps["includeVersions"] = "false";
                tcpProps[GenuineParameter.SocketConnectionAttemptTimeout.ToString()] = "60000";
                tcpProps[GenuineParameter.DefaultCallTimeout.ToString()] = "60000";
                tcpProps[GenuineParameter.RequestAckTimeout.ToString()] = "180000";

                IClientSessionManager sessionManager = SessionManager.Instance;
                IEncryptionProviderFactory encryptionProviderFactory = new EncryptionProviderFactory(ClientChannelSettings.Instance);
                SecureClientChannelSinkProvider secureClientChannelProvider = new SecureClientChannelSinkProvider(encryptionProviderFactory, sessionManager);

                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                // Setting Next places the secure sink after the binary formatter, so outgoing
                // messages are serialized first and then handed to it.
                clientProvider.Next = secureClientChannelProvider;

                GenuineTcpChannel tcpChannel = new GenuineTcpChannel(tcpProps, clientProvider, serverProvider);
                // The second argument is ensureSecurity. Passing false means the channel's own
                // security option is not requested.
                ChannelServices.RegisterChannel(tcpChannel, false);
            }

            // Register HTTP channel
            if (ChannelServices.GetChannel("ghttp") == null)
            {
                // Only the exact string "true" enables the proxy, because the culture comparison
                // is case-sensitive. A missing setting is null, compares unequal and leaves the
                // proxy off.
                bool useProxy = string.Compare(ConfigurationManager.AppSettings["UseProxy"], "true", StringComparison.CurrentCulture) == 0;

                if (useProxy)
                {
                    string proxyServerIP = ConfigurationManager.AppSettings["ProxyServerIP"];

                    try
                    {
                        // A missing or non-numeric port throws here. The error is logged and no
                        // default proxy is set, but HttpUseGlobalProxy is still added below.
                        int proxyServerPort = int.Parse(ConfigurationManager.AppSettings["ProxyServerPort"]);

                        WebProxy proxyObject = new WebProxy(proxyServerIP, proxyServerPort);
                        // This replaces the default proxy for all WebRequest traffic in the
                        // process, not only for this channel.
                        WebRequest.DefaultWebProxy = proxyObject;
                    }
                    catch (Exception ex)
                    {
                        m_logger.Error("Error on parse proxy server port.", ex);
                    }
                }
                

                IDictionary httpProps = new Hashtable();
                // As with "gtcp", this name must match the GetChannel lookup above.
                httpProps["name"] = "ghttp";
                httpProps["includeVersions"] = "false";
                httpProps[GenuineParameter.SocketConnectionAttemptTimeout.ToString()] = "60000";
                httpProps[GenuineParameter.DefaultCallTimeout.ToString()] = "60000";
                httpProps[GenuineParameter.RequestAckTimeout.ToString()] = "180000";
                if (useProxy)
                    httpProps["HttpUseGlobalProxy"] = "true";

                IClientSessionManager sessionManager = SessionManager.Instance;
                IEncryptionProviderFactory encryptionProviderFactory = new EncryptionProviderFactory(ClientChannelSettings.Instance);
                SecureClientChannelSinkProvider secureClientChannelProvider = new SecureClientChannelSinkProvider(encryptionProviderFactory, sessionManager);

                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                serverProvider.TypeFilterLevel = TypeFilterLevel.Full;

                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                clientProvider.Next = secureClientChannelProvider;

                GenuineHttpClientChannel httpChannel = new GenuineHttpClientChannel(httpProps, clientProvider, serverProvider);
                ChannelServices.RegisterChannel(httpChannel, false);
            }
        }
    }
}
