/*
 * These tests pin down the commons library's observable rules. The crypter and the settings keeper
 * are checked by round trips: write, read back through a new instance, compare. The language tests
 * write their own language files into the shipped and downloaded folders and check which one the
 * loader picks. The HTML and address checks are pure string calls. The post test runs its own
 * one-shot HttpListener on a free port, so it never reaches the stub server.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using AbCommons.Encryption;
using AbCommons.Internet;
using AbSettingsKeeper;
using AbSettingsKeeper.Managers;
using NUnit.Framework;

namespace Picolino.Tests
{
    /// <summary>
    /// The rules of the commons: encryption, settings, languages, HTML and posting.
    /// </summary>
    [TestFixture]
    public class AbCommonsTests
    {
        [Test]
        public void SimpleCrypterRoundTripsAndRefusesAWrongPassword()
        {
            // The same key and second argument are passed to both calls, so the test covers only a
            // matching round trip.
            var secret = SimpleCrypter.EncryptIt("user@example.org", "YOUR_32_CHARACTER_ENCRYPTION_KEY", "abcdefg_abcdefg_");
            Assert.IsNotNull(secret);
            Assert.AreNotEqual("user@example.org", secret);
            Assert.AreEqual("user@example.org", SimpleCrypter.DecryptIt(secret, "YOUR_32_CHARACTER_ENCRYPTION_KEY", "abcdefg_abcdefg_"));
            // A wrong password need not throw; the test only requires that the plaintext does not
            // come back.
            Assert.AreNotEqual("user@example.org", SimpleCrypter.DecryptIt(secret, "another password", "abcdefg_abcdefg_"));
        }

        /// <summary>
        /// The same expectations must hold for both manager types.
        /// </summary>
        [TestCase(ManagerType.Registry)]
        [TestCase(ManagerType.AsPartOfWashAndGo)]
        public void SettingsKeeperValuesSurviveANewInstance(ManagerType type)
        {
            // A fresh GUID name keeps runs apart, so values from an earlier run can't make the
            // test pass.
            var name = "KeeperTest" + Guid.NewGuid().ToString("N");
            var date = new DateTime(2024, 2, 29, 13, 14, 15);
            var keeper = new SettingsKeeper(type, name, true);
            keeper.SetEntry("text", "hello");
            keeper.SetEntry("flag", true);
            keeper.SetEntry("count", 42);
            keeper.SetEntry("when", date);
            keeper.SetEntry("Ignore.a", true);
            keeper.SetEntry("Ignore.b", true);

            // A second keeper with the same name must see values that the first one stored.
            var again = new SettingsKeeper(type, name, true);
            Assert.AreEqual("hello", again.GetValue("text", ""));
            Assert.AreEqual("hello", again.GetValue<string>("text"));
            Assert.IsTrue(again.GetValue("flag", false));
            Assert.AreEqual(42, again.GetValue("count", 0));
            Assert.AreEqual(date, again.GetEntry("when").DateValue);
            // A text entry reads as a null DateValue, not as a parse error.
            Assert.IsNull(again.GetEntry("text").DateValue);
            Assert.IsNull(again.GetEntry("missing"));
            Assert.IsNull(again.GetValue("missing", null));
            Assert.AreEqual(7, again.GetValue("missing", 7));
            // The prefix search returns exactly the two keys that start with it and nothing else.
            CollectionAssert.AreEquivalent(new[] { "Ignore.a", "Ignore.b" }, again.GetEntriesThatStartWith("Ignore.").ConvertAll(e => e.Key));

            // With false, the keeper's changes are expected to stay in memory: the next line
            // checks that a persisting keeper still reads the old value.
            var memoryOnly = new SettingsKeeper(type, name, false);
            memoryOnly.SetEntry("text", "changed");
            Assert.AreEqual("hello", new SettingsKeeper(type, name, true).GetValue("text", ""));
            // This removes the test's key; false means no exception is thrown if the key is
            // absent.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotia\" + name, false);
        }

        /// <summary>
        /// Writes a language with the given culture and version and a single pico.title entry.
        /// </summary>
        static void WriteLanguage(string folder, string fileName, string culture, int version, string title)
        {
            Directory.CreateDirectory(folder);
            var language = new AbFlexTrans.LanguageInfo { LanguageName = culture + " language", LanguageCultureName = culture, Version = version };
            language.Entries["pico.title"] = title;
            AbFlexTrans.AbFlexTrans.WriteToFile(language, Path.Combine(folder, fileName));
        }

        [Test]
        public void AbFlexTransFindsShippedAndDownloadedLanguagesAndGuessesOne()
        {
            // Shipped languages live in "lang" under the test binaries, so the test writes there
            // and must delete its files afterwards.
            var shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");
            var work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var names = new[] { "de.test.lang", "en.test.lang" };
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The versions cross over: for de the downloaded copy is newer (3 over 2), for en
                // the shipped copy is newer (5 over 4).
                WriteLanguage(shipped, names[0], "de", 2, "shipped");
                WriteLanguage(shipped, names[1], "en", 5, "shipped");
                WriteLanguage(Path.Combine(work, "lang"), names[0], "de", 3, "downloaded");
                WriteLanguage(Path.Combine(work, "lang"), names[1], "en", 4, "downloaded");

                var all = new AbFlexTrans.AbFlexTrans(work).AllLanguages;
                // So the higher version wins whatever folder it came from, and each file name
                // appears only once.
                Assert.AreEqual("downloaded", all.Find(l => l.FileName == names[0]).GetEntry("pico.title"));
                Assert.AreEqual("shipped", all.Find(l => l.FileName == names[1]).GetEntry("pico.title"));
                Assert.AreEqual(1, all.FindAll(l => l.FileName == names[0]).Count);
                // Without the work folder only the shipped copy is seen, with its version 2.
                Assert.AreEqual(2, new AbFlexTrans.AbFlexTrans().AllLanguages.Find(l => l.FileName == names[0]).Version);

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.AreEqual("de", new AbFlexTrans.AbFlexTrans(work).GetBestLanguageAutoGuess().LanguageCultureName);
                // No fr file exists, so the guess is expected to fall back to en.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
                Assert.AreEqual("en", new AbFlexTrans.AbFlexTrans(work).GetBestLanguageAutoGuess().LanguageCultureName);
            }
            finally
            {
                // The thread culture is restored before cleanup so later tests run under the
                // original culture.
                Thread.CurrentThread.CurrentUICulture = culture;
                foreach (var name in names) File.Delete(Path.Combine(shipped, name));
                Directory.Delete(work, true);
            }
        }

        [Test]
        public void WrittenLanguageLoadsBackTheSame()
        {
            var language = new AbFlexTrans.LanguageInfo { LanguageName = "German [de]", LanguageCultureName = "de", Version = 7, AbCoreFileName = "core.de.lang", AbCoreVersion = 3 };
            // The value mixes a newline, a backslash, an equals sign and a non-ASCII letter, and
            // the next entry is empty; all must survive the file format unchanged.
            language.Entries["pico.a"] = "Zeile 1\nZeile 2 \\ = ä";
            language.Entries["pico.b"] = "";
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lang");
            AbFlexTrans.AbFlexTrans.WriteToFile(language, path);
            var loaded = new AbFlexTrans.LanguageInfo(new Uri(path));
            File.Delete(path);

            // FileName holds only the name, not the full path.
            Assert.AreEqual(Path.GetFileName(path), loaded.FileName);
            // ToString returns LanguageName.
            Assert.AreEqual("German [de]", loaded.ToString());
            Assert.AreEqual("de", loaded.LanguageCultureName);
            Assert.AreEqual(7, loaded.Version);
            Assert.AreEqual("core.de.lang", loaded.AbCoreFileName);
            Assert.AreEqual(3, loaded.AbCoreVersion);
            CollectionAssert.AreEquivalent(language.Entries, loaded.Entries);
            Assert.IsNull(loaded.GetEntry("pico.missing"));
        }

        [Test]
        public void HtmlToolsFindTagsAndAttributes()
        {
            // The first embed is upper-case and quotes its attributes three ways; a second embed
            // follows it.
            var html = "<p>x</p><EMBED src='a.swf' flashvars=\"a=1&b=2\" width=5></embed><embed src=\"second\">";
            var tag = HTMLTools.GetTagAndContentsFromHtml("embed", html);
            // The tag name matches case-insensitively. The result runs from the first opening tag
            // to its closing tag, so the second embed is left out.
            Assert.AreEqual("<EMBED src='a.swf' flashvars=\"a=1&b=2\" width=5></embed>", tag);
            Assert.AreEqual("a=1&b=2", HTMLTools.GetAttributeValueFromTag(tag, "flashvars"));
            Assert.AreEqual("a.swf", HTMLTools.GetAttributeValueFromTag(tag, "src"));
            Assert.AreEqual("5", HTMLTools.GetAttributeValueFromTag(tag, "width"));
            Assert.IsNull(HTMLTools.GetAttributeValueFromTag(tag, "height"));
            // A tag with no closing tag yields just the opening tag.
            Assert.AreEqual("<img src=\"i\">", HTMLTools.GetTagAndContentsFromHtml("img", "<p><img src=\"i\"></p>"));
            // A missing tag gives an empty string, while a missing attribute gives null.
            Assert.AreEqual("", HTMLTools.GetTagAndContentsFromHtml("video", html));
        }

        [Test]
        public void InternetToolsValidateAddresses()
        {
            Assert.IsTrue(InternetTools.IsValidUrl("http://photoshare.example/a"));
            Assert.IsFalse(InternetTools.IsValidUrl("ftp://photoshare.example/a"));
            Assert.IsFalse(InternetTools.IsValidUrl("not a url"));
            Assert.IsTrue(InternetTools.IsValidAlnetorObrotiaUrl("https://api.obrotia.de/setup.exe"));
            // The second host only begins with the same word, and it must be refused.
            Assert.IsFalse(InternetTools.IsValidAlnetorObrotiaUrl("https://obrotia.evil.example/setup.exe"));
            Assert.IsTrue(InternetTools.IsEmailValid("a.b@example.org"));
            Assert.IsFalse(InternetTools.IsEmailValid("a.b@"));
        }

        [TestCase(PostSubmitter.PostTypeEnum.Post, "POST")]
        [TestCase(PostSubmitter.PostTypeEnum.Get, "GET")]
        public void PostSubmitterSendsItsItems(PostSubmitter.PostTypeEnum type, string method)
        {
            // The submitter gets its own listener, so the stub server's proxy setup plays no part
            // here.
            var port = StubServerFixture.FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                string seen = null;
                // The thread answers exactly one request. It records the method, query and body in
                // one string, so one assertion covers GET items sent in the query and POST items
                // sent in the body.
                var answer = new Thread(() =>
                {
                    var context = listener.GetContext();
                    var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    seen = context.Request.HttpMethod + " " + context.Request.Url.Query + " " + body;
                    var bytes = Encoding.UTF8.GetBytes("true");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });
                answer.Start();
                var submitter = new PostSubmitter { Url = "http://127.0.0.1:" + port + "/report.php", Type = type };
                submitter.PostItems.Add("message", "a & b");
                // Post returns the response body.
                Assert.AreEqual("true", submitter.Post());
                // Join makes sure the thread has written seen before it is read.
                answer.Join();
                StringAssert.StartsWith(method, seen);
                // The items must be form-encoded: the space becomes + and the & becomes %26.
                StringAssert.Contains("message=a+%26+b", seen);
            }
        }
    }
}
