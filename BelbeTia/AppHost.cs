using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using DradeRia;
using AbCommons.Enums;
using AbFlexTrans;
using AbSettingsKeeper;


namespace BelbeTia
{
    /// <summary>
    /// Global static variables
    /// </summary>
    public class AppHost
    {
        public static LicenseTypeEnum LicenseType = LicenseTypeEnum.NotSet;

        private static SettingsKeeper _sk = null;

        /// <summary>
        /// Used for when more than one application-setting is needed,
        /// and a normal (lets say Keeper.GetValue("Bla", "")) can't be used.
        /// </summary>
        public static Dictionary<string, string> S_OtherSettings = new Dictionary<string, string>();

        /// <summary>
        /// Holds the latest log-strings, e.g. for debugging a remote update-issue
        /// </summary>
        public static Queue<string> LogHistory = new Queue<string>();

        #region SettingsKeeper

        /// <summary>
        /// Application Settings
        /// </summary>
        public static Properties.Settings AppSettings
        {
            get
            {
                return Properties.Settings.Default;
            }
        }

        /// <summary>
        /// just a shortcut for the Backup SettingsKeeper if I do not manually specify a settingsfile in the ctor
        /// </summary>
        public static SettingsKeeper Keeper
        {
            get
            {
                if (_sk == null)
                {
                    _sk = new SettingsKeeper(AbSettingsKeeper.Managers.ManagerType.Registry, AppHost.AppSettings.AppName, true);

                    // The version and licence checks below run only once, on the first access that
                    // creates the keeper; assigning Keeper directly skips them.
                    String settingKeyLatestInitializedVersion = "SettingKey_latestInitializedVersion";
                    String settingKeyLatestInitializedLicense = "SettingKey_latestInitializedLicense";
                    // The current version is the default, so a fresh install with no stored value
                    // reads as unchanged and fires no event.
                    string previousVersion = _sk.GetValue(settingKeyLatestInitializedVersion, AppHost.AppSettings.AppVersion);
                    // Any difference counts, including a downgrade; the event name says newer but
                    // the comparison is plain string inequality.
                    if(previousVersion != AppHost.AppSettings.AppVersion) // If another version of the application than the latest initialized current version is installed.
                    {
                        InvokeOnNewerVersionNumberInstalledWhenInitializing(new StringChangeEventArgs(previousVersion, AppHost.AppSettings.AppVersion));
                        // Because the new language should be downloaded again in order to take effect.
                        DeleteDownloadedLangFiles();
                    }
                    else if(previousVersion == null)
                    {
                        // With the current version passed as default this branch is only reached
                        // if the keeper returns null despite the default. Reading
                        // FirstInstallDateTime here re-enters Keeper while _sk is already set, so
                        // it does not recurse.
                        _sk.SetEntry("SettingKey_InstallDateTime", FirstInstallDateTime); //To make sure the evaluation days do only start counting after the first installation.
                    }

                    string currentLicenseType = LicenseType.ToString();
                    // As with the version, a missing stored licence defaults to the current one
                    // and fires nothing.
                    string lastInitializedLicenseType = _sk.GetValue(settingKeyLatestInitializedLicense, currentLicenseType);
                    if(lastInitializedLicenseType != currentLicenseType) //If the license type has changed.
                    {
                        InvokeOnDifferentLicenseTypeInstalledWhenInitializing(new StringChangeEventArgs(lastInitializedLicenseType, currentLicenseType));
                    }

                    // Only stored after the events above have been fired, so that the handlers can still see the previous values.
                    _sk.SetEntry(settingKeyLatestInitializedVersion, AppHost.AppSettings.AppVersion);
                    // LicenseType must be assigned before the first Keeper access, otherwise
                    // NotSet is stored and the next start reports a licence change.
                    _sk.SetEntry(settingKeyLatestInitializedLicense, currentLicenseType);
                }
                return _sk;
            }
            set { _sk = value; }
        }

