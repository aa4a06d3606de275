// Starts the stub server: StubServer.exe [port] [data folder]; ends on Enter or when killed.
using System;
using System.IO;
using System.Threading;

namespace StubServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8888;
            var data = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "picolino-stubs");
            using (var server = new Server(port, data))
            {
                server.Start();
                Console.WriteLine("Stub server on " + server.ProxyAddress + " (data in " + data + "); set http_proxy to it.");
                if (Console.IsInputRedirected)
                {
                    Thread.Sleep(Timeout.Infinite);
                }
                Console.ReadLine();
            }
        }
    }
}
