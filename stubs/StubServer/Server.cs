// Stub server for the program's outside hosts, on this machine: one HttpListener that answers by
// the request's host and path. The program's URLs stay as written; runs reach this server through a
// proxy setting (http_proxy for Mono's WebClient, WebRequest.DefaultWebProxy in tests), so it sees
// the original host. Hosts it does not serve get 404. stubs/README.md lists the endpoints.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace StubServer
{
    public class Server : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private Thread _thread;

        public Server(int port, string dataFolder)
        {
            Port = port;
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            Updates = new UpdateHost(Path.Combine(dataFolder, "fonts"));
            PhotoShare = new PhotoShareHost();
            GarmeTo = new GarmeToHost(Path.Combine(dataFolder, "garmeto"));
            _listener.Prefixes.Add("http://*:" + port + "/");
        }

        public int Port { get; private set; }
        public string DataFolder { get; private set; }
        public UpdateHost Updates { get; private set; }
        public PhotoShareHost PhotoShare { get; private set; }
        public GarmeToHost GarmeTo { get; private set; }

        /// <summary>
        /// The address to set as the HTTP proxy.
        /// </summary>
        public string ProxyAddress
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "StubServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Request request = null;
            Response response;
            try
            {
                // Read inside the try: a client that drops the connection mid-upload fails only its own request.
                request = new Request(context.Request);
                switch (request.Host)
                {
                    case "updates.example":
                    case "www.updates.example":
                        response = Updates.Handle(request);
                        break;
                    case "photoshare.example":
                        response = PhotoShare.Handle(request);
                        break;
                    case "api.obrotia.de":
                        response = GarmeTo.Handle(request);
                        break;
                    default:
                        response = null;
                        break;
                }
            }
            catch (Exception e)
            {
                response = Response.Text(e.ToString(), 500);
            }
            response = response ?? Response.Text("not found", 404);
            Console.WriteLine("{0} {1} -> {2}", context.Request.HttpMethod, request == null ? context.Request.RawUrl : request.Host + request.Path, response.Status);
            try
            {
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                context.Response.ContentLength64 = response.Body.Length;
                if (context.Request.HttpMethod != "HEAD")
                {
                    context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                }
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }
    }

    /// <summary>
    /// What a host handler reads of a request: host, path, query and form values, and the body.
    /// </summary>
    public class Request
    {
        public Request(HttpListenerRequest request)
        {
            var raw = request.RawUrl;
            var url = raw.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? new Uri(raw) : new Uri("http://" + request.Headers["Host"] + raw);
            Host = url.Host.ToLowerInvariant();
            Path = url.AbsolutePath;
            Method = request.HttpMethod;
            Query = HttpUtility.ParseQueryString(url.Query);
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                Body = memory.ToArray();
            }
            // A client that went away mid-upload sent less than it announced: that is no request.
            if (request.ContentLength64 > Body.Length)
            {
                throw new IOException("The request ended after " + Body.Length + " of " + request.ContentLength64 + " bytes.");
            }
            ContentType = request.ContentType ?? "";
            Form = ContentType.StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase)
                ? HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Body))
                : new NameValueCollection();
            Headers = request.Headers;
        }

        public string Host { get; private set; }
        public string Path { get; private set; }
        public string Method { get; private set; }
        public NameValueCollection Query { get; private set; }
        public NameValueCollection Form { get; private set; }
        public NameValueCollection Headers { get; private set; }
        public string ContentType { get; private set; }
        public byte[] Body { get; private set; }

        /// <summary>
        /// A value from the form, else from the query.
        /// </summary>
        public string this[string name]
        {
            get { return Form[name] ?? Query[name]; }
        }
    }

    public class Response
    {
        public int Status { get; set; }
        public string ContentType { get; set; }
        public byte[] Body { get; set; }

        public static Response Text(string text, int status = 200, string contentType = "text/plain; charset=utf-8")
        {
            return new Response { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Response File(byte[] data, string contentType)
        {
            return new Response { Status = 200, ContentType = contentType, Body = data };
        }

        /// <summary>
        /// The file of that name directly in the folder, or null (404) when the folder holds none.
        /// </summary>
        public static Response FileIn(string folder, string name)
        {
            var file = System.IO.Path.Combine(folder, name);
            if (!System.IO.File.Exists(file) || System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)) != System.IO.Path.GetFullPath(folder))
            {
                return null;
            }
            return File(System.IO.File.ReadAllBytes(file), "application/octet-stream");
        }
    }
}
