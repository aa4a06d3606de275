// The maker's API on the stub server (host api.obrotia.de), a plain stand-in for the server that
// GarmeToCall asks at the program's start: a POST to /api/{app}/api.php answers <xml> with one
// <DownloadLangFileFrom> for each *.lang file in the data folder's garmeto/ whose @Version is
// higher than the one the posted "langs" lists for that file name, or that "langs" does not list;
// then the elements of garmeto/commands.xml as they stand. GET /garmeto/{file} serves that folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace StubServer
{
    public class GarmeToHost
    {
        public GarmeToHost(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The language files, commands.xml and any file the commands point at.
        /// </summary>
        public string Folder { get; private set; }

        public Response Handle(Request request)
        {
            var parts = request.Path.Trim('/').Split('/');
            if (request.Method == "POST" && parts.Length == 3 && parts[0] == "api" && parts[2] == "api.php")
            {
                return Response.Text(Commands(request).ToString(), 200, "text/xml; charset=utf-8");
            }
            if (parts.Length == 2 && parts[0] == "garmeto")
            {
                return Response.FileIn(Folder, Uri.UnescapeDataString(parts[1]));
            }
            return null;
        }

        private XElement Commands(Request request)
        {
            // "langs" lists the program's language files as "file,version;file,version;...".
            var known = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (var pair in (request["langs"] ?? "").Split(';').Select(p => p.Split(',')).Where(p => p.Length == 2))
            {
                int version;
                if (int.TryParse(pair[1], out version)) known[pair[0]] = version;
            }
            var xml = new XElement("xml");
            foreach (var file in Directory.GetFiles(Folder, "*.lang").OrderBy(f => f, StringComparer.Ordinal))
            {
                var name = Path.GetFileName(file);
                int version;
                if (!known.TryGetValue(name, out version) || LangVersion(file) > version)
                {
                    xml.Add(new XElement("DownloadLangFileFrom", "http://" + request.Host + "/garmeto/" + Uri.EscapeDataString(name)));
                }
            }
            var commands = Path.Combine(Folder, "commands.xml");
            if (File.Exists(commands)) xml.Add(XDocument.Load(commands).Root.Elements());
            return xml;
        }

        private static int LangVersion(string file)
        {
            var line = File.ReadLines(file).FirstOrDefault(l => l.StartsWith("@Version=", StringComparison.Ordinal));
            int version;
            return line != null && int.TryParse(line.Substring("@Version=".Length).Trim(), out version) ? version : 0;
        }
    }
}
