/*
 * Sends PostItems to Url with a WebClient and returns the reply text. For Post the items go as a
 * form body; for Get, the default, they are appended as a query string.
 */
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;

namespace AbCommons.Internet
{
    /// <summary>
    /// Sends form values to an address by POST or GET and returns the answer's text.
    /// </summary>
    public class PostSubmitter
    {
        public enum PostTypeEnum
        {
            Get,
            Post
        }

        public string Url { get; set; }

        public NameValueCollection PostItems { get; set; } = new NameValueCollection();

        public PostTypeEnum Type { get; set; } = PostTypeEnum.Get;

        public string Post()
        {
            using (var client = new WebClient())
            {
                if (Type == PostTypeEnum.Post)
                {
                    // The items are sent as a form-encoded body, and the reply bytes are read as
                    // UTF-8.
                    return Encoding.UTF8.GetString(client.UploadValues(Url, "POST", PostItems));
                }
                var query = new StringBuilder();
                foreach (string key in PostItems.AllKeys)
                {
                    query.Append(query.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(PostItems[key]));
                }
                var url = query.Length == 0 ? Url : Url + (Url.Contains("?") ? "&" : "?") + query;
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }
    }
}
