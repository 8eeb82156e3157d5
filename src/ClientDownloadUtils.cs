/*
 * Loads the client download settings on first use and caches them in a static field for the rest
 * of the process.
 */
using PELDEBEX.Library.XML;
using System.IO;
using log4net;
using System.Security.Cryptography;

namespace PELDEBEX.Deploy.ClientDownload
{
    public static class ClientDownloadUtils
    {
        private static ClientDownloadConfiguration m_serverClientDownloadConfiguration;
        public static ClientDownloadConfiguration GetClientDownloadConfiguration()
        {
            if (m_serverClientDownloadConfiguration != null)
                return m_serverClientDownloadConfiguration;

            // The file name is relative, so it resolves against the current working directory.
            // Without the file, a default is built with only PackageBaseUrl set, which leaves
            // ProductBaseName null.
            if (File.Exists("ClientDownloadConfiguration.xml"))
            {
                m_serverClientDownloadConfiguration = XmlDataClass.FromXmlFile<ClientDownloadConfiguration>("ClientDownloadConfiguration.xml");
            }
            else //create new
            {
                ClientDownloadConfiguration config = new ClientDownloadConfiguration();

                config.PackageBaseUrl = "http://www.vendor-downloads.example/downloads/client";

                m_serverClientDownloadConfiguration = config;
            }

            return m_serverClientDownloadConfiguration;
        }
    }
}
