using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml;
using System.Text.RegularExpressions;
using AbCommons.Internet;

namespace DradeRia
{
    /// <summary>
    /// Provides access to the error reporting system
    /// </summary>
    public class BugReportManager
    {
        #region members

        /// <summary>
        /// Defaults only. Every constructor overwrites them through InitBRM.
        /// </summary>
        private string appName = "";
        private float currentAppVersion = 1.0f;
        private AbCommons.Enums.LicenseTypeEnum licenseType = AbCommons.Enums.LicenseTypeEnum.ContactForm;
        private string email = "";
        private string message = "";

        /// <summary>
        /// Only the constructor taking enableDetailsButton sets this. Otherwise it stays false.
        /// </summary>
        private readonly bool enableDetails;
        private Exception exception;
        private AbFlexTrans.LanguageInfo language;

        /// <summary>
        /// Only Show(Exception, bool) sets this. It then sticks for later Show(Exception) calls on
        /// the same instance.
        /// </summary>
        private bool updateAvailable;

        /// <summary>
        /// This eventhandler is called when an update is available and should be executed.
        /// </summary>
        public EventHandler UserTriggeredUpdate;
        #endregion

        #region Constructors

        public BugReportManager(string appName, float currentAppVersion,
            AbCommons.Enums.LicenseTypeEnum licenseType, AbFlexTrans.LanguageInfo language)
        {
            InitBRM(appName, currentAppVersion, licenseType, language);
        }

        public BugReportManager(string appName, float currentAppVersion,
            AbCommons.Enums.LicenseTypeEnum licenseType, AbFlexTrans.LanguageInfo language, bool enableDetailsButton)
        {
            InitBRM(appName, currentAppVersion, licenseType, language);

            enableDetails = enableDetailsButton;
        }

        public BugReportManager(string appName, float currentAppVersion,
            AbCommons.Enums.LicenseTypeEnum licenseType)
        {
            // Without an explicit language, the best guess from AbFlexTrans is used.
            var flx = new AbFlexTrans.AbFlexTrans();
            var lang = flx.GetBestLanguageAutoGuess();
            InitBRM(appName, currentAppVersion, licenseType, lang);
        }
 
        private void InitBRM(string appName, float currentAppVersion,
            AbCommons.Enums.LicenseTypeEnum licenseType, AbFlexTrans.LanguageInfo language)
        {
            this.appName = appName;
            this.currentAppVersion = currentAppVersion;
            this.licenseType = licenseType;
            this.language = language;
        }
        #endregion

        #region Main functions 
        /// <summary>
        /// Shows the Form with the error report
        /// </summary>
        /// <param name="e">Exception to be reported</param>
        /// <returns></returns>
        public bool Show(Exception e)
        {
            // GetMessage and SendMessage dereference this, so Show must run before either is
            // called.
            exception = e;

            string fontName = "";
            var isFontError = CheckForFontError(e, ref fontName);

            var showFontsDownloadForm = false;
            if (isFontError)
            {
                // This is a font error.
                // Check the website if this font is available
                showFontsDownloadForm = CheckForFontUpdate(fontName);
            }

            // The generic report dialog appears unless a font error led to the font download
            // dialog. The method returns true either way.
            if (!isFontError || !showFontsDownloadForm) // Normal bug report logic
            {
                var frm = new BugForm(language, this, enableDetails) {UpdateAvailable = updateAvailable};
                // Email and message typed into the form arrive here and are used by both posts in
                // SendMessage.
                frm.AdditionalInfosEntered += AdditionalInfosEntered;
                frm.ShowDialog();
            }

            return true;
        }

