using System;

namespace YouTube.Dynamic
{
    /// <summary>
    /// Maps a stream format code to a fixed pixel size. Unlisted codes keep Width and Height at
    /// zero, so Pixel is zero for them.
    /// </summary>
    public class YouTubeVideoUrl
    {
        /// <summary>
        /// The video url to download
        /// </summary>
        public Uri Url { get; private set; }
        /// <summary>
        /// Height of the video
        /// </summary>
        public ushort Height { get; private set; }
        /// <summary>
        /// Width of the video
        /// </summary>
        public ushort Width { get; private set; }
        /// <summary>
        /// Format, reference: http://en.wikipedia.org/wiki/YouTube#Quality_and_codecs
        /// </summary>
        public int Format { get; private set; }
        /// <summary>
        /// Number of pixels of the video (Height * Width)
        /// </summary>
        public int Pixel
        {
            get
            {
                // Both factors are ushort but the product is computed as int, so 4096 * 3072 =
                // 12582912 fits without overflow.
                return Height * Width;
            }
        }
        /// <summary>
        /// Ctor
        /// </summary>
        public YouTubeVideoUrl(int format, string url)
        {
            // Throws UriFormatException when the string is not an absolute URI, so the size fields
            // are never set for such input.
            Url = new Uri(url);
            Format = format;
            
            // Several codes share a size (35 and 44 are both 854x480), so Pixel alone cannot tell
            // those formats apart.
            if(format == 5)
            {
                Width = 400;
                Height = 240;                
            }
            else if(format == 34)
            {
                Width = 640;
                Height = 360;
            }
            else if(format == 35)
            {
                Width = 854;
                Height = 480;                
            }
            else if(format == 18)
            {
                /*
                FLV Medium Quality (Sorenson H.263, MP3) 270x240 .flv
                MP4 Medium Quality (H.264, AAC) 480x360 .mp4
                WebM Medium Quality (VP8, Vorbis) 480x360 .webm
                */
                Width = 480;
                Height = 360;
            }
            else if(format == 22)
            {
                Width = 1280;
                Height = 720;
            }
            else if(format == 37)
            {
                Width = 1920;
                Height = 1080;
            }
            else if(format == 38)
            {
                Width = 4096;
                Height = 3072;
            }
            else if(format == 43)
            {
                Width = 640;
                Height = 360;                
            }
            else if(format == 45)
            {
                Width = 1280;
                Height = 720;
            }
            else if(format == 17)
            {
                Width = 176;
                Height = 144;
            }
            else if (format == 46)
            {
                Width = 1920;
                Height = 1080;
            }
            else if (format == 44)
            {
                Width = 854;
                Height = 480;
            }
        }
    }
}
