using System.IO;

namespace PELDEBEX.Library.CommonLibrary
{
    public static class Disk
    {
        /// <summary>Deletes a file; a file that is missing or can't be deleted is left as it is.</summary>
        public static void SafeDelete( string file )
        {
            try
            {
                if( File.Exists( file ) )
                    File.Delete( file );
            }
            catch( IOException )
            {
            }
            catch( System.UnauthorizedAccessException )
            {
            }
        }

        /// <summary>Creates the folder <paramref name="name"/> in <paramref name="parent"/> when missing and returns its path.</summary>
        public static string InitDirectory( string parent, string name )
        {
            string path = Path.Combine( parent, name );
            Directory.CreateDirectory( path );
            return path;
        }
    }
}
