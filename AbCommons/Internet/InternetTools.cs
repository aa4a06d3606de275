using System;
using System.Net;
using System.Text.RegularExpressions;

namespace AbCommons.Internet
{
    /// <summary>
    /// Connectivity checks, URL and e-mail validation and plain downloads.
    /// </summary>
    public static class InternetTools
    {
        private static readonly Regex s_emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        /// <summary>
        /// True when a well known internet address answers at all.
        /// </summary>
        public static bool IsInternetAliasGoogleReachable
        {
            get { return IsReachable("http://www.google.com/", 5000, true); }
        }

        public static bool IsOnline()
        {
            return IsInternetAliasGoogleReachable;
        }

        /// <summary>
        /// True when the address gives any HTTP answer (an error status counts) within the timeout.
        /// </summary>
        public static bool IsReachable(string url, int timeoutMs, bool allowRedirect)
        {
            if (!IsValidUrl(url)) return false;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = timeoutMs;
                request.AllowAutoRedirect = allowRedirect;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    e.Response.Close();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// An absolute http or https address.
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// A valid address on one of the maker's own domains (alnetor.* or obrotia.*).
        /// </summary>
        public static bool IsValidAlnetorObrotiaUrl(string url)
        {
            if (!IsValidUrl(url)) return false;
            var labels = new Uri(url).Host.ToLowerInvariant().Split('.');
            return labels.Length >= 2 && (labels[labels.Length - 2] == "alnetor" || labels[labels.Length - 2] == "obrotia");
        }

        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrWhiteSpace(email) && s_emailRegex.IsMatch(email.Trim());
        }

        /// <summary>
        /// Returns the text of the page at url.
        /// </summary>
        public static string DownloadURL(string url)
        {
            using (var client = new WebClient())
            {
                client.Encoding = System.Text.Encoding.UTF8;
                return client.DownloadString(url);
            }
        }
    }
}
