using PELDEBEX.Library.Version;

namespace PELDEBEX.ServerCluster.Common
{
    /// <summary>The server's client version service (remoting object "autoUpdateDB.rem").</summary>
    public interface IAutoUpdateDB
    {
        /// <summary>The server's current client version of <paramref name="versionInfo"/>'s product, or null when it has none.</summary>
        VersionInfo CheckVersionInfo( VersionInfo versionInfo );

        /// <summary>Where the server keeps the client package, for its file server.</summary>
        string GetPackagePath( string clientPackage );

        /// <summary>That many bytes, to measure the download speed.</summary>
        byte[] DownloadTest( int size );
    }
}
