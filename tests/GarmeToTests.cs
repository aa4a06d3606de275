/*
 * Tests GarmeTo's parts that run without WPF windows: the request built from AppHost's state,
 * Promotion elements, the order of commands, a download command served by the stub server, and the
 * LanguageStrings texts. They use AppHostTests' FreshStart, Language and Download helpers, and the
 * TearDown resets that state after each test. Parameter reads one query value out of the request
 * string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using AbCommons.Encryption;
using AbCommons.Enums;
using AbLiteRegistration;
using BelbeTia;
using GarmeTo;
using NUnit.Framework;

namespace Picolino.Tests
{
    /// <summary>
    /// GarmeTo's parts that run without WPF: the call's parameters, promotions, the order of the
    /// commands and the texts.
    /// </summary>
    [TestFixture]
    public class GarmeToTests
    {
        [TearDown]
        public void CleanUp()
        {
            AppHostTests.FreshStart();
        }

        /// <summary>
        /// Matches the name right after ? or &amp; and takes the value up to the next &amp;,
        /// unescaped; returns null when the parameter is absent. For "...?appname=Picolino&amp;..."
        /// it gives "Picolino".
        /// </summary>
        static string Parameter(string request, string name)
        {
            var match = Regex.Match(request, "[?&]" + name + "=([^&]*)");
            return match.Success ? Uri.UnescapeDataString(match.Groups[1].Value) : null;
        }

        [Test]
        public void CallSendsTheAppsSettingsLanguagesLastCallAndEncryptedEmail()
        {
            AppHostTests.FreshStart("1.0", LicenseTypeEnum.Lite);
            var english = AppHostTests.Language("en", "English");
            english.AbCoreFileName = "abcore.en.lang";
            english.AbCoreVersion = 2;
            AppHostTests.Download(english, AppHostTests.Language("de", "German"));
            AppHost.Language = AppHost.GetLanguages("English");
            // The stored time of the last call is sent back as lastapicall.
            AppHost.Keeper.SetEntry("GarmeTo.LastGarmeToCall", "01/02/2026 10:00:00");
            // Stores user info with an email, which the call then sends in encrypted form.
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(new UserInfo { email = "user@example.org" }, true);

            var call = new GarmeToCall { Command = "check" };
            call.AddDefaultCallParameters();
            var request = call.GetRequestStringForTesting;

            StringAssert.StartsWith("https://api.obrotia.de/api/picolino/api.php?", request);
            Assert.AreEqual("Picolino", Parameter(request, "appname"));
            Assert.AreEqual("1.0", Parameter(request, "appversion"));
            Assert.AreEqual("Lite", Parameter(request, "licensetype"));
            Assert.AreEqual("PicolinoLite", Parameter(request, "affiliate"));
            // On this fresh install installtimespan is 0; with ForceUpdate further down it is 100.
            Assert.AreEqual("2012", Parameter(request, "year"));
            Assert.AreEqual("0", Parameter(request, "installtimespan"));
            Assert.AreEqual("en", Parameter(request, "lang"));
            Assert.AreEqual("check", Parameter(request, "command"));
            Assert.AreEqual("01/02/2026 10:00:00", Parameter(request, "lastapicall"));
            // langs is ';'-separated "file,version" items, one for each downloaded language and
            // one for its AbCore file; IsSubsetOf allows other files such as en.uk.lang's source
            // to add more.
            CollectionAssert.IsSubsetOf(new[] { "en.test.lang,1", "abcore.en.lang,2", "de.test.lang,1", "en.uk.lang,1" }, Parameter(request, "langs").Split(';'));
            // "more" carries the email encrypted with SimpleCrypter, and decrypting it with the
            // same key and vector returns it.
            Assert.AreEqual("user@example.org", SimpleCrypter.DecryptIt(Parameter(request, "more"), "YOUR_32_CHARACTER_ENCRYPTION_KEY", "abcdefg_abcdefg_"));
            Assert.IsNull(Parameter(request, "productkey"));

            // With an empty email the "more" parameter is left out.
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(new UserInfo { email = "" }, true);
            var forced = new GarmeToCall { ForceUpdate = true };
            forced.AddDefaultCallParameters();
            Assert.AreEqual("100", Parameter(forced.GetRequestStringForTesting, "installtimespan"));
            Assert.IsNull(Parameter(forced.GetRequestStringForTesting, "more"));
        }

        [Test]
        public void PromotionReadsItsDatesAndKeys()
        {
            // Dates are read as day.month.year; until is moved to 23:59:59 of its day. The target
            // link is both the ignore key and the end of the shown-times key.
            var promo = new Promotion(XElement.Parse("<Promo><target>http://shop.example/x</target><image>http://shop.example/x.png</image>" +
                                                     "<from>05.03.2015</from><until>31.12.2015</until></Promo>"));
            Assert.AreEqual(new DateTime(2015, 3, 5), promo.from);
            Assert.AreEqual(new DateTime(2015, 12, 31, 23, 59, 59), promo.until);
            Assert.AreEqual("http://shop.example/x", promo.IgnoreKey);
            Assert.AreEqual("key_promoshowntimes_http://shop.example/x", promo.ShownTimesKeyString);
            Assert.AreEqual("http://shop.example/x.png", promo.imageUrl);

            // Without dates a promotion runs from DateTime.MinValue to DateTime.MaxValue; a date
            // in another format throws FormatException.
            var open = new Promotion(XElement.Parse("<Promo/>"));
            Assert.AreEqual(DateTime.MinValue, open.from);
            Assert.AreEqual(DateTime.MaxValue, open.until);
            Assert.AreEqual("key_promoshowntimes_", open.ShownTimesKeyString);
            Assert.Throws<FormatException>(() => new Promotion(XElement.Parse("<Promo><from>2015-03-05</from></Promo>")));
        }

        [Test]
        public void CommandsAreOrderedByTheirOrderAttribute()
        {
            // Sorted ascending by order: -1, 0, 2, 3 gives C, B, E, A.
            var commands = XElement.Parse("<xml><A order=\"3\"/><B order=\"0\"/><C order=\"-1\"/><E order=\"2\"/></xml>").Elements().ToList();
            var comparison = new CommandComparison<XElement>();
            commands.Sort(comparison);
            CollectionAssert.AreEqual(new[] { "C", "B", "E", "A" }, commands.Select(e => e.Name.LocalName).ToArray());
            // A missing order, or one that is no number, counts as 0, on either side.
            Assert.AreEqual(-3, comparison.Compare(XElement.Parse("<D order=\"x\"/>"), commands.Last()));
            // Compare returns the difference of the two orders: 0 - 3 = -3, and 3 - 0 = 3 the
            // other way round.
            Assert.AreEqual(-3, comparison.Compare(XElement.Parse("<D/>"), commands.Last()));
            Assert.AreEqual(3, comparison.Compare(commands.Last(), XElement.Parse("<D/>")));
        }

        /// <summary>
        /// Fills the protected Commands list and runs HandleCommands, as a real response would.
        /// </summary>
        class Commanded : GarmeToCall
        {
            public void Handle(params XElement[] commands)
            {
                Commands.AddRange(commands);
                HandleCommands();
            }
        }

        [Test]
        public void DownloadFileFromSavesTheFileUnderItsNameInTheAppFolder()
        {
            AppHostTests.FreshStart();
            // The folder is created before the download saves into it.
            Directory.CreateDirectory(AppHostTests.LocalAppFolder);
            // The stub server serves files from its GarmeTo folder under the address the command
            // names.
            File.WriteAllText(Path.Combine(StubServerFixture.Server.GarmeTo.Folder, "notes.txt"), "hello");

            var call = new Commanded();
            // The download finishes asynchronously; the event sets the signal, and the test waits
            // up to ten seconds for it.
            var completed = new ManualResetEvent(false);
            call.DownloadOfFileCompleted += (s, e) => completed.Set();
            call.Handle(XElement.Parse("<DownloadFileFrom>http://api.obrotia.de/garmeto/notes.txt</DownloadFileFrom>"));

            Assert.IsTrue(completed.WaitOne(10000));
            // The file is saved under the last part of the address, in LocalAppFolder.
            Assert.AreEqual("hello", File.ReadAllText(Path.Combine(AppHostTests.LocalAppFolder, "notes.txt")));
        }

        [Test]
        public void LanguageStringsFollowTheLanguage()
        {
            AppHostTests.FreshStart();
            AppHost.Language = AppHostTests.Language("en", "English");
            var english = LanguageStrings.Instance;
            Assert.AreEqual("New Version", english.NeueVersion);
            Assert.AreEqual("Ignore this type of notification", english.IgnoreThisTypeOfNotification);
            var changed = new List<string>();
            english.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            AppHost.Language = AppHostTests.Language("de", "German");
            // Bindings hold the instance they were given: it takes the new texts and says so.
            Assert.AreSame(english, LanguageStrings.Instance);
            Assert.AreEqual("Neue Version", english.NeueVersion);
            CollectionAssert.Contains(changed, "NeueVersion");
            Assert.AreEqual("Neue Version", LanguageStrings.Instance.NeueVersion);
            // This text has no German translation and stays English after the switch.
            Assert.AreEqual("Ignore this type of notification", LanguageStrings.Instance.IgnoreThisTypeOfNotification);

            // A language entry for the property, under "AbCore.GarmeTo." plus its name, replaces
            // the built-in German text.
            var entries = AppHostTests.Language("de", "German", "AbCore.GarmeTo.NeueVersion", "Neu!");
            entries.FileName = "de.entries.lang";
            AppHost.Language = entries;
            Assert.AreEqual("Neu!", LanguageStrings.Instance.NeueVersion);
            // Properties without an entry keep their German text.
            Assert.AreEqual("Update installieren", LanguageStrings.Instance.InstallUpdate);
        }
    }
}
