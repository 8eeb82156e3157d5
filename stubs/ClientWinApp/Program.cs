// Stand-in for the InfoFlo client: shows that it was started, on its output and as a line in
// "started.log" beside it.
using System;
using System.IO;

namespace InfoFlo.Stubs.Client
{
    public static class Program
    {
        public static void Main()
        {
            string line = String.Format( "InfoFlo client started at {0:u}", DateTime.Now );
            Console.WriteLine( line );
            File.AppendAllText( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "started.log" ), line + Environment.NewLine );
        }
    }
}
