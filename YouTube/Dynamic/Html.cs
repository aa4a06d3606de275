/*
 * Page parser whose static methods hide the base class methods of the same name, so the class a
 * caller names decides the behaviour. Html.GetYouTubeDownloadUrl goes straight to the stream-map
 * parser below, skipping the base class's embed-tag attempt and its catch. Methods not redeclared
 * here, such as GetYouTubeVideoTitle, run with the base class's own regexes. The stream-map parser
 * rebuilds each stream URL from its query parts and keeps the best ranked quality.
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
    public class Html : HtmlSmideo
    {
        static Regex s_regexHtml = new Regex( "[\\r\\n\\t]" );
        /// <summary>
        /// Inherited methods such as GetYouTubeVideoTitle read the base class's private regexes,
        /// not these fields of the same names, so a change here affects only the methods declared
        /// in this class.
        /// </summary>
        static Regex s_regexTitle = new Regex( @"<title>YouTube- (.*?)</title>",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Multiline );
        static Regex s_regexTitleFix = new Regex( string.Format( "[{0}]",
            Regex.Escape( string.Format( "{0}{1}", new string( Path.GetInvalidFileNameChars() ), new string( Path.GetInvalidPathChars() ) ) ) ) );
        static Regex s_regexDownloadLink = new Regex( @"""fmt_url_map"": ""(.*?)""",
            RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.Singleline );
        static Regex s_regexThumnail = new Regex( @"<img.*?>" );
        static Regex s_regexDuration = new Regex( @"[0-9][0-9]:[0-9][0-9]" );
        static Regex s_regexDuration2 = new Regex( @"[0-9][0-9]:[0-9][0-9]:[0-9][0-9]" );

        public static new string Replace( string html )
        {
            return s_regexHtml.Replace( html, "" );
        }
        /// <summary>
        /// There is no catch here, so DownloadLinkNotFoundException and parse errors reach the
        /// caller.
        /// </summary>
        public static new string GetYouTubeDownloadUrl( string html )
        {
            return GetYouTubeDownloadUrlv2( html );
        }
        public static new string GetYouTubeDownloadUrlv2( string html )
        {
            // A stream's rank is the index of the last matching entry, because the inner loop
            // visits every entry: hd1080 sits at 3 and 5, so it ends at rank 5, above hd720 at 4.
            // A quality that is not listed leaves the choice unchanged.
            string[] qualities = new string[] { "small", "medium", "large", "hd1080", "hd720", "hd1080" };
            string url_encoded_fmt_stream_map = "\"url_encoded_fmt_stream_map\": \"";
            int startIndex = html.IndexOf( url_encoded_fmt_stream_map );
            if( startIndex < 0 ) throw new DownloadLinkNotFoundException();
            int endIndex = html.IndexOf( '"', startIndex + url_encoded_fmt_stream_map.Length );
            string encoded_fmt_stream_map = html.Substring( startIndex + url_encoded_fmt_stream_map.Length, endIndex - (startIndex + url_encoded_fmt_stream_map.Length) );
            string[] streams = encoded_fmt_stream_map.Split( ',' );
            int currentBestFormat = -1;
            string strDownload = string.Empty;

            foreach(string stream in streams)
            {
                string url = stream.Replace( "\\u0026", "&" );
                string[] parts = url.Split( '&' );
                Dictionary<string, string> qs = new Dictionary<string, string>();

                foreach( string part in parts )
                {
                    string[] kv = part.Split( '=' );
                    qs[kv[0]] = kv[1];
                }

                // The url entry is required, and the indexer throws KeyNotFoundException without
                // it. It is removed so it is not appended to itself.
                string actual = Uri.UnescapeDataString( qs["url"] );
                qs.Remove( "url" );

                // qIndex points just past '?', so actual keeps the base URL with its '?'. With no
                // '?', qIndex is 0, actual becomes empty and the whole URL is read as the query.
                int qIndex = actual.IndexOf( '?' ) + 1;
                string actual_qs = actual.Substring( qIndex );
                actual = actual.Substring( 0, qIndex );

                foreach( string part in actual_qs.Split('&') )
                {
                    string[] kv = part.Split( '=' );
                    qs[kv[0]] = kv[1];
                }

                foreach( KeyValuePair<string, string> kv in qs )
                {
                    if( kv.Key != "type" && kv.Key != "fallback_host" && kv.Key != "sig" && kv.Key != "quality" )
                    {
                        actual += string.Format( "{0}={1}&", kv.Key, kv.Value );
                    }
                }

                // A stream without "sig" keeps its URL as it is, without a signature.
                actual = qs.ContainsKey( "sig" ) ? actual + string.Format( "signature={0}", qs["sig"] ) : actual.TrimEnd( '&' );

                // Example: streams medium, hd720 and large get ranks 1, 4 and 2, so the hd720 URL
                // is kept. A later stream of equal rank does not replace it, because the test is
                // strict.
                if( qs.ContainsKey( "quality" ) )
                {
                    for( int j = 0; j < qualities.Length; j++ )
                    {
                        if( qs["quality"] == qualities[j] )
                        {
                            if( currentBestFormat < j )
                            {
                                currentBestFormat = j;
                                strDownload = actual;
                            }
                        }
                    }
                } else
                {
                    // currentBestFormat stays -1 here, so any later ranked stream still replaces
                    // this URL.
                    if( string.IsNullOrEmpty( strDownload ) ) strDownload = actual;
                }
            }
            
            return strDownload;
        }

        public static new string getYouTubeDownloadUrlByRegex( string html )
        {
            string strDownload = string.Empty;
            string strVideoUrl = null;

            Match match = s_regexDownloadLink.Match( html );
            if( match.Success ) {
                strVideoUrl = match.Groups[ 1 ].ToString();
                strVideoUrl = System.Web.HttpUtility.UrlDecode(System.Web.HttpUtility.UrlDecode(strVideoUrl));
                strVideoUrl = Regex.Replace(strVideoUrl, @",(\d+)http", @"|http", RegexOptions.Singleline);
                strVideoUrl = Regex.Replace(strVideoUrl, @"(\d+)http", @"|http", RegexOptions.Singleline);
            }
            if( strVideoUrl != null ) {
                string[] strVideoSource = strVideoUrl.Split( '|' );
                // Starting at 1 skips the piece before the first separator. The last piece
                // containing ratebypass wins.
                for( int i = 1; i < strVideoSource.Length; i++ ) {
                    if( strVideoSource[ i ].Contains( "ratebypass" ) ) {
                        // always pick highes resolution video - http://en.wikipedia.org/wiki/File:Youtube_quality_levels.svg
                        strDownload = strVideoSource[ i ];
                    }
                }
                if( strDownload == string.Empty ) {
                    strDownload = strVideoSource[ strVideoSource.Length - 1 ];
                }
            }
            return strDownload.Replace( @"\/", @"/" );
        }
    }
}
