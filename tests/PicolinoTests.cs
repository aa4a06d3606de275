/*
 * Checks what of the app runs without WPF: Settings sends a chosen language through AppHost and
 * keeps the user's answers, and each shipped language file has an entry for every key the source
 * reads. AppHostTests.FreshStart runs after every test and again at the start of the language
 * test, so each test starts from what it sets up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BelbeTia;
using NUnit.Framework;

namespace Picolino.Tests
{
    /// <summary>
    /// What of the app runs without WPF: App.Config and the shipped language files.
    /// </summary>
    [TestFixture]
    public class PicolinoTests
    {
        [TearDown]
        public void CleanUp()
        {
            AppHostTests.FreshStart();
        }

        [Test]
        public void ConfigSwitchesTheLanguageThroughAppHostAndKeepsTheAnswers()
        {
            AppHostTests.FreshStart();
            AppHostTests.Download(AppHostTests.Language("en", "English"), AppHostTests.Language("de", "German"));
            var config = new Settings();
            var pages = new List<object>();
            EventHandler page = (s, e) => pages.Add(s);
            config.LanguageChanged += page;
            try
            {
                var german = config.GetLanguages().Single(l => l.LanguageName == "German");
                // Setting the same language twice must raise LanguageChanged only once, with the
                // language itself as sender, so pages ends up holding one item.
                config.Language = german;
                config.Language = german;
                CollectionAssert.AreEqual(new[] { german }, pages);
                Assert.AreSame(german, AppHost.Language);
                Assert.AreEqual("German", AppHost.Keeper.GetValue("Language", ""));

                Assert.IsFalse(config.CopyrightQust);
                config.CopyrightQust = true;
                config.HiddenFileDeleteMsg = true;
                // With Keeper set to null the answers must still read true, so they can't rest on
                // that Keeper instance.
                AppHost.Keeper = null;
                Assert.IsTrue(config.CopyrightQust);
                Assert.IsTrue(config.HiddenFileDeleteMsg);
            }
            finally
            {
                config.LanguageChanged -= page;
            }
            // The handler was removed in finally, so switching to English must leave pages at one
            // item.
            config.Language = config.GetLanguages().Single(l => l.LanguageName == "English");
            Assert.AreEqual(1, pages.Count);
        }

        /// <summary>
        /// Climbs from the test binary's folder to the first ancestor holding a Picolino folder, so
        /// the tests must run below the source tree.
        /// </summary>
        static string SourceFolder()
        {
            var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "Picolino"))) folder = folder.Parent;
            return folder.FullName;
        }

        [TestCase("en.uk.lang", "en")]
        [TestCase("de.de.lang", "de")]
        public void ShippedLanguageHoldsEveryKeyTheCodeReads(string file, string culture)
        {
            var root = SourceFolder();
            // Takes quoted literals such as "pico.menu.open" from every .cs file under Picolino
            // and DradeRia, and group 1 drops the quotes. More than 100 keys shows that the scan
            // reached the sources.
            var keys = new[] { "Picolino", "DradeRia" }
                .SelectMany(part => Directory.GetFiles(Path.Combine(root, part), "*.cs", SearchOption.AllDirectories))
                .SelectMany(source => Regex.Matches(File.ReadAllText(source), "\"((pico|AbCore\\.DradeRia)\\.[A-Za-z0-9._]+)\"").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct().ToList();
            Assert.Greater(keys.Count, 100);

            var language = new AbFlexTrans.LanguageInfo(new Uri(Path.Combine(root, "Picolino", "lang", file)));
            Assert.AreEqual(culture, language.LanguageCultureName);
            CollectionAssert.IsEmpty(keys.Where(k => string.IsNullOrEmpty(language.GetEntry(k))));
        }
    }
}
