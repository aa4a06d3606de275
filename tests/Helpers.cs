using System.Net;
using System.Net.Sockets;

namespace Picolino.Tests
{
    /// <summary>
    /// Starts the stub server on this machine and points the program's web requests at it.
    /// </summary>
    public static class StubServerFixture
    {
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
