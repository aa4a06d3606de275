// The photo-sharing service photoshare.example of the stub server: accounts, albums, pictures with
// comments and order, videos handed on to a (simulated) YouTube, the upload limit of free accounts,
// the album pages and the files. Every answer is computed from what it was sent; see
// stubs/README.md for the endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace StubServer
{
    public class PhotoShareHost
    {
        public const string Root = "http://photoshare.example/";

        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, VideoJob> _videos = new Dictionary<int, VideoJob>();
        private readonly Dictionary<string, byte[]> _thumbnails = new Dictionary<string, byte[]>();
        private int _nextId = 1;

        /// <summary>
        /// How many pictures a free account may hold.
        /// </summary>
        public int FreeUploadLimit { get; set; } = 50;

        /// <summary>
        /// How long the simulated YouTube takes to accept a video.
        /// </summary>
        public TimeSpan YouTubeDelay { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Makes an account premium (no upload limit). Only tests call this; nothing over HTTP does.
        /// </summary>
        public void MakePremium(string email)
        {
            lock (this) _accounts[email].UploadLimit = 0;
        }

        public Response Handle(Request request)
        {
            lock (this)
            {
                CompleteVideos();
                if (request.Path.StartsWith("/api/1/", StringComparison.Ordinal)) return Api(request, request.Path.Substring("/api/1/".Length));
                var parts = request.Path.Trim('/').Split('/');
                if (parts.Length == 2 && parts[0] == "album") return AlbumPage(FindAlbum(parts[1]), request.Query["password"]);
                if (parts.Length == 3 && parts[0] == "files")
                {
                    var album = FindAlbum(parts[1]);
                    var item = album == null ? null : album.Items.FirstOrDefault(i => i.Name == Uri.UnescapeDataString(parts[2]));
                    return item == null || item.Data == null ? null : Response.File(item.Data, "image/jpeg");
                }
                if (parts.Length == 3 && parts[0] == "vi" && parts[2] == "0.jpg" && _thumbnails.ContainsKey(parts[1]))
                {
                    return Response.File(_thumbnails[parts[1]], "image/jpeg");
                }
                return null;
            }
        }

        private Response Api(Request request, string script)
        {
            if (script == "forgotten.php")
            {
                return Html("Password", "<p>If " + WebUtility.HtmlEncode(request["email"]) + " has an account, a new password is on its way.</p>");
            }
            if (script == "create_account.php")
            {
                var email = request["email"];
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(request["password"])) return Error(-1, "E-mail address and password are needed.");
                if (_accounts.ContainsKey(email)) return Error(0, "An account for " + email + " exists already.");
                _accounts[email] = new Account { Email = email, Password = request["password"], UploadLimit = FreeUploadLimit };
                return Xml(AccountXml(_accounts[email]));
            }

            // Every other call logs in with HTTP Basic authentication.
            var login = Encoding.UTF8.GetString(Convert.FromBase64String((request.Headers["Authorization"] ?? "Basic ").Substring("Basic ".Length))).Split(new[] { ':' }, 2);
            Account account;
            if (login.Length != 2 || !_accounts.TryGetValue(login[0], out account) || account.Password != login[1])
            {
                return Response.Text("wrong e-mail address or password", 401);
            }
            if (script == "account.php") return Xml(AccountXml(account));
            if (script == "create_album.php")
            {
                if (account.Albums.Any(a => a.Name == request["name"])) return Error(2, "An album named " + request["name"] + " exists already.");
                var created = new Album { Id = _nextId++, Name = request["name"], Password = request["albumpassword"] ?? "", Description = request["description"] ?? "" };
                account.Albums.Add(created);
                return Xml(AlbumXml(created));
            }

            var album = account.Albums.FirstOrDefault(a => a.Id.ToString() == request["album"]);
            if (album == null) return Error(-1, "No such album.");
            switch (script)
            {
                case "update_album.php":
                    if (account.Albums.Any(a => a != album && a.Name == request["name"])) return Error(2, "An album named " + request["name"] + " exists already.");
                    album.Name = request["name"];
                    album.Password = request["albumpassword"] ?? "";
                    album.Description = request["description"] ?? "";
                    return Xml(AlbumXml(album));
                case "delete_album.php":
                    account.Albums.Remove(album);
                    return Ok();
                case "upload.php":
                    if (account.UploadLimit > 0 && account.UploadCount >= account.UploadLimit)
                    {
                        return Error(1, "The free account holds " + account.UploadLimit + " pictures at most.");
                    }
                    // Each upload is a new file, even of the same picture.
                    var name = _nextId++ + "-" + Md5(request.Body).Substring(0, 16) + ".jpg";
                    var picture = new Item { Name = name, Comment = request["comment"] ?? "", Data = request.Body, Pos = ParseInt(request["pos"], album.Items.Count) };
                    album.Items.Add(picture);
                    return Xml(ItemXml(album, picture));
                case "comment.php":
                    var commented = album.Items.FirstOrDefault(i => i.Name == request["file"]);
                    if (commented == null) return Error(-1, "No such file.");
                    commented.Comment = request["comment"] ?? "";
                    return Ok();
                case "delete_file.php":
                    return album.Items.RemoveAll(i => i.Name == request["file"] && i.YouTubeId == null) > 0 ? Ok() : Error(-1, "No such file.");
                case "set_order.php":
                    var order = (request["order"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    var sorted = album.Items.OrderBy(i => order.Contains(i.Name) ? order.IndexOf(i.Name) : order.Count + i.Pos).ToList();
                    for (var i = 0; i < sorted.Count; i++) sorted[i].Pos = i;
                    return Ok();
                case "upload_video.php":
                    if (request.Body.Length == 0) return Error(-1, "The video is empty.");
                    // The id is the first 11 hex digits of the video's MD5, so identical uploads
                    // get identical ids and share one thumbnail entry, and delete_video.php then
                    // removes every item with that id; YouTube's ids do not come from the content.
                    var job = new VideoJob { Id = _nextId++, Album = album, YouTubeId = Md5(request.Body).Substring(0, 11), Ready = DateTime.UtcNow + YouTubeDelay };
                    _videos[job.Id] = job;
                    return Xml(VideoXml(job));
                case "video_status.php":
                    VideoJob status;
                    if (!_videos.TryGetValue(ParseInt(request["video"], -1), out status) || status.Album != album) return Error(-1, "No such video.");
                    return Xml(VideoXml(status));
                case "delete_video.php":
                    return album.Items.RemoveAll(i => i.YouTubeId != null && i.YouTubeId == request["youtubeid"]) > 0 ? Ok() : Error(-1, "No such video.");
                case "delete_youtube_thumbnail.php":
                    return _thumbnails.Remove(request["youtubeid"] ?? "") ? Ok() : Error(-1, "No such thumbnail.");
            }
            return null;
        }

        /// <summary>
        /// YouTube takes each uploaded video once its time is up, whether or not the client still asks:
        /// the video then stands in its album, its thumbnail at /vi/{youtube id}/0.jpg.
        /// </summary>
        private void CompleteVideos()
        {
            // A job is marked done only by the first request to Handle after its Ready time, a
            // fixed YouTubeDelay after upload, unlike YouTube, where processing time is not fixed.
            foreach (var job in _videos.Values.Where(v => !v.Done && DateTime.UtcNow >= v.Ready))
            {
                job.Done = true;
                // Every thumbnail is the same four bytes, not a picture taken from the video as
                // YouTube makes.
                _thumbnails[job.YouTubeId] = new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
                job.Album.Items.Add(new Item { Name = job.YouTubeId, YouTubeId = job.YouTubeId, Comment = "", Pos = job.Album.Items.Count });
            }
        }

        private Album FindAlbum(string id)
        {
            return _accounts.Values.SelectMany(a => a.Albums).FirstOrDefault(a => a.Id.ToString() == id);
        }

        private static Response AlbumPage(Album album, string password)
        {
            if (album == null) return null;
            if (album.Password != "" && password != album.Password)
            {
                var form = "<form><input type=\"password\" name=\"password\"><input type=\"submit\"></form>";
                return Html(album.Name, form, 403);
            }
            var body = new StringBuilder("<p>" + WebUtility.HtmlEncode(album.Description) + "</p>");
            foreach (var item in album.Items.OrderBy(i => i.Pos))
            {
                body.AppendFormat("<figure><a href=\"{0}\"><img src=\"{1}\"></a><figcaption>{2}</figcaption></figure>",
                    item.YouTubeId == null ? FileUrl(album, item) : YouTubeUrl(item.YouTubeId),
                    item.YouTubeId == null ? FileUrl(album, item) : ThumbnailUrl(item.YouTubeId), WebUtility.HtmlEncode(item.Comment));
            }
            return Html(album.Name, body.ToString());
        }

        private static Response Html(string title, string body, int status = 200)
        {
            title = WebUtility.HtmlEncode(title);
            return Response.Text("<!DOCTYPE html><html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>",
                status, "text/html; charset=utf-8");
        }

        private static Response Xml(XElement xml)
        {
            return Response.Text(xml.ToString(), 200, "text/xml; charset=utf-8");
        }

        private static Response Ok()
        {
            return Xml(new XElement("Ok"));
        }

        private static Response Error(int id, string message)
        {
            return Xml(new XElement("Error", new XElement("Id", id), new XElement("Msg", message)));
        }

        private static XElement AccountXml(Account account)
        {
            return new XElement("Account", new XElement("Email", account.Email), new XElement("UploadLimit", account.UploadLimit),
                new XElement("UploadCount", account.UploadCount), new XElement("Albums", account.Albums.Select(AlbumXml)));
        }

        private static XElement AlbumXml(Album album)
        {
            return new XElement("Album", new XElement("Id", album.Id), new XElement("Name", album.Name), new XElement("Password", album.Password),
                new XElement("Description", album.Description), new XElement("Images", album.Items.OrderBy(i => i.Pos).Select(i => ItemXml(album, i))));
        }

        private static XElement ItemXml(Album album, Item item)
        {
            var video = item.YouTubeId != null;
            return new XElement("Image", new XElement("Uri", video ? ThumbnailUrl(item.YouTubeId) : FileUrl(album, item)),
                new XElement("Comment", item.Comment), new XElement("Pos", item.Pos), new XElement("IsVideo", video),
                video ? new XElement("VideoLnk", YouTubeUrl(item.YouTubeId)) : null);
        }

        private static XElement VideoXml(VideoJob job)
        {
            return new XElement("Video", new XElement("Id", job.Id), new XElement("State", job.Done ? "done" : "waiting"),
                job.Done ? new XElement("Image", new XElement("Uri", ThumbnailUrl(job.YouTubeId)), new XElement("IsVideo", true),
                    new XElement("VideoLnk", YouTubeUrl(job.YouTubeId))) : null);
        }

        private static string FileUrl(Album album, Item item)
        {
            return Root + "files/" + album.Id + "/" + item.Name;
        }

        private static string ThumbnailUrl(string youTubeId)
        {
            // Thumbnails are served by this host under its own root, not by YouTube's image host.
            return Root + "vi/" + youTubeId + "/0.jpg";
        }

        private static string YouTubeUrl(string youTubeId)
        {
            return "http://www.youtube.com/watch?v=" + youTubeId;
        }

        private static int ParseInt(string text, int fallback)
        {
            int value;
            return int.TryParse(text, out value) ? value : fallback;
        }

        private static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        private class Account
        {
            public string Email;
            public string Password;
            public int UploadLimit;
            public readonly List<Album> Albums = new List<Album>();

            public int UploadCount
            {
                get { return Albums.Sum(a => a.Items.Count(i => i.YouTubeId == null)); }
            }
        }

        private class Album
        {
            public int Id;
            public string Name;
            public string Password;
            public string Description;
            public readonly List<Item> Items = new List<Item>();
        }

        private class Item
        {
            public string Name;
            public string Comment;
            public int Pos;
            public byte[] Data;
            public string YouTubeId;
        }

        private class VideoJob
        {
            public int Id;
            public Album Album;
            public string YouTubeId;
            public DateTime Ready;
            public bool Done;
        }
    }
}
