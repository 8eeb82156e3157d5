using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Library.Registry;
using PELDEBEX.ServerCluster.Channel.Secure;
using Xunit;

namespace PELDEBEX.Deploy.ClientDownload.Tests
{
    [Collection( "stand-in server" )]
    public class WizardTests
    {
        /// <summary>
        /// Root of the saved connections: its List value holds host names separated by ';', and
        /// each host has a subkey with its address, ports, user name and password.
        /// </summary>
        private const string ConnectionKey = @"Software\Welvifen Vision\InfoFlo\Connection";

        private readonly StandInServer m_server;

        public WizardTests( StandInServer server )
        {
            m_server = server;
        }

        [Fact]
        public void Start_OpensTheDetectPage()
        {
            using( Wizard wizard = new Wizard() )
            {
                Assert.Equal( "InfoFlo Client Setup", wizard.Form.Text );
                Assert.NotNull( wizard.Form.Icon );
                Assert.NotNull( wizard.Get< PictureBox >( "m_picTitle" ).Image );
                Assert.Equal( "m_tpgDetect", wizard.Page );
                Assert.StartsWith( "Detecting InfoFlo servers on your network...", wizard.Get< TextBox >( "m_txtDetect" ).Text );
                Assert.False( wizard.Get< Button >( "m_cmdBack" ).Enabled );
                Assert.False( wizard.Get< Button >( "m_cmdNext" ).Enabled );
                Assert.True( wizard.Get< Button >( "m_cmdCancel" ).Enabled );

                // Waiting for the select page lets detection finish before the wizard is disposed,
                // and fails the test if it takes longer than the limit.
                wizard.WaitForPage( "m_tpgSelect", 15 );
            }
        }

        [Fact]
        public void Detect_LogsEachServerOnceAndListsIt()
        {
            using( Wizard wizard = new Wizard() )
            {
                wizard.WaitForPage( "m_tpgSelect", 15 );

                // The server broadcasts again and again, so a single Found line shows that repeats
                // from one server are logged only once.
                string[] found = wizard.Get< TextBox >( "m_txtDetect" ).Text.Split( new[] { "\r\n" }, StringSplitOptions.None ).Where( l => l.StartsWith( "Found" ) ).ToArray();
                // The expected line gives the host, its address, the TCP port and the HTTP port,
                // in that order.
                Assert.Equal( new[] { "Found InfoFlo server on " + StandInServer.Host + ", 127.0.0.1, 8082, 8443..." }, found );

                // Single fails on an empty list and on one with more than one item, so exactly one
                // server must be listed.
                ListViewItem item = wizard.Get< ListView >( "m_lvwSelectServer" ).Items.Cast< ListViewItem >().Single();
                Assert.Equal( StandInServer.Host, item.Text );
                Assert.True( item.Selected );
                Assert.True( wizard.Get< RadioButton >( "m_rbnSelectAuto" ).Checked );
                Assert.True( wizard.Get< Button >( "m_cmdNext" ).Enabled );
            }
        }

        [Fact]
        public void Select_ManualEntryNeedsEveryFieldAndValidValues()
        {
            using( MessageBoxes messageBoxes = new MessageBoxes() )
            using( Wizard wizard = new Wizard() )
            {
                wizard.WaitForPage( "m_tpgSelect", 15 );
                Button next = wizard.Get< Button >( "m_cmdNext" );
                TextBox address = wizard.Get< TextBox >( "m_txtServerIp" );
                TextBox tcpPort = wizard.Get< TextBox >( "m_txtTcpPort" );
                TextBox httpPort = wizard.Get< TextBox >( "m_txtHttpPort" );
                // Next depends only on whether the fields are empty: a name under the reserved
                // .invalid domain still enables it, and the values are checked only when it is
                // clicked.
                wizard.Get< RadioButton >( "m_rbnSelectManual" ).Checked = true;
                Assert.True( next.Enabled );

                address.Text = "";
                Assert.False( next.Enabled );
                address.Text = "no-such-host.invalid";
                tcpPort.Text = "";
                Assert.False( next.Enabled );
                tcpPort.Text = "8082";
                Assert.True( next.Enabled );

                // Three clicks, each with exactly one bad field: an unresolvable name, then a
                // non-numeric TCP port, then a non-numeric HTTP port.
                next.PerformClick();
                address.Text = "127.0.0.1";
                tcpPort.Text = "tcp";
                next.PerformClick();
                tcpPort.Text = "8082";
                httpPort.Text = "http";
                next.PerformClick();
                // Waits until three boxes have been recorded, failing with that description once
                // the limit passes.
                wizard.WaitFor( () => messageBoxes.Shown.Length == 3, 5, "three message boxes" );

                // The order of the messages follows the order of the bad fields, and the wizard
                // stays on the select page after each of them.
                Assert.Equal( new[] { "Invalid Field: Invalid server IP address!", "Invalid Field: Invalid TCP port number!", "Invalid Field: Invalid HTTP port number!" }, messageBoxes.Shown );
                Assert.Equal( "m_tpgSelect", wizard.Page );
            }
        }

