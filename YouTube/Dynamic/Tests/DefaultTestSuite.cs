/*
 * NUnit fixture that fetches three live watch pages in its setup and runs the parsers over each
 * page's text. The tests therefore need network access, and their outcome depends on the pages
 * that are served.
 */
using System;
using System.Collections.Generic;
using NUnit.Framework;
using YouTube.Dynamic;
using AbCommons.Internet;

namespace YouTube.Dynamic.Tests
{
    [TestFixture]
    class DefaultTestSuite
    {
        public static List<string> urls = new List<string>() { 
            "http://www.youtube.com/watch?v=NbjSfSug9tc", 
            "http://www.youtube.com/watch?v=gCryADcgWCQ", 
            "http://www.youtube.com/watch?v=3CjLQ2nW9ug&feature=relmfu"
        };

        public static List<string> htmls = new List<string>();
        [SetUp]
        public static void SetupTestsWithUrls()
        {   
            foreach( string url in urls )
            {
                htmls.Add( InternetTools.DownloadURL( url ) );
            }
        }
        [Test]
        public static void HtmlGetThumnailFromContentTest()
        {
            foreach( string html in htmls )
            {
                string thumbnail = HtmlSmideo.GetThumnailFromContent( html );
                // The test passes only when IsReachable returns true for the og:image link.
                Assert.True( InternetTools.IsReachable( thumbnail, 10000, true ) );
            }
        }
        [Test]
        public static void HtmlGetDurationFromContentTest()
        {
            foreach( string html in htmls )
            {
                string duration = HtmlSmideo.GetDurationFromContent( html );
                Assert.IsNotEmpty( duration );
            }
        }
        [Test]
        public static void HtmlGetYouTubeVideoTitleTest()
        {
            foreach( string html in htmls )
            {
                string title = HtmlSmideo.GetYouTubeVideoTitle( html );
                Assert.IsNotEmpty( title );
            }
        }
        [Test]
        public static void HtmlGetYouTubeDownloadUrlTest()
        {
            foreach( string html in htmls )
            {
                // There is no assert, so the test fails only if an exception escapes, such as
                // DownloadLinkNotFoundException.
                string download = Html.GetYouTubeDownloadUrl( html );
                Console.Write( download );
            }
        }
        [Test]
        public static void HtmlUrlsAndFormatsTest()
        {
            foreach( string html in htmls )
            {
                string download = Html.GetYouTubeDownloadUrlv2( html );
                // This is the inherited base method. A URL with no usable itag gives null, and
                // video.Url then throws. Height and Width are nonzero only for the itag codes that
                // the YouTubeVideoUrl constructor lists.
                YouTubeVideoUrl video = Html.GetFormattedUrlFromVideoUrl(download);
                Assert.IsNotEmpty( video.Url.ToString() );
                Assert.True( video.Height != 0 );
                Assert.True( video.Width != 0 );
                Console.Write( download );
            }
        }
    }
}