        private static void DeleteDownloadedLangFiles()
        {
            // Built by hand from the same parts as GetLocalAppDataLangPath; both must change
            // together or the wrong folder is cleared.
            String languageDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Obrotia\\" + AppHost.AppSettings.AppName + "\\lang";
            DirectoryInfo langDir = new DirectoryInfo(languageDir);
            if(langDir.Exists)
            {
                foreach(FileInfo langFile in langDir.GetFiles())
                {
                    // Only files directly in the lang folder are removed; subfolders and the
                    // folder itself stay.
                    langFile.Delete();
                }
            }
        }

        /// <summary>
        /// Fires when a different app-version than specified in the Settings-file is installed.
        /// </summary>
        public static event EventHandler OnNewerVersionNumberInstalledWhenInitializing;
        public static void InvokeOnNewerVersionNumberInstalledWhenInitializing(StringChangeEventArgs eventArgs)
        {
            EventHandler handler = OnNewerVersionNumberInstalledWhenInitializing;
            if(handler != null)
            {
                // Handlers receive a null sender and must cast the EventArgs to
                // StringChangeEventArgs to read Before and After.
                handler.Invoke(null, eventArgs);
            }
        }

        /// <summary>
        /// Fires when a different license type than the latest initialized one is installed.
        /// </summary>
        public static event EventHandler OnDifferentLicenseTypeInstalledWhenInitializing;
        public static void InvokeOnDifferentLicenseTypeInstalledWhenInitializing(StringChangeEventArgs eventArgs)
        {
            EventHandler handler = OnDifferentLicenseTypeInstalledWhenInitializing;
            if(handler != null)
            {
                handler.Invoke(null, eventArgs);
            }
        }

        /// <summary>
        /// Writes the process, platform and working directory information either to the log or to the log history.
        /// </summary>
        /// <param name="writeToLogDirectly"></param>
        public static void AddSystemInfosToLogHistory(bool writeToLogDirectly = false)
        {
            try
            {
                WindowsIdentity currentUser = WindowsIdentity.GetCurrent();

                //No access to Owner.DisplayName if running as a Service
                string username = currentUser == null ? Environment.UserName : currentUser.Name;

                if(writeToLogDirectly)
                {
                    log("Current Process Name: " + _processName);
                    // Reading Language and Affiliate here can create the keeper and fire the
                    // install events as a side effect.
                    log(String.Format("Lang: {0} App: {1} Version: {2} LicenseType: {3} Affiliate: {4} HudsonBuild: {5} Username: {6} IntPointerSize: {7}", Language,
                                               AppSettings.AppName, AppSettings.AppVersion, LicenseType, Affiliate, AppSettings.HudsonBuildID, username, IntPtr.Size));
                    log(String.Format("Working directory / App Directory: {0} / {1}", Directory.GetCurrentDirectory(), GetAppDirectory()));
                    log(String.Format("OS: {0}", Environment.OSVersion));
                }
                else
                {
                    // Without writeToLogDirectly these lines go only to the in-memory history,
                    // bypassing the 50-entry trim in logFinal, so the queue can exceed that size.
                    LogHistory.Enqueue("Current Process Name: " + _processName);
                    LogHistory.Enqueue(String.Format("Lang: {0} App: {1} Version: {2} LicenseType: {3} Affiliate: {4} HudsonBuild: {5} Username: {6} IntPointerSize: {7}", Language,
                                               AppSettings.AppName, AppSettings.AppVersion, LicenseType, Affiliate, AppSettings.HudsonBuildID, username, IntPtr.Size));
                    LogHistory.Enqueue(String.Format("Working directory / App Directory: {0} / {1}", Directory.GetCurrentDirectory(), GetAppDirectory()));
                    LogHistory.Enqueue(String.Format("OS: {0}", Environment.OSVersion));
                }
            }
            catch(Exception ex)
            {
                // Any failure is swallowed after logging the stack trace; partial output may
                // already be queued.
                log(ex.StackTrace);
            }
        }

        #endregion

        #region Language

        private static AbFlexTrans.AbFlexTrans _m_aft;
        public static AbFlexTrans.AbFlexTrans AbFlexTrans
        {
            get
            {
                if(_m_aft == null)
                {
                    // Set the Working-directory for AbFlexTrans now, so packs can be loaded from the user-folder.
                    String workingDirectory = AppHost.GetLocalAppDataPath();
                    // Throws when AppName is empty outside the designer, because
                    // GetLocalAppDataPath checks it.
                    _m_aft = new AbFlexTrans.AbFlexTrans(workingDirectory);
                }

                return _m_aft;
            }
            set { _m_aft = value; }
        }

