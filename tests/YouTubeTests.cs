/*
 * Feeds HTML written inline to the HtmlSmideo and Html page parsers and checks what each pulls
 * out: title, thumbnail, duration, the chosen download URL and the size of a stream's format. Page
 * wraps each fragment in a minimal head, so the tests differ only in the tags they add.
 */
using System;
using NUnit.Framework;
using YouTube.Dynamic;

namespace Picolino.Tests
{
    /// <summary>
    /// The YouTube page parser on pages written here.
    /// </summary>
    [TestFixture]
    public class YouTubeTests
    {
        static string Page(string body)
        {
            return "<html><head>\n" + body + "\n</head><body></body></html>";
        }

        [Test]
        public void TitleThumbnailAndDurationAreReadFromTheMetaTags()
        {
            var html = Page("<meta name=\"title\" content=\"AC/DC live\">\n" +
                            "<meta property=\"og:image\" content=\"//i.example/vi/abc/0.jpg\">\n" +
                            "<meta itemprop=\"duration\" content=\"PT4M13S\">");
            // The slash in the title is dropped, and the protocol-relative thumbnail gains an
            // http: prefix.
            Assert.AreEqual("ACDC live", HtmlSmideo.GetYouTubeVideoTitle(html));
            Assert.AreEqual("http://i.example/vi/abc/0.jpg", HtmlSmideo.GetThumnailFromContent(html));
            // PT4M13S becomes 04:13, and a page without a title meta tag gives an empty string,
            // not null.
            Assert.AreEqual("04:13", HtmlSmideo.GetDurationFromContent(html));
            Assert.AreEqual("", HtmlSmideo.GetYouTubeVideoTitle(Page("")));
        }

        [Test]
        public void DurationFallsBackToClockTimesThenToZero()
        {
            // With no duration tag, a clock time in the page is taken as written, with or without
            // hours. With none at all the result is 00:00.
            Assert.AreEqual("01:02:03", HtmlSmideo.GetDurationFromContent(Page("<span>01:02:03</span>")));
            Assert.AreEqual("07:45", HtmlSmideo.GetDurationFromContent(Page("<span>07:45</span>")));
            Assert.AreEqual("00:00", HtmlSmideo.GetDurationFromContent(Page("<span>none</span>")));
        }

        [Test]
        public void DurationMetaTagReadsSecondsMinutesAndHours()
        {
            Func<string, string> duration = d => HtmlSmideo.GetDurationFromContent(Page("<meta itemprop=\"duration\" content=\"" + d + "\">"));
            // The hour part appears only when it is nonzero, and minutes past 59 carry into hours:
            // PT75M3S is 75 minutes, so 1 hour 15 minutes 3 seconds, 01:15:03.
            Assert.AreEqual("00:45", duration("PT45S"));
            Assert.AreEqual("01:02:03", duration("PT1H2M3S"));
            Assert.AreEqual("01:15:03", duration("PT75M3S"));
            // A meta tag that can't be read falls back to the clock times, not to the tag's text.
            Assert.AreEqual("00:00", duration("soon"));
        }

        [Test]
        public void DownloadUrlComesFromTheEmbedFlashvars()
        {
            var map = "url=http://v.example/videoplayback?itag=22&fallback_host=f.example,url=http://w.example/videoplayback?itag=5&fallback_host=g.example";
            // The map is percent-escaped twice and set between other flashvars parameters. The
            // first entry's URL is expected, cut before its &fallback_host part.
            var html = Page("<embed src=\"player.swf\" flashvars=\"a=1&url_encoded_fmt_stream_map=" +
                            Uri.EscapeDataString(Uri.EscapeDataString(map)) + "&b=2\">");
            Assert.AreEqual("http://v.example/videoplayback?itag=22", HtmlSmideo.GetYouTubeDownloadUrl(html));
        }

        [Test]
        public void StreamMapV2PicksTheBestQuality()
        {
            Func<string, string> stream = q => "url=" + Uri.EscapeDataString("http://" + q + ".example/videoplayback?quality=" + q + "&itag=18&fallback_host=x");
            // hd720 sits between medium and large, so the choice goes by quality name, not by
            // position. The fallback_host tail is cut here too.
            var html = Page("\"url_encoded_fmt_stream_map\": \"" + stream("medium") + "," + stream("hd720") + "," + stream("large") + "\"");
            Assert.AreEqual("http://hd720.example/videoplayback?quality=hd720&itag=18", HtmlSmideo.GetYouTubeDownloadUrlv2(html));
            // The embed-less page falls back to the same parser.
            Assert.AreEqual("http://hd720.example/videoplayback?quality=hd720&itag=18", HtmlSmideo.GetYouTubeDownloadUrl(html));
        }

