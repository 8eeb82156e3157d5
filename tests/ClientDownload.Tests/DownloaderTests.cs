using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using PELDEBEX.Library.Version;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Common;
using Xunit;

namespace PELDEBEX.Deploy.ClientDownload.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so these tests share the running
    /// server with the other classes in it.
    /// </summary>
    [Collection( "stand-in server" )]
    public class DownloaderTests
    {
        private readonly IAutoUpdateDB m_autoUpdateDB;
        private readonly VersionInfo m_version;

        public DownloaderTests( StandInServer server )
        {
            ClientChannel.RegisterChannel();
            m_autoUpdateDB = (IAutoUpdateDB)Activator.GetObject( typeof( IAutoUpdateDB ), "gtcp://127.0.0.1:8082/autoUpdateDB.rem" );
            // Only Product is set in the query, so the version numbers and ClientPackage every
            // test uses come from the answer.
            m_version = m_autoUpdateDB.CheckVersionInfo( new VersionInfo { Product = "InfoFlo" } );
        }

        [Fact]
        public void ServerDownloader_DownloadsThePackageWithProgress()
        {
            // A new GUID-named temp folder for each run, so no file left by an earlier run can
            // satisfy the download.
            string folder = Directory.CreateDirectory( Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() ) ).FullName;
            IDownloader downloader = new ServerDownloader( m_autoUpdateDB, new FileServerDelegate( "gtcp://127.0.0.1:8082/fileServerProxy.rem", folder ) );

            Assert.True( downloader.TestSpeed( m_version ) > 0 );
            AssertDownloadsPackage( downloader );
        }

        [Fact]
        public void WebDownloader_DownloadsThePackageWithProgressAndRejectsAPackageTheWebLacks()
        {
            IDownloader downloader = new WebDownloader();

            Assert.True( downloader.TestSpeed( m_version ) > 0 );
            // A version and package name the web server has no file for: TestSpeed is expected to
            // report 0 rather than throw, while Download is expected to throw WebException.
            VersionInfo missing = new VersionInfo { Product = "InfoFlo", Major = 1, ClientPackage = "Missing.zip" };
            Assert.Equal( 0, downloader.TestSpeed( missing ) );
            Assert.Throws< WebException >( () => downloader.Download( missing ) );
            AssertDownloadsPackage( downloader );
        }

        private void AssertDownloadsPackage( IDownloader downloader )
        {
            List< DownloadProgressEventArgs > progress = new List< DownloadProgressEventArgs >();
            // The list is locked both here and when read, because the handler may run on threads
            // other than the test's.
            downloader.DownloadProgressChanged += ( sender, e ) => { lock( progress ) progress.Add( e ); };

            string package = downloader.Download( m_version );

            using( ZipArchive zip = ZipFile.OpenRead( package ) )
                Assert.Contains( zip.Entries, entry => entry.FullName == "Packages/DotNetSetup.exe" );
            long length = new FileInfo( package ).Length;
            lock( progress )
                Assert.Contains( progress, e => e.BytesReceived == length && e.TotalBytesToReceive == length );
        }
    }
}
