/*
 * A product's client version as three numbers plus the name of its client package, marked
 * Serializable so that IAutoUpdateDB calls can pass it by value.
 */
using System;

namespace PELDEBEX.Library.Version
{
    [Serializable]
    public class VersionInfo
    {
        public string Product { get; set; }
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public string ClientPackage { get; set; }

        /// <summary>The version folder of a client package, e.g. "2.1.300".</summary>
        public override string ToString()
        {
            // Product and ClientPackage are left out of the text.
            return String.Format( "{0}.{1}.{2}", Major, Minor, Build );
        }
    }
}
