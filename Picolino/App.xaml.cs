using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AbCommons.Enums;
using BelbeTia;
using DradeRia;
using GarmeTo;
using Picolino.Dialog;

namespace Picolino
{
    /// <summary>
    /// The start: sets the licence before anything reads the settings, starts the call to the
    /// maker's API in the background, creates the main window and logs the user in; without a user
    /// the program ends.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Raises a new account's upload limit to 250 pictures after the login (a special edition).
        /// </summary>
        public const bool PIC250MAXUPLOAD = false;

        public static readonly string YEAR_VERSION = AppHost.AppSettings.Year;

        private static readonly Settings s_config = new Settings();

        public static Settings Config
        {
            get { return s_config; }
        }

        public static new MainWindow MainWindow { get; private set; }

        public static LicenseTypeEnum LicenseType
        {
            get { return AppHost.LicenseType; }
        }

        public static BugReportManager BugReporter
        {
            get { return AppHost.BugReporter; }
        }

        /// <summary>
        /// The folder for the scaled copies of the pictures before they are sent; ends with a separator.
        /// </summary>
        public static string GetTempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), AppHost.AppSettings.AppName);
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            AppHost.LicenseType = LicenseTypeEnum.Free;
            AppHost.log("Starting " + AppHost.AppSettings.AppName + " " + AppHost.VersionInfo);

            ThreadPool.QueueUserWorkItem(state =>
            {
                var call = new GarmeToCall();
                // Optional (appSettings of Picolino.exe.config): another address for the maker's API.
                call.ApiUrl = ConfigurationManager.AppSettings["GarmeToApiUrl"] ?? call.ApiUrl;
                call.Call(false);
            });

            MainWindow = new MainWindow();
            var user = Login.GetUserByDialog();
            if (user == null)
            {
                Shutdown();
                return;
            }

            MainWindow.User = user;
            base.MainWindow = MainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow.Show();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            AppHost.log(e.Exception);
            ExceptionDialog.Show(e.Exception);
            e.Handled = true;
        }
    }
}
