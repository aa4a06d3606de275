// Stand-in for the maker's AbFontInstaller.exe, written from its callers (BugReportManager,
// FontsDownloadForm): takes "url" "md5" pairs, downloads each file, checks its MD5 and puts it into
// the "fonts" folder beside this program, where BugReportManager looks for it. It does not register
// the fonts with the system.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace AbFontInstaller
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0 || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: AbFontInstaller.exe url md5 [url md5 ...]");
                return 2;
            }
            // Started as "...\AbFontInstaller.exe" on Mono too, so the folder is read from the path
            // with either separator.
            var self = typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
            var fonts = Path.Combine(Path.GetDirectoryName(self), "fonts");
            Directory.CreateDirectory(fonts);
            var failed = 0;
            for (var i = 0; i < args.Length; i += 2)
            {
                try
                {
                    var data = new WebClient().DownloadData(args[i]);
                    string hash;
                    using (var md5 = MD5.Create())
                    {
                        hash = BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
                    }
                    if (!hash.Equals(args[i + 1], StringComparison.OrdinalIgnoreCase))
                    {
                        Console.Error.WriteLine("MD5 mismatch: " + args[i]);
                        failed++;
                        continue;
                    }
                    File.WriteAllBytes(Path.Combine(fonts, args[i].Substring(args[i].LastIndexOf('/') + 1)), data);
                    Console.WriteLine("installed " + args[i]);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(args[i] + ": " + e.Message);
                    failed++;
                }
            }
            return failed == 0 ? 0 : 1;
        }
    }
}
