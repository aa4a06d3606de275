/*
 * A modal yes/no dialog that shows a message with a checkbox. Ask creates it, fills in the text,
 * shows it modally and returns true only when Yes was chosen. The checkbox state is handed back
 * through the out parameter. Button and checkbox labels come from language entries and are
 * reloaded whenever the language changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Picolino.Dialog
{
    /// <summary>
    /// Interaction logic for Info.xaml
    /// </summary>
    public partial class Info : Window
    {
        public Info()
        {
            InitializeComponent();

            var s = App.Config;
            // Keeps the button and checkbox texts in step when the language changes while the
            // dialog is open.
            System.EventHandler languageChanged = delegate
            {
                setLang();
            };
            s.LanguageChanged += languageChanged;
            // Unsubscribing on Closed stops the config event from holding on to this closed window
            // and updating its controls.
            Closed += delegate { s.LanguageChanged -= languageChanged; };
            setLang();
        }

        void setLang()
        {
            // Any failure while looking up entries is swallowed, leaving whatever content the
            // controls already had.
            try
            {
                m_yesButton.Content = App.Config.Language.GetEntry("pico.info.yes");
                m_noButton.Content = App.Config.Language.GetEntry("pico.info.no");
                m_checkBox.Content = App.Config.Language.GetEntry("pico.info.checkbox");
            }
            catch { }
        }

        private void m_yesButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return this value.
            DialogResult = true;
        }

        private void m_noButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        public static bool Ask(string text, out bool hiddenThisMsg)
        {
            bool res = false;
            var info = new Info();
            info.m_textBlock.Text = text;
            info.m_checkBox.IsChecked = false;
            var dialogRes = info.ShowDialog();
            // Any result other than true, including closing the window without a button, gives
            // false.
            if (dialogRes == true && dialogRes != null)
            {
                res = true;
            }
            // The checkbox is read after the dialog closes, so its value counts whichever way the
            // window was closed.
            hiddenThisMsg = info.m_checkBox.IsChecked.Value;
            return res;
        }
    }
}
