/*
 * Lets the user preview AForge filters on an image loaded from a URI and keep the result as a
 * JPEG. In load, the WPF image is copied once into a System.Drawing bitmap, either at construction
 * or when its download completes, and load then enables the filter radio buttons. Each filter
 * handler applies its filter to that bitmap, and ShowNewImage turns the result back into the
 * source of m_new. After the dialog returns true, a caller can write m_new to a file with
 * SaveNewImageIn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Media.Imaging;
using AForge.Imaging.Filters;
using Color = System.Windows.Media.Color;

namespace Picolino.Dialog
{
    /// <summary>
    /// Interaction logic for FilterDialog.xaml
    /// </summary>
    public partial class FilterDialog : Window
    {
        private Uri m_uri;
        /// <summary>
        /// This is the GDI+ copy of the original that every filter reads; each Apply builds a new
        /// bitmap from it. It is disposed on Closed.
        /// </summary>
        private System.Drawing.Bitmap m_bitmap;

        public FilterDialog(Uri uri)
        {
            m_uri = uri;
            InitializeComponent();
            BitmapImage original = new BitmapImage(m_uri);
            m_original.Source = original;
            // The handler is attached before the IsDownloading check, so a download that finishes
            // later still calls load. An image that is already available is loaded directly.
            original.DownloadCompleted += (param0, param1) =>
                {
                    load();
                };
            if (!original.IsDownloading)
            {
                load();
            }
            // The preview starts as the unfiltered original, so saving without picking a filter
            // writes the original, re-encoded.
            m_new.Source = m_original.Source;
            EventHandler languageChanged = (param0, param1) =>
                {
                    setLang();
                };
            App.Config.LanguageChanged += languageChanged;
            // A closed dialog lets go of the config and of its bitmap.
            Closed += (param0, param1) =>
                {
                    App.Config.LanguageChanged -= languageChanged;
                    if (m_bitmap != null)
                        m_bitmap.Dispose();
                };
            setLang();
        }

        private void setLang()
        {
            try
            {
                Title = App.Config.Language.GetEntry("pico.filter.title");
                // Buttons
                m_saveButtonText.Text = App.Config.Language.GetEntry("pico.comment.save");
                m_cancelButtonText.Text = App.Config.Language.GetEntry("pico.comment.cancel");
                // Filters
                m_radioNone.Content = App.Config.Language.GetEntry("pico.filter.none");
                m_radiogray.Content = App.Config.Language.GetEntry("pico.filter.gray");
                m_radioSepia.Content = App.Config.Language.GetEntry("pico.filter.sepia");
                m_radioContrast.Content = App.Config.Language.GetEntry("pico.filter.contrast");
                m_sharpen.Content = App.Config.Language.GetEntry("pico.filter.sharpen");
            }
            catch
            { }
        }

        private void load()
        {
            // The WPF image is re-encoded as JPEG in memory so System.Drawing can decode it.
            // Copying it into a new Bitmap inside the using keeps m_bitmap usable after the
            // decoded Image is disposed.
            MemoryStream ms = new MemoryStream();
            var encoder = new JpegBitmapEncoder
            {
                Frames = { BitmapFrame.Create((m_original.Source as BitmapImage)) }
            };
            encoder.Save(ms);
            using (var image = System.Drawing.Image.FromStream(ms))
            {
                m_bitmap = new System.Drawing.Bitmap(image);
            }

            m_radioContrast.IsEnabled = true;
            m_radiogray.IsEnabled = true;
            m_radioSepia.IsEnabled = true;
            m_sharpen.IsEnabled = true;
        }

        /// <summary>
        /// Writes whatever m_new shows at JPEG quality 100 and replaces any existing file. The cast
        /// expects m_new.Source to be a BitmapImage, which both the original and the output of
        /// ShowNewImage are.
        /// </summary>
        public void SaveNewImageIn(string filename)
        {
            using (var fs = new FileStream(filename, FileMode.Create))
            {
                var encoder = new JpegBitmapEncoder
                {
                    QualityLevel = 100,
                    Frames = { BitmapFrame.Create((m_new.Source as BitmapImage)) }
                };
                encoder.Save(fs);
            }
        }

        private void m_cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void m_saveButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void m_radioNone_Checked(object sender, RoutedEventArgs e)
        {
            // The guard covers a Checked event raised before m_original is assigned, as can happen
            // while InitializeComponent builds the window.
            if (m_original == null)
                return;

            // If the original source was cleared, it is rebuilt from the stored URI before the
            // preview is reset to it.
            if (m_original.Source == null)
                m_original.Source = new BitmapImage(m_uri);
            m_new.Source = m_original.Source;
        }

        private void m_radiogray_Checked(object sender, RoutedEventArgs e)
        {
            // The wait cursor is shown only while the filter runs synchronously on the UI thread.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ShowNewImage(Grayscale.CommonAlgorithms.BT709.Apply(m_bitmap));
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void m_radioSepia_Checked(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ShowNewImage(new Sepia().Apply(m_bitmap));
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void m_radioContrast_Checked(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ShowNewImage(new ContrastCorrection().Apply(m_bitmap));
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void m_sharpen_Checked(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            ShowNewImage(new Sharpen().Apply(m_bitmap));
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void ShowNewImage(System.Drawing.Bitmap newImage)
        {
            // The filtered bitmap is disposed once it has been saved into memory. The stream is
            // rewound and left open because the BitmapImage decodes from it.
            MemoryStream ms = new MemoryStream();
            newImage.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
            newImage.Dispose();
            ms.Position = 0;
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.StreamSource = ms;
            bi.EndInit();

            m_new.Source = bi;
        }
    }
}