        /// <summary>
        /// Check the website if this font is available.
        /// If the font is available the AbFontInstaller will be started to download the suitable fonts and
        /// install them if necessary or the user doesn't abort.
        /// </summary>
        /// <param name="name">Name of the font in question as it is output in the error message.</param>
        /// <returns>true if the font was found on the website (that doesn't imply that the user really installed a
        /// new font since this is handled externally in the AbFontInstaller.</returns>
        private bool CheckForFontUpdate(string name)
        {
            try
            {
                // Installer presence and connectivity are both checked before any network read, so
                // without the installer nothing is downloaded.
                var appPath = Application.StartupPath + @"\AbFontInstaller.exe";
                if (!File.Exists(appPath))
                {
                    // AbFontInstaller is necessary for font installation
                    return false;
                }

                // Check do we have an internet connection?
                if (!InternetTools.IsOnline())
                {
                    return false; // no internet therefore no update
                }

                // read info from net
                var fontsIndexDoc = new XmlDocument();
                using (var reader = new XmlTextReader("https://www.updates.example/updatedata/fonts/fontsindex.xml"))
                {
                    // Any DTD in the downloaded index is ignored rather than processed.
                    reader.DtdProcessing = DtdProcessing.Ignore;
                    fontsIndexDoc.Load(reader);
                }

                var fontInformations = new List<FontInformation>();

                var fontNodes = fontsIndexDoc.SelectNodes("/fontsindex/font");
                if (fontNodes != null)
                {
                    foreach (XmlNode fontNode in fontNodes)
                    {
                        // Get Fontname
                        var nameNode = fontNode.SelectSingleNode("name");
                        if (nameNode == null)
                        {
                            continue;
                        }

                        var tmpName = nameNode.InnerText.Trim();
                        // Case-insensitive match against the name taken from the exception text.
                        // The index entry is trimmed first.
                        if (!tmpName.ToLower().Equals(name.ToLower()))
                        {
                            continue; // Not the font in question
                        }

                        // Read file urls and md5 checksum
                        var fileNodes = fontNode.SelectNodes("file");
                        if (fileNodes == null)
                        {
                            continue; // no files?? strange...
                        }

                        foreach (XmlNode fileNode in fileNodes)
                        {
                            var urlNode = fileNode.SelectSingleNode("url");
                            if (urlNode == null)
                            {
                                continue; // file node has no url
                            }

                            var fileUrl = urlNode.InnerText.Trim();

                            var hashNode = fileNode.SelectSingleNode("md5hash");
                            if (hashNode == null)
                            {
                                continue; // no hash??? strange ...
                            }
                            var fileHash = hashNode.InnerText.Trim();

                            // Check if file exists in fonts dir
                            if (FontFileExists(fileUrl) && IsFontHashCorrect(fileUrl, fileHash))
                            {
                                continue; // This is an unnecessary file
                            }

                            fontInformations.Add(new FontInformation { hash = fileHash, name = name, url = fileUrl });
                        }//foreach files

                        // This is checked after each matching font entry. The first entry with
                        // anything to fetch opens the dialog and ends the search.
                        if (fontInformations.Count > 0) // A font is available on the server => download
                        {
                            ShowFontsDownloadForm(fontInformations);
                            return true;
                        }
                    }
                }

                // No font on the server found => So this cannot be the solution
                return false;
            }
            catch (Exception e)
            {
                // Any network or XML failure falls back to the normal bug report dialog.
                Console.WriteLine(e);
                return false;
            }
        }

