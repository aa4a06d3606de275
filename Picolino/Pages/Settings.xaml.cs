/*
 * Settings page where the user picks the interface language and saves YouTube login data. The
 * constructor fills the language list from App.Config and re-localizes the labels whenever the
 * language changes. On load, the current language is selected and the stored username and password
 * are decrypted from AppHost.Keeper into the input fields. Saving either clears the stored data or
 * first checks the credentials with a YouTube login before storing them encrypted. Loading and
 * saving share the Keeper keys youtube_username, youtube_password and valid_youtube_data, and the
 * same key and salt pair.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using AbCommons.Encryption;
using AbFlexTrans;
using AbGui;
using BelbeTia;
using Google.GData.Client;
using Google.GData.YouTube;

namespace Picolino.Pages
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : UserControl
    {
        public Settings()
        {
            this.InitializeComponent();
            // Each LanguageInfo is wrapped in a ComboBoxItem, and setLanguage and
            // m_language_SelectionChanged cast the items back on that assumption.
            foreach (LanguageInfo langInfo in App.Config.GetLanguages())
            {
                m_language.Items.Add(new ComboBoxItem() { Content = langInfo });
            }
            // Labels are refreshed after every language switch, including the one made by
            // m_language_SelectionChanged, so the page updates without reloading.
            App.Config.LanguageChanged += (param0, param1) => { setLang(); };
            setLang();
        }

        private void setLang()
        {
            // If one lookup throws, the whole block is abandoned and the labels after it keep
            // their previous text.
            try
            {
                m_title.Text = App.Config.Language.GetEntry("pico.settings.title");
                m_langText.Text = App.Config.Language.GetEntry("pico.settings.lang");
                registerLink.Text = App.Config.Language.GetEntry("pico.settings.register");
                saveYouTubeSettings.Content = App.Config.Language.GetEntry("pico.settings.save");
            }
            catch
            { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Changing SelectedIndex here can raise m_language_SelectionChanged, which assigns
            // App.Config.Language again.
            setLanguage();

            // These must match the key and salt that saveYouTubeSettings_Click encrypts with, or
            // the stored values cannot be decrypted.
            string password = "ENCRYPTION_KEY_PLACEHOLDER";
            string salt = "ENCRYPTION_SALT_PLACEHOLDER";
            string cryptedUsername = AppHost.Keeper.GetValue<string>("youtube_username", "");
            string cryptedPassword = AppHost.Keeper.GetValue<string>("youtube_password", "");

            // If the username decrypts but the password throws, only the username field is filled;
            // if both fail, both fields keep their earlier content.
            try
            {
                txtUsername.Text = SimpleCrypter.DecryptIt(cryptedUsername, password, salt);
                txtPassword.Password = SimpleCrypter.DecryptIt(cryptedPassword, password, salt);
            }
            catch (Exception) { }
        }

        private void setLanguage()
        {
            for (int i = 0; i < m_language.Items.Count; i++)
            {
                // Entries are matched by their string form; if several entries match, the last one
                // stays selected.
                if ((m_language.Items[i] as ComboBoxItem).Content.ToString() == App.Config.Language.ToString())
                {
                    m_language.SelectedIndex = i;
                }
            }
        }

        private void m_language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            App.Config.Language = (m_language.Items[m_language.SelectedIndex] as ComboBoxItem).Content as LanguageInfo;
        }

        private void m_translate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The editor is looked up next to the application's base directory and started
                // with the argument "default"; any failure to start it is ignored.
                System.Diagnostics.Process.Start(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AbFlexTransEditor.exe"), "default");
            }
            catch
            { }
        }

        private void Link_Click_Language_Missing(object sender, MouseButtonEventArgs e)
        {
            // Opens the YouTube account sign-up page with the system's default handler.
            System.Diagnostics.Process.Start("https://accounts.google.com/SignUpWithoutGmail?service=youtube&continue=http%3A%2F%2Fwww.youtube.com%2Fsignin%3Faction_handle_signin%3Dtrue%26feature%3Dsign_in_button%26hl%3Dde_DE%26next%3D%252F%253Fnoredirect%253D1%26nomobiletemp%3D1&hl=de_D");
        }

        private void saveYouTubeSettings_Click(object sender, RoutedEventArgs e)
        {
            string username = txtUsername.Text;
            string password = txtPassword.Password;

            string key  = "ENCRYPTION_KEY_PLACEHOLDER";
            string salt = "ENCRYPTION_SALT_PLACEHOLDER";

            // Stored data is cleared only when both fields are blank; if just one is blank, the
            // code goes on to the login check.
            if (String.IsNullOrWhiteSpace(username) && String.IsNullOrWhiteSpace(password))
            {
                AppHost.Keeper.SetEntry("youtube_username", "");
                AppHost.Keeper.SetEntry("youtube_password", "");
                AppHost.Keeper.SetEntry("valid_youtube_data", false);
                MessageBox.Show(App.Config.Language.GetEntry("pico.upload.youtubedatacleared"), "Picolino");
                return;
            }

            YouTubeService service = new YouTubeService("de.alnetor.picolino");
            service.setUserCredentials(username, password);
            try
            {
                // Nothing is encrypted or stored unless this login succeeds, because a failure
                // throws before the Keeper calls are reached.
                service.QueryClientLoginToken();

                username = SimpleCrypter.EncryptIt(username, key, salt);
                AppHost.Keeper.SetEntry("youtube_username", username);

                password = SimpleCrypter.EncryptIt(password, key, salt);
                AppHost.Keeper.SetEntry("youtube_password", password);
                AppHost.Keeper.SetEntry("valid_youtube_data", true);

                MessageBox.Show(App.Config.Language.GetEntry("pico.settings.savesuccesstext"), "Picolino");
            }
            catch (System.Net.WebException webEx)
            {
                // A network error only shows its message and leaves the previously stored data
                // untouched.
                MessageBox.Show(webEx.Message);
            }
            catch (InvalidCredentialsException)
            {
                // Rejected credentials also wipe any earlier stored data and mark it invalid, the
                // same as clearing both fields.
                MessageBox.Show(App.Config.Language.GetEntry("pico.upload.invalidyoutubedata"), "Picolino");
                AppHost.Keeper.SetEntry("youtube_username", "");
                AppHost.Keeper.SetEntry("youtube_password", "");
                AppHost.Keeper.SetEntry("valid_youtube_data", false);
            }
        }

        private void txtUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void txtPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
        }
    }
}
