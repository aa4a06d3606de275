using System;
using System.Windows;
using AbLiteRegistration;
using BelbeTia;
using Picolino.Api;
using Picolino.Controls.OfficeMenuItems;

namespace Picolino
{
    /// <summary>
    /// The main window: the menu on the left switches the pages Overview, New album, Edit albums
    /// and Settings in the wizard; Website opens the service's site.
    /// </summary>
    public partial class MainWindow : Window
    {
        public const string WebsiteUrl = "http://photoshare.example/";

        private const int OverviewPage = 0;
        private const int NewAlbumPage = 1;
        private const int EditAlbumsPage = 2;
        private const int SettingsPage = 3;

        private readonly OfficeMenu.MenuItem[] m_pageItems;

        /// <summary>
        /// Raised once the window shows its pages for the logged-in user.
        /// </summary>
        public event EventHandler UserLoaded;

        public Account User { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            Title = AppHost.AppSettings.AppName + " " + App.YEAR_VERSION;

            m_pageItems = new OfficeMenu.MenuItem[] { new Overview(), new NewAlbum(), new EditAlbums(), new Controls.OfficeMenuItems.Settings() };
            for (var i = 0; i < m_pageItems.Length; i++)
            {
                var page = i;
                m_pageItems[i].Click += (sender, e) => m_wizard.GoTo(page);
                m_menu.Items.Add(m_pageItems[i]);
            }
            var website = new Website();
            website.Click += (sender, e) => Utils.CreateProcess(WebsiteUrl);
            m_menu.Items.Add(website);
        }

        /// <summary>
        /// The pages are made once the user is known, since they read App.MainWindow.User.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_wizard.Items.Add(new Pages.Overview());
            m_wizard.Items.Add(new Pages.NewAlbum());
            m_wizard.Items.Add(new Pages.EditAlbum());
            m_wizard.Items.Add(new Pages.Settings());
            ShowPage(OverviewPage);

            if (UserLoaded != null)
                UserLoaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Keeps the e-mail address the user logged in or registered with.
        /// </summary>
        public void Registration(string email)
        {
            UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(new UserInfo { email = email }, true);
        }

        /// <summary>
        /// Hides the menu while a page must not be left (an upload, an editor).
        /// </summary>
        public void MenuOut()
        {
            m_menu.Visibility = Visibility.Collapsed;
        }

        public void MenuIn()
        {
            m_menu.Visibility = Visibility.Visible;
        }

        public void ShowNewAlbum()
        {
            ShowPage(NewAlbumPage);
        }

        public void ShowEditAlbums()
        {
            ShowPage(EditAlbumsPage);
        }

        private void ShowPage(int page)
        {
            m_pageItems[page].Item.Toggle = true;
            m_wizard.GoTo(page);
        }
    }
}