        private static bool IsFontHashCorrect(string url, IEquatable<string> fileHash)
        {
            try
            {
                // The local path is the URL with the fixed server prefix removed, placed under the
                // fonts folder next to the executable.
                var fileName = url.Replace("http://www.updates.example/updatedata/fonts/", "");
                var localFile = Application.StartupPath + @"\fonts\" + fileName;

                using (var md5 = new MD5CryptoServiceProvider())
                using (var stream = File.OpenRead(localFile))
                {
                    var bHash = md5.ComputeHash(stream);
                    // Uppercase hex without separators, e.g. bytes 0x0A, 0xFF give "0AFF". The
                    // comparison is ordinal, so the index hash must use the same case.
                    var sHash = BitConverter.ToString(bHash).Replace("-", "");

                    return fileHash.Equals(sHash);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // A missing or unreadable file counts as a mismatch, so it is downloaded.
                return false;
            }
        }

        private static bool FontFileExists(string url)
        {
            var fileName = url.Replace("http://www.updates.example/updatedata/fonts/", "");
            var localFile = Application.StartupPath + @"\fonts\" + fileName;
            return File.Exists(localFile);
        }

        private void ShowFontsDownloadForm(ICollection<FontInformation> downloadUrls)
        {
            if (downloadUrls == null)
            {
                return;
            }

            if (downloadUrls.Count == 0)
            {
                return;
            }

            // Flattened pairs with the URL at even indexes and its hash right after, e.g. two
            // files give [url1, hash1, url2, hash2]. The installer receives them in this order.
            var arr = new string[downloadUrls.Count*2];

            string name = "";
            var i = 0;
            foreach (var fi in downloadUrls)
            {
                // Every entry carries the same font name, so the last one assigned is used.
                name = fi.name;
                arr[i++] = fi.url;
                arr[i++] = fi.hash;
            }

            new FontsDownloadForm(language, arr, name).ShowDialog();
        }

        private static bool CheckForFontError(Exception e, ref string fontName)
        {
            try
            {
                // The patterns start with the type name, as GetMessage writes it.
                var message = e.GetType().FullName + " - " + e.Message;

                // Matches the font-style ArgumentException in German or English wording. Font
                // names may hold only word characters and spaces.
                var isGermanError = new Regex(@"System.ArgumentException - Die Schriftart [\w\s]+ unters");
                var isEnglishError = new Regex(@"System.ArgumentException - Font [\\]?[']?[\w\s]+[\\]?[']? does not support style");

                if (isGermanError.IsMatch(message))
                {
                    fontName = Regex.Replace(message, @"System.ArgumentException - Die Schriftart\s*", "");
                    fontName = Regex.Replace(fontName, @"\s*unters[\w\s]*.*", "");
                    return true;
                }

                if (isEnglishError.IsMatch(message))
                {
                    // The name is cut out by stripping the text before and after it, e.g.
                    // "System.ArgumentException - Font 'Arial' does not support style 'Regular'."
                    // yields "Arial".
                    fontName = Regex.Replace(message, @"System.ArgumentException - Font [\\]?[']?[\s]*", "");
                    fontName = Regex.Replace(fontName, @"[\\]?[']? does not support style [\\]?[']?[\w\s]*[\\]?[']?[\w\s].*", "");
                    return true;
                }

                return false;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
                return false;
            }
        }


        /// <summary>
        /// Shows the Form with the error report
        /// </summary>
        /// <param name="e">Exception to be reported</param>
        /// <param name="updateAvailable">Indicates that an update is avialable</param>
        /// <returns></returns>
        public bool Show(Exception e, bool updateAvailable)
        {
            // Must be set before Show(e), because the dialog reads it when it is created.
            this.updateAvailable = updateAvailable;

            return Show(e);
        }

        private void AdditionalInfosEntered(string email, string message)
        {
            this.email = email;
            this.message = message;
        }
		
        /// <summary>
        /// Plain-text report for the first post. language and exception must be non-null.
        /// </summary>
        internal string GetMessage()
        {
            var msg = "Error Report: \n\n";
            msg = msg + "\nApplication: " + appName;
            msg = msg + "\nVersion: " + currentAppVersion;
            msg = msg + "\nLanguage: " + language.LanguageName;
            msg = msg + "\nLicense: " + licenseType;
            // Email appears even when empty. The free-text message is added only when one was
            // entered.
            msg = msg + "\n\nEmail: " + email + "\n\n";
            msg = msg + "\nException:\n " + exception.GetType().FullName + " - " + exception.Message;
            msg = msg + "\nSystem: " + GetVersionString();
            msg = msg + "\n\nSource:\n " + exception.Source;
            msg = msg + "\n\nStackTrace:\n " + exception.StackTrace;

            if (!String.IsNullOrEmpty(message))
            {
                msg = msg + "\n\nMessage:\n " + message;
            }
            return msg;
        }

        public string GetVersionString()
        {
            return WindowsVersionInfo.VersionString;
        }

        /// <summary>
        /// Send the error report
        /// </summary>
        /// <returns>True if succesfull, else False</returns>
        public bool SendMessage()
        {
            return SendMessage(null);
        }

        /// <summary>
        /// Send the error report
        /// </summary>
        /// <returns>True if succesfull, else False</returns>
        public bool SendMessage(Control sender)
        {

            // With an update pending and a handler attached, nothing is posted. The sender is
            // hidden, the handler gets null sender and args, and true is returned.
            if (updateAvailable && UserTriggeredUpdate != null)
            {
                if (sender != null)
                {
                    sender.Visible = false;
                }

                UserTriggeredUpdate(null, null);
                return true;
            }


            // Two posts in sequence. If the plain-text post fails or is rejected, the JSON post is
            // never attempted.
            try
            {
                var msg = GetMessage();

                var r = new PostSubmitter { Url = @"http://updates.example/updatedata/draderia/report.php" };
                r.PostItems.Add("message", msg);

                // The email field is omitted rather than sent empty.
                if (!String.IsNullOrEmpty(email))
                {
                    r.PostItems.Add("em", email);
                }

                r.Type = PostSubmitter.PostTypeEnum.Post;
                var response = r.Post();

                // The server signals acceptance with the body "true", compared case-insensitively
                // after trimming.
                if (!response.ToLower().Trim().Equals("true"))
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            try
            {
                // Create UserData
                var usrData = new AutoBug.UserData(email, "", language);

                // Create bug report
                var bgr = new AutoBug.BugReport(
                    DateTime.Now,
                    "",
                    exception.StackTrace,
                    new List<int>() { 0, 1, 2 },
                    "",
                    appName,
                    currentAppVersion,
                    licenseType,
                    usrData,
                    exception.ToString(), "");

                // Create json output and write it to console
                var jsonstr = bgr.ToString();
                // The JSON also goes to the console, so it is visible even when the post fails.
                Console.WriteLine(jsonstr);

                // Send json String
                var r = new PostSubmitter { Url = @"http://www.updates.example/updatedata/draderia/autobugreport.php" };
                r.PostItems.Add("message", jsonstr);

                if (!String.IsNullOrEmpty(email))
                {
                    r.PostItems.Add("em", email);
                }

                r.Type = PostSubmitter.PostTypeEnum.Post;
                var response = r.Post();

                // When the first post succeeded, the overall result depends only on this second
                // response.
                return response.ToLower().Trim().Equals("true");
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
                return false;
            }
        }

        #endregion
    }
}
