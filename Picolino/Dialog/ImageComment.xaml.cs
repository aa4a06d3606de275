/*
 * A modal editor for an image's comment that shows the image above a text box.
 * GetCommentFromDialog fills the dialog and returns the edited text only when the dialog result is
 * true, and otherwise returns the comment it was given. The filter button opens FilterDialog on
 * the shown image. If that dialog returns true, the filtered image goes into a temp file whose URI
 * replaces both the preview and Image.Uri, so the passed image is changed even if the comment edit
 * is then cancelled.
 */
using System;
using System.Windows;
using AD = Picolino.Api;
using System.Windows.Media.Imaging;

namespace Picolino.Dialog
{
    /// <summary>
    /// Interaction logic for ImageComment.xaml
    /// </summary>
    public partial class ImageComment : Window
    {
        public AD.Image Image { get; set; }

        public ImageComment()
        {
            InitializeComponent();
            EventHandler languageChanged = (param0, param1) =>
                {
                    setLang();
                };
            App.Config.LanguageChanged += languageChanged;
            Closed += (param0, param1) => App.Config.LanguageChanged -= languageChanged;
            setLang();
        }

        private void setLang()
        {
            try
            {
                this.Title = string.Format("Picolino {0}", App.YEAR_VERSION);

                m_commentText.Text = string.Format("{0}:", App.Config.Language.GetEntry("pico.comment.title"));
                m_saveButtonText.Text = App.Config.Language.GetEntry("pico.comment.save");
                m_cancelButtonText.Text = App.Config.Language.GetEntry("pico.comment.cancel");
                m_filterButtonText.Text = App.Config.Language.GetEntry("pico.comment.opt");
            }
            catch
            { }

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        public static string GetCommentFromDialog(AD.Image img, string comment)
        {
            ImageComment dialog = new ImageComment();

            dialog.m_image.Source = new BitmapImage(img.Uri);
            dialog.m_textBox.Text = comment;
            // Image has to be set here because the filter button writes the new file's URI back
            // into it.
            dialog.Image = img;

            if (dialog.ShowDialog() == true)
            {
                comment = dialog.m_textBox.Text;
            }
            return comment;
        }

        #region Filters
        private void m_filterButton_Click(object sender, RoutedEventArgs e)
        {
            // The source is a BitmapImage built from img.Uri, so UriSource is that URI, or the
            // previous temp file after an earlier filter run.
            FilterDialog filterDialog = new FilterDialog((m_image.Source as BitmapImage).UriSource);

            if (filterDialog.ShowDialog() == true)
            {
                // GetTempFileName creates an empty file with a unique name, and SaveNewImageIn
                // then overwrites it with the JPEG.
                string uriStr = System.IO.Path.GetTempFileName();
                filterDialog.SaveNewImageIn(uriStr);
                Image.Uri = new System.Uri(uriStr);
                m_image.Source = new BitmapImage(new System.Uri(uriStr));
            }
        }
        #endregion Filters
    }
}
