/*
 * Downloads client packages over HTTP from a configured base URL and estimates web transfer speed.
 * Download starts an asynchronous WebClient transfer into a temporary file and blocks, polling
 * once a second, until the completion handler sets m_downloaded and stores any error. Meanwhile,
 * progress events are relayed to DownloadProgressChanged. TestSpeed first checks with a HEAD
 * request that the package URL answers, then times the download of a fixed test file.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using log4net;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.Library.Version;

namespace PELDEBEX.Deploy.ClientDownload
{
    public class WebDownloader : IDownloader
    {
        private static readonly ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Relative name of the speed-test file, resolved against the base URL.
        /// </summary>
        private const string TestUrl = "Sample.exe";
        private readonly string m_baseUrl;
        /// <summary>
        /// Set by the completion handler and polled by Download; m_downloadError holds that
        /// transfer's failure or null.
        /// </summary>
        private bool m_downloaded;
        private Exception m_downloadError;

        public WebDownloader()
        {
            m_baseUrl = ClientDownloadUtils.GetClientDownloadConfiguration().PackageBaseUrl;
        }

        public string Download(VersionInfo versionInfo)
        {
            m_downloaded = false;
            // The URL is the base, then the VersionInfo's string form, then the package name.
            string downloadUrl = string.Format("{0}/{1}/{2}", m_baseUrl, versionInfo, versionInfo.ClientPackage);
            WebClient webClient = new WebClient();
            // The temporary file is created here and belongs to the caller on success.
            string downloadLocalFile = Path.GetTempFileName();
            webClient.DownloadProgressChanged += webClient_DownloadProgressChanged;
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            webClient.DownloadFileAsync(new Uri(downloadUrl), downloadLocalFile);
            // The calling thread waits here until webClient_DownloadFileCompleted runs.
            while (!m_downloaded)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));
            }

            webClient.Dispose();
            if (m_downloadError != null)
            {
                Disk.SafeDelete(downloadLocalFile);
                // The partial file is deleted before the stored exception is rethrown to the
                // caller.
                throw m_downloadError;
            }

            return downloadLocalFile;
        }

        public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;

        public int TestSpeed(VersionInfo versionInfo)
        {
            string testUrl = string.Format("{0}/{1}/{2}", m_baseUrl, versionInfo, versionInfo.ClientPackage);
            // An unreachable package URL short-circuits to 0 without timing anything.
            if (!IsValidUrl(testUrl))
                return 0;

            string downloadLocalFile = null;
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    downloadLocalFile = Path.GetTempFileName();
                    Stopwatch stopwatch = Stopwatch.StartNew();
                    webClient.DownloadFile(string.Format("{0}/{1}", m_baseUrl, TestUrl), downloadLocalFile);
                    // Bytes per second: a 2,000,000-byte file downloaded in 4 s gives 500000.
                    int speed = (int) (new FileInfo(downloadLocalFile).Length / stopwatch.Elapsed.TotalSeconds);
                    Disk.SafeDelete(downloadLocalFile);
                    return speed;
                }
            }
            catch (Exception exception)
            {
                m_logger.Error("Error on test web speed.", exception);
                // Failure still removes the temp file and reports a speed of 0.
                Disk.SafeDelete(downloadLocalFile);
                return 0;
            }
        }

        private bool IsValidUrl(string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
                // A HEAD request with a 5-second timeout checks reachability without fetching the
                // body.
                request.Timeout = 5000;
                request.Method = "HEAD";
                var response = (HttpWebResponse) request.GetResponse();
                var statusCode = (int) response.StatusCode;
                response.Close();
                // Codes 1xx to 3xx count as valid; every other outcome, including codes 400 to 499
                // and 511 and above, ends in false.
                if (statusCode >= 100 && statusCode < 400) //Good requests
                {
                    return true;
                }

                if (statusCode >= 500 && statusCode <= 510) //Server Errors
                {
                    m_logger.Warn(string.Format("The remote server has thrown an internal error. Url is not valid: {0}", url));
                    return false;
                }
            }
            catch (WebException we)
            {
                // A protocol error means the server answered with an error status; its response is
                // closed before the URL is rejected.
                if (we.Status == WebExceptionStatus.ProtocolError)
                {
                    //Got Http Exception, incorrect url
                    we.Response.Close();
                    return false;
                }

                //Unhandled, maybe it's ok
                m_logger.Warn(string.Format("Unhandled status [{0}] returned for url: {1}", we.Status, url), we);
            }
            catch (Exception ex)
            {
                m_logger.Error(string.Format("Could not test url {0}.", url), ex);
            }

            return false;
        }

        private void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            m_downloadError = e.Error;
            m_downloaded = true;
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            if (this.DownloadProgressChanged != null)
            {
                this.DownloadProgressChanged(this, new DownloadProgressEventArgs(null, e.BytesReceived, e.TotalBytesToReceive));
            }
        }
    }
}
