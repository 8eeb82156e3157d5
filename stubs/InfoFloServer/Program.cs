// Stand-in for the InfoFlo server, for running and testing the setup wizard on one machine:
// - broadcasts its ServerAvailable XML over UDP (to 127.0.0.1:8083 by default);
// - serves appService.rem (handshake), autoUpdateDB.rem and fileServerProxy.rem over remoting on TCP and
//   HTTP, behind the server half of the secure channel;
// - builds the client package zip (Packages/DotNetSetup.exe and the client stand-in) and serves it, with
//   Sample.exe for the speed test, over plain HTTP in PackageBaseUrl's layout.
// Settings: App.config, each overridable on the command line as Name=Value.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using PELDEBEX.Library.Broadcast;
using PELDEBEX.Library.Version;

namespace InfoFlo.Stubs.Server
{
    public static class Program
    {
        private static readonly Dictionary< string, string > s_overrides = new Dictionary< string, string >( StringComparer.OrdinalIgnoreCase );

        public static string Setting( string name )
        {
            string value;
            return s_overrides.TryGetValue( name, out value ) ? value : ConfigurationManager.AppSettings[ name ];
        }

        public static int IntSetting( string name )
        {
            return Int32.Parse( Setting( name ) );
        }

        public static VersionInfo CurrentVersion()
        {
            int[] parts = Setting( "Version" ).Split( '.' ).Select( Int32.Parse ).ToArray();
            return new VersionInfo { Product = Setting( "Product" ), Major = parts[ 0 ], Minor = parts[ 1 ], Build = parts[ 2 ], ClientPackage = Setting( "ClientPackage" ) };
        }

        public static void Main( string[] args )
        {
            foreach( string arg in args )
            {
                int equals = arg.IndexOf( '=' );
                if( equals > 0 )
                    s_overrides[ arg.Substring( 0, equals ) ] = arg.Substring( equals + 1 );
            }

            string package = BuildPackage();
            Console.WriteLine( "Client package: {0}", package );

            RemotingHost.Start( Path.GetDirectoryName( package ) );
            Console.WriteLine( "Remoting on tcp://{0}:{1} and http://{0}:{2} (encrypted channel: {3})", Setting( "Address" ), Setting( "TcpPort" ), Setting( "HttpPort" ), Setting( "UseEncryptedChannel" ) );

            if( IntSetting( "WebPort" ) != 0 )
            {
                WebServer.Start( IntSetting( "WebPort" ), package );
                Console.WriteLine( "Web downloads on http://localhost:{0}/", Setting( "WebPort" ) );
            }

            Broadcast();
        }

        // The package zip, in a folder of its own: Packages/DotNetSetup.exe(.config) and Packages/Client.WinApp.exe.
        private static string BuildPackage()
        {
            string folder = Path.Combine( Path.GetTempPath(), "InfoFloServer-" + Guid.NewGuid().ToString( "N" ) );
            Directory.CreateDirectory( folder );
            string package = Path.Combine( folder, Setting( "ClientPackage" ) );

            using( ZipArchive zip = ZipFile.Open( package, ZipArchiveMode.Create ) )
                foreach( string file in new[] { "DotNetSetup.exe", "DotNetSetup.exe.config", "Client.WinApp.exe" } )
                    zip.CreateEntryFromFile( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, file ), "Packages/" + file );

            return package;
        }

        private static void Broadcast()
        {
            string hostname = String.IsNullOrEmpty( Setting( "Hostname" ) ) ? Dns.GetHostName() : Setting( "Hostname" );
            ServerAvailable available = new ServerAvailable
            {
                Hostname = hostname,
                IPAddresses = new List< string > { Setting( "Address" ) },
                TcpPort = IntSetting( "TcpPort" ),
                HttpPort = IntSetting( "HttpPort" )
            };

            StringWriter xml = new StringWriter();
            new XmlSerializer( typeof( ServerAvailable ) ).Serialize( xml, available );
            byte[] message = Encoding.UTF8.GetBytes( xml.ToString() );

            string[] target = Setting( "BroadcastTarget" ).Split( ':' );
            IPEndPoint endPoint = new IPEndPoint( IPAddress.Parse( target[ 0 ] ), Int32.Parse( target[ 1 ] ) );
            Console.WriteLine( "Broadcasting {0} to {1}", hostname, endPoint );

            using( UdpClient udp = new UdpClient() )
                while( true )
                {
                    udp.Send( message, message.Length, endPoint );
                    Thread.Sleep( TimeSpan.FromSeconds( IntSetting( "BroadcastIntervalSeconds" ) ) );
                }
        }
    }
}
