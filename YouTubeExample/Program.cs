/*
 * Loads one saved watch page from disk and prints the title, duration, thumbnail and download
 * address that HtmlSmideo reads from its HTML, followed by the format; the format is looked up
 * only when a download address was found, and "unknown" is printed otherwise.
 */
using System;
using System.IO;
using YouTube.Dynamic;

namespace YouTubeExample
{
    /// <summary>
    /// Reads a saved YouTube watch page and prints what the parser finds in it.
    /// Usage: mono YouTubeExample.exe page.html
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: YouTubeExample.exe page.html");
                // Any argument count other than one ends here with exit code 2, before any file is
                // read.
                return 2;
            }
            var html = File.ReadAllText(args[0]);
            var url = HtmlSmideo.GetYouTubeDownloadUrl(html);
            var format = string.IsNullOrEmpty(url) ? null : HtmlSmideo.GetFormattedUrlFromVideoUrl(url);
            Console.WriteLine("Title:     " + HtmlSmideo.GetYouTubeVideoTitle(html));
            Console.WriteLine("Duration:  " + HtmlSmideo.GetDurationFromContent(html));
            Console.WriteLine("Thumbnail: " + HtmlSmideo.GetThumnailFromContent(html));
            Console.WriteLine("Download:  " + url);
            Console.WriteLine("Format:    " + (format == null ? "unknown" : format.Format + " (" + format.Width + "x" + format.Height + ")"));
            return 0;
        }
    }
}
