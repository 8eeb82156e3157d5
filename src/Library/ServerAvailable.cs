using System;
using System.Collections.Generic;

namespace PELDEBEX.Library.Broadcast
{
    /// <summary>What a server broadcasts about itself (as XML) so that clients can find it.</summary>
    [Serializable]
    public class ServerAvailable
    {
        public ServerAvailable()
        {
            IPAddresses = new List< string >();
        }

        public string Hostname { get; set; }
        public List< string > IPAddresses { get; set; }
        public int TcpPort { get; set; }
        public int HttpPort { get; set; }
    }
}