        private static LanguageInfo s_language = null;

        public static LanguageInfo Language
        {
            get
            {
                if(s_language == null)
                {
                    // Try loading language from settings.
                    if(Keeper != null)
                        s_language = GetLanguages(Keeper.GetValue("Language", ""));

                    // If not successful, get an alternative.
                    if(s_language == null)
                        s_language = AbFlexTrans.GetBestLanguageAutoGuess();

                    // If that fails: return an empty/the English lang.
                    if(s_language == null)
                        s_language = new LanguageInfo();
                }
                return s_language;
            }
            set 
            {
                // null is never assigned.
                if(value != null)
                {
                    // Identity is compared by FileName, so assigning an equal language again
                    // neither saves nor raises the event.
                    if(s_language == null || s_language.FileName != value.FileName)
                    {
                        s_language = value;

                        //Save the language in the settingsfile
                        Keeper.SetEntry("Language", value.LanguageName);

                        // fire the translation on all components method
                        InvokeCurrentLanguageChanged(value, EventArgs.Empty);
                    }
                }
            }
        }

        public static event EventHandler CurrentLanguageChanged;
        public static void InvokeCurrentLanguageChanged(LanguageInfo lang, EventArgs e)
        {
            EventHandler handler = CurrentLanguageChanged;
            if(handler != null)
            {
                // Unlike the install events, the sender here is the new LanguageInfo.
                handler(lang, e);
            }
        }

        public static LanguageInfo GetLanguages(string languagename)
        {
            LanguageInfo foundLanguage = null;
            // Iterates over a copy so the collection can change during the loop; with duplicate
            // names the last match wins, and no match returns null.
            foreach(LanguageInfo languageInfo in AbFlexTrans.AllLanguages.ToArray())
            {
                if(languageInfo.LanguageName == languagename)
                {
                    foundLanguage = languageInfo;
                }
            }
            return foundLanguage;
        }

        public static LanguageInfo[] GetLanguages()
        {
            return AbFlexTrans.AllLanguages.ToArray();
        }

        public static BugReportManager s_bugReporter = null;
        public static BugReportManager BugReporter
        {
            // Built once with the language and version at first access; later language changes are
            // not passed on.
            get { return s_bugReporter ?? (s_bugReporter = new BugReportManager(AppSettings.AppName, VersionFloat, LicenseType, Language, true)); }
        }

        private static string _affiliate = "";
        public static string Affiliate
        {
            get
            {
                // Computed once and cached; a LicenseType set after the first read is not
                // reflected. An empty result would be recomputed each time.
                if(string.IsNullOrEmpty(_affiliate))
                {
                    if(!string.IsNullOrEmpty(AppSettings.OverrideAffiliate))
                    {
                        _affiliate = AppSettings.OverrideAffiliate;
                    }
                    else
                    {
                        if(LicenseType == LicenseTypeEnum.Free || LicenseType == LicenseTypeEnum.ContactForm) // Free or ContactForm (=ID200 version?)
                        {
                            _affiliate = AppSettings.AppName;
                        }
                        else
                        {
                            // Enum name is appended directly, so an app "X" with licence Pro gives
                            // "XPro".
                            _affiliate = AppSettings.AppName + LicenseType;
                        }
                    }
                }
                return _affiliate;
            }
        }

        public static string VersionInfo
        {
            get
            {
                if(!string.IsNullOrEmpty(AppSettings.HudsonSVNRevision)) // Develop-version has extra info about which hudson build and SVN revision the exe was built.
                {
                    return String.Format("Version {0},{1},{2},{3}", AppSettings.AppVersion, AppSettings.HudsonBuildNumber, AppSettings.HudsonSVNRevision, AppSettings.HudsonBuildID);
                }
                else
                {
                    return AppSettings.AppVersion;
                }
            }
        }

        #endregion Language

        #region UpdateableInfoProvider

