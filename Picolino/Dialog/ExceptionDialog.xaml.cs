/*
 * Shows an exception's message chain in a modal window. One button just closes it, and the other
 * hands the exception to App.BugReporter and then closes it. While open, the window relabels
 * itself on App.Config language changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Picolino.Dialog
{
    /// <summary>
    /// Interaction logic for ExceptionDialog.xaml
    /// </summary>
    public partial class ExceptionDialog : Window
    {
        public ExceptionDialog()
        {
            InitializeComponent();
            EventHandler languageChanged = (param0, param1) =>
                {
                    setLang();
                };
            App.Config.LanguageChanged += languageChanged;
            // Unsubscribing on Closed stops the config's event from keeping a reference to this
            // window and relabelling it after it has closed.
            Closed += (param0, param1) => App.Config.LanguageChanged -= languageChanged;
            setLang();
        }

        private void setLang()
        {
            try
            {
                Title = App.Config.Language.GetEntry("pico.msg.error");
                m_ok.Content = App.Config.Language.GetEntry("pico.error.ok");
                m_bericht.Content = App.Config.Language.GetEntry("pico.error.send");
            }
            catch
            { }
        }

        private Exception m_exception;
        public Exception Exception
        {
            get
            {
                return m_exception;
            }
            set
            {
                m_exception = value;
                // The text is cleared first so that setting Exception again replaces the text
                // instead of appending to it.
                m_text.Text = string.Empty;
                addMessage(value);
            }
        }

        private void addMessage(Exception e)
        {
            // Each message is followed by a --- line, and recursion walks the InnerException chain
            // outermost first. An exception with one inner exception gives two blocks.
            m_text.Text += string.Format("{0}\r\n---\r\n", e.Message);
            if (e.InnerException != null)
            {
                addMessage(e.InnerException);
            }
        }
        private void m_bericht_Click(object sender, RoutedEventArgs e)
        {
            App.BugReporter.Show(m_exception);
            Close();
        }

        private void m_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This blocks until the dialog closes. Exception is set before ShowDialog so the text is
        /// already filled when the window appears.
        /// </summary>
        public static void Show(Exception e)
        {
            ExceptionDialog ab = new ExceptionDialog();
            ab.Exception = e;
            ab.ShowDialog();
        }
    }
}
