/*
 * Puts zip extraction behind IZipLib so that callers can use another implementation, and ZipLib
 * hands each call straight to ZipFile.ExtractToDirectory.
 */
using System.IO.Compression;

namespace PELDEBEX.Library.Common
{
    public interface IZipLib
    {
        void ExtractToDirectory( string zipFile, string folder );
    }

    public class ZipLib : IZipLib
    {
        public void ExtractToDirectory( string zipFile, string folder )
        {
            ZipFile.ExtractToDirectory( zipFile, folder );
        }
    }
}
