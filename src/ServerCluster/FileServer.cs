/*
 * Declares the remote file server and a client that copies one of its files into a local folder in
 * chunks. Download asks the server for the file length, then requests chunks from the local file's
 * current length until that length reaches the total. It raises FileTransferProgress after each
 * chunk with the bytes so far and the total.
 */
using System;
using System.IO;

namespace PELDEBEX.ServerCluster.BinaryFile
{
    /// <summary>The server's file server (remoting object "fileServerProxy.rem").</summary>
    public interface IFileServerProxy
    {
        long GetFileLength( string path );

        /// <summary>Up to <paramref name="count"/> bytes of the file from <paramref name="offset"/>.</summary>
        byte[] ReadFile( string path, long offset, int count );
    }
}

namespace PELDEBEX.ServerCluster.BinaryFile.Delegate
{
    public delegate void ProgressEventDlg( object sender, FileTransferEventArgs e );

    public class FileTransferEventArgs : EventArgs
    {
        public FileTransferEventArgs( long bytesTransferred, long bytesTotal )
        {
            BytesTransferred = bytesTransferred;
            BytesTotal = bytesTotal;
        }

        public long BytesTransferred { get; private set; }
        public long BytesTotal { get; private set; }
    }

    /// <summary>Downloads files from a server's file server into a local folder.</summary>
    public class FileServerDelegate
    {
        private const int ChunkSize = 65536;

        private readonly string m_uri;
        private readonly string m_localFolder;

        public FileServerDelegate( string uri, string localFolder )
        {
            m_uri = uri;
            m_localFolder = localFolder;
        }

        public event ProgressEventDlg FileTransferProgress;

        /// <summary>Downloads the server's file <paramref name="path"/> and returns the local file's path.</summary>
        public string Download( string path )
        {
            // Activator.GetObject only builds a proxy, so the server is first contacted by
            // GetFileLength.
            IFileServerProxy fileServer = (IFileServerProxy)Activator.GetObject( typeof( IFileServerProxy ), m_uri );
            long total = fileServer.GetFileLength( path );
            // Only the file name is kept, and File.Create replaces any local file of that name.
            string localPath = Path.Combine( m_localFolder, Path.GetFileName( path ) );

            using( FileStream local = File.Create( localPath ) )
            {
                // The local length is also the read offset, so a 150000-byte file is read from 0,
                // 65536 and 131072, with the last chunk holding 18928 bytes. A zero-length file
                // makes no request and leaves an empty file.
                while( local.Length < total )
                {
                    byte[] chunk = fileServer.ReadFile( path, local.Length, ChunkSize );
                    // Without this an empty chunk before the end would loop forever, and the
                    // exception leaves the partial file in place.
                    if( chunk.Length == 0 )
                        throw new IOException( String.Format( "{0} ended before {1} bytes.", path, total ) );

                    local.Write( chunk, 0, chunk.Length );

                    if( FileTransferProgress != null )
                        FileTransferProgress( this, new FileTransferEventArgs( local.Length, total ) );
                }
            }

            return localPath;
        }
    }
}
