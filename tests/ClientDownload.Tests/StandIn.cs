using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.Deploy.ClientDownload;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace PELDEBEX.Deploy.ClientDownload.Tests
{
    /// <summary>
    /// The InfoFlo server stand-in (stubs/InfoFloServer) for the tests, in a temporary home: the client's
    /// AppData, install folder and machine registry are kept apart from this machine's own.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// Passed as the first server's Hostname setting, so it broadcasts this name instead of the
        /// machine's own.
        /// </summary>
        public const string Host = "infoflo-test";

        /// <summary>
        /// Every process started, so Dispose can stop those still running.
        /// </summary>
        private readonly List< Process > m_servers = new List< Process >();

        public StandInServer()
        {
            Home = Path.Combine( Path.GetTempPath(), "ClientDownload.Tests-" + Guid.NewGuid().ToString( "N" ) );
            // RegistryFile and ClientStartedLog below are paths under the folders set here.
            Environment.SetEnvironmentVariable( "XDG_CONFIG_HOME", Path.Combine( Home, "config" ) );
            Environment.SetEnvironmentVariable( "XDG_DATA_HOME", Path.Combine( Home, "data" ) );
            Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", Path.Combine( Home, "registry" ) );

            // The wizard reads stubs/ClientDownloadConfiguration.xml (PackageBaseUrl at the stand-in) from its working folder.
            Directory.SetCurrentDirectory( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "stubs" ) );

            Start( "Hostname=" + Host );
        }

        public string Home { get; private set; }

        public string RegistryFile
        {
            get { return Path.Combine( Home, "config", "InfoFlo", "registry.xml" ); }
        }

        public string ClientStartedLog
        {
            get { return Path.Combine( Home, "data", "InfoFlo Client", "started.log" ); }
        }

        /// <summary>Starts a server with these settings (Name=Value) and waits until it broadcasts.</summary>
        public Process Start( params string[] settings )
        {
            // Settings are joined with spaces, so a value containing a space would split into two
            // arguments; the server splits each argument at its first '='.
            ProcessStartInfo startInfo = new ProcessStartInfo( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "InfoFloServer.exe" ), String.Join( " ", settings ) )
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            Process server = Process.Start( startInfo );
            m_servers.Add( server );

            string line;
            // The server prints "Broadcasting" only after the package, remoting and web server are
            // up, just before its endless UDP loop. A null line means the process ended first.
            while( ( line = server.StandardOutput.ReadLine() ) != null && !line.StartsWith( "Broadcasting" ) )
            {
            }

            Assert.NotNull( line );
            // Drains the rest of the redirected output, so a full pipe cannot block the server.
            new Thread( () => server.StandardOutput.ReadToEnd() ) { IsBackground = true }.Start();
            return server;
        }

        public void Dispose()
        {
            foreach( Process server in m_servers.Where( s => !s.HasExited ) )
            {
                // WaitForExit makes sure each process is gone before Dispose returns.
                server.Kill();
                server.WaitForExit();
            }
        }
    }

    [CollectionDefinition( "stand-in server" )]
    public class StandInServerCollection : ICollectionFixture< StandInServer >
    {
    }

    /// <summary>FrmMain as Program creates it, shown, with its messages pumped while a test waits.</summary>
    internal sealed class Wizard : IDisposable
    {
        public Wizard()
        {
            Form = new FrmMain();
            Form.Show();
        }

        public FrmMain Form { get; private set; }

        public string Page
        {
            get { return Get< System.Windows.Forms.TabControl >( "m_tabControl" ).SelectedTab.Name; }
        }

        public T Get< T >( string name ) where T : Control
        {
            // Single throws unless exactly one control of that name exists anywhere in the form.
            return (T)Form.Controls.Find( name, true ).Single();
        }

        public void WaitFor( Func< bool > condition, int seconds, string what )
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            // The condition is tested before the timeout, so a condition that turns true just in
            // time still passes. DoEvents runs the form's queued work on this thread.
            while( !condition() )
            {
                Assert.True( stopwatch.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what );
                Application.DoEvents();
                Thread.Sleep( 20 );
            }
        }

        public void WaitForPage( string page, int seconds )
        {
            WaitFor( () => Page == page, seconds, page );
        }

        /// <summary>Waits for the Select page, then enters a server by hand and goes on to the Download page.</summary>
        public void EnterServer( string address, string tcpPort, string httpPort )
        {
            WaitForPage( "m_tpgSelect", 15 );
            Get< RadioButton >( "m_rbnSelectManual" ).Checked = true;
            Get< TextBox >( "m_txtServerIp" ).Text = address;
            Get< TextBox >( "m_txtTcpPort" ).Text = tcpPort;
            Get< TextBox >( "m_txtHttpPort" ).Text = httpPort;
            // Returns right after the click; the caller waits for the next page.
            Get< Button >( "m_cmdNext" ).PerformClick();
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    /// <summary>Notes and closes each message box that the program shows (on any thread) while it lives.</summary>
    internal sealed class MessageBoxes : IDisposable
    {
        private readonly List< string > m_shown = new List< string >();
        /// <summary>
        /// Boxes already noted, so a box still open at the next tick is not recorded twice.
        /// </summary>
        private readonly HashSet< Form > m_closing = new HashSet< Form >();
        private readonly System.Threading.Timer m_timer;

        public MessageBoxes()
        {
            // Fires on a thread-pool thread every 200 ms, first after 200 ms.
            m_timer = new System.Threading.Timer( _ => CloseMessageBoxes(), null, 200, 200 );
        }

        /// <summary>"caption: text" of each box shown so far.</summary>
        public string[] Shown
        {
            get { lock( m_shown ) return m_shown.ToArray(); }
        }

        private void CloseMessageBoxes()
        {
            Form[] forms;
            try
            {
                // OpenForms is read off the UI thread and can change during the copy. That tick is
                // then skipped and the next one retries.
                forms = Application.OpenForms.Cast< Form >().ToArray();
            }
            catch( InvalidOperationException )
            {
                return;
            }

            // A box needs its handle before BeginInvoke can reach its UI thread.
            foreach( Form form in forms.Where( f => f.GetType().Name == "MessageBoxForm" && f.IsHandleCreated ) )
                lock( m_shown )
                    if( m_closing.Add( form ) )
                    {
                        // Mono's message box keeps its text in this field.
                        FieldInfo text = form.GetType().GetField( "msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance );
                        // Without the field, the entry is just "caption: ".
                        m_shown.Add( form.Text + ": " + ( text == null ? null : text.GetValue( form ) ) );
                        form.BeginInvoke( new MethodInvoker( form.Close ) );
                    }
        }

        public void Dispose()
        {
            // Stops the timer, so boxes shown after this stay open.
            m_timer.Dispose();
        }
    }
}
