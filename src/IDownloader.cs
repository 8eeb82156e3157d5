/*
 * Contract for fetching a version's client package, reporting progress and measuring transfer
 * speed.
 */
using System;
using PELDEBEX.Library.Version;

namespace PELDEBEX.Deploy.ClientDownload
{
    public interface IDownloader
    {
        string Download(VersionInfo versionInfo);

        event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        int TestSpeed(VersionInfo versionInfo);
    }
}
