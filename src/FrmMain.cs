/*
 * Runs a four-page setup wizard: it finds servers on the local network, lets the user pick one or
 * type one in, then downloads, installs, configures and launches a client from the chosen server.
 * Every page change goes through the tab control's SelectedIndexChanged handler, which calls the
 * matching Load method. Detection ends when a timer moves to the select page, and Next validates
 * the select page before moving on. The download page runs a background thread that performs five
 * steps in order, stops at the first failure, and sends every UI update back through BeginInvoke
 * wrappers. Each step fills fields that a later step reads: the detected servers, the chosen
 * server and the address that answered, the remote proxies, and the installer path.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Channel.Secure;
using PELDEBEX.ServerCluster.Login;
using System.Linq;
using PELDEBEX.Deploy.ClientDownload.Properties;
using System.Drawing;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net;
using PELDEBEX.Library.Broadcast;
using PELDEBEX.Library.Common;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.Encryption;
using PELDEBEX.Library.Registry;
using PELDEBEX.Library.Version;
using PELDEBEX.Library.XML;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Common;
using Microsoft.Win32;

namespace PELDEBEX.Deploy.ClientDownload
{
    /// <summary>
    /// Forms designer fields and layout are kept in the same class as the wizard logic, so the Init
    /// and Load methods use the controls directly.
    /// </summary>
    public class FrmMain : Form
    {
        /// <summary>
        /// One logger for the type, used for connection and name-resolution errors.
        /// </summary>
        private static readonly ILog m_logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        /// <summary>
        /// Reads the client download configuration again on every access. It supplies the product
        /// name for the window title, the labels and every message text.
        /// </summary>
        private string ProductBasename { get { return ClientDownloadUtils.GetClientDownloadConfiguration().ProductBaseName; } }
        /// <summary>
        /// _DownloadDone writes this value and LoadDonePage reads it. The write has to happen
        /// before the done tab is selected.
        /// </summary>
        private bool m_ifSuccessful = false;

        #region Construction

        public FrmMain()
        {
            // Must run first, because every later call uses the controls it creates.
            InitializeComponent();
            InitControls();
            InitEvents();

            // The designer already leaves index 0 selected, so this assignment does not raise
            // SelectedIndexChanged. The handler is therefore called directly to start detection.
            m_tabControl.SelectedTab = m_tpgDetect;
            m_tabControl_SelectedIndexChanged( null, null );
        }

        private void InitControls()
        {
            // Replaces the fixed product name in the designer texts with the configured one.
            Text = String.Format( "{0} Client Setup", ProductBasename );

            m_rbnSelectManual.Text = String.Format( "  Or manually enter the {0} Server using the following form:", ProductBasename );
            m_rbnSelectAuto.Text = String.Format( "  Select the {0} Server to connect to:", ProductBasename );

            m_lblStep3.Text = String.Format( "Installing {0} client...", ProductBasename );
            m_lblStep4.Text = String.Format( "Auto-configuring {0} client connection profile...", ProductBasename );
            m_lblStep5.Text = String.Format( "Launching {0} client...", ProductBasename );

            // InitDownloadPage also registers the client channel. That has to be done before the
            // download thread creates remote proxies.
            InitDetectPage();
            InitSelectPage();
            InitDownloadPage();
        }

        private void InitEvents()
        {
            // Page loading depends only on this subscription, so any change of tab, from code or
            // from Next and Back, loads the new page.
            m_tabControl.SelectedIndexChanged += m_tabControl_SelectedIndexChanged;
            m_cmdBack.Click += m_cmdBack_Click;
            m_cmdNext.Click += m_cmdNext_Click;
            m_cmdCancel.Click += m_cmdCancel_Click;
            FormClosing += FrmMain_FormClosing;
            FormClosed += FrmMain_FormClosed;
        }

        #endregion

        #region Event handlers

        private void FrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel is disabled only while the download thread runs, and LoadDonePage re-enables
            // it as "&Finish". This check therefore blocks closing the window only while
            // installation is in progress.
            if( !m_cmdCancel.Enabled && m_cmdCancel.Text != "&Finish" )
            {
                MessageBox.Show( "Please wait until it finishes!", "Please Wait", MessageBoxButtons.OK, MessageBoxIcon.Warning );
                e.Cancel = true;
            }
        }

        private void m_cmdCancel_Click( object sender, EventArgs e )
        {
            Close();
        }

        private void m_cmdNext_Click( object sender, EventArgs e )
        {
            // The user cannot leave the select page until ValidateSelectPage has set
            // m_selectedServer. The download thread depends on that value.
            if( m_tabControl.SelectedTab == m_tpgSelect )
                if( !ValidateSelectPage() )
                    return;

            // Changing SelectedIndex raises SelectedIndexChanged, which loads the next page.
            if( m_tabControl.SelectedIndex < m_tabControl.TabCount - 1 )
                m_tabControl.SelectedIndex += 1;
            else
                Close();
        }

        private void m_cmdBack_Click( object sender, EventArgs e )
        {
            // Back is enabled only on the select page. Going back re-enters the detect page, which
            // clears the list and listens again.
            if( m_tabControl.SelectedIndex > 0 )
                m_tabControl.SelectedIndex -= 1;
        }

        private void m_tabControl_SelectedIndexChanged( object sender, EventArgs e )
        {
            // Each Load method sets the Back, Next and Cancel states for its own page.
            if( m_tabControl.SelectedTab == m_tpgDetect )
                LoadDetectPage();
            else if( m_tabControl.SelectedTab == m_tpgSelect )
                LoadSelectPage();
            else if( m_tabControl.SelectedTab == m_tpgDownload )
                LoadDownloadPage();
            else if( m_tabControl.SelectedTab == m_tpgDone )
                LoadDonePage();
        }

        #endregion

        #region Detect page

        // controls

        private BroadcastReceive m_broadcastReceive;
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so FinishDetectPage can change tabs
        /// without marshaling. The interval sets a 10-second detection window.
        /// </summary>
        private System.Windows.Forms.Timer m_timerDetect;

        /// <summary>
        /// The broadcast handler fills this list, without duplicate host names, and LoadSelectPage
        /// reads it.
        /// </summary>
        private List< ServerAvailable > m_detectedServers;
        /// <summary>
        /// Created on first use and reused for every cross-thread append.
        /// </summary>
        private AppendLineDelegate m_appendLine;

        // methods

        private void InitDetectPage()
        {
            m_detectedServers = new List< ServerAvailable >();

            // The handler appends through AppendLine, which checks InvokeRequired. It therefore
            // works on whichever thread raises MessageReceived.
            m_broadcastReceive = new BroadcastReceive();
            m_broadcastReceive.MessageReceived += m_broadcastReceive_MessageReceived;

            m_timerDetect = new System.Windows.Forms.Timer();
            // Measured in milliseconds: 10000 gives ten seconds of listening.
            m_timerDetect.Interval = 10000;
            m_timerDetect.Tick += m_timerDetect_Tick;
        }

        private void m_timerDetect_Tick( object sender, EventArgs e )
        {
            // Disabling the timer first makes it fire only once. Otherwise it would tick every ten
            // seconds and keep forcing the select page.
            m_timerDetect.Enabled = false;
            FinishDetectPage();
        }

        private void LoadDetectPage()
        {
            m_cmdBack.Enabled = false;
            m_cmdNext.Enabled = false;
            // Clearing the list here means that going Back and detecting again does not keep
            // servers found in an earlier pass.
            m_detectedServers.Clear();
            ResetDetectLog();

            AppendLine( String.Format( "Detecting {0} servers on your network...", ProductBasename ) );

            // Starts listening before the timer is armed, so the whole window is spent listening.
            m_broadcastReceive.Start();
            m_timerDetect.Enabled = true;
        }

        private void FinishDetectPage()
        {
            // Stops listening before the tab changes. The change runs LoadSelectPage, which builds
            // the list from m_detectedServers.
            m_broadcastReceive.Stop();
            m_tabControl.SelectedTab = m_tpgSelect;
        }

        private void m_broadcastReceive_MessageReceived( string msg )
        {
            // Empty messages are ignored. Any parse failure inside the try block discards the
            // message without logging it.
            if( String.IsNullOrEmpty( msg ) )
                return;

            try
            {
                ServerAvailable server = XmlDataClass.FromXml< ServerAvailable >( msg );

                // A server that lists no addresses is ignored, because nothing could connect to it
                // later.
                if( server.IPAddresses.Count == 0 )
                    return;

                // The host name decides duplicates. A second broadcast from the same host is
                // dropped, even if its address list differs.
                foreach( ServerAvailable existing in m_detectedServers )
                    if( existing.Hostname == server.Hostname )
                        return;

                m_detectedServers.Add( server );

                // Writes one log line per address. A host announcing two addresses produces two
                // lines.
                foreach( string ipAddress in server.IPAddresses )
                    AppendLine( String.Format( "Found {0} server on {1}, {2}, {3}, {4}...", ProductBasename, server.Hostname, ipAddress, server.TcpPort, server.HttpPort ) );
            }
            catch
            { }
        }

        private void AppendLine( string line )
        {
            // Uses BeginInvoke rather than Invoke, so the thread raising the broadcast event does
            // not wait for the text box to update.
            if( InvokeRequired )
            {
                if( m_appendLine == null )
                    m_appendLine = _AppendLine;

                BeginInvoke( m_appendLine, line );
            }
            else
                _AppendLine( line );
        }

        private void _AppendLine( string line )
        {
            int insertPoint;

            // A separator is added before every line except the first. Example: with text "a",
            // appending "b" gives "a\r\nb" and sets insertPoint to 3.
            if( !String.IsNullOrEmpty( m_txtDetect.Text ) )
                m_txtDetect.Text += "\r\n";

            insertPoint = m_txtDetect.Text.Length;
            m_txtDetect.Text += line;
            // Puts the caret at the start of the line just added and scrolls to it, so the newest
            // line stays in view.
            m_txtDetect.SelectionStart = insertPoint;
            m_txtDetect.SelectionLength = 0;
            m_txtDetect.ScrollToCaret();
        }

        private void ResetDetectLog()
        {
            m_txtDetect.ResetText();
            m_txtDetect.SelectionStart = 0;
            m_txtDetect.SelectionLength = 0;
            m_txtDetect.ScrollToCaret();
        }

        #endregion

        #region Select page

        // methods

        private ServerAvailable m_selectedServer;
        /// <summary>
        /// TestServerConnection sets this to whichever address actually answered.
        /// AutoConfigureClient writes it to the profile and uses it as the profile name when no
        /// host name is known.
        /// </summary>
        private string m_selectedServerIPAddress;

        private void InitSelectPage()
        {
            m_rbnSelectAuto.Checked = true;
            m_rbnSelectManual.Checked = false;

            // The handlers are subscribed after the Checked values above are set. The direct calls
            // below then bring the group boxes into line with the radio buttons.
            m_rbnSelectAuto.CheckedChanged += m_rbnSelectAuto_CheckedChanged;
            m_rbnSelectManual.CheckedChanged += m_rbnSelectManual_CheckedChanged;

            m_lvwSelectServer.SelectedIndexChanged += m_lvwSelectServer_SelectedIndexChanged;

            m_txtServerIp.TextChanged += m_txtServerManual_TextChanged;
            m_txtTcpPort.TextChanged += m_txtServerManual_TextChanged;
            m_txtHttpPort.TextChanged += m_txtServerManual_TextChanged;

            m_rbnSelectAuto_CheckedChanged( null, null );
            m_rbnSelectManual_CheckedChanged( null, null );

            // Default manual values. Each assignment raises TextChanged, which recomputes whether
            // Next is enabled.
            m_txtServerIp.Text = "localhost";
            m_txtTcpPort.Text = "8082";
            m_txtHttpPort.Text = "8443";
        }

        private void m_txtServerManual_TextChanged( object sender, EventArgs e )
        {
            // Only checks that all three fields are non-empty. Numeric and address checks wait
            // until ValidateSelectPage.
            m_cmdNext.Enabled =
                !String.IsNullOrEmpty( m_txtServerIp.Text ) &&
                !String.IsNullOrEmpty( m_txtTcpPort.Text ) &&
                !String.IsNullOrEmpty( m_txtHttpPort.Text );
        }

        private void m_lvwSelectServer_SelectedIndexChanged( object sender, EventArgs e )
        {
            // Next requires exactly one selected server.
            m_cmdNext.Enabled = m_lvwSelectServer.SelectedItems.Count == 1;
        }

        private void m_rbnSelectAuto_CheckedChanged( object sender, EventArgs e )
        {
            // Both radio buttons share a container, so switching raises both handlers. Each
            // handler enables only its own group and recomputes Next from that group's inputs.
            m_grpSelectAuto.Enabled = m_rbnSelectAuto.Checked;

            if( m_grpSelectAuto.Enabled )
            {
                m_grpSelectAuto.Focus();
                m_lvwSelectServer.Focus();
                m_lvwSelectServer_SelectedIndexChanged( null, null );
            }
        }

        private void m_rbnSelectManual_CheckedChanged( object sender, EventArgs e )
        {
            m_grpSelectManual.Enabled = m_rbnSelectManual.Checked;

            if( m_grpSelectManual.Enabled )
            {
                m_grpSelectManual.Focus();
                m_txtServerIp.Focus();
                m_txtServerManual_TextChanged( null, null );
            }
        }

        private void LoadSelectPage()
        {
            m_cmdBack.Enabled = true;
            m_cmdNext.Enabled = false;

            // Also removes the sample items that InitializeComponent placed in the list.
            m_lvwSelectServer.Items.Clear();
            m_lvwSelectServer.SelectedItems.Clear();

            foreach( ServerAvailable detectedServer in m_detectedServers )
            {
                // Image index 0 is the only image registered in the image list. The Tag keeps the
                // full server record for ValidateSelectPage.
                ListViewItem item = new ListViewItem( detectedServer.Hostname, 0 );
                item.Tag = detectedServer;
                m_lvwSelectServer.Items.Add( item );
            }

            if( m_lvwSelectServer.Items.Count != 0 )
            {
                m_rbnSelectAuto.Enabled = true;
                m_rbnSelectAuto.Checked = true;
                // Preselecting the first server raises SelectedIndexChanged, which enables Next.
                m_lvwSelectServer.Items[ 0 ].Selected = true;
            }
            else
            {
                // With nothing detected, manual entry is forced and the auto option is disabled.
                // If manual was already checked, no CheckedChanged fires, so Next is recomputed
                // explicitly from the fields that are already filled.
                m_rbnSelectManual.Checked = true;
                m_rbnSelectAuto.Enabled = false;
                m_txtServerManual_TextChanged( null, null );
            }
        }

        /// <summary>
        /// In auto mode this takes the selected list item's record. In manual mode it builds a
        /// record from the fields and returns false after showing a message when any field cannot
        /// be used.
        /// </summary>
        private bool ValidateSelectPage()
        {
            if( m_rbnSelectAuto.Checked )
                m_selectedServer = (ServerAvailable)m_lvwSelectServer.SelectedItems[ 0 ].Tag;
            else
            {
                ServerAvailable createdServer = new ServerAvailable();

                IPAddress validIpAddress = null;

                try
                {
                    if( IPAddress.TryParse( m_txtServerIp.Text, out validIpAddress ) )
                    {
                        // An IPv6 literal clears the address here, which sends it on to the
                        // name-resolution path below.
                        if( validIpAddress.AddressFamily != AddressFamily.InterNetwork )
                            validIpAddress = null;
                        else
                        {
                            createdServer.IPAddresses = new List< string > { validIpAddress.ToString() };

                            try
                            {
                                var hostEntry = Dns.GetHostEntry( validIpAddress );
                                if( hostEntry != null )
                                    createdServer.Hostname = hostEntry.HostName;
                            }
                            catch( Exception ex )
                            {
                                m_logger.Error( String.Format( "Error on parse ip address of hostName:{0}", m_txtServerIp.Text ), ex );
                            }
                        }
                    }
                }
                catch( Exception ex )
                {
                    m_logger.Error( String.Format( "Error on parse ip address of hostName:{0}", m_txtServerIp.Text ), ex );
                }

                // Treats the text as a host name: "localhost" fails TryParse and is resolved here.
                // Every resolved address is kept, and Hostname is the text as typed.
                if( validIpAddress == null )
                {
                    try
                    {
                        IPAddress[] hostAddresses = Dns.GetHostAddresses( m_txtServerIp.Text );

                        if( hostAddresses.Length > 0 )
                        {
                            // The first address only marks success. TestServerConnection later
                            // tries all of them in order.
                            validIpAddress = hostAddresses[ 0 ];
                            createdServer.Hostname = m_txtServerIp.Text;
                            createdServer.IPAddresses = hostAddresses.Select( e => e.ToString() ).ToList();
                        }
                    }
                    catch( Exception ex )
                    {
                        m_logger.Error( String.Format( "Error on parse GetHostAddresses:{0}", m_txtServerIp.Text ), ex );
                    }
                }

                if( validIpAddress == null )
                {
                    MessageBox.Show( "Invalid server IP address!", "Invalid Field", MessageBoxButtons.OK, MessageBoxIcon.Error );
                    return false;
                }

                // Int32.Parse throws on non-numeric text, and the catch turns that into a field
                // error.
                if( !String.IsNullOrEmpty( m_txtTcpPort.Text ) )
                    try
                    {
                        createdServer.TcpPort = Int32.Parse( m_txtTcpPort.Text );
                    }
                    catch
                    {
                        MessageBox.Show( "Invalid TCP port number!", "Invalid Field", MessageBoxButtons.OK, MessageBoxIcon.Error );
                        return false;
                    }

                if( !String.IsNullOrEmpty( m_txtHttpPort.Text ) )
                    try
                    {
                        createdServer.HttpPort = Int32.Parse( m_txtHttpPort.Text );
                    }
                    catch
                    {
                        MessageBox.Show( "Invalid HTTP port number!", "Invalid Field", MessageBoxButtons.OK, MessageBoxIcon.Error );
                        return false;
                    }

                // The record is assigned only after every check passes, so a failed validation
                // leaves the previous selection in place.
                m_selectedServer = createdServer;
            }

            return true;
        }

        #endregion

        #region Download page

        // methods

        private sealed class StepControl
        {
            /// <summary>
            /// Groups one progress row. Hide clears the row, Show displays only the text (in
            /// progress), and Done also shows the checkmark icon.
            /// </summary>
            public PictureBox Icon { get; private set; }
            public Label Label { get; private set; }
            public Label Status { get; private set; }

            public StepControl( PictureBox icon, Label label, Label status )
            {
                Icon = icon;
                Label = label;
                Status = status;
            }

            public void Hide()
            {
                Icon.Visible = Label.Visible = false;
            }

            public void Show()
            {
                Icon.Visible = false;
                Label.Visible = true;
            }

            public void Done()
            {
                Icon.Visible = Label.Visible = true;
            }

            public void SetLabel( string text )
            {
                Label.Text = text;
            }

            public void SetStatus( string status )
            {
                // The final row has no status label, so status updates for it are ignored.
                if( Status != null )
                    Status.Text = status;
            }
        }

        /// <summary>
        /// Keys 0 to 4 are the five work steps run by _Download, and key 5 is the final "Done" row.
        /// </summary>
        private Dictionary< int, StepControl > m_stepControls;
        private Thread m_threadDownload;

        /// <summary>
        /// TestServerConnection points these at the endpoint that answered, and DownloadClient
        /// reuses them. The steps therefore have to run in the order _Download uses.
        /// </summary>
        private FileServerDelegate m_fileServerDelegate;
        private IAutoUpdateDB m_autoUpdateDB;

        /// <summary>
        /// DownloadClient sets the archive path. InstallClient extracts it into the folder and then
        /// deletes the archive.
        /// </summary>
        private string m_clientInstallerPath;
        private string m_clientInstallerFolder;

        /// <summary>
        /// Created on first use, like m_appendLine.
        /// </summary>
        private DisplayStepDelegate m_displayStep;
        private DisplayStatusDelegate m_displayStatus;
        private DownloadDoneDelegate m_downloadDone;

        private void InitDownloadPage()
        {
            m_stepControls = new Dictionary< int, StepControl >();
            m_stepControls.Add( 0, new StepControl( m_picStep1, m_lblStep1, m_lblStatus1 ) );
            m_stepControls.Add( 1, new StepControl( m_picStep2, m_lblStep2, m_lblStatus2 ) );
            m_stepControls.Add( 2, new StepControl( m_picStep3, m_lblStep3, m_lblStatus3 ) );
            m_stepControls.Add( 3, new StepControl( m_picStep4, m_lblStep4, m_lblStatus4 ) );
            m_stepControls.Add( 4, new StepControl( m_picStep5, m_lblStep5, m_lblStatus5 ) );
            m_stepControls.Add( 5, new StepControl( m_picStep6, m_lblStep6, null ) );

            // Called once, before any remote proxy is created for the connection test.
            ClientChannel.RegisterChannel();
        }

        private void LoadDownloadPage()
        {
            m_cmdBack.Enabled = false;
            m_cmdNext.Enabled = false;
            // With Cancel disabled, FrmMain_FormClosing refuses to close the window until the done
            // page appears.
            m_cmdCancel.Enabled = false;

            foreach( StepControl stepControl in m_stepControls.Values )
                stepControl.Hide();

            m_threadDownload = new Thread( _Download );
            m_threadDownload.Name = "Download";
            // Runs as a background thread, so the form stays responsive and the thread does not
            // keep the process alive on its own.
            m_threadDownload.IsBackground = true;
            m_threadDownload.Start();
        }

        private void _Download()
        {
            // Each step marks its row as in progress, then done. The first failure jumps to the
            // done page with failure, and later steps never run.
            DisplayStep( 0, false );
            if( TestServerConnection() ) DisplayStep( 0, true ); else { DisplayDone( false ); return; }

            DisplayStep( 1, false );
            if( DownloadClient() ) DisplayStep( 1, true ); else { DisplayDone( false ); return; }

            DisplayStep( 2, false );
            if( InstallClient() ) DisplayStep( 2, true ); else { DisplayDone( false ); return; }

            DisplayStep( 3, false );
            if( AutoConfigureClient() ) DisplayStep( 3, true ); else { DisplayDone( false ); return; }

            DisplayStep( 4, false );
            if( LaunchClient() ) DisplayStep( 4, true ); else { DisplayDone( false ); return; }

            DisplayStep( 5, true );
            DisplayDone( true );
        }

        private bool TestServerConnection()
        {
            bool isConnected = false;

            VersionInfo clientVerInfo = new VersionInfo() { Product = ProductBasename, Major = 0, Minor = 0, Build = 0 };

            foreach( string ipAddress in m_selectedServer.IPAddresses )
            {
                string serverUri = String.Format( "gtcp://{0}:{1}", ipAddress, m_selectedServer.TcpPort );
                string loginProxyUri = String.Format( @"{0}/appService.rem", serverUri );
                // Activator.GetObject only builds a proxy. The first network call happens in
                // Handshake, so connection errors surface inside the try block.
                ILoginService loginService = (ILoginService)Activator.GetObject( typeof( ILoginService ), loginProxyUri );
                m_fileServerDelegate = new FileServerDelegate( String.Format( "{0}/fileServerProxy.rem", serverUri ), Path.GetTempPath() );
                string autoUpdateUri = String.Format( @"{0}/autoUpdateDB.rem", serverUri );
                m_autoUpdateDB = (IAutoUpdateDB)Activator.GetObject( typeof( IAutoUpdateDB ), autoUpdateUri );

                try
                {
                    Handshake( loginService, serverUri );
                    // The update-service call serves as a second test. An exception here also
                    // moves on to the next address.
                    clientVerInfo = m_autoUpdateDB.CheckVersionInfo( clientVerInfo );
                    m_selectedServerIPAddress = ipAddress;
                    isConnected = true;
                    break;
                }
                catch( Exception ex )
                {
                    m_logger.Error( "Failed to connect to server's TCP channel!", ex );
                }
            }

            if( !isConnected )
            {
                // The HTTP pass runs only if no address answered over TCP.
                foreach( string ipAddress in m_selectedServer.IPAddresses )
                {
                    string serverUri = String.Format( "ghttp://{0}:{1}", ipAddress, m_selectedServer.HttpPort );
                    string loginProxyUri = String.Format( @"{0}/appService.rem", serverUri );
                    ILoginService loginService = (ILoginService)Activator.GetObject( typeof( ILoginService ), loginProxyUri );
                    m_fileServerDelegate = new FileServerDelegate( String.Format( "{0}/fileServerProxy.rem", serverUri ), Path.GetTempPath() );
                    string autoUpdateUri = String.Format( @"{0}/autoUpdateDB.rem", serverUri );
                    m_autoUpdateDB = (IAutoUpdateDB)Activator.GetObject( typeof( IAutoUpdateDB ), autoUpdateUri );

                    try
                    {
                        Handshake( loginService, serverUri );
                        clientVerInfo = m_autoUpdateDB.CheckVersionInfo( clientVerInfo );
                        m_selectedServerIPAddress = ipAddress;
                        isConnected = true;
                        break;
                    }
                    catch( Exception ex )
                    {
                        m_logger.Error( "Failed to connect to server's HTTP channel!", ex );
                    }
                }
            }

            if( isConnected )
                return true;
            else
            {
                string error = String.Format( "Failed to connect to {0} server! Please check your server network or firewall settings and try again!", ProductBasename );
                MessageBox.Show( error, "Connection Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );

                return false;
            }
        }

        /// <summary>
        /// Creates a fresh RSA key pair and sends the public key. The server returns a session id
        /// and a password encrypted with it, and both are decrypted with the private key. If the
        /// decrypted id is not a valid Guid, this throws and the caller counts the attempt as
        /// failed.
        /// </summary>
        private void Handshake( ILoginService loginService, string uri )
        {
            string privateKey;
            string publicKey;

            RSACrypto.getKeyPairs( out privateKey, out publicKey );

            string serverPassword;
            bool useEncryptedChannel;
            string serverSessionId = loginService.Handshake( publicKey, out serverPassword, out useEncryptedChannel );
            string decrypt_sessionId = RSACrypto.decrypt( serverSessionId, privateKey );
            Guid loginSessionId = new Guid( decrypt_sessionId );
            string decrypt_password = RSACrypto.decrypt( serverPassword, privateKey );

            // Sets process-wide state: the encryption flag and a session stored with this
            // endpoint's URI. These are recorded before the next call to the update service on
            // that URI.
            ClientChannelSettings.Instance.UseEncryptedChannel = useEncryptedChannel;
            SessionManager.Instance.AddSession( new SessionInfo( loginSessionId, decrypt_password, uri ) );
        }

        private bool DownloadClient()
        {
            VersionInfo verInfo = new VersionInfo() { Product = ProductBasename, Major = 0, Minor = 0, Build = 0 };

            try
            {
                VersionInfo clientVerInfo = m_autoUpdateDB.CheckVersionInfo( verInfo );
                // A null version ends the step as a failure without a message box.
                if( clientVerInfo == null )
                    return false;

                IDownloader serverDownloader = new ServerDownloader( m_autoUpdateDB, m_fileServerDelegate );
                int serverDownloaderSpeed = serverDownloader.TestSpeed( clientVerInfo );

                IDownloader webDownloader = new WebDownloader();
                int webDownloaderSpeed = webDownloader.TestSpeed( clientVerInfo );

                // The server is used only when it is strictly faster. A tie, for example 500
                // against 500, chooses the web downloader.
                IDownloader actualDownloader = serverDownloaderSpeed > webDownloaderSpeed ? serverDownloader : webDownloader;

                // Subscribed before Download is called, so progress for the whole transfer reaches
                // the row.
                actualDownloader.DownloadProgressChanged += downloader_DownloadProgressChanged;

                m_clientInstallerPath = actualDownloader.Download( clientVerInfo );
            }
            catch
            {
                string error = String.Format( "Failed to download {0} Client package from your server!  Please check your server installation and try again!", ProductBasename );
                MessageBox.Show( error, "Download Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }

            return true;
        }

        private void downloader_DownloadProgressChanged( object sender, DownloadProgressEventArgs e )
        {
            // Shows progress on row 1. Example: 512 of 2048 bytes shows "25%". The division is
            // done in double, so a total of zero gives non-numeric text rather than an exception.
            DisplayStatus( 1, string.Format( "{0:0}%", ( e.BytesReceived * 100.0 ) / e.TotalBytesToReceive ) );
        }

        private bool InstallClient()
        {
            // Extract installer

            try
            {
                // A new Guid folder name keeps separate runs from extracting into the same
                // directory.
                m_clientInstallerFolder = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
                Directory.CreateDirectory( m_clientInstallerFolder );

                IZipLib zip = new ZipLib();
                zip.ExtractToDirectory( m_clientInstallerPath, m_clientInstallerFolder );
            }
            catch
            {
                string error = String.Format( "Failed to extract {0} Client package!  Please check your server installation and try again!", ProductBasename );
                MessageBox.Show( error, "Extract Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }

            // Reached only after a successful extraction. The archive is not needed once its
            // contents are on disk.
            Disk.SafeDelete( m_clientInstallerPath );

            try
            {
                string dotNetSetupPath = m_clientInstallerFolder + @"\Packages\DotNetSetup.exe";
                using( Process process = new Process() )
                {
                    process.StartInfo = new ProcessStartInfo( dotNetSetupPath );
                    if( !( process.Start() ) )
                    {
                        string error = String.Format( "Failed to launch {0} Client installer!  Please check your server installation and try again!", ProductBasename );
                        MessageBox.Show( error, "Install Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                        return false;
                    }
                    else
                    {
                        // wait for process exit
                        Invoke( new MethodInvoker( () =>
                        {
                            FrmInstallWait w = new FrmInstallWait();
                            w.WaitProcess = process;
                            w.ShowDialog( this );
                        } ) );

                        // If the process has not exited, reading ExitCode throws, and the outer
                        // catch reports a failed launch.
                        if( process.ExitCode != 0 )
                        {
                            string error = String.Format( "Failed to install {0} Client!  Please check your server installation and try again!", ProductBasename );
                            MessageBox.Show( error, "Install Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                            return false;
                        }
                    }
                }
            }
            catch
            {
                string error = String.Format( "Failed to launch {0} Client installer!  Please check your server installation and try again!", ProductBasename );
                MessageBox.Show( error, "Install Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }

            return true;
        }

        private bool AutoConfigureClient()
        {
            // update client's connection profile into AppData\Roaming
            try
            {
                // The profile store is an XML file in a subfolder of the user's roaming
                // application data.
                string appDataPath = Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData );
                string companyPath = Disk.InitDirectory( appDataPath, "InfoFlo" );
                string registryPath = Path.Combine( companyPath, "registry.xml" );

                XmlRegistry registry = new XmlRegistry();
                {
                    registry.Load( registryPath );

                    // The profile is named after the host name when one is known; otherwise the
                    // address that answered is used.
                    string connectionName = String.IsNullOrEmpty( m_selectedServer.Hostname ) ? m_selectedServerIPAddress : m_selectedServer.Hostname;
                    string connectionKey = @"Software\Welvifen Vision\InfoFlo\Connection\" + connectionName;
                    string connectionListString = registry.LoadKey( @"Software\Welvifen Vision\InfoFlo\Connection", "List" );
                    // The list of known profiles is one semicolon-separated value.
                    string[] connectionList = String.IsNullOrEmpty( connectionListString ) ? new string[] { } : connectionListString.Split( ';' );
                    bool isConnectionExist = Array.IndexOf( connectionList, connectionName ) != -1;

                    // Username and password placeholders are written only for new profiles, so an
                    // existing profile keeps its saved credentials.
                    if( !isConnectionExist )
                    {
                        registry.StoreKey( connectionKey, "Username", null );
                        registry.StoreKey( connectionKey, "Password", PELDEBEX.Library.Common.Encryption.EncryptRegistry( "" ) );
                    }

                    // The address and ports are written on every run, so an existing profile is
                    // updated to the endpoint that just answered.
                    registry.StoreKey( connectionKey, "ServerIP", m_selectedServerIPAddress );
                    registry.StoreKey( connectionKey, "ServerPortTcp", m_selectedServer.TcpPort.ToString() );
                    registry.StoreKey( connectionKey, "ServerPortHttp", m_selectedServer.HttpPort.ToString() );

                    if( !isConnectionExist )
                    {
                        registry.StoreBool( connectionKey, "Unsafe", false );
                        // A new profile becomes the default only when no profiles existed before.
                        registry.StoreBool( connectionKey, "IfDefault", connectionList.Length == 0 );
                        registry.StoreBool( connectionKey, "UseProxy", false );
                        registry.StoreKey( connectionKey, "ProxyServerIP", null );
                        registry.StoreKey( connectionKey, "ProxyServerPort", null );
                        registry.DeleteKey( String.Format( @"{0}\List", @"Software\Welvifen Vision\InfoFlo\Connection" ) );

                        // Appends the new name. Example: "a;b" with "c" becomes "a;b;c", and an
                        // empty list becomes just "c".
                        string newConnectionListString = String.IsNullOrEmpty( connectionListString ) ? connectionName : string.Format( "{0};{1}", connectionListString, connectionName );
                        registry.StoreKey( @"Software\Welvifen Vision\InfoFlo\Connection", "List", newConnectionListString );
                    }

                    return true;
                }
            }
            catch
            {
                MessageBox.Show( "Failed to store client connection profile!", "Client Profile Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }
        }

        private bool LaunchClient()
        {
            try
            {
                Guid productGuid = new Guid( "2EBDAC59-250D-41E8-A41A-973D9414CF38" );
                // The doubled braces escape literal braces, so the default Guid format is wrapped
                // in braces in the registry path.
                string regKey = String.Format( @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{{{0}}}", productGuid );
                using( RegistryKey key = Registry.LocalMachine.OpenSubKey( regKey ) )
                {
                    if( key == null )
                    {
                        string error = String.Format( "Failed to launch {0} Client!  Please check your client installation and try again!", ProductBasename );
                        MessageBox.Show( error, "Launch Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                        return false;
                    }

                    // A missing InstallLocation value makes ToString throw, and the catch reports
                    // a failed launch.
                    string installLocation = key.GetValue( "InstallLocation" ).ToString();
                    string clientPath = Path.Combine( installLocation, "Client.WinApp.exe" );

                    // Disposing the Process object releases its handle. The client it started
                    // keeps running.
                    using( Process process = new Process() )
                    {
                        process.StartInfo = new ProcessStartInfo( clientPath );
                        if( !( process.Start() ) )
                        {
                            string error = String.Format( "Failed to launch {0} Client!  Please check your client installation and try again!", ProductBasename );
                            MessageBox.Show( error, "Launch Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                            return false;
                        }
                    }
                }
            }
            catch
            {
                string error = String.Format( "Failed to launch {0} Client!  Please check your client installation and try again!", ProductBasename );
                MessageBox.Show( error, "Launch Failed", MessageBoxButtons.OK, MessageBoxIcon.Error );
                return false;
            }

            return true;
        }

        private void DisplayStep( int step, bool ifDone, string label )
        {
            if( InvokeRequired )
            {
                if( m_displayStep == null )
                    m_displayStep = _DisplayStep;

                BeginInvoke( m_displayStep, step, ifDone, label );
            }
            else
                _DisplayStep( step, ifDone, label );
        }

        /// <summary>
        /// Passes a null label, so the row keeps the text set by the designer or InitControls.
        /// </summary>
        private void DisplayStep( int step, bool ifDone )
        {
            if( InvokeRequired )
            {
                if( m_displayStep == null )
                    m_displayStep = _DisplayStep;

                BeginInvoke( m_displayStep, step, ifDone, null );
            }
            else
                _DisplayStep( step, ifDone, null );
        }

        private void _DisplayStep( int step, bool ifDone, string label )
        {
            // A step number outside the six rows is ignored.
            if( !m_stepControls.ContainsKey( step ) )
                return;

            StepControl stepControl = m_stepControls[ step ];
            if( ifDone )
                stepControl.Done();
            else
                stepControl.Show();

            // A label is replaced only when one is given.
            if( !String.IsNullOrEmpty( label ) )
                stepControl.SetLabel( label );
        }

        private void DisplayStatus( int step, string status )
        {
            if( InvokeRequired )
            {
                if( m_displayStatus == null )
                    m_displayStatus = _DisplayStatus;

                BeginInvoke( m_displayStatus, step, status );
            }
            else
                _DisplayStatus( step, status );
        }

        private void _DisplayStatus( int step, string status )
        {
            if( !m_stepControls.ContainsKey( step ) )
                return;

            StepControl stepControl = m_stepControls[ step ];
            stepControl.SetStatus( status );
        }

        /// <summary>
        /// Called from the worker thread at the end of _Download. BeginInvoke returns at once, so
        /// the thread can finish.
        /// </summary>
        private void DisplayDone( bool ifSuccessful )
        {
            if( InvokeRequired )
            {
                if( m_downloadDone == null )
                    m_downloadDone = _DownloadDone;

                BeginInvoke( m_downloadDone, ifSuccessful );
            }
            else
                _DownloadDone( ifSuccessful );
        }

        private void _DownloadDone( bool ifSuccessful )
        {
            // Set before the tab changes. Selecting the done tab raises SelectedIndexChanged,
            // which runs LoadDonePage and reads this flag.
            m_ifSuccessful = ifSuccessful;

            m_tabControl.SelectedTab = m_tpgDone;
        }

        #endregion

        #region Done page

        public void LoadDonePage()
        {
            // The "&Finish" text is what lets FrmMain_FormClosing allow closing again.
            m_cmdCancel.Text = "&Finish";
            m_cmdCancel.Enabled = true;

            if( m_ifSuccessful )
            {
                // {1} is the newline, used twice in a row to leave a blank line between sentences.
                m_lblDone.Text = String.Format( "Congratuations!{1}{1}{0}Client has been installed on your computer successfully!{1}{1}Click 'Finish' to exit.",
                    ProductBasename, Environment.NewLine );

                m_lblDone.ForeColor = Color.Green;
            }
            else
            {
                m_lblDone.Text = String.Format( "Failed to install {0} Client on your computer!{1}{1}Please check your {0} Server settings and try again!{1}{1}Click 'Finish' to exit.",
                    ProductBasename, Environment.NewLine );

                m_lblDone.ForeColor = Color.Red;
            }
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Concrete delegate types for BeginInvoke. Each signature matches the underscore method it
        /// wraps.
        /// </summary>
        private delegate void AppendLineDelegate( string line );
        private delegate void DisplayStatusDelegate( int step, string status );
        private delegate void DisplayStepDelegate( int step, bool ifDone, string label );
        private delegate void DownloadDoneDelegate( bool ifSuccessful );

        #endregion

        #region Designer

        /// <summary>
        /// Holds the image list so that Dispose releases it along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private TextBox m_txtDetect;
        private TabControl m_tabControl;
        private TabPage m_tpgDetect;
        private TabPage m_tpgSelect;
        private TabPage m_tpgDownload;
        private Panel m_pnlHeader;
        private PictureBox m_picTitle;
        private Label m_lblTitle;
        private TextBox m_txtHttpPort;
        private Label m_lblHttpPort;
        private TextBox m_txtTcpPort;
        private Label m_lblTcpPort;
        private TextBox m_txtServerIp;
        private Label m_lblServerIp;
        private RadioButton m_rbnSelectManual;
        private RadioButton m_rbnSelectAuto;
        private GroupBox m_grpSelectManual;
        private ImageList m_imageList;
        private GroupBox m_grpSelectAuto;
        private ListView m_lvwSelectServer;
        private Panel m_pnlBottom;
        private Button m_cmdBack;
        private Button m_cmdNext;
        private Button m_cmdCancel;
        private GroupBox m_grpBottomSeparator;
        private GroupBox m_grpTopSeparator;
        private PictureBox m_picStep1;
        private Label m_lblStep1;
        private PictureBox m_picStep6;
        private Label m_lblStep6;
        private PictureBox m_picStep5;
        private Label m_lblStep5;
        private PictureBox m_picStep4;
        private PictureBox m_picStep3;
        private Label m_lblStep3;
        private PictureBox m_picStep2;
        private Label m_lblStep2;
        private Label m_lblStep4;
        private TabPage m_tpgDone;
        private Label m_lblDone;
        private Label m_lblStatus5;
        private Label m_lblStatus4;
        private Label m_lblStatus3;
        private Label m_lblStatus2;
        private Label m_lblStatus1;

        protected override void Dispose( bool disposing )
        {
            // Disposes the designer components only on explicit disposal, then lets the base form
            // release its own resources.
            if( disposing && components != null )
                components.Dispose();

            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the fixed layout and starting texts. InitControls later replaces the product name
        /// in the texts, and LoadSelectPage removes the two sample list items.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( FrmMain ) );
            ListViewItem sampleItem1 = new ListViewItem( "alpha.example", 0 );
            ListViewItem sampleItem2 = new ListViewItem( "beta.example", 0 );
            m_imageList = new ImageList( components );
            m_pnlHeader = new Panel();
            m_grpTopSeparator = new GroupBox();
            m_lblTitle = new Label();
            m_picTitle = new PictureBox();
            m_pnlBottom = new Panel();
            m_grpBottomSeparator = new GroupBox();
            m_cmdCancel = new Button();
            m_cmdNext = new Button();
            m_cmdBack = new Button();
            m_tabControl = new TabControl();
            m_tpgDetect = new TabPage();
            m_txtDetect = new TextBox();
            m_tpgSelect = new TabPage();
            m_grpSelectAuto = new GroupBox();
            m_lvwSelectServer = new ListView();
            m_grpSelectManual = new GroupBox();
            m_lblServerIp = new Label();
            m_txtServerIp = new TextBox();
            m_lblTcpPort = new Label();
            m_txtTcpPort = new TextBox();
            m_txtHttpPort = new TextBox();
            m_lblHttpPort = new Label();
            m_rbnSelectManual = new RadioButton();
            m_rbnSelectAuto = new RadioButton();
            m_tpgDownload = new TabPage();
            m_lblStatus5 = new Label();
            m_lblStatus4 = new Label();
            m_lblStatus3 = new Label();
            m_lblStatus2 = new Label();
            m_lblStatus1 = new Label();
            m_picStep6 = new PictureBox();
            m_lblStep6 = new Label();
            m_picStep5 = new PictureBox();
            m_lblStep5 = new Label();
            m_picStep4 = new PictureBox();
            m_lblStep4 = new Label();
            m_picStep3 = new PictureBox();
            m_lblStep3 = new Label();
            m_picStep2 = new PictureBox();
            m_lblStep2 = new Label();
            m_picStep1 = new PictureBox();
            m_lblStep1 = new Label();
            m_tpgDone = new TabPage();
            m_lblDone = new Label();
            m_pnlHeader.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)m_picTitle ).BeginInit();
            m_pnlBottom.SuspendLayout();
            m_tabControl.SuspendLayout();
            m_tpgDetect.SuspendLayout();
            m_tpgSelect.SuspendLayout();
            m_grpSelectAuto.SuspendLayout();
            m_grpSelectManual.SuspendLayout();
            m_tpgDownload.SuspendLayout();
            ( (System.ComponentModel.ISupportInitialize)m_picStep6 ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep5 ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep4 ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep3 ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep2 ).BeginInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep1 ).BeginInit();
            m_tpgDone.SuspendLayout();
            SuspendLayout();

            // m_imageList
            m_imageList.ImageStream = (ImageListStreamer)resources.GetObject( "m_imageList.ImageStream" );
            m_imageList.TransparentColor = Color.Transparent;
            m_imageList.Images.SetKeyName( 0, "connected.ico" );

            // m_pnlHeader
            m_pnlHeader.BackColor = Color.White;
            m_pnlHeader.Controls.Add( m_grpTopSeparator );
            m_pnlHeader.Controls.Add( m_lblTitle );
            m_pnlHeader.Controls.Add( m_picTitle );
            m_pnlHeader.Dock = DockStyle.Top;
            m_pnlHeader.Location = new Point( 0, 0 );
            m_pnlHeader.Name = "m_pnlHeader";
            m_pnlHeader.Size = new Size( 450, 73 );
            m_pnlHeader.TabIndex = 0;

            // m_grpTopSeparator
            m_grpTopSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_grpTopSeparator.Location = new Point( 0, 71 );
            m_grpTopSeparator.Name = "m_grpTopSeparator";
            m_grpTopSeparator.Size = new Size( 452, 2 );
            m_grpTopSeparator.TabIndex = 5;
            m_grpTopSeparator.TabStop = false;

            // m_lblTitle
            m_lblTitle.AutoSize = true;
            m_lblTitle.Font = new Font( "Microsoft Sans Serif", 10F, FontStyle.Bold );
            m_lblTitle.Location = new Point( 20, 20 );
            m_lblTitle.Name = "m_lblTitle";
            m_lblTitle.Size = new Size( 316, 17 );
            m_lblTitle.TabIndex = 1;
            m_lblTitle.Text = "Client installation and configuration wizard";

            // m_picTitle
            m_picTitle.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            m_picTitle.Image = Resources.Logo;
            m_picTitle.Location = new Point( 350, -2 );
            m_picTitle.Name = "m_picTitle";
            m_picTitle.Size = new Size( 64, 64 );
            m_picTitle.SizeMode = PictureBoxSizeMode.AutoSize;
            m_picTitle.TabIndex = 0;
            m_picTitle.TabStop = false;

            // m_pnlBottom
            m_pnlBottom.Controls.Add( m_grpBottomSeparator );
            m_pnlBottom.Controls.Add( m_cmdCancel );
            m_pnlBottom.Controls.Add( m_cmdNext );
            m_pnlBottom.Controls.Add( m_cmdBack );
            m_pnlBottom.Dock = DockStyle.Bottom;
            m_pnlBottom.Location = new Point( 0, 398 );
            m_pnlBottom.Name = "m_pnlBottom";
            m_pnlBottom.Size = new Size( 450, 50 );
            m_pnlBottom.TabIndex = 2;

            // m_grpBottomSeparator
            m_grpBottomSeparator.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            m_grpBottomSeparator.Location = new Point( 0, 0 );
            m_grpBottomSeparator.Name = "m_grpBottomSeparator";
            m_grpBottomSeparator.Size = new Size( 450, 2 );
            m_grpBottomSeparator.TabIndex = 4;
            m_grpBottomSeparator.TabStop = false;

            // m_cmdCancel
            m_cmdCancel.Location = new Point( 353, 13 );
            m_cmdCancel.Name = "m_cmdCancel";
            m_cmdCancel.Size = new Size( 80, 24 );
            m_cmdCancel.TabIndex = 2;
            m_cmdCancel.Text = "&Cancel";
            m_cmdCancel.UseVisualStyleBackColor = true;

            // m_cmdNext
            m_cmdNext.Location = new Point( 263, 13 );
            m_cmdNext.Name = "m_cmdNext";
            m_cmdNext.Size = new Size( 80, 24 );
            m_cmdNext.TabIndex = 1;
            m_cmdNext.Text = "&Next >";
            m_cmdNext.UseVisualStyleBackColor = true;

            // m_cmdBack
            m_cmdBack.Location = new Point( 180, 13 );
            m_cmdBack.Name = "m_cmdBack";
            m_cmdBack.Size = new Size( 80, 24 );
            m_cmdBack.TabIndex = 0;
            m_cmdBack.Text = "< &Back";
            m_cmdBack.UseVisualStyleBackColor = true;

            // m_tabControl
            m_tabControl.Appearance = TabAppearance.FlatButtons;
            m_tabControl.Controls.Add( m_tpgDetect );
            m_tabControl.Controls.Add( m_tpgSelect );
            m_tabControl.Controls.Add( m_tpgDownload );
            m_tabControl.Controls.Add( m_tpgDone );
            m_tabControl.Dock = DockStyle.Fill;
            m_tabControl.HideTabs = true;
            m_tabControl.Location = new Point( 0, 73 );
            m_tabControl.Multiline = true;
            m_tabControl.Name = "m_tabControl";
            m_tabControl.SelectedIndex = 0;
            m_tabControl.Size = new Size( 450, 325 );
            m_tabControl.TabIndex = 1;

            // m_tpgDetect
            m_tpgDetect.Controls.Add( m_txtDetect );
            m_tpgDetect.Location = new Point( 0, 0 );
            m_tpgDetect.Name = "m_tpgDetect";
            m_tpgDetect.Padding = new Padding( 3 );
            m_tpgDetect.Size = new Size( 450, 325 );
            m_tpgDetect.TabIndex = 0;
            m_tpgDetect.Text = "Detect";
            m_tpgDetect.UseVisualStyleBackColor = true;

            // m_txtDetect
            m_txtDetect.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_txtDetect.BackColor = SystemColors.Window;
            m_txtDetect.Location = new Point( 16, 17 );
            m_txtDetect.Multiline = true;
            m_txtDetect.Name = "m_txtDetect";
            m_txtDetect.ReadOnly = true;
            m_txtDetect.Size = new Size( 418, 289 );
            m_txtDetect.TabIndex = 1;

            // m_tpgSelect
            m_tpgSelect.Controls.Add( m_grpSelectAuto );
            m_tpgSelect.Controls.Add( m_grpSelectManual );
            m_tpgSelect.Controls.Add( m_rbnSelectManual );
            m_tpgSelect.Controls.Add( m_rbnSelectAuto );
            m_tpgSelect.Location = new Point( 0, 0 );
            m_tpgSelect.Name = "m_tpgSelect";
            m_tpgSelect.Padding = new Padding( 3 );
            m_tpgSelect.Size = new Size( 450, 325 );
            m_tpgSelect.TabIndex = 1;
            m_tpgSelect.Text = "Select";
            m_tpgSelect.UseVisualStyleBackColor = true;

            // m_grpSelectAuto
            m_grpSelectAuto.Controls.Add( m_lvwSelectServer );
            m_grpSelectAuto.Location = new Point( 50, 46 );
            m_grpSelectAuto.Name = "m_grpSelectAuto";
            m_grpSelectAuto.Size = new Size( 368, 81 );
            m_grpSelectAuto.TabIndex = 1;
            m_grpSelectAuto.TabStop = false;

            // m_lvwSelectServer
            m_lvwSelectServer.BorderStyle = BorderStyle.None;
            m_lvwSelectServer.HideSelection = false;
            m_lvwSelectServer.Items.AddRange( new ListViewItem[] { sampleItem1, sampleItem2 } );
            m_lvwSelectServer.LargeImageList = m_imageList;
            m_lvwSelectServer.Location = new Point( 6, 12 );
            m_lvwSelectServer.MultiSelect = false;
            m_lvwSelectServer.Name = "m_lvwSelectServer";
            m_lvwSelectServer.Size = new Size( 356, 63 );
            m_lvwSelectServer.TabIndex = 0;
            m_lvwSelectServer.UseCompatibleStateImageBehavior = false;

            // m_grpSelectManual
            m_grpSelectManual.Controls.Add( m_lblServerIp );
            m_grpSelectManual.Controls.Add( m_txtServerIp );
            m_grpSelectManual.Controls.Add( m_lblTcpPort );
            m_grpSelectManual.Controls.Add( m_txtTcpPort );
            m_grpSelectManual.Controls.Add( m_txtHttpPort );
            m_grpSelectManual.Controls.Add( m_lblHttpPort );
            m_grpSelectManual.Location = new Point( 49, 174 );
            m_grpSelectManual.Name = "m_grpSelectManual";
            m_grpSelectManual.Size = new Size( 369, 129 );
            m_grpSelectManual.TabIndex = 3;
            m_grpSelectManual.TabStop = false;

            // m_lblServerIp
            m_lblServerIp.AutoSize = true;
            m_lblServerIp.Location = new Point( 23, 31 );
            m_lblServerIp.Name = "m_lblServerIp";
            m_lblServerIp.Size = new Size( 54, 13 );
            m_lblServerIp.TabIndex = 0;
            m_lblServerIp.Text = "Server IP:";

            // m_txtServerIp
            m_txtServerIp.Location = new Point( 95, 28 );
            m_txtServerIp.Name = "m_txtServerIp";
            m_txtServerIp.Size = new Size( 215, 20 );
            m_txtServerIp.TabIndex = 1;

            // m_lblTcpPort
            m_lblTcpPort.AutoSize = true;
            m_lblTcpPort.Location = new Point( 23, 60 );
            m_lblTcpPort.Name = "m_lblTcpPort";
            m_lblTcpPort.Size = new Size( 52, 13 );
            m_lblTcpPort.TabIndex = 2;
            m_lblTcpPort.Text = "TCP port:";

            // m_txtTcpPort
            m_txtTcpPort.Location = new Point( 95, 57 );
            m_txtTcpPort.Name = "m_txtTcpPort";
            m_txtTcpPort.Size = new Size( 215, 20 );
            m_txtTcpPort.TabIndex = 3;

            // m_txtHttpPort
            m_txtHttpPort.Location = new Point( 95, 87 );
            m_txtHttpPort.Name = "m_txtHttpPort";
            m_txtHttpPort.Size = new Size( 215, 20 );
            m_txtHttpPort.TabIndex = 5;

            // m_lblHttpPort
            m_lblHttpPort.AutoSize = true;
            m_lblHttpPort.Location = new Point( 23, 90 );
            m_lblHttpPort.Name = "m_lblHttpPort";
            m_lblHttpPort.Size = new Size( 60, 13 );
            m_lblHttpPort.TabIndex = 4;
            m_lblHttpPort.Text = "HTTP port:";

            // m_rbnSelectManual
            m_rbnSelectManual.AutoSize = true;
            m_rbnSelectManual.Location = new Point( 25, 151 );
            m_rbnSelectManual.Name = "m_rbnSelectManual";
            m_rbnSelectManual.Size = new Size( 316, 17 );
            m_rbnSelectManual.TabIndex = 2;
            m_rbnSelectManual.Text = "  Or manually enter the InfoFlo Server using the following form:";
            m_rbnSelectManual.UseVisualStyleBackColor = true;

            // m_rbnSelectAuto
            m_rbnSelectAuto.AutoSize = true;
            m_rbnSelectAuto.Checked = true;
            m_rbnSelectAuto.Location = new Point( 25, 23 );
            m_rbnSelectAuto.Name = "m_rbnSelectAuto";
            m_rbnSelectAuto.Size = new Size( 217, 17 );
            m_rbnSelectAuto.TabIndex = 0;
            m_rbnSelectAuto.TabStop = true;
            m_rbnSelectAuto.Text = "  Select the InfoFlo Server to connect to:";
            m_rbnSelectAuto.UseVisualStyleBackColor = true;

            // m_tpgDownload
            m_tpgDownload.Controls.Add( m_lblStatus5 );
            m_tpgDownload.Controls.Add( m_lblStatus4 );
            m_tpgDownload.Controls.Add( m_lblStatus3 );
            m_tpgDownload.Controls.Add( m_lblStatus2 );
            m_tpgDownload.Controls.Add( m_lblStatus1 );
            m_tpgDownload.Controls.Add( m_picStep6 );
            m_tpgDownload.Controls.Add( m_lblStep6 );
            m_tpgDownload.Controls.Add( m_picStep5 );
            m_tpgDownload.Controls.Add( m_lblStep5 );
            m_tpgDownload.Controls.Add( m_picStep4 );
            m_tpgDownload.Controls.Add( m_lblStep4 );
            m_tpgDownload.Controls.Add( m_picStep3 );
            m_tpgDownload.Controls.Add( m_lblStep3 );
            m_tpgDownload.Controls.Add( m_picStep2 );
            m_tpgDownload.Controls.Add( m_lblStep2 );
            m_tpgDownload.Controls.Add( m_picStep1 );
            m_tpgDownload.Controls.Add( m_lblStep1 );
            m_tpgDownload.Location = new Point( 0, 0 );
            m_tpgDownload.Name = "m_tpgDownload";
            m_tpgDownload.Padding = new Padding( 3 );
            m_tpgDownload.Size = new Size( 450, 325 );
            m_tpgDownload.TabIndex = 2;
            m_tpgDownload.Text = "Download";
            m_tpgDownload.UseVisualStyleBackColor = true;

            // m_lblStatus5
            m_lblStatus5.AutoSize = true;
            m_lblStatus5.Location = new Point( 232, 191 );
            m_lblStatus5.Name = "m_lblStatus5";
            m_lblStatus5.Size = new Size( 0, 13 );
            m_lblStatus5.TabIndex = 16;

            // m_lblStatus4
            m_lblStatus4.AutoSize = true;
            m_lblStatus4.Location = new Point( 346, 156 );
            m_lblStatus4.Name = "m_lblStatus4";
            m_lblStatus4.Size = new Size( 0, 13 );
            m_lblStatus4.TabIndex = 15;

            // m_lblStatus3
            m_lblStatus3.AutoSize = true;
            m_lblStatus3.Location = new Point( 223, 121 );
            m_lblStatus3.Name = "m_lblStatus3";
            m_lblStatus3.Size = new Size( 0, 13 );
            m_lblStatus3.TabIndex = 14;

            // m_lblStatus2
            m_lblStatus2.AutoSize = true;
            m_lblStatus2.Location = new Point( 264, 86 );
            m_lblStatus2.Name = "m_lblStatus2";
            m_lblStatus2.Size = new Size( 0, 13 );
            m_lblStatus2.TabIndex = 13;

            // m_lblStatus1
            m_lblStatus1.AutoSize = true;
            m_lblStatus1.Location = new Point( 242, 51 );
            m_lblStatus1.Name = "m_lblStatus1";
            m_lblStatus1.Size = new Size( 0, 13 );
            m_lblStatus1.TabIndex = 12;

            // m_picStep6
            m_picStep6.Image = Resources.checkmark;
            m_picStep6.Location = new Point( 63, 224 );
            m_picStep6.Name = "m_picStep6";
            m_picStep6.Size = new Size( 16, 16 );
            m_picStep6.SizeMode = PictureBoxSizeMode.AutoSize;
            m_picStep6.TabIndex = 11;
            m_picStep6.TabStop = false;

            // m_lblStep6
            m_lblStep6.AutoSize = true;
            m_lblStep6.Location = new Point( 97, 226 );
            m_lblStep6.Name = "m_lblStep6";
            m_lblStep6.Size = new Size( 36, 13 );
            m_lblStep6.TabIndex = 10;
            m_lblStep6.Text = "Done!";

            // m_picStep5
            m_picStep5.Image = Resources.checkmark;
            m_picStep5.Location = new Point( 63, 189 );
            m_picStep5.Name = "m_picStep5";
            m_picStep5.Size = new Size( 16, 16 );
            m_picStep5.SizeMode = PictureBoxSizeMode.AutoSize;
            m_picStep5.TabIndex = 9;
            m_picStep5.TabStop = false;

            // m_lblStep5
            m_lblStep5.AutoSize = true;
            m_lblStep5.Location = new Point( 97, 191 );
            m_lblStep5.Name = "m_lblStep5";
            m_lblStep5.Size = new Size( 129, 13 );
            m_lblStep5.TabIndex = 8;
            m_lblStep5.Text = "Launching InfoFlo client...";

            // m_picStep4
            m_picStep4.Image = Resources.checkmark;
            m_picStep4.Location = new Point( 63, 154 );
            m_picStep4.Name = "m_picStep4";
            m_picStep4.Size = new Size( 16, 16 );
            m_picStep4.SizeMode = PictureBoxSizeMode.AutoSize;
            m_picStep4.TabIndex = 7;
            m_picStep4.TabStop = false;

            // m_lblStep4
            m_lblStep4.AutoSize = true;
            m_lblStep4.Location = new Point( 97, 156 );
            m_lblStep4.Name = "m_lblStep4";
            m_lblStep4.Size = new Size( 243, 13 );
            m_lblStep4.TabIndex = 6;
            m_lblStep4.Text = "Auto-configuring InfoFlo client connection profile...";

            // m_picStep3
            m_picStep3.Image = Resources.checkmark;
            m_picStep3.Location = new Point( 63, 119 );
            m_picStep3.Name = "m_picStep3";
            m_picStep3.Size = new Size( 16, 16 );
            m_picStep3.SizeMode = PictureBoxSizeMode.AutoSize;
            m_picStep3.TabIndex = 5;
            m_picStep3.TabStop = false;

            // m_lblStep3
            m_lblStep3.AutoSize = true;
            m_lblStep3.Location = new Point( 97, 121 );
            m_lblStep3.Name = "m_lblStep3";
            m_lblStep3.Size = new Size( 120, 13 );
            m_lblStep3.TabIndex = 4;
            m_lblStep3.Text = "Installing InfoFlo client...";

            // m_picStep2
            m_picStep2.Image = Resources.checkmark;
            m_picStep2.Location = new Point( 63, 84 );
            m_picStep2.Name = "m_picStep2";
            m_picStep2.Size = new Size( 16, 16 );
            m_picStep2.SizeMode = PictureBoxSizeMode.AutoSize;
            m_picStep2.TabIndex = 3;
            m_picStep2.TabStop = false;

            // m_lblStep2
            m_lblStep2.AutoSize = true;
            m_lblStep2.Location = new Point( 97, 86 );
            m_lblStep2.Name = "m_lblStep2";
            m_lblStep2.Size = new Size( 161, 13 );
            m_lblStep2.TabIndex = 2;
            m_lblStep2.Text = "Downloading client from server...";

            // m_picStep1
            m_picStep1.Image = Resources.checkmark;
            m_picStep1.Location = new Point( 63, 49 );
            m_picStep1.Name = "m_picStep1";
            m_picStep1.Size = new Size( 16, 16 );
            m_picStep1.SizeMode = PictureBoxSizeMode.AutoSize;
            m_picStep1.TabIndex = 1;
            m_picStep1.TabStop = false;

            // m_lblStep1
            m_lblStep1.AutoSize = true;
            m_lblStep1.Location = new Point( 97, 51 );
            m_lblStep1.Name = "m_lblStep1";
            m_lblStep1.Size = new Size( 139, 13 );
            m_lblStep1.TabIndex = 0;
            m_lblStep1.Text = "Testing server connection...";

            // m_tpgDone
            m_tpgDone.Controls.Add( m_lblDone );
            m_tpgDone.Location = new Point( 0, 0 );
            m_tpgDone.Name = "m_tpgDone";
            m_tpgDone.Padding = new Padding( 3 );
            m_tpgDone.Size = new Size( 450, 325 );
            m_tpgDone.TabIndex = 3;
            m_tpgDone.UseVisualStyleBackColor = true;

            // m_lblDone
            m_lblDone.Font = new Font( "Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 134 );
            m_lblDone.Location = new Point( 64, 83 );
            m_lblDone.Name = "m_lblDone";
            m_lblDone.Size = new Size( 327, 110 );
            m_lblDone.TabIndex = 11;
            m_lblDone.Text = "Done!";

            // FrmMain
            AutoScaleDimensions = new SizeF( 6F, 13F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 450, 448 );
            Controls.Add( m_tabControl );
            Controls.Add( m_pnlBottom );
            Controls.Add( m_pnlHeader );
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (System.Drawing.Icon)resources.GetObject( "$this.Icon" );
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmMain";
            Text = "InfoFlo Client Setup";

            m_pnlHeader.ResumeLayout( false );
            m_pnlHeader.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)m_picTitle ).EndInit();
            m_pnlBottom.ResumeLayout( false );
            m_tabControl.ResumeLayout( false );
            m_tpgDetect.ResumeLayout( false );
            m_tpgDetect.PerformLayout();
            m_tpgSelect.ResumeLayout( false );
            m_tpgSelect.PerformLayout();
            m_grpSelectAuto.ResumeLayout( false );
            m_grpSelectManual.ResumeLayout( false );
            m_grpSelectManual.PerformLayout();
            m_tpgDownload.ResumeLayout( false );
            m_tpgDownload.PerformLayout();
            ( (System.ComponentModel.ISupportInitialize)m_picStep6 ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep5 ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep4 ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep3 ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep2 ).EndInit();
            ( (System.ComponentModel.ISupportInitialize)m_picStep1 ).EndInit();
            m_tpgDone.ResumeLayout( false );
            ResumeLayout( false );
        }

        #endregion
    }
}
