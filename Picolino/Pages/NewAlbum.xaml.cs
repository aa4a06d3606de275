/*
 * Runs the new-album flow inside a dialog host. An AlbumEditor collects the name, password and
 * images. When the editor reports done, the album is created through the current user and an
 * UploadAlbum view is shown for it. Cancel on the uploader returns to the same editor, while Back
 * starts over with a fresh one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Picolino.Api;
using Picolino.Dialog;

namespace Picolino.Pages
{
    /// <summary>
    /// Interaction logic for NewAlbum.xaml
    /// </summary>
    public partial class NewAlbum : UserControl
    {
        /// <summary>
        /// Editor currently shown; kept so the uploader's Cancel can return to it with its entries
        /// intact.
        /// </summary>
        private AlbumEditor m_editor;

        public NewAlbum()
        {
            InitializeComponent();
            newAlbum();
        }

        private void editor_Done(AlbumEditor sender)
        {
            // An album with no images is refused before anything is created.
            if (sender.Images.Count == 0)
            {
                MessageBox.Show(App.Config.Language.GetEntry("pico.msg.no.pics"));
                return;
            }

            AlbumInfo info = new AlbumInfo();
            info.Name = sender.AlbumName;
            info.Password = sender.Password;
            info.Images = sender.Images;

            // The wait cursor covers the create call; every branch below restores the arrow before
            // showing a message or moving on.
            this.Cursor = Cursors.Wait;
            try
            {
                info.Id = App.MainWindow.User.CreateAlbum(info.Name, info.Password, info.Description).Id;
                this.Cursor = Cursors.Arrow;
            }
            catch (AlbumExistsException)
            {
                this.Cursor = Cursors.Arrow;
                MessageBox.Show(App.Config.Language.GetEntry("pico.error.album.exists"), App.Config.Language.GetEntry("pico.msg.error"), MessageBoxButton.OK, MessageBoxImage.Hand);
                // Puts the user back in the name field with its text selected, so a different name
                // can be typed.
                sender.m_name.Focus();
                sender.m_name.SelectAll();
                return;
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;
                ExceptionDialog.Show(ex);
                return;
            }

            UploadAlbum uploader = new UploadAlbum();
            uploader.Source = info;
            uploader.Cancel += uploader_Back;
            // Back replaces m_editor with a new, empty editor rather than reusing the old one.
            uploader.Back += delegate { newAlbum(); };

            m_userControlDialog.Show(uploader);
        }

        private void newAlbum()
        {
            m_editor = new AlbumEditor();
            m_editor.Done += editor_Done;
            m_userControlDialog.Show(m_editor);
        }

        private void uploader_Back(object sender, EventArgs e)
        {
            m_userControlDialog.Show(m_editor);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
           
        }
    }
}