        [Fact]
        public void Wizard_InstallsConfiguresAndLaunchesTheClientFromTheDetectedServer()
        {
            using( MessageBoxes messageBoxes = new MessageBoxes() )
            using( Wizard wizard = new Wizard() )
            {
                wizard.WaitForPage( "m_tpgSelect", 15 );
                wizard.Get< Button >( "m_cmdNext" ).PerformClick();
                // Next on the select page with automatic selection uses the detected server;
                // install, configuration and launch must all finish within the limit.
                wizard.WaitForPage( "m_tpgDone", 60 );

                Assert.Empty( messageBoxes.Shown );
                // The handshake with the default server asked for the encrypted channel, and the
                // client's setting now follows that answer.
                Assert.True( ClientChannelSettings.Instance.UseEncryptedChannel );
                // The web download reports its progress from pool threads: the last shown need not be the last sent.
                Assert.Matches( "^[0-9]+%$", wizard.Get< Label >( "m_lblStatus2" ).Text );
                Label done = wizard.Get< Label >( "m_lblDone" );
                Assert.StartsWith( "Congratuations!", done.Text );
                Assert.Equal( Color.Green, done.ForeColor );
                // The installed client shows it started by creating this log.
                wizard.WaitFor( () => File.Exists( m_server.ClientStartedLog ), 10, "the client to start" );

                string profileKey = ConnectionKey + @"\" + StandInServer.Host;
                XmlRegistry registry = new XmlRegistry();
                registry.Load( m_server.RegistryFile );
                // Assert.Single with a value passes only when exactly one entry equals the host;
                // other hosts may also be listed.
                Assert.Single( registry.LoadKey( ConnectionKey, "List" ).Split( ';' ), StandInServer.Host );
                Assert.Equal( "127.0.0.1", registry.LoadKey( profileKey, "ServerIP" ) );
                Assert.Equal( "8082", registry.LoadKey( profileKey, "ServerPortTcp" ) );
                Assert.Equal( "8443", registry.LoadKey( profileKey, "ServerPortHttp" ) );
                string password = registry.LoadKey( profileKey, "Password" );
                Assert.NotEmpty( password );

                // A second profile for the same server keeps the user's name and password and is listed once.
                registry.StoreKey( profileKey, "Username", "alice" );
                // AutoConfigureClient is private to the form, so it is called through reflection,
                // and true is expected as its result.
                Assert.True( (bool)typeof( FrmMain ).GetMethod( "AutoConfigureClient", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( wizard.Form, null ) );
                // Reloaded so that the assertions read what AutoConfigureClient left in the file.
                registry.Load( m_server.RegistryFile );
                Assert.Equal( "alice", registry.LoadKey( profileKey, "Username" ) );
                Assert.Equal( password, registry.LoadKey( profileKey, "Password" ) );
                Assert.Single( registry.LoadKey( ConnectionKey, "List" ).Split( ';' ), StandInServer.Host );

                wizard.Get< Button >( "m_cmdCancel" ).PerformClick();
                // Cancel on the done page closes the form, and closing disposes it.
                Assert.True( wizard.Form.IsDisposed );
            }
        }

        [Fact]
        public void Connection_WithoutEncryption_DownloadsFromTheServersFileServer()
        {
            // No web server of its own, and a version that the other server's web server lacks.
            Process plainServer = m_server.Start( "Hostname=infoflo-plain", "TcpPort=9082", "HttpPort=9443", "WebPort=0", "Version=2.0.0", "UseEncryptedChannel=false", "BroadcastTarget=127.0.0.1:9083" );

            using( MessageBoxes messageBoxes = new MessageBoxes() )
            using( Wizard wizard = new Wizard() )
            {
                wizard.EnterServer( "127.0.0.1", "9082", "9443" );
                wizard.WaitForPage( "m_tpgDone", 60 );

                Assert.Empty( messageBoxes.Shown );
                Assert.False( ClientChannelSettings.Instance.UseEncryptedChannel );
                // An exact 100% is expected here, unlike the web download above, whose last shown
                // value may lag.
                Assert.Equal( "100%", wizard.Get< Label >( "m_lblStatus2" ).Text );
                Assert.Equal( Color.Green, wizard.Get< Label >( "m_lblDone" ).ForeColor );

                // A server that goes away before the download fails the step, not the program.
                plainServer.Kill();
                plainServer.WaitForExit();
                // With the server gone, the private DownloadClient must return false after one
                // message box rather than throw.
                Assert.False( (bool)typeof( FrmMain ).GetMethod( "DownloadClient", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( wizard.Form, null ) );
                Assert.Equal( "Download Failed: Failed to download InfoFlo Client package from your server!  Please check your server installation and try again!", messageBoxes.Shown.Single() );
            }
        }

        [Fact]
        public void Connection_FallsBackToHttpWhenTcpFails()
        {
            using( MessageBoxes messageBoxes = new MessageBoxes() )
            using( Wizard wizard = new Wizard() )
            {
                // Port 1 is expected to refuse the TCP connection, leaving HTTP on 8443 as the
                // only way in.
                wizard.EnterServer( "127.0.0.1", "1", "8443" );
                wizard.WaitForPage( "m_tpgDone", 60 );

                Assert.Empty( messageBoxes.Shown );
                // A session registered under the ghttp address shows that the handshake went over
                // HTTP.
                Assert.NotNull( SessionManager.Instance.GetSessionByUri( "ghttp://127.0.0.1:8443" ) );
                Assert.Equal( Color.Green, wizard.Get< Label >( "m_lblDone" ).ForeColor );
            }
        }

        [Fact]
        public void Connection_FailsOnWrongPorts()
        {
            using( MessageBoxes messageBoxes = new MessageBoxes() )
            using( Wizard wizard = new Wizard() )
            {
                // Both ports are wrong, so both TCP and HTTP fail; the run still reaches the done
                // page, this time showing the failure in red.
                wizard.EnterServer( "127.0.0.1", "1", "2" );
                wizard.WaitForPage( "m_tpgDone", 60 );

                Assert.Equal( "Connection Failed: Failed to connect to InfoFlo server! Please check your server network or firewall settings and try again!", messageBoxes.Shown.Single() );
                Label done = wizard.Get< Label >( "m_lblDone" );
                Assert.StartsWith( "Failed to install InfoFlo Client on your computer!", done.Text );
                Assert.Equal( Color.Red, done.ForeColor );
            }
        }
    }
}
