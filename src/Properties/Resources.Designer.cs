namespace PELDEBEX.Deploy.ClientDownload.Properties
{
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    /// <summary>The program's images (Properties/Resources.resx).</summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if( resourceMan == null )
                    resourceMan = new ResourceManager( "PELDEBEX.Deploy.ClientDownload.Properties.Resources", typeof( Resources ).Assembly );

                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap Logo
        {
            get { return (Bitmap)ResourceManager.GetObject( "Logo", Culture ); }
        }

        internal static Bitmap checkmark
        {
            get { return (Bitmap)ResourceManager.GetObject( "checkmark", Culture ); }
        }
    }
}
