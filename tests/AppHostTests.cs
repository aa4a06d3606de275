/*
 * Tests AppHost's static state against the real current-user registry and the local application
 * data folder. FreshStart deletes both and resets AppHost's settings and cached members, two of
 * them private fields set through reflection, so each test begins like a first start. The TearDown
 * runs it again after every test, and GarmeToTests reuses these helpers. Language builds
 * LanguageInfo objects in memory, and Download writes them into the "lang" subfolder. The tests
 * then read AppHost's properties and events and check what was stored, raised, logged or loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AbCommons.Enums;
using AbFlexTrans;
using BelbeTia;
using Microsoft.Win32;
using NUnit.Framework;

namespace Picolino.Tests
{
    /// <summary>
    /// AppHost's jobs, run through AppHost itself, with the keeper's store and the user's folders
    /// of this test run.
    /// </summary>
    [TestFixture]
    public class AppHostTests
    {
        /// <summary>
        /// Folder under the user's local application data that Download and the tests write into
        /// and that FreshStart deletes.
        /// </summary>
        public static string LocalAppFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotia", "Picolino"); }
        }

        /// <summary>
        /// A first start: no stored settings, no downloaded files, and none of AppHost's cached values.
        /// </summary>
        public static void FreshStart(string version = "1.0", LicenseTypeEnum license = LicenseTypeEnum.Free)
        {
            // With false as the second argument, a missing key is not an error, so this also works
            // on a machine that never ran the program.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Obrotia\Picolino", false);
            if (Directory.Exists(LocalAppFolder)) Directory.Delete(LocalAppFolder, true);
            // AppHost reads these values when its Keeper is next created, so they decide which
            // version and licence count as installed.
            AppHost.AppSettings.AppVersion = version;
            AppHost.AppSettings.OverrideAffiliate = "";
            AppHost.LicenseType = license;
            // Setting these to null drops the cached instances; the next read builds them again,
            // as the first test shows by reading Keeper right after nulling it.
            AppHost.Keeper = null;
            AppHost.AbFlexTrans = null;
            ForgetLanguageAndAffiliate();
        }

        static void ForgetLanguageAndAffiliate()
        {
            // Both fields are found by name; if either is renamed in AppHost, GetField returns
            // null and SetValue throws. With the language set to null, the next read of
            // AppHost.Language resolves it again from the stored setting or the UI culture.
            typeof(AppHost).GetField("s_language", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(AppHost).GetField("_affiliate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, "");
        }

        /// <summary>
        /// Entries come in pairs of key then value, so ("de", "German", "Test.Farewell", "Auf
        /// Wiedersehen") gives one entry, Test.Farewell. An odd count makes entries[i + 1] run past
        /// the end and throw.
        /// </summary>
        public static LanguageInfo Language(string culture, string name, params string[] entries)
        {
            // The file name is the culture plus ".test.lang", for example "de.test.lang"; tests
            // look for this name on disk and in GarmeTo's langs parameter.
            var language = new LanguageInfo { LanguageCultureName = culture, LanguageName = name, FileName = culture + ".test.lang", Version = 1 };
            for (var i = 0; i < entries.Length; i += 2) language.Entries[entries[i]] = entries[i + 1];
            return language;
        }

        /// <summary>
        /// Puts languages into the downloaded languages' folder.
        /// </summary>
        public static void Download(params LanguageInfo[] languages)
        {
            var folder = Path.Combine(LocalAppFolder, "lang");
            Directory.CreateDirectory(folder);
            foreach (var language in languages) AbFlexTrans.AbFlexTrans.WriteToFile(language, Path.Combine(folder, language.FileName));
            // Clears the cached translation store so AppHost's next read also finds the files just
            // written.
            AppHost.AbFlexTrans = null;
        }

        [TearDown]
        public void CleanUp()
        {
            // NUnit runs this after every test, failed ones too, so the next test finds no
            // registry key or folder and version 1.0 with a Free licence.
            FreshStart();
        }

        [Test]
        public void KeeperFiresVersionAndLicenceChangesOnlyWhenTheyChanged()
        {
            var events = new List<string>();
            // Each handler records "version Before>After" or "licence Before>After", so the list
            // shows both the order of the events and their values.
            EventHandler version = (s, e) => events.Add("version " + ((AppHost.StringChangeEventArgs)e).Before + ">" + ((AppHost.StringChangeEventArgs)e).After);
            EventHandler licence = (s, e) => events.Add("licence " + ((AppHost.StringChangeEventArgs)e).Before + ">" + ((AppHost.StringChangeEventArgs)e).After);
            AppHost.OnNewerVersionNumberInstalledWhenInitializing += version;
            AppHost.OnDifferentLicenseTypeInstalledWhenInitializing += licence;
            // The events are static and outlive the test, so the finally block detaches both
            // handlers.
            try
            {
                // Rebuilding the Keeper when the version and licence are unchanged raises nothing,
                // and neither does the very first start with nothing stored.
                FreshStart("1.0", LicenseTypeEnum.Free);
                Assert.IsNotNull(AppHost.Keeper);
                AppHost.Keeper = null;
                Assert.IsNotNull(AppHost.Keeper);
                CollectionAssert.IsEmpty(events);

                var downloaded = Path.Combine(LocalAppFolder, "lang", "de.test.lang");
                // A language is downloaded, then the version is raised before the Keeper is
                // rebuilt.
                Download(Language("de", "German"));
                AppHost.Keeper = null;
                AppHost.AppSettings.AppVersion = "1.1";
                Assert.IsNotNull(AppHost.Keeper);
                // The version event fires once, with the stored 1.0 and the new 1.1, and the
                // downloaded language file is removed.
                CollectionAssert.AreEqual(new[] { "version 1.0>1.1" }, events);
                Assert.IsFalse(File.Exists(downloaded));

                AppHost.Keeper = null;
                // Only the licence event is added; the version stored on the last rebuild is
                // already 1.1, so no second version event follows.
                AppHost.LicenseType = LicenseTypeEnum.Lite;
                Assert.IsNotNull(AppHost.Keeper);
                CollectionAssert.AreEqual(new[] { "version 1.0>1.1", "licence Free>Lite" }, events);
            }
            finally
            {
                AppHost.OnNewerVersionNumberInstalledWhenInitializing -= version;
                AppHost.OnDifferentLicenseTypeInstalledWhenInitializing -= licence;
            }
        }

        [Test]
        public void LanguageFallsBackToTheGuessIsSavedAndAnnouncedOnce()
        {
            // The UI culture is changed below and set back in the finally block.
            var culture = Thread.CurrentThread.CurrentUICulture;
            var changes = new List<object>();
            EventHandler changed = (s, e) => changes.Add(s);
            AppHost.CurrentLanguageChanged += changed;
            try
            {
                FreshStart();
                Download(Language("en", "English"), Language("de", "German"));
                // Nothing is stored under "Language", so AppHost picks the downloaded language
                // that matches the UI culture: "de-DE" gives "de". This guess does not raise
                // CurrentLanguageChanged.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Assert.AreEqual("de", AppHost.Language.LanguageCultureName);
                CollectionAssert.IsEmpty(changes);

                var english = AppHost.GetLanguages("English");
                AppHost.Language = english;
                // Setting the same language again raises nothing, so the list holds one entry,
                // whose sender is the language object.
                AppHost.Language = english;
                CollectionAssert.AreEqual(new[] { english }, changes);
                // The choice is stored in the Keeper by language name.
                Assert.AreEqual("English", AppHost.Keeper.GetValue("Language", ""));

                // With the cached language forgotten, the stored "English" wins over the German UI
                // culture, which is still set.
                ForgetLanguageAndAffiliate();
                Assert.AreEqual("English", AppHost.Language.LanguageName);
                // IsSubsetOf allows further languages besides the two downloaded ones.
                CollectionAssert.IsSubsetOf(new[] { "English", "German" }, AppHost.GetLanguages().Select(l => l.LanguageName).ToArray());
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                AppHost.CurrentLanguageChanged -= changed;
            }
        }

        [Test]
        public void InstallDatesKeepTheirDateUntilTheVersionChanges()
        {
            FreshStart("1.0");
            var first = AppHost.FirstInstallDateTime;
            var versionDate = AppHost.GetVersionInstallDate();
            // Waiting more than a second makes a date written again on this read differ, even at
            // whole-second precision.
            Thread.Sleep(1100);
            // The dates are compared as invariant strings, not as DateTime values.
            Assert.AreEqual(first.ToString(CultureInfo.InvariantCulture), AppHost.FirstInstallDateTime.ToString(CultureInfo.InvariantCulture));
            Assert.AreEqual(versionDate, AppHost.GetVersionInstallDate());

            AppHost.AppSettings.AppVersion = "1.1";
            var newVersionDate = AppHost.GetVersionInstallDate();
            // A new version gets a later version install date, repeated reads give the same one,
            // and the first install date stays.
            Assert.Greater(newVersionDate, versionDate);
            Assert.AreEqual(newVersionDate, AppHost.GetVersionInstallDate());
            Assert.AreEqual(first.ToString(CultureInfo.InvariantCulture), AppHost.FirstInstallDateTime.ToString(CultureInfo.InvariantCulture));
        }

        [Test]
        public void AffiliateDependsOnTheLicence()
        {
            FreshStart(license: LicenseTypeEnum.Free);
            // Free gives "Picolino" and Lite gives "PicolinoLite"; a non-empty OverrideAffiliate
            // is returned instead of either.
            Assert.AreEqual("Picolino", AppHost.Affiliate);
            FreshStart(license: LicenseTypeEnum.Lite);
            Assert.AreEqual("PicolinoLite", AppHost.Affiliate);
            FreshStart(license: LicenseTypeEnum.Lite);
            AppHost.AppSettings.OverrideAffiliate = "partner";
            Assert.AreEqual("partner", AppHost.Affiliate);
        }

        [Test]
        public void VersionFloatReadsTheVersionInAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German culture uses a comma as the decimal separator, so VersionFloat must parse
                // "2.5" independently of culture; an empty version gives 0.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                FreshStart("2.5");
                Assert.AreEqual(2.5f, AppHost.VersionFloat);
                FreshStart("");
                Assert.AreEqual(0f, AppHost.VersionFloat);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Test]
        public void LogReachesTheHistoryAndTheLogFile()
        {
            // A fresh marker keeps lines from earlier runs in the same log file from satisfying
            // the checks.
            var marker = Guid.NewGuid().ToString("N");
            try
            {
                AppHost.log("written " + marker);
                // With logging turned off, the plain message is kept out of the file while the
                // exception is still written, as the checks below show.
                AppHost.LoggingTurnedOn = false;
                AppHost.log("quiet " + marker);
                AppHost.log(new InvalidOperationException("forced " + marker));
                // Sixty more lines overflow the history: it keeps 50 entries, the newest among
                // them.
                for (var i = 0; i < 60; i++) AppHost.log("filler " + i);
            }
            finally
            {
                // Logging is turned back on even if a call above throws, since the flag is static.
                AppHost.LoggingTurnedOn = true;
            }
            var file = File.ReadAllText(AppHost.GetLogFilePath());
            StringAssert.Contains("written " + marker, file);
            StringAssert.Contains("forced " + marker, file);
            StringAssert.DoesNotContain("quiet " + marker, file);
            Assert.AreEqual(50, AppHost.LogHistory.Count);
            StringAssert.Contains("filler 59", string.Join("\n", AppHost.LogHistory.ToArray()));
        }

        /// <summary>
        /// Writes a minimal property list whose InfoVersion is version; extra is placed inside the
        /// same dict, so it must be well-formed key and value elements.
        /// </summary>
        static void WritePlist(string path, int version, string extra = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" +
                                    "<key>InfoVersion</key><integer>" + version + "</integer>" + extra + "</dict></plist>");
        }

        [Test]
        public void InfoProviderPrefersTheShippedPlistOnATieAndTheDownloadedWhenNewer()
        {
            FreshStart();
            // The shipped file sits beside the program, the downloaded one in LocalAppFolder.
            var shipped = Path.Combine(AppHost.GetAppDirectory(), "info.plist");
            var downloaded = Path.Combine(LocalAppFolder, "info.plist");
            try
            {
                WritePlist(shipped, 3, "<key>Source</key><string>shipped</string>");
                WritePlist(downloaded, 3, "<key>Source</key><string>downloaded</string>" +
                                         "<key>Names</key><array><string>a</string><string>b</string></array>" +
                                         "<key>Map</key><dict><key>k</key><string>v</string></dict><key>On</key><true/>");
                // Both files have InfoVersion 3, and the shipped one is used, so Names, which only
                // the downloaded file has, reads as null.
                AppHost.UpdateInfo.Update();
                Assert.IsFalse(AppHost.UpdateInfo.IsDownloadedVersion);
                Assert.AreEqual("shipped", new string(AppHost.UpdateInfo.GetArrayOfChar("Source")));
                Assert.IsNull(AppHost.UpdateInfo.GetListOfStrings("Names"));

                // Now the downloaded file is newer at 4 and is used. Arrays, dicts and true values
                // are read from it, and a missing key reads as false.
                WritePlist(downloaded, 4, "<key>Names</key><array><string>a</string><string>b</string></array>" +
                                         "<key>Map</key><dict><key>k</key><string>v</string></dict><key>On</key><true/>");
                AppHost.UpdateInfo.Update();
                Assert.IsTrue(AppHost.UpdateInfo.IsDownloadedVersion);
                Assert.AreEqual(4, AppHost.InfoProviderVersion);
                CollectionAssert.AreEqual(new[] { "a", "b" }, AppHost.UpdateInfo.GetListOfStrings("Names"));
                Assert.AreEqual("v", AppHost.UpdateInfo.GetDictionaryOfStrings("Map")["k"]);
                Assert.IsTrue(AppHost.UpdateInfo.GetBool("On"));
                Assert.IsFalse(AppHost.UpdateInfo.GetBool("Off"));
            }
            finally
            {
                // The shipped file lies outside LocalAppFolder, which FreshStart clears, so it is
                // deleted here.
                File.Delete(shipped);
            }
        }

        /// <summary>
        /// Target for LanguageFactory: DefaultValue holds the English text and German holds the
        /// German one.
        /// </summary>
        public class Texts
        {
            [DefaultValue("Hello")]
            [German("Hallo")]
            public string Greeting { get; set; }

            [DefaultValue("Bye")]
            [German("Tschüss")]
            public string Farewell { get; set; }

            /// <summary>
            /// Without a German attribute this text stays as it is in every language.
            /// </summary>
            [DefaultValue("Only English")]
            public string Plain { get; set; }
        }

        [Test]
        public void LanguageFactoryTakesTheEntryThenTheGermanTextThenTheDefault()
        {
            FreshStart();
            // A language entry named by prefix plus property, "Test.Farewell", beats the German
            // attribute; Greeting has no entry and takes the German text, and Plain keeps its
            // default.
            AppHost.Language = Language("de", "German", "Test.Farewell", "Auf Wiedersehen");
            var texts = new Texts();
            LanguageFactory.FillInstance(typeof(Texts), texts, "Test.");
            Assert.AreEqual("Hallo", texts.Greeting);
            Assert.AreEqual("Auf Wiedersehen", texts.Farewell);
            Assert.AreEqual("Only English", texts.Plain);

            // For English with no entries, every property falls back to its DefaultValue.
            AppHost.Language = Language("en", "English");
            LanguageFactory.FillInstance(typeof(Texts), texts, "Test.");
            Assert.AreEqual("Hello", texts.Greeting);
            Assert.AreEqual("Bye", texts.Farewell);
        }
    }
}
