// The InfoFlo server stand-in's web downloads, in PackageBaseUrl's layout: {version}/{package} and Sample.exe.
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace InfoFlo.Stubs.Server
{
    public static class WebServer
    {
        private const int SampleSize = 256 * 1024;

        public static void Start( int port, string package )
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add( String.Format( "http://localhost:{0}/", port ) );
            listener.Start();

            Thread thread = new Thread( () =>
            {
                while( true )
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem( _ => Serve( context, package ) );
                }
            } );
            thread.IsBackground = true;
            thread.Start();
        }

        private static void Serve( HttpListenerContext context, string package )
        {
            using( HttpListenerResponse response = context.Response )
            {
                string[] path = context.Request.Url.AbsolutePath.Trim( '/' ).Split( '/' );
                string version = Program.CurrentVersion().ToString();
                byte[] content = null;

                if( path[ path.Length - 1 ] == "Sample.exe" )
                    content = new byte[ SampleSize ];
                else if( path.Length >= 2 && path[ path.Length - 2 ] == version && path[ path.Length - 1 ] == Path.GetFileName( package ) )
                    content = File.ReadAllBytes( package );

                Console.WriteLine( "{0} {1}: {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, content == null ? 404 : 200 );
                if( content == null )
                {
                    response.StatusCode = 404;
                    return;
                }

                response.ContentType = "application/octet-stream";
                response.ContentLength64 = content.Length;
                if( context.Request.HttpMethod != "HEAD" )
                    response.OutputStream.Write( content, 0, content.Length );
            }
        }
    }
}
