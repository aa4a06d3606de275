/*
 * Shows the signed-in user's albums as a panel of album items and handles editing them and
 * removing deleted ones. A background thread loads the list: it copies the albums on the UI
 * thread, then adds one item per album through separate dispatcher calls, and m_thread marks the
 * newest load so that older ones add nothing. Editing opens an editor in Dialog. When the editor
 * finishes, a pool thread saves name and password changes, updates changed comments and deletes
 * removed media. It then opens an upload view in edit mode for the remaining images, or returns to
 * this overview.
 */
using Picolino.Api;
using Picolino.Controls;
using Picolino.Dialog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using Image = Picolino.Api.Image;

namespace Picolino.Pages
{
    /// <summary>
    /// Interaction logic for AlbumsOverview.xaml
    /// </summary>
    public partial class AlbumsOverview : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Host that shows the editor, the upload view and this control again; it must be set
        /// before an item's Edit event fires.
        /// </summary>
        public UserControlDialog Dialog { get; set; }

        private Account m_account;
        /// <summary>
        /// Newest list-loading thread; each loader compares itself against it before it touches the
        /// panel.
        /// </summary>
        private Thread m_thread;

        public AlbumsOverview()
        {
            InitializeComponent();
            Picolino.Settings s = App.Config;
            // Keeps the title and empty-list text in step with later language changes, as well as
            // setting them once now.
            s.LanguageChanged += (param, args) =>
            {
                setLang();
            };

            setLang();
        }

        private void setLang()
        {
            try
            {
                m_title.Text = App.Config.Language.GetEntry("pico.album.overview.title");
                m_noItems.Text = App.Config.Language.GetEntry("pico.album.overview.no.items");
            }
            catch { }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each load of the control rebuilds the list from scratch.
            updateList();
        }

        private void updateList()
        {
            // The panel is emptied and m_thread replaced before the new thread starts, so
            // dispatcher work still queued by an earlier loader finds m_thread no longer equal to
            // its own thread and adds nothing.
            m_albums.Children.Clear();
            m_noItems.Visibility = Visibility.Hidden;
            
            if (m_thread != null)
            {
                m_thread.Abort();
            }

            m_thread = new Thread(thread);
            m_thread.Start();
        }



