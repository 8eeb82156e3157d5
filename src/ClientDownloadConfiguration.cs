/*
 * Settings read from XML: the product name shown to users and the package base URL.
 */
using log4net.Config;
using log4net;
using PELDEBEX.Library.XML;

namespace PELDEBEX.Deploy.ClientDownload
{
    public class ClientDownloadConfiguration
    {
        public string ProductBaseName { get; set; }
        public string PackageBaseUrl { get; set; }
    }
}
