/*
 * Static helpers that pull a title, a thumbnail link, a duration and a download URL out of a watch
 * page's text. The download path tries the embed tag's flashvars first, then falls back to the
 * stream-map parser, swallowing that parser's exceptions and returning empty text when both fail.
 * Stream URLs are ranked by the quality they name. GetFormattedUrlFromVideoUrl then reads the itag
 * code of a chosen URL and wraps it in a YouTubeVideoUrl that carries its frame size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AbCommons.Internet;

namespace YouTube.Dynamic
{
    /// <summary>
    /// Class of parsing YouTube video pages
    /// </summary>
    public class HtmlSmideo
    {
        /// <summary>
        /// Matches CR, LF and tab.
        /// </summary>
        static Regex s_regexHtml = new Regex( "[\\r\\n\\t]" );
        /// <summary>
        /// The (.*) group is greedy, and . stops at a newline, so the match runs to the last quote
        /// on the tag's line. On text passed through Replace, that is the last quote of the whole
        /// page. The og:image and duration patterns work the same way.
        /// </summary>
        static Regex s_regexTitle = new Regex(@"<meta name=""title"" content=""(.*)""",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Multiline);
        /// <summary>
        /// One character class built from every invalid file-name and path character, escaped, so a
        /// Replace with it removes any of them.
        /// </summary>
        static Regex s_regexTitleFix = new Regex(string.Format("[{0}]", 
            Regex.Escape(string.Format("{0}{1}", new string(Path.GetInvalidFileNameChars()), new string(Path.GetInvalidPathChars())))));
        static Regex s_regexDownloadLink = new Regex(@"""fmt_url_map"": ""(.*?)""",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline);
        static Regex s_regexThumbnailMeta = new Regex(@"<meta property=""og:image"" content=""(.*)""",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Multiline);
        static Regex s_regexThumnail = new Regex(@"<img.*?>");
        /// <summary>
        /// This pattern also matches the first five characters of an hh:mm:ss time, so it is tried
        /// only after s_regexDuration2 finds nothing.
        /// </summary>
        static Regex s_regexDuration = new Regex(@"[0-9][0-9]:[0-9][0-9]");
        static Regex s_regexDuration2 = new Regex(@"[0-9][0-9]:[0-9][0-9]:[0-9][0-9]");
        static Regex s_regexDuration3 = new Regex(@"<meta itemprop=""duration"" content=""(.*)""",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Multiline);
        
        /// <summary>
        /// Removes newlines and tabs from the page text.
        /// </summary>
        public static string Replace( string html )
        {
            return s_regexHtml.Replace( html, "" );
        }
        public static string GetThumnailFromContent( string content )
        {
            string strContent = string.Empty;
            // Gives an empty string when no og:image tag matches.
            Match match = s_regexThumbnailMeta.Match( content );
            if( match.Success )
            {
                strContent = match.Groups[ 1 ].ToString();
            }
            // Turns a protocol-relative link into http.
            if( strContent.StartsWith( "//" ) )
                strContent = "http:" + strContent;
            return strContent;
        }
        public static string GetDurationFromContent( string content )
        {
            string strDurration = "00:00";
            // The sources are tried in order: the duration meta tag, then hh:mm:ss times, then
            // mm:ss times. From the source used, the last match in the page wins, and "00:00"
            // stands when nothing matches.
            MatchCollection collection = s_regexDuration3.Matches( content );
            try
            {
                if( collection.Count == 0 )
                    collection = s_regexDuration2.Matches( content );
                else
                {
                    foreach( Match match in collection )
                    {
                        strDurration = match.Value;
                    }
                    // search from meta tag
                    strDurration = strDurration.Substring( strDurration.IndexOf( "content=\"" ) + 9 );
                    strDurration = strDurration.Trim( '"' );
                    // An ISO 8601 duration such as PT45S, PT4M13S or PT1H2M3S; minutes above 59
                    // roll into hours, which lead as "hh:" when there are any.
                    TimeSpan dura = System.Xml.XmlConvert.ToTimeSpan( strDurration );
                    // Worked: PT4M13S gives no hours, then 04 and :13, so 04:13. PT1H2M3S gives
                    // 01:02:03.
                    string hours = dura.TotalHours >= 1 ? ((int)dura.TotalHours).ToString( "00" ) + ":" : "";
                    if( dura.Minutes < 10 )
                        strDurration = hours + "0" + dura.Minutes;
                    else
                        strDurration = hours + dura.Minutes.ToString();
                    if( dura.Seconds < 10 )
                        strDurration += ":0" + dura.Seconds;
                    else
                        strDurration += ":" + dura.Seconds;
                    return strDurration;
                }
            }
            catch( Exception )
            {
                // An unreadable meta tag falls back to the clock times.
                strDurration = "00:00";
                collection = s_regexDuration2.Matches( content );
            } if( collection.Count == 0 )
                collection = s_regexDuration.Matches( content );
            foreach( Match match in collection )
            {
                strDurration = match.Value;
            }
            return strDurration;
        }
        public static string GetYouTubeVideoTitle( string html )
        {
            string strTitle = string.Empty;
            Match match = s_regexTitle.Match( html );
            if( match.Success )
            {
                strTitle = match.Groups[ 1 ].ToString();
                // The returned title contains none of the invalid file-name or path characters. A
                // page with no match gives an empty string.
                strTitle = s_regexTitleFix.Replace( strTitle, "" );
            }
            return strTitle;
        }
        /// <summary>
        /// Reads the digits after "itag=" as the format code. For "itag=5&amp;", the result is 5.
        /// </summary>
        public static YouTubeVideoUrl GetFormattedUrlFromVideoUrl( string videourl, string originalUrl = null )
        {
            // The result is null both when itag is absent and when the text starts with it.
            int indexOfItag = videourl.IndexOf( "itag" );
            if( indexOfItag <= 0 ) return null;
            // Skips "itag" and one separator character, then takes the digits that follow.
            string format = new string( videourl.Skip( indexOfItag + "itag".Length + 1 ).TakeWhile( char.IsDigit ).ToArray() );

            int iformat = 0;

            if( int.TryParse( format, out iformat ) )
            {
                // originalUrl is kept when set, so recursive calls return the full URL rather than
                // the shortened text. The Uri constructor throws UriFormatException on a string it
                // cannot parse.
                return originalUrl == null ?
                    new YouTubeVideoUrl( iformat, videourl ) : new YouTubeVideoUrl( iformat, originalUrl );
            }
            // There are no digits, or the number is too large for int, after this itag. Searching
            // again from two characters past it skips this occurrence. Example: a?itag=&x&itag=22
            // yields 22, with the full URL.
            return originalUrl == null ?
                GetFormattedUrlFromVideoUrl( videourl .Substring( indexOfItag + 2 ), videourl)
                : GetFormattedUrlFromVideoUrl(videourl.Substring(indexOfItag + 2), originalUrl);
        }
        public static string GetYouTubeDownloadUrl( string html )
        {
            string strDownload = string.Empty;
            try
            {
                // Splits the flashvars value into key=value pairs and keeps only
                // url_encoded_fmt_stream_map. It is unescaped once here and once more below.
                string tag = HTMLTools.GetTagAndContentsFromHtml( "embed", html );
                string attributeValue = HTMLTools.GetAttributeValueFromTag( tag, "flashvars" );
                string[] pairs = attributeValue.Split( '&' );
                Dictionary<string, string> flashvars = new Dictionary<string, string>();
                foreach( string s in pairs )
                {
                    string[] kv = s.Split( '=' );
                    if( kv[ 0 ] == "url_encoded_fmt_stream_map" )
                        flashvars.Add( kv[ 0 ], Uri.UnescapeDataString( kv[ 1 ] ) );
                }

                // Splitting on url= gives one piece per stream link, and the first piece is cut
                // before &fallback_host. A missing key, no piece or no &fallback_host throws,
                // which sends control to the catch.
                string[] dlinks = Uri.UnescapeDataString( flashvars[ "url_encoded_fmt_stream_map" ] ).Split( new[] { "url=" }, StringSplitOptions.RemoveEmptyEntries );
                strDownload = dlinks[ 0 ].Substring( 0, dlinks[ 0 ].IndexOf( "&fallback_host" ) );
            }
            catch( Exception )
            {
                try
                {
                    // This binds to HtmlSmideo.GetYouTubeDownloadUrlv2. Its exceptions, including
                    // DownloadLinkNotFoundException, are swallowed, and the empty string is
                    // returned.
                    strDownload = GetYouTubeDownloadUrlv2(html);
                }
                catch { }
            }
            
            return strDownload;
        }
        /// <summary>
        /// Get the YT video URL of the best (known) quality
        /// </summary>
        public static string GetYouTubeDownloadUrlv2(string html)
        {
            // A higher index means a better match; currentBestFormat starts below the first one.
            string[] qualities = new string[] { "quality=small", "quality=medium", "quality=large", "quality=hd1080", "quality=hd720", "quality=hd1080" };
            List<string> result = new List<string>();
            string url_encoded_fmt_stream_map = "\"url_encoded_fmt_stream_map\": \"";
            int startIndex = html.IndexOf(url_encoded_fmt_stream_map);
            if (startIndex < 0) throw new DownloadLinkNotFoundException();
            int endIndex = html.IndexOf('"', startIndex + url_encoded_fmt_stream_map.Length);
            string encoded_fmt_stream_map = html.Substring(startIndex + url_encoded_fmt_stream_map.Length, endIndex - (startIndex + url_encoded_fmt_stream_map.Length));
            // Only entries starting with url= are read. Any other entry is skipped and never
            // reaches result.
            string[] streams = encoded_fmt_stream_map.Split(',');
            int currentBestFormat = -1;
            string strDownload = string.Empty;
            foreach (string stream in streams)
            {
                if (stream.StartsWith("url="))
                {
                    string u = Uri.UnescapeDataString(stream.Substring(4));
                    u = u.Replace("\\u0026", "&");
                    // An entry without &fallback_host makes Substring throw
                    // ArgumentOutOfRangeException, which leaves this method.
                    u = u.Substring(0, u.IndexOf("&fallback_host"));

                    for (int j = 0; j < qualities.Length; j++)
                    {
                        // This is a substring search, so quality= counts only if it appears before
                        // &fallback_host. Example: entries naming quality=large and quality=hd720
                        // get ranks 2 and 4, so the hd720 URL is returned.
                        if (u.IndexOf(qualities[j]) != -1)
                        {
                            if (currentBestFormat < j)
                            {
                                currentBestFormat = j;
                                strDownload = u;
                            }
                        }
                    }

                    result.Add(u);
                }
            }

            // With no known quality, the first stream is taken.
            if (strDownload.Length == 0 && result.Count > 0) strDownload = result[0];
            return strDownload;
        }
        public static string getYouTubeDownloadUrlByRegex(string html)
        {
            string strDownload = string.Empty;
            string strVideoUrl = null;

            Match match = s_regexDownloadLink.Match(html);
            if (match.Success)
            {
                strVideoUrl = match.Groups[1].ToString();
                // The steps match the Html version: decode twice, turn each digit run before http
                // into '|', then keep the last piece with ratebypass, or else the last piece.
                strVideoUrl = System.Web.HttpUtility.UrlDecode(System.Web.HttpUtility.UrlDecode(strVideoUrl));
                strVideoUrl = Regex.Replace(strVideoUrl, @",(\d+)http", @"|http", RegexOptions.Singleline);
                strVideoUrl = Regex.Replace(strVideoUrl, @"(\d+)http", @"|http", RegexOptions.Singleline);
            }
            if (strVideoUrl != null)
            {
                string[] strVideoSource = strVideoUrl.Split('|');
                for (int i = 1; i < strVideoSource.Length; i++)
                {
                    if (strVideoSource[i].Contains("ratebypass"))
                    {
                        // always pick highes resolution video - http://en.wikipedia.org/wiki/File:Youtube_quality_levels.svg
                        strDownload = strVideoSource[i];
                    }
                }
                if (strDownload == string.Empty)
                {
                    strDownload = strVideoSource[strVideoSource.Length - 1];
                }
            }
            return strDownload.Replace(@"\/", @"/");
        }

        /// <summary>
        /// Returns the text between the first chParamStart after strParamName, searched from
        /// nStart, and the next chParamEnd. Example: name title:, with '"' as both start and end,
        /// on title: "abc" gives abc. A missing name throws a plain Exception.
        /// </summary>
        static string getVideoParam( string html, string strParamName, char chParamStart, char chParamEnd, int nStart )
        {
            int nNameIndex = html.IndexOf( strParamName, nStart );
            if( nNameIndex < 0 )
                throw new Exception( "HQ Video picture is not found." );
            nNameIndex += strParamName.Length;
            int nStartIndex = html.IndexOf( chParamStart, nNameIndex ) + 1;
            int nEndIndex = html.IndexOf( chParamEnd, nStartIndex );
            return html.Substring( nStartIndex, nEndIndex - nStartIndex );
        }
    }
}