        private void thread()
        {
            List<Album> albums = new List<Album>();
            // A load that a newer one replaced adds nothing, even from work already queued.
            Thread current = Thread.CurrentThread;

            // Albums are copied into a local list inside a blocking dispatcher call, so the loop
            // below works on that snapshot.
            this.Dispatcher.Invoke(new ThreadStart(() =>
                {
                    albums.AddRange(App.MainWindow.User.Albums);
                }));
            
            
            if (albums.Count == 0)
            {
                this.Dispatcher.Invoke(new ThreadStart(() =>
                {
                    if (m_thread == current)
                        m_noItems.Visibility = Visibility.Visible;
                }));
                return;
            }

            foreach (Album album in albums)
            {
                // One dispatcher call per album: if updateList runs while the third of five albums
                // is being added, the old loader's last two calls return early at the ownership
                // check.
                this.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        if (m_thread != current) return;
                        AlbumItem item = new AlbumItem() { Album = album };
                        item.Deleted += item_Deleted;

                        // An album whose deletion is still running shows its deleting state rather
                        // than looking like a normal item.
                        if (album.Deleting)
                        {
                            item.ShowDeleting();
                        }

                        item.Edit += item_Edit;
                        m_albums.Children.Add(item);
                    }));
            }
        }

        private void item_Edit(object sender, EventArgs e)
        {
            AlbumItem item = sender as AlbumItem;
            // The editor receives the clicked item's album; editor_Done reads it back as
            // StartAlbum to compare against the edits.
            AlbumEditor editor = new AlbumEditor(item.Album);
            editor.Done += editor_Done;
            Dialog.Show(editor);
            App.MainWindow.MenuOut();
        }

        private void editor_Done(AlbumEditor sender)
        {
            // A canceled edit skips all service work and just shows the overview again.
            if (!sender.Canceled)
            {
                string name = sender.AlbumName;
                string pass = sender.Password;

                // Name and password are read from the editor before queuing, and the service calls
                // then run on a pool thread while the editor shows its loader.
                ThreadPool.QueueUserWorkItem((obj) =>
                    {
                        Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                sender.StartLoader();
                            }));

                        Album startAlbum = sender.StartAlbum;

                        // Update is only called when the name or password differs from the album's
                        // current values.
                        if (name != startAlbum.Name || pass != startAlbum.Password)
                        {
                            // If Update throws, the old values are put back so the local album
                            // matches what the service still holds.
                            string oldName = startAlbum.Name;
                            string oldPass = startAlbum.Password;
                            startAlbum.Name = name;
                            startAlbum.Password = pass;

                            try
                            {
                                startAlbum.Update();
                            }
                            catch (Exception e)
                            {
                                // The service kept the old name and password, and so does the album.
                                startAlbum.Name = oldName;
                                startAlbum.Password = oldPass;
                                Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    Dispatcher.Invoke(new ThreadStart(() =>
                                    {
                                        sender.StopLoader();
                                    }));

                                    ExceptionDialog.Show(e);
                                }));

                                return;
                            }
                        }

                        // Carries the album's id and its now-saved fields to the upload view as
                        // its Source.
                        AlbumInfo info = new AlbumInfo()
                        {
                            Id = startAlbum.Id,
                            Name = startAlbum.Name,
                            Description = startAlbum.Description,
                            Password = startAlbum.Password,
                        };

                        // Compares the album's images with the editor's list: for before {A, B}
                        // and after {B, C}, C is uploaded and A deleted.
                        info.Images = findNewUris(startAlbum.Images, sender.Images);
                        List<Image> oldUris = findOldUris(startAlbum.Images, sender.Images);

                        try
                        {
                            foreach (Image image in sender.Images)
                            {
                                // Images queued for upload are skipped, so only images that stay
                                // in place get a separate comment update.
                                if (image.Changed && info.Images.IndexOf(image) == -1)
                                {
                                    startAlbum.UpdatePictureComment(image);
                                }
                            }

                            foreach (Image image in oldUris)
                            {
                                // Videos are removed by the id read from the image, thumbnail
                                // first and then the video.
                                if (image.IsVideo)
                                {
                                    string yid = Api.Image.GetYouTubeIdFromImage(image);
                                    string url = image.Uri.ToString();
                                    startAlbum.DeleteYouTubeThumbnail(yid);
                                    startAlbum.DeleteVideo(yid);
                                }
                                else
                                {
                                    string url = image.Uri.ToString();
                                    // For an http URI the last path segment is the file name, so a
                                    // path of /x/pic.jpg gives pic.jpg. When the current URI is
                                    // not http, the first URI is used if it is http.
                                    if (image.Uri.Scheme == Uri.UriSchemeHttp)
                                    {
                                        string nurl = image.Uri.Segments[image.Uri.Segments.Length - 1];
                                        startAlbum.DeleteFile(nurl);
                                    }
                                    else if (image.FirstUri != null &&
                                        image.FirstUri.Scheme == Uri.UriSchemeHttp)
                                    {
                                        string nurl = image.FirstUri.Segments[image.FirstUri.Segments.Length - 1];
                                        startAlbum.DeleteFile(nurl);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure in the comment updates or deletions ends the save here.
                            // The loader stops, the error is shown and no upload view opens.
                            Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    sender.StopLoader();
                                }));

                                ExceptionDialog.Show(e);
                            }));

                            return;
                        }

                        if (sender.Images.Count > 0)
                        {
                            // Remaining images go to the upload view in edit mode with their order
                            // and the album info. Cancel and Back both return to this overview.
                            Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    UploadAlbum uploadAlbum = new UploadAlbum()
                                {
                                    EditMode = true
                                };

                                    uploadAlbum.SetOrder(sender.Images);
                                    uploadAlbum.Source = info;
                                    uploadAlbum.Cancel += (param, args) =>
                                    {
                                        Dialog.Show(this);
                                    };

                                    uploadAlbum.Back += (param, args) =>
                                    {
                                        Dialog.Show(this);
                                    };

                                    Dispatcher.Invoke(new ThreadStart(() =>
                                    {
                                        sender.StopLoader();
                                    }));

                                    Dialog.Show(uploadAlbum);
                                }));
                        }
                        else
                        {
                            // With no images left there is nothing to upload, so the overview
                            // returns directly.
                            Dispatcher.Invoke(new ThreadStart(() =>
                            {
                                Dispatcher.Invoke(new ThreadStart(() =>
                                {
                                    sender.StopLoader();
                                }));

                                Dialog.Show(this);
                                App.MainWindow.MenuIn();
                            }));
                        }
                    });
            }
            else
            {
                Dialog.Show(this);
                App.MainWindow.MenuIn();
            }
        }

        /// <summary>
        /// Find all uris that have to be uploaded
        /// </summary>
        private List<Image> findNewUris(List<Image> befor, List<Image> after)
        {
            // An image counts as new if IndexOf cannot find it in the earlier list. It also counts
            // if it was updated and its first URI's path differs from its current one, so a
            // replaced image is uploaded again even though it is in both lists.
            List<Image> uris = new List<Image>();

            foreach (Image image in after)
            {
                if (befor.IndexOf(image) == -1 ||
                    (image.Updated && image.FirstUri != null && image.FirstUri.AbsolutePath != image.Uri.AbsolutePath))
                {
                    uris.Add(image);
                }
            }

            return uris;
        }

        /// <summary>
        /// Find uris that have to be removed
        /// </summary>
        private List<Image> findOldUris(List<Image> befor, List<Image> after)
        {
            // Mirrors findNewUris over the earlier list: images missing from the edited list, or
            // replaced ones, are returned so their old file is deleted.
            List<Image> uris = new List<Image>();

            foreach (Image image in befor)
            {
                if (after.IndexOf(image) == -1 ||
                    (image.Updated && image.FirstUri != null && image.FirstUri.AbsolutePath != image.Uri.AbsolutePath))
                {
                    uris.Add(image);
                }
            }

            return uris;
        }

        /// <summary>
        /// Removes the first item whose album is marked deleted. Returning right after Remove stops
        /// the loop from going on over the changed children collection, and any error is shown in a
        /// message box.
        /// </summary>
        private void item_Deleted(object sender, EventArgs e)
        {
            try
            {
                foreach (UIElement element in m_albums.Children)
                {
                    if (element is AlbumItem)
                    {
                        AlbumItem item = element as AlbumItem;
                        if (item.Album.Deleted)
                        {
                            m_albums.Children.Remove(item);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Picolino");
            }
        }
    }
}
