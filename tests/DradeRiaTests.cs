/*
 * Drives DradeRia's BugReportManager in a single-threaded apartment, as Windows Forms dialogs
 * need, against the stub server of StubServerFixture, which records each report. WithDialog calls
 * a method that shows a modal form, then acts on that form from Application.Idle inside the modal
 * loop, so clicks can close it and let the call return. Private members CheckForFontError and
 * CheckForFontUpdate are reached by reflection. The tests check the two reports sent, the failure
 * text kept in the open form, font-error parsing in two languages, a font install offered once,
 * and the JSON form of a BugReport.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using AbCommons.Enums;
using DradeRia;
using Newtonsoft.Json.Linq;
using NUnit.Framework;

namespace Picolino.Tests
{
    /// <summary>
    /// DradeRia's report dialog and sender against the stub server, and its font-error rules.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class DradeRiaTests
    {
        /// <summary>
        /// Throwing and catching gives the exception a stack trace, as an error raised in the
        /// program has.
        /// </summary>
        static Exception Thrown(string message)
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// Runs show while acting on the first open form of type T once the dialog is idle.
        /// </summary>
        static void WithDialog<T>(Action show, Action<T> act) where T : Form
        {
            // Idle fires repeatedly, so done makes act run only once, and only after the form is
            // visible; the handler also removes itself.
            var done = false;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null || done || !form.Visible) return;
                done = true;
                Application.Idle -= idle;
                act(form);
            };
            Application.Idle += idle;
            try
            {
                // show blocks while the modal form runs, and the idle handler runs inside that
                // loop.
                show();
            }
            finally
            {
                // The handler is removed even when show throws or no form ever appeared.
                Application.Idle -= idle;
            }
            // If no form of type T became visible, done stays false and the test fails here.
            Assert.IsTrue(done, typeof(T).Name + " was not shown");
        }

        static Control Find(Form form, string name)
        {
            // Searches child controls at every depth; Single throws if the name matches no control
            // or more than one.
            return form.Controls.Find(name, true).Single();
        }

        static BugReportManager Manager()
        {
            // The language holds only the send-failure text, so a failure shows the known text
            // "could not send".
            var language = new AbFlexTrans.LanguageInfo { LanguageName = "English [en]", LanguageCultureName = "en" };
            language.Entries["AbCore.DradeRia.SendFailed"] = "could not send";
            return new BugReportManager("Picolino", 1.5f, LicenseTypeEnum.Free, language, true);
        }

        [Test]
        public void BugFormSendsBothReportsWithTheExceptionAndTheEmail()
        {
            // The server's report list is shared across tests, so only reports added after this
            // count are checked.
            var reports = StubServerFixture.Server.Updates.Reports;
            var before = reports.Count;
            var error = Thrown("the album vanished");
            WithDialog<BugForm>(() => Manager().Show(error), form =>
            {
                Find(form, "txtEmail").Text = "user@example.org";
                Find(form, "txtMessage").Text = "clicked upload";
                ((Button)Find(form, "btnSend")).PerformClick();
            });

            var sent = reports.Skip(before).ToList();
            // One click sends two reports, in this order: the user's report and then the automatic
            // one.
            Assert.AreEqual(new[] { "report.php", "autobugreport.php" }, sent.Select(r => r.Script).ToArray());
            Assert.IsTrue(sent.All(r => r.WellFormed && r.Email == "user@example.org"));
            StringAssert.Contains("the album vanished", sent[0].Message);
            StringAssert.Contains("clicked upload", sent[0].Message);
            // The automatic report's message is JSON carrying the exception text and the email.
            var json = JObject.Parse(sent[1].Message);
            StringAssert.Contains("the album vanished", (string)json["exception"]);
            Assert.AreEqual("user@example.org", (string)json["email"]);
        }

        [Test]
        public void ReportThatCannotBeSentKeepsTheFormOpenWithTheFailure()
        {
            // A free port has nothing listening on it, so sending fails; the finally block points
            // the proxy back at the stub server.
            StubServerFixture.UseProxy("http://127.0.0.1:" + StubServerFixture.FreePort() + "/");
            try
            {
                string shown = null;
                WithDialog<BugForm>(() => Manager().Show(Thrown("offline")), form =>
                {
                    ((Button)Find(form, "btnSend")).PerformClick();
                    // The label is read after the failed send and before Cancel closes the form.
                    shown = Find(form, "lblDesc").Text;
                    ((Button)Find(form, "btnCancel")).PerformClick();
                });
                Assert.AreEqual("could not send", shown);
            }
            finally
            {
                StubServerFixture.UseProxy(StubServerFixture.Server.ProxyAddress);
            }
        }

        static bool IsFontError(string message, out string fontName)
        {
            var args = new object[] { new ArgumentException(message), "" };
            // Invoke writes the out parameter back into args[1], which is read from there.
            var result = (bool)typeof(BugReportManager).GetMethod("CheckForFontError", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
            fontName = (string)args[1];
            return result;
        }

        [Test]
        public void FontErrorsAreRecognisedInGermanAndEnglish()
        {
            string font;
            // English and German texts are both recognised, and the font name comes back without
            // quotes; an unrelated message is not a font error.
            Assert.IsTrue(IsFontError("Font 'Segoe UI' does not support style 'Regular'.", out font));
            Assert.AreEqual("Segoe UI", font);
            Assert.IsTrue(IsFontError("Die Schriftart Segoe UI unterstützt das Format Regular nicht.", out font));
            Assert.AreEqual("Segoe UI", font);
            Assert.IsFalse(IsFontError("Value does not fall within the expected range.", out font));
        }

        [Test]
        public void FontCheckOffersAMissingFontAndInstallsItOnce()
        {
            // BugReportManager looks for AbFontInstaller.exe and the fonts folder beside the
            // running program, which is the test host here: put them there for this test only.
            var installer = Path.Combine(Application.StartupPath, "AbFontInstaller.exe");
            // Both paths are deleted in the finally block.
            var fonts = Path.Combine(Application.StartupPath, "fonts");
            // The bytes the stub server offers for the font are compared byte for byte with what
            // ends up installed.
            var offered = Path.Combine(StubServerFixture.Server.Updates.FontsFolder, "Picotest-Regular.ttf");
            File.WriteAllBytes(offered, new byte[] { 1, 2, 3, 4 });
            // The installer copy from the test build is placed beside the test host, where
            // BugReportManager looks for it.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AbFontInstaller.exe"), installer, true);
            // Sends the font downloads through the stub server.
            Environment.SetEnvironmentVariable("http_proxy", StubServerFixture.Server.ProxyAddress);
            try
            {
                var manager = Manager();
                var check = typeof(BugReportManager).GetMethod("CheckForFontUpdate", BindingFlags.NonPublic | BindingFlags.Instance);
                // A font the index does not list is not offered.
                Assert.IsFalse((bool)check.Invoke(manager, new object[] { "Unknown Font" }));

                var result = false;
                // The lowercase "picotest" still finds Picotest-Regular.ttf; clicking Install
                // makes the check return true.
                WithDialog<FontsDownloadForm>(() => result = (bool)check.Invoke(manager, new object[] { "picotest" }),
                    form => ((Button)Find(form, "btnInstall")).PerformClick());
                Assert.IsTrue(result);
                // The index, which names the files and their hashes, came over https.
                CollectionAssert.Contains(StubServer.HttpsToStub.Asked, new Uri("https://www.updates.example/updatedata/fonts/fontsindex.xml"));
                // Mono starts the installer through the shell and does not wait for it.
                for (var i = 0; i < 100 && !File.Exists(Path.Combine(fonts, "Picotest-Regular.ttf")); i++) Thread.Sleep(100);
                // Once the file exists, the extra wait leaves time for its bytes to be written
                // before they are read.
                Thread.Sleep(200);
                CollectionAssert.AreEqual(File.ReadAllBytes(offered), File.ReadAllBytes(Path.Combine(fonts, "Picotest-Regular.ttf")));

                // With the same bytes already installed, nothing is offered.
                Assert.IsFalse((bool)check.Invoke(manager, new object[] { "Picotest" }));
                // Changing the installed bytes makes the font count as different, so it is offered
                // again; the check returns true even when Cancel is clicked.
                File.WriteAllBytes(Path.Combine(fonts, "Picotest-Regular.ttf"), new byte[] { 9 });
                WithDialog<FontsDownloadForm>(() => result = (bool)check.Invoke(manager, new object[] { "Picotest" }),
                    form => ((Button)Find(form, "btnCancel")).PerformClick());
                Assert.IsTrue(result);
            }
            finally
            {
                // Clears the proxy variable and removes the installer, the fonts folder and the
                // offered file.
                Environment.SetEnvironmentVariable("http_proxy", null);
                File.Delete(installer);
                if (Directory.Exists(fonts)) Directory.Delete(fonts, true);
                File.Delete(offered);
            }
        }

        [Test]
        public void BugReportJsonHoldsTheReport()
        {
            var language = new AbFlexTrans.LanguageInfo { LanguageName = "German [de]", LanguageCultureName = "de" };
            // Arguments in order: time, null, stack trace, error codes, null, application name,
            // version, licence, user data with email, empty notes and language, exception text,
            // null.
            var report = new DradeRia.AutoBug.BugReport(new DateTime(2026, 1, 2, 3, 4, 5), null, "at X()", new System.Collections.Generic.List<int> { 0, 1, 2 },
                null, "Picolino", 1.5f, LicenseTypeEnum.Lite, new DradeRia.AutoBug.UserData("a@example.org", "", language), "boom", null);
            var json = JObject.Parse(report.ToString());
            // Time is written as year-month-day and 24-hour time to the second.
            Assert.AreEqual("2026-01-02 03:04:05", (string)json["time"]);
            Assert.AreEqual("at X()", (string)json["stacktrace"]);
            Assert.AreEqual(new[] { 0, 1, 2 }, json["errorCodes"].ToObject<int[]>());
            Assert.AreEqual("Picolino", (string)json["applicationName"]);
            Assert.AreEqual(1.5f, (float)json["applicationVersion"]);
            // Licence is written as the enum's name and language as its LanguageName.
            Assert.AreEqual("Lite", (string)json["license"]);
            Assert.AreEqual("a@example.org", (string)json["email"]);
            Assert.AreEqual("German [de]", (string)json["language"]);
            Assert.AreEqual("", (string)json["notes"]);
            Assert.AreEqual("boom", (string)json["exception"]);
        }
    }
}
