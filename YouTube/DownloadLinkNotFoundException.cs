/*
 * Exception thrown when a page has no url_encoded_fmt_stream_map marker.
 */
using System;

namespace YouTube
{
    public class DownloadLinkNotFoundException: Exception
    {
        public DownloadLinkNotFoundException()
        {
        }
    }
}
