// Stand-in for the InfoFlo client installer: copies the client stand-in (Client.WinApp.exe, beside this
// program in the package) to the install folder and writes the client's uninstall key with its
// InstallLocation, as the real installer does. Exit code 0 on success, 1 on failure.
using System;
using System.Configuration;
using System.IO;
using Microsoft.Win32;

namespace InfoFlo.Stubs.DotNetSetup
{
    public static class Program
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{2EBDAC59-250D-41E8-A41A-973D9414CF38}";
        private const string ClientExe = "Client.WinApp.exe";

        public static int Main()
        {
            try
            {
                string installFolder = ConfigurationManager.AppSettings[ "InstallFolder" ];
                if( String.IsNullOrEmpty( installFolder ) )
                    installFolder = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "InfoFlo Client" );

                Directory.CreateDirectory( installFolder );
                // Started as "...\Packages\DotNetSetup.exe" also where "\" is no folder separator.
                string packageFolder = Path.GetDirectoryName( typeof( Program ).Assembly.Location.Replace( '\\', Path.DirectorySeparatorChar ) );
                File.Copy( Path.Combine( packageFolder, ClientExe ), Path.Combine( installFolder, ClientExe ), true );

                using( RegistryKey key = Registry.LocalMachine.CreateSubKey( UninstallKey ) )
                {
                    key.SetValue( "DisplayName", "InfoFlo Client" );
                    key.SetValue( "InstallLocation", installFolder );
                }

                Console.WriteLine( "InfoFlo client installed in {0}", installFolder );
                return 0;
            }
            catch( Exception ex )
            {
                Console.Error.WriteLine( "InfoFlo client installation failed: {0}", ex.Message );
                return 1;
            }
        }
    }
}