        /// <summary>
        /// If you want want to tell an updateable infoprovider to fetch new data 
        /// if the current infoProvider-InfoVersion is lower then this value.
        /// set AT LEAST ONCE if you are using some kind of updateable data.
        /// </summary>
        private int _updateableInfoVersion = 0;

        public delegate void StringChangeEventHandler(StringChangeEventArgs changedStrings);

        public static event EventHandler OnHigherUpdateableInfoVersionNumber;
        public static void InvokeOnHigherUpdateableInfoVersionNumber(StringChangeEventArgs eventArgs)
        {
            EventHandler handler = OnHigherUpdateableInfoVersionNumber;
            if(handler != null)
            {
                handler.Invoke(null, eventArgs);
            }
        }

        public class StringChangeEventArgs : EventArgs
        {
            public string Before { get; set; }
            public string After { get; set; }

            public StringChangeEventArgs(string before, string after)
            {
                Before = before;
                After = after;
            }
        }

        public int UpdateableInfoVersion
        {
            get
            {
                return _updateableInfoVersion;
            }
            set
            {
                if(value != _updateableInfoVersion)
                {
                    // Before is captured ahead of the assignment so handlers get the old and new
                    // values; both use invariant culture.
                    StringChangeEventArgs eventArgs = new StringChangeEventArgs(_updateableInfoVersion.ToString(CultureInfo.InvariantCulture), value.ToString(CultureInfo.InvariantCulture));
                    _updateableInfoVersion = value; //If it changed for real
                    InvokeOnHigherUpdateableInfoVersionNumber(eventArgs); //Fire it to whoever decides what to do
                }
            }
        }

        #endregion UpdateableInfoProvider

        #region VersionFloat

        /// <summary>
        /// Returns the application version as a float, or 0 if no version is set.
        /// </summary>
        public static float VersionFloat
        {
            get
            {
                if(AppSettings == null || string.IsNullOrEmpty(AppSettings.AppVersion))
                {
                    return 0;
                }
                // Fixed en-US culture keeps "1.5" parsing as 1.5 on comma-decimal systems. A
                // multi-part version such as "1.2.3" throws FormatException.
                return float.Parse(AppSettings.AppVersion, new CultureInfo("en-US").NumberFormat);
            }
        }

        #endregion VersionFloat

        #region Folder/Directory/Filepath-Handling

        private static string _processName = null;

