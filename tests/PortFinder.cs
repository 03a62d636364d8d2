/*
 * Binds a listener to loopback port 0 so the OS picks a free port, reads that number and releases
 * it for a server to bind.
 */
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    internal static class PortFinder
    {
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
