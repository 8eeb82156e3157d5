/*
 * Fetches client packages through a file-server channel and measures speed against the update
 * database. Download looks up the package path in the database, hooks this instance to the
 * channel's progress event and returns whatever path the channel's Download gives back. Progress
 * from the channel is relayed to DownloadProgressChanged subscribers.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using log4net;
using PELDEBEX.Library.Version;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Deploy.ClientDownload
{
    public class ServerDownloader : IDownloader
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAutoUpdateDB m_autoUpdateDB;
        private readonly FileServerDelegate m_fileServerDelegate;

        public ServerDownloader(IAutoUpdateDB autoUpdateDB, FileServerDelegate fileServerDelegate)
        {
            m_autoUpdateDB = autoUpdateDB;
            m_fileServerDelegate = fileServerDelegate;
        }

        public string Download(VersionInfo versionInfo)
        {
            string basePath = m_autoUpdateDB.GetPackagePath(versionInfo.ClientPackage);

            // Removing before adding keeps exactly one handler attached however many times
            // Download is called, so each progress tick is raised once.
            this.m_fileServerDelegate.FileTransferProgress -= new ProgressEventDlg(fileServerDelegate_FileTransferProgress);
            this.m_fileServerDelegate.FileTransferProgress += new ProgressEventDlg(fileServerDelegate_FileTransferProgress);
            return this.m_fileServerDelegate.Download(basePath);
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        public int TestSpeed(VersionInfo versionInfo)
        {
            try
            {
                Stopwatch stopwatch = Stopwatch.StartNew();
                for (int i = 0; i < 4; i++)
                {
                    m_autoUpdateDB.DownloadTest(65536);
                }

                // Four calls of 65536 bytes count as 262144 bytes; if they finish in 0.5 s this
                // gives 524288 bytes per second.
                return (int)(4 * 65536 / stopwatch.Elapsed.TotalSeconds);
            }
            catch (Exception exception)
            {
                m_logger.Error("Error on test server speed.", exception);
                // Any failure yields 0 rather than an exception.
                return 0;
            }
        }

        private void fileServerDelegate_FileTransferProgress(object sender, FileTransferEventArgs e)
        {
            if (this.DownloadProgressChanged != null)
            {
                // No file name is passed; only the byte counts are forwarded.
                this.DownloadProgressChanged(this, new DownloadProgressEventArgs(null, e.BytesTransferred, e.BytesTotal));
            }
        }
    }
}
