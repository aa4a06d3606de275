// The stub server's way in for https addresses: it speaks plain http, so a run that registers this
// creator for a host (WebRequest.RegisterPrefix) has that host's https addresses asked for over http
// instead, with the same host and path, through the proxy that leads to the server.
using System;
using System.Collections.Generic;
using System.Net;

namespace StubServer
{
    public class HttpsToStub : IWebRequestCreate
    {
        /// <summary>
        /// Every https address that was asked for.
        /// </summary>
        public static readonly List<Uri> Asked = new List<Uri>();

        public WebRequest Create(Uri uri)
        {
            lock (Asked) Asked.Add(uri);
            return WebRequest.CreateDefault(new UriBuilder(uri) { Scheme = "http", Port = 80 }.Uri);
        }
    }
}
