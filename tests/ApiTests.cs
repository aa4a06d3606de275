/*
 * These tests drive Account and Album against the photo-sharing host of the shared stub server
 * that StubServerFixture runs. Test-only settings such as FreeUploadLimit and MakePremium are
 * changed directly on that host object. Every test registers a fresh GUID-based email, so accounts
 * left on the shared server never collide. Local pictures and videos go into a per-test folder
 * made in SetUp. Results are checked by logging in again with a new Account, so they reflect what
 * the server stored rather than the client's own state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using NUnit.Framework;
using Picolino.Api;

namespace Picolino.Tests
{
    /// <summary>
    /// Picolino's service client, Account and Album, against the stub server's photo-sharing service.
    /// </summary>
    [TestFixture]
    public class ApiTests
    {
        string m_folder;

        [SetUp]
        public void MakeFolder()
        {
            m_folder = Path.Combine(StubServerFixture.Home, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(m_folder);
        }

        static string NewEmail()
        {
            return Guid.NewGuid().ToString("N") + "@example.org";
        }

        /// <summary>
        /// The 16 GUID bytes are not a real image; the tests only compare bytes after upload.
        /// </summary>
        Image LocalPicture(string comment, int pos)
        {
            var path = Path.Combine(m_folder, Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllBytes(path, Guid.NewGuid().ToByteArray());
            return new Image(comment) { Uri = new Uri(path), Pos = pos };
        }

        /// <summary>
        /// WebClient throws WebException for an error status, and Download403 relies on that.
        /// </summary>
        static string Download(Uri uri)
        {
            using (var client = new WebClient()) return client.DownloadString(uri);
        }

        [Test]
        public void RegisterThenLogIn()
        {
            var email = NewEmail();
            var created = Account.Create(email, "secret");
            Assert.AreEqual(email, created.Email);
            // A new account starts with the host's current free upload limit.
            Assert.AreEqual(StubServerFixture.Server.PhotoShare.FreeUploadLimit, created.UploadLimit);

            var user = new Account(email, "secret");
            user.Lookup();
            Assert.AreEqual(0, user.UploadCount);
            CollectionAssert.IsEmpty(user.Albums);

            // A wrong password reaches the caller as a WebException carrying status 401.
            var wrong = Assert.Throws<WebException>(() => new Account(email, "wrong").Lookup());
            Assert.AreEqual(HttpStatusCode.Unauthorized, ((HttpWebResponse)wrong.Response).StatusCode);
            Assert.Throws<AccountExistsException>(() => Account.Create(email, "other"));
        }

        [Test]
        public void AlbumsAreCreatedRenamedAndDeleted()
        {
            var user = Account.Create(NewEmail(), "pw");
            var album = user.CreateAlbum("Holidays", "", "Sea and sun");
            // A duplicate album name throws AlbumExistsException, and the test expects Id 2 on it.
            Assert.AreEqual(AlbumExistsException_Id(() => user.CreateAlbum("Holidays", "", "")), 2);
            var second = user.CreateAlbum("Work", "", "");

            album.Name = "Summer";
            album.Password = "hidden";
            album.Update();
            second.Name = "Summer";
            // Renaming onto an existing name is refused in the same way as creating one.
            Assert.Throws<AlbumExistsException>(() => second.Update());

            var fresh = new Account(user.Email, "pw").Albums.Single(a => a.Id == album.Id);
            Assert.AreEqual("Summer", fresh.Name);
            Assert.AreEqual("hidden", fresh.Password);
            Assert.AreEqual("Sea and sun", fresh.Description);
            // Without the password the album page answers 403 with a form; the query password
            // opens it.
            StringAssert.Contains("<form>", Download403(album.GetAlbumUrl()));
            StringAssert.Contains("<h1>Summer</h1>", Download(new Uri(album.GetAlbumUrl() + "?password=hidden")));

            album.Delete();
            Assert.IsTrue(album.Deleted);
            // Only the second album remains in the user's list after the delete.
            CollectionAssert.AreEqual(new[] { second.Id }, user.Albums.Select(a => a.Id).ToArray());
        }

        static int AlbumExistsException_Id(TestDelegate create)
        {
            return Assert.Throws<AlbumExistsException>(create).Id;
        }

        /// <summary>
        /// Asserts the 403 and still returns the error page's body, which WebClient only exposes
        /// through the exception.
        /// </summary>
        static string Download403(Uri uri)
        {
            var e = Assert.Throws<WebException>(() => Download(uri));
            Assert.AreEqual(HttpStatusCode.Forbidden, ((HttpWebResponse)e.Response).StatusCode);
            return new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
        }

        [Test]
        public void PicturesAreUploadedCommentedOrderedAndDeletedWithinTheFreeLimit()
        {
            // The host is shared by all tests, so the lowered limit is reset to 50 in finally.
            StubServerFixture.Server.PhotoShare.FreeUploadLimit = 3;
            try
            {
                var user = Account.Create(NewEmail(), "pw");
                var album = user.CreateAlbum("Party", "", "");
                var pictures = new[] { LocalPicture("one", 0), LocalPicture("two", 1), LocalPicture("three", 2) };
                foreach (var picture in pictures) user.Upload(album, picture);
                // Upload replaces Uri with the picture's web address, while FirstUri keeps the
                // local file.
                Assert.AreEqual(Uri.UriSchemeHttp, pictures[0].Uri.Scheme);
                Assert.AreEqual(File.ReadAllBytes(pictures[0].FirstUri.LocalPath), new WebClient().DownloadData(pictures[0].Uri));
                // The fourth picture exceeds the limit of 3, and the exception is expected to
                // carry Id 1.
                var limited = Assert.Throws<UploadLimitedException>(() => user.Upload(album, LocalPicture("four", 3)));
                Assert.AreEqual(1, limited.Id);

                pictures[1].Comment = "zwei";
                album.UpdatePictureComment(pictures[1]);
                var video = UploadVideo(user, album, new byte[] { 1, 2, 3 });
                // pictures[1] is left out of the order, and the expected comments show it placed
                // last.
                user.SetOrder(album.Id, new List<Image> { video, pictures[2], pictures[0] });
                var online = new Account(user.Email, "pw").Albums.Single().Images;
                CollectionAssert.AreEqual(new[] { "", "three", "one", "zwei" }, online.Select(i => i.Comment).ToArray());
                Assert.IsTrue(online[0].IsVideo);
                Assert.IsFalse(online[1].Changed);
                StringAssert.Contains("zwei", Download(album.GetAlbumUrl()));

                // The last URI segment names the file on the server.
                album.DeleteFile(online[2].Uri.Segments.Last());
                Assert.AreEqual(3, new Account(user.Email, "pw").Albums.Single().Images.Count);
                // The same picture sent again is a new file of its own.
                user.Upload(album, new Image("again") { Uri = pictures[2].FirstUri });
                // The re-sent picture is accepted after the delete, bringing the album back to 4
                // items.
                Assert.AreEqual(4, new Account(user.Email, "pw").Albums.Single().Images.Count);

                StubServerFixture.Server.PhotoShare.MakePremium(user.Email);
                user.Lookup();
                // After MakePremium, Lookup is expected to report a limit of 0, and the next
                // upload is allowed past 3.
                Assert.AreEqual(0, user.UploadLimit);
                user.Upload(album, LocalPicture("five", 4));
                // The expected 4 equals the pictures now held: 3, minus 1 deleted, plus 1 re-sent,
                // plus this one. The video is not in that count.
                Assert.AreEqual(4, user.UploadCount);
            }
            finally
            {
                StubServerFixture.Server.PhotoShare.FreeUploadLimit = 50;
            }
        }

        /// <summary>
        /// Turns the async upload into a blocking call with a 20 s limit, ignoring any error the
        /// callback reports.
        /// </summary>
        Image UploadVideo(Account user, Album album, byte[] content)
        {
            var file = Path.Combine(m_folder, Guid.NewGuid().ToString("N") + ".avi");
            File.WriteAllBytes(file, content);
            var done = new ManualResetEvent(false);
            Image video = null;
            user.UploadVideoAsync(album, new Image { IsVideo = true, VideoLnk = file }, (a, img, exc) =>
            {
                video = img;
                done.Set();
            }, null);
            Assert.IsTrue(done.WaitOne(20000));
            return video;
        }

        [Test]
        public void VideoUploadReportsProgressWaitsForYouTubeAndCallsBack()
        {
            var user = Account.Create(NewEmail(), "pw");
            var album = user.CreateAlbum("Clips", "", "");
            var file = Path.Combine(m_folder, "clip.avi");
            // The 200 KiB file is large enough that progress is reported more than once; the last
            // offset must equal the file length.
            File.WriteAllBytes(file, Enumerable.Range(0, 200 * 1024).Select(i => (byte)i).ToArray());

            var progress = new List<long>();
            var waited = 0;
            user.WaitingForYoutube += (s, e) => waited++;
            var done = new ManualResetEvent(false);
            Image video = null;
            Exception error = null;
            user.UploadVideoAsync(album, new Image { IsVideo = true, VideoLnk = file }, (a, img, exc) =>
            {
                video = img;
                error = exc;
                done.Set();
            }, (offset, length) => progress.Add(offset));
            Assert.IsTrue(done.WaitOne(20000));

            Assert.IsNull(error);
            Assert.AreEqual(200 * 1024, progress.Last());
            Assert.Greater(progress.Count, 1);
            // WaitingForYoutube must fire exactly once per upload.
            Assert.AreEqual(1, waited);
            Assert.IsTrue(video.IsVideo);
            var youTubeId = Image.GetYouTubeIdFromImage(video);
            Assert.AreEqual("http://www.youtube.com/watch?v=" + youTubeId, video.VideoLnk);
            Assert.AreEqual(youTubeId, Image.GetYouTubeIdFromImage(new Account(user.Email, "pw").Albums.Single().Images.Single()));

            album.DeleteYouTubeThumbnail(youTubeId);
            // Once its thumbnail is deleted, the video's image address must fail to download.
            Assert.Throws<WebException>(() => new WebClient().DownloadData(video.Uri));
            album.DeleteVideo(youTubeId);
            CollectionAssert.IsEmpty(new Account(user.Email, "pw").Albums.Single().Images);
        }

        [Test]
        public void CancelledVideoUploadNeverCallsBack()
        {
            var user = Account.Create(NewEmail(), "pw");
            var album = user.CreateAlbum("Clips", "", "");
            var file = Path.Combine(m_folder, "long.avi");
            // At 8 MiB the upload is still running when the first progress callback triggers the
            // cancel.
            File.WriteAllBytes(file, new byte[8 * 1024 * 1024]);
            var called = false;
            var started = new ManualResetEvent(false);
            Account.CancelFunc cancel = null;
            cancel = user.UploadVideoAsync(album, new Image { IsVideo = true, VideoLnk = file }, (a, img, exc) => called = true,
                (offset, length) => started.Set());
            Assert.IsTrue(started.WaitOne(10000));
            cancel();
            // Cancelled right after the call, before the upload started.
            user.UploadVideoAsync(album, new Image { IsVideo = true, VideoLnk = file }, (a, img, exc) => called = true, null)();
            // The pause gives any stray callback time to run before the assertion.
            Thread.Sleep(3000);
            Assert.IsFalse(called);
            // Neither cancelled upload may leave an item in the album.
            CollectionAssert.IsEmpty(new Account(user.Email, "pw").Albums.Single().Images);
        }
    }
}
