// The update host updates.example / www.updates.example of the stub server: DradeRia's two report
// scripts and the fonts index with its files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class UpdateHost
    {
        public const string FontsUrl = "http://www.updates.example/updatedata/fonts/";

        public UpdateHost(string fontsFolder)
        {
            FontsFolder = fontsFolder;
            Directory.CreateDirectory(fontsFolder);
            Reports = new List<Report>();
        }

        /// <summary>
        /// The font files the host offers.
        /// </summary>
        public string FontsFolder { get; private set; }

        /// <summary>
        /// Every report that was sent, well-formed or not.
        /// </summary>
        public List<Report> Reports { get; private set; }

        public Response Handle(Request request)
        {
            if (request.Path == "/updatedata/draderia/report.php" || request.Path == "/updatedata/draderia/autobugreport.php")
            {
                var report = new Report
                {
                    Script = System.IO.Path.GetFileName(request.Path),
                    Message = request["message"],
                    Email = request["em"]
                };
                report.WellFormed = report.Script == "report.php" ? IsReport(report.Message) : IsAutoBugReport(report.Message);
                lock (Reports) Reports.Add(report);
                return Response.Text(report.WellFormed ? "true" : "false");
            }
            if (request.Path == "/updatedata/fonts/fontsindex.xml")
            {
                return Response.Text(FontsIndex().ToString(), 200, "text/xml; charset=utf-8");
            }
            if (request.Path.StartsWith("/updatedata/fonts/", StringComparison.Ordinal))
            {
                return Response.FileIn(FontsFolder, Uri.UnescapeDataString(request.Path.Substring("/updatedata/fonts/".Length)));
            }
            return null;
        }

        /// <summary>
        /// A plain report is DradeRia's text: "Error Report:" with the application and the exception.
        /// </summary>
        private static bool IsReport(string message)
        {
            return message != null && message.StartsWith("Error Report:") && message.Contains("\nApplication: ") && message.Contains("\nException:");
        }

        /// <summary>
        /// An autobug report is a JSON object that names the application and holds the exception.
        /// </summary>
        private static bool IsAutoBugReport(string message)
        {
            try
            {
                var json = JObject.Parse(message ?? "");
                return !string.IsNullOrEmpty((string)json["applicationName"]) && !string.IsNullOrEmpty((string)json["exception"]);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// One font a group of files: "Name.ttf" and "Name-Bold.ttf" are files of the font "Name".
        /// </summary>
        public XElement FontsIndex()
        {
            var files = Directory.GetFiles(FontsFolder).OrderBy(f => f, StringComparer.Ordinal);
            return new XElement("fontsindex", files
                .GroupBy(f => System.IO.Path.GetFileNameWithoutExtension(f).Split('-')[0])
                .Select(font => new XElement("font",
                    new XElement("name", font.Key),
                    font.Select(file => new XElement("file",
                        new XElement("url", FontsUrl + System.IO.Path.GetFileName(file)),
                        new XElement("md5hash", Md5(file)))))));
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }
        }
    }

    public class Report
    {
        public string Script { get; set; }
        public string Message { get; set; }
        public string Email { get; set; }
        public bool WellFormed { get; set; }
    }
}
