using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;

namespace Picolino.Tests
{
    /// <summary>
    /// The test run's settings: the user's folders (ApplicationData, LocalApplicationData, the Mono
    /// registry) point at a temporary folder, and the stub server runs on this machine with the
    /// program's web requests pointed at it through the default proxy.
    /// </summary>
    [SetUpFixture]
    public class StubServerFixture
    {
        public static StubServer.Server Server { get; private set; }
        public static string Home { get; private set; }

        [OneTimeSetUp]
        public void Start()
        {
            Home = Path.Combine(Path.GetTempPath(), "picolino-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Home);
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));

            Server = new StubServer.Server(FreePort(), Path.Combine(Home, "stubs"));
            Server.Start();
            UseProxy(Server.ProxyAddress);
            WebRequest.RegisterPrefix("https://www.updates.example/", new StubServer.HttpsToStub());
        }

        [OneTimeTearDown]
        public void Stop()
        {
            Server.Dispose();
            Directory.Delete(Home, true);
        }

        public static void UseProxy(string address)
        {
            WebRequest.DefaultWebProxy = new WebProxy(address, true);
        }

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