        [Test]
        public void HtmlV2RebuildsTheUrlWithItsSignature()
        {
            Func<string, string, string> stream = (q, itag) => "quality=" + q + "\\u0026url=" +
                Uri.EscapeDataString("http://" + q + ".example/videoplayback?id=7") + "\\u0026sig=S" + itag + "\\u0026itag=" + itag;
            var html = Page("\"url_encoded_fmt_stream_map\": \"" + stream("small", "5") + "," + stream("hd1080", "37") + "\"");
            var url = Html.GetYouTubeDownloadUrl(html);
            // The rebuilt URL keeps the hd1080 entry's own query, followed by its itag and, last,
            // signature=S37. It drops the quality field.
            StringAssert.StartsWith("http://hd1080.example/videoplayback?", url);
            StringAssert.Contains("id=7&", url);
            StringAssert.Contains("itag=37&", url);
            StringAssert.EndsWith("signature=S37", url);
            StringAssert.DoesNotContain("quality", url);

            // Only the lowest quality offered, and a stream signed in its own URL.
            html = Page("\"url_encoded_fmt_stream_map\": \"" + stream("small", "5") + "\"");
            StringAssert.EndsWith("signature=S5", Html.GetYouTubeDownloadUrl(html));
            // An entry with no sig field comes back as its URL unchanged, and a page with no map
            // throws DownloadLinkNotFoundException.
            html = Page("\"url_encoded_fmt_stream_map\": \"quality=medium\\u0026url=" + Uri.EscapeDataString("http://m.example/videoplayback?id=8&signature=X") + "\"");
            Assert.AreEqual("http://m.example/videoplayback?id=8&signature=X", Html.GetYouTubeDownloadUrl(html));
            Assert.Throws<YouTube.DownloadLinkNotFoundException>(() => Html.GetYouTubeDownloadUrl(Page("<p>no streams</p>")));
        }

        [Test]
        public void FmtUrlMapPicksTheRatebypassStream()
        {
            // Each fmt_url_map entry is the itag followed directly by its URL. The entry with
            // ratebypass=yes is chosen even though it is listed second, and both parsers agree.
            var map = Uri.EscapeDataString("34http://a.example/v?itag=34,22http://b.example/v?itag=22&ratebypass=yes");
            var html = Page("\"fmt_url_map\": \"" + map + "\"");
            Assert.AreEqual("http://b.example/v?itag=22&ratebypass=yes", HtmlSmideo.getYouTubeDownloadUrlByRegex(html));
            Assert.AreEqual("http://b.example/v?itag=22&ratebypass=yes", Html.getYouTubeDownloadUrlByRegex(html));
        }

        [Test]
        public void ItagGivesTheFormatSize()
        {
            // The itag is read from the query and gives the format's size: 22 gives 1280 by 720.
            // The itag is found whether it comes first or last among the parameters.
            var video = HtmlSmideo.GetFormattedUrlFromVideoUrl("http://v.example/videoplayback?itag=22&x=1");
            Assert.AreEqual(22, video.Format);
            Assert.AreEqual(1280, video.Width);
            Assert.AreEqual(720, video.Height);
            Assert.AreEqual(5, HtmlSmideo.GetFormattedUrlFromVideoUrl("http://v.example/v?itag=5&x=1").Format);
            Assert.AreEqual(5, HtmlSmideo.GetFormattedUrlFromVideoUrl("http://v.example/v?x=1&itag=5").Format);
            Assert.AreEqual(136, HtmlSmideo.GetFormattedUrlFromVideoUrl("http://v.example/v?itag=136&x=1").Format);
            Assert.AreEqual(640 * 360, HtmlSmideo.GetFormattedUrlFromVideoUrl("http://v.example/v?itag=43&x=1").Pixel);
            // An itag without a known size still returns an object, with Pixel 0, while a URL with
            // no itag returns null.
            Assert.AreEqual(0, HtmlSmideo.GetFormattedUrlFromVideoUrl("http://v.example/v?itag=99").Pixel);
            Assert.IsNull(HtmlSmideo.GetFormattedUrlFromVideoUrl("http://v.example/v"));
        }
    }
}
