// Stand-in for the Google GData YouTube client that Picolino's Settings page, UploadAlbum and
// AlbumEditor name: a sign-in service, not rebuilt. QueryClientLoginToken refuses a blank user or
// password with InvalidCredentialsException and gives a token for anything else; nothing is sent.
using System;

namespace Google.GData.Client
{
    public class InvalidCredentialsException : Exception
    {
        public InvalidCredentialsException(string message) : base(message)
        {
        }
    }

    public class CaptchaRequiredException : Exception
    {
        public CaptchaRequiredException(string message) : base(message)
        {
        }
    }
}

namespace Google.GData.YouTube
{
    using Google.GData.Client;

    public class YouTubeService
    {
        private string _user;
        private string _password;

        public YouTubeService(string applicationName)
        {
            ApplicationName = applicationName;
        }

        public string ApplicationName { get; private set; }

        public void setUserCredentials(string user, string password)
        {
            _user = user;
            _password = password;
        }

        public string QueryClientLoginToken()
        {
            if (string.IsNullOrWhiteSpace(_user) || string.IsNullOrWhiteSpace(_password))
            {
                throw new InvalidCredentialsException("Invalid credentials");
            }
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray());
        }
    }
}

namespace Google.YouTube
{
    /// <summary>
    /// A YouTube video entry; Picolino only holds one.
    /// </summary>
    public class Video
    {
    }
}
