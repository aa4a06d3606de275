/*
 * Shows the start page with upload statistics and buttons to create or edit albums. All visible
 * text and the statistics are filled by setLang, which runs when the control loads and again
 * whenever the configured language changes. setLang reads the current user's upload count and
 * limit through the main window. Both buttons hand navigation to the main window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Picolino.Dialog;

namespace Picolino.Pages
{
    /// <summary>
    /// Interaction logic for Overview.xaml
    /// </summary>
    public partial class Overview : UserControl
    {
        public Overview()
        {
            InitializeComponent();

            // Re-applies the texts on every language change; the handler is attached once per
            // instance and is not removed here.
            App.Config.LanguageChanged += delegate { setLang(); };
        }

        private void setLang()
        {
            // An exception at any step ends the update and is caught below, so later fields keep
            // their previous values.
            try
            {
                m_title.Text = App.Config.Language.GetEntry("pico.overview.title");
                m_point1.Text = String.Format(App.Config.Language.GetEntry("pico.overview.info.p1"), App.MainWindow.User.UploadCount);
                m_statInfo.Text = String.Format(App.Config.Language.GetEntry("pico.overview.info.info"), App.MainWindow.User.UploadLimit);
                m_statTitle.Text = App.Config.Language.GetEntry("pico.overview.info.title");
                m_newAlbumTitle.Text = App.Config.Language.GetEntry("pico.overview.new.album.title");
                m_newAlbumText.Text = App.Config.Language.GetEntry("pico.overview.new.album.text");
                m_newAlbumButtonText.Text = App.Config.Language.GetEntry("pico.overview.new.album.button");
                m_editAlbumsTitle.Text = App.Config.Language.GetEntry("pico.overview.edit.album.title");
                m_editAlbumText.Text = App.Config.Language.GetEntry("pico.overview.edit.album.text");
                m_editAlbumsButtonText.Text = App.Config.Language.GetEntry("pico.overview.edit.album.button");

                // A positive limit drives the progress bar directly: a limit of 500 and a count of
                // 120 give Maximum 500 and Value 120.
                if (App.MainWindow.User.UploadLimit > 0)
                {
                    m_statsBar.Maximum = App.MainWindow.User.UploadLimit;
                    m_point2.Text = App.Config.Language.GetEntry("pico.overview.info.p2");
                    m_premiumLink.Text = App.Config.Language.GetEntry("pico.overview.info.premium.link");
                    m_statsBar.Value = App.MainWindow.User.UploadCount;
                }
                else
                {
                    // A limit of zero or less is treated as having no cap. The bar is emptied
                    // against a nominal maximum of 100, the premium hint is hidden, and the
                    // statistics text set above is replaced.
                    m_statsBar.Maximum = 100;
                    m_point2.Visibility = Visibility.Hidden;
                    m_premiumLink.Visibility = Visibility.Hidden;
                    m_statsBar.Value = 0;
                    m_statInfo.Text = App.Config.Language.GetEntry("pico.overview.info.info.pre");
                    m_p2rect.Visibility = Visibility.Hidden;

                }

            }
            catch { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            setLang();
        }

        private void m_newAlbumButton_Click(object sender, RoutedEventArgs e)
        {
            App.MainWindow.ShowNewAlbum();
        }

        private void m_editAlbumsButton_Click(object sender, RoutedEventArgs e)
        {
            App.MainWindow.ShowEditAlbums();
        }

        private void m_premiumLink_Click(object sender, MouseButtonEventArgs e)
        {
            // Picks the upgrade page by culture name: only exactly "de" gets the German page, and
            // every other culture gets the English one.
            if(App.Config.Language.LanguageCultureName == "de")
                Utils.CreateProcess(@"https://shop.obrotia.de/angebote.php?angebot=upgrade-picolino-de");
            else
                Utils.CreateProcess(@"https://shop.obrotia.net/offers.php?offer=upgrade-picolino-en");
        }
    }
}