        /// <summary>
        /// Returns the Program's LocalApplicationData path.
        /// </summary>
        /// <returns></returns>
        public static string GetLocalAppDataPath()
        {
            // Inside Visual Studio an empty AppName is allowed and yields a path with an empty
            // segment.
            if(!IsInDesignMode && string.IsNullOrEmpty(AppSettings.AppName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }

            // Result always ends with a backslash, so callers append names directly, as
            // GetLocalAppDataLangPath does.
            return String.Format("{0}\\Obrotia\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppSettings.AppName);
        }

        public static string GetAppDataPath()
        {
            if(!IsInDesignMode && string.IsNullOrEmpty(AppSettings.AppName))
            {
                throw new Exception("Please set an AppName in the Properties.Settings");
            }

            return String.Format("{0}\\Obrotia\\{1}\\", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppSettings.AppName);
        }

        public static string GetLocalAppDataLangPath()
        {
            return GetLocalAppDataPath() + "lang\\";
        }

        public static string GetLogFilePath()
        {
            // No AppName check here, unlike the two methods above.
            return String.Format("{0}\\Obrotia\\{1}\\logfile.log", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppSettings.AppName);
        }

        public static string GetAppDirectory()
        {
            var appPath = Assembly.GetEntryAssembly();
            // Entry assembly is null when hosted by unmanaged code or some test runners, hence the
            // base directory fallback.
            if(appPath == null)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            return Path.GetDirectoryName(appPath.Location);
        }

        #endregion

        #region Log

        public static bool AutomaticUpdatesEnabled
        {
            get
            {
                return AppHost.Keeper.GetValue("AutomaticUpdatesEnabled", true);
            }
            set
            {
                AppHost.Keeper.SetEntry("AutomaticUpdatesEnabled", value);
            }
        }

        public static string loggingFormat = "[{0} {1}.{2}]: {3}";
        public static string loggingFormatWithoutMetadata = "[Method {0}]: {1}";
        /// <summary>
        /// Skips this logging method and its caller overload to reach the real caller; inlining can
        /// shift the frame.
        /// </summary>
        private static int stackPeek = 2;

        public static void log()
        {
        }

        /// <summary>    
        /// Logs the string together with the name of the calling method.
        /// </summary>
        /// <param name="s"></param>
        public static void log(string s)
        {
            // Passes the calling method's name as a string, so it binds to the params overload,
            // which logs "[Method name]: s".
            log(s, new StackFrame(stackPeek - 1).GetMethod().Name);
        }

        /// <summary>
        /// Logs the string, prefixed with information from the calling stack frame if one is given.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="callingStackFrame"></param>
        /// <param name="forceWritingInLogFile"></param>
        public static void log(string s, StackFrame callingStackFrame = null, bool forceWritingInLogFile = false)
        {
            if(callingStackFrame != null)
            {
                string MethodName = callingStackFrame.GetMethod().Name;
                int lineNumber = callingStackFrame.GetFileLineNumber();
                Type type = callingStackFrame.GetMethod().DeclaringType;
                //Sometimes the filelinenumber cannot be determined, therefore printing it if it is 0 looks bad in the logfile
                if(lineNumber == 0) //This is the indicator for ILMerged variants. When a 0 is in the stackframe.getlinenumber it means it is a ILMerged variant so the linenumber cannot be read.
                {
                    s = String.Format(loggingFormatWithoutMetadata, MethodName, s);
                }
                else
                {
                    s = String.Format(loggingFormat, lineNumber, type, MethodName, s);
                }
            }
            logFinal(s, forceWritingInLogFile);
        }

        public static bool IsInDesignMode
        {
            get
            {
                if(_processName == null)
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    // Cached process name is shared with IsInUnitTestMode and the system info
                    // output.
                    _processName = currentProcess.ProcessName.ToLower().Trim();
                    currentProcess.Dispose();
                }
                return _processName == "devenv";
            }
        }

        public static bool IsInUnitTestMode
        {
            get
            {
                if(_processName == null)
                {
                    Process currentProcess = Process.GetCurrentProcess();
                    _processName = currentProcess.ProcessName.ToLower().Trim();
                    currentProcess.Dispose();
                }
                return _processName.Contains("nunit-agent") || _processName == "jetbrains.resharper.taskrunner.clr4.msil";
            }
        }

        /// <summary>
        /// The Interface for all methods accessing the logWriter 
        /// </summary>
        /// <param name="s"></param>
        /// <param name="forceWritingInLogFile"></param>
        private static void logFinal(string s, bool forceWritingInLogFile = false)
        {
            if(IsInDesignMode)
            {
                Console.WriteLine(s); //You can see the debug-log even when running a windows-application under the vs.net debugger
                return;
            }

            if(LoggingTurnedOn || forceWritingInLogFile)
            {
                if(Log.Logger == null)
                {
                    DateTime t0 = DateTime.Now;
                    try
                    {
                        Log.InitLogging(typeof(AppHost)); // Initializes the Log4Net-logger
                    }
                    catch(Exception)
                    {
                        // If log4net cannot start, the message is dropped entirely, including from
                        // LogHistory.
                        return;
                    }
                    Log.Logger.Info("Logger initialized"); //For better distinguishing between two logs in append-logmode.
                    DateTime t1 = DateTime.Now;
                    Log.Logger.Info("Initialization of log4net took " + (int)(t1 - t0).TotalMilliseconds + " milliseconds");
                }
            }

            if(LoggingTurnedOn || forceWritingInLogFile)
            {
                if(Log.Logger != null)
                {
                    Log.Logger.Debug(s);
                }
            }

            //Maintain log-history to be able to access all log-strings
            if(LogHistory.Count > 49)
            {
                LogHistory.Dequeue();
            }
            LogHistory.Enqueue(s);
        }

        public static bool _loggingTurnedOn = true;

        public static bool LoggingTurnedOn
        {
            get
            {
                return _loggingTurnedOn;
            }
            set
            {
                _loggingTurnedOn = value;
            }
        }

        /// <summary>
        /// log with parameters and no control parameter.
        /// </summary>
        /// <param name="tobeloggedstring"></param>
        /// <param name="parameters"></param>
        public static void log(string tobeloggedstring, params string[] parameters)
        {
            StackFrame callingStackFrame = new StackFrame(stackPeek, true);
            int len = parameters.Length + 1;
            // The message is placed last so loggingFormatWithoutMetadata uses parameters[0] as {0}
            // and the message as {1}; extra parameters are ignored.
            Array.Resize(ref parameters, len);
            parameters[len - 1] = tobeloggedstring;  //add logstring to parameterarray
            string logString = String.Format(loggingFormatWithoutMetadata, parameters);
            log(logString, callingStackFrame, false);
        }

        public static void log(Exception ex)
        {
            // Called directly, so the caller is one frame up.
            StackFrame callingStackFrame = new StackFrame(stackPeek - 1, true);
            // Exceptions are always written to the file, even with logging turned off.
            log(ex.Message, callingStackFrame, forceWritingInLogFile: true);
            log(ex.StackTrace, callingStackFrame, forceWritingInLogFile: true);
        }

        #endregion Log

        #region Singleton

        public static AppHost _instance = null;

        public static AppHost Instance
        {
            get { return _instance ?? (_instance = new AppHost()); }
        }

        public AppHost()
        {
            // Every new instance replaces the shared one, so Instance returns the most recently
            // constructed object.
            AppHost._instance = this;
        }

        #endregion Singleton

        #region DEFAULT PUBLIC FUNCTIONS

        /// <summary>
        /// Get FirstInstallDate.
        /// </summary>
        public static DateTime FirstInstallDateTime
        {
            get
            {
                string dateTimeString = Keeper.GetValue("SettingKey_InstallDateTime", null);
                if(String.IsNullOrEmpty(dateTimeString))
                {
                    DateTime installDateTime = DateTime.Now;
                    // First read stores the current time, so later reads return that same moment.
                    FirstInstallDateTime = installDateTime;
                    return installDateTime;
                }
                // Must have used InvariantCulture so that the date can be found after changing the PC's locale.
                return DateTime.Parse(dateTimeString, CultureInfo.InvariantCulture);
            }
            set
            {
                string dateTimeString = value.ToString(CultureInfo.InvariantCulture);
                Keeper.SetEntry("SettingKey_InstallDateTime", dateTimeString);
            }
        }

        /// <summary>
        /// If InfoProviderVersion is higher then the on in the settingsfile, then this version of the UpdateableInfoProvider should be used.
        /// </summary>
        public static int InfoProviderVersion
        {
            get { return UpdateableInfoProvider.Instance.InfoVersion; }
        }

        /// <summary>
        /// Short for UpdateableInfoProvider.Instance
        /// </summary>
        public static UpdateableInfoProvider UpdateInfo
        {
            get { return UpdateableInfoProvider.Instance; }
        }

        public static DateTime GetVersionInstallDate()
        {
            SettingEntry installDateSettingEntry = AppHost.Keeper.GetEntry("UpdaterInstallDate");
            string lastNotUpdatedVersion = AppHost.Keeper.GetValue("UpdaterInstallVersion", "");
            // Resets the date whenever the stored version differs from the running one, so each
            // new version gets its own install date.
            if(String.IsNullOrEmpty(lastNotUpdatedVersion) ||
                !lastNotUpdatedVersion.Equals(AppHost.AppSettings.AppVersion) ||
                installDateSettingEntry == null ||
                installDateSettingEntry.DateValue == null) //if there is no installDate specified already for the current version, for the very first time.
            {
                // Update the installDate with the current-time.
                DateTime currentInstallDate = DateTime.Now;
                AppHost.Keeper.SetEntry("UpdaterInstallDate", currentInstallDate);
                AppHost.Keeper.SetEntry("UpdaterInstallVersion", AppHost.AppSettings.AppVersion);
                return currentInstallDate;
            }
            else
            {
                return (DateTime) installDateSettingEntry.DateValue;
            }
        }

        #endregion DEFAULT PUBLIC FUNCTIONS
    }
}
