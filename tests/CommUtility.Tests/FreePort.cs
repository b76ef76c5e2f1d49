using System.Net;
using System.Net.Sockets;

namespace CommUtility.Tests
{
    public static class FreePort
    {
        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on now, for a stand-in server.
        /// </summary>
        public static int Next()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
