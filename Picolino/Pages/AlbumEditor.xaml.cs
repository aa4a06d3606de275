/*
 * Backs a WPF editor for creating or updating an album: the user names it, can set a password,
 * picks image and video files, orders the thumbnails and confirms. Picked files are loaded on a
 * thread-pool thread, each one's content type is sniffed through urlmon's FindMimeFromData, and
 * each becomes an AlbumImageTumb in m_stackGrid, created on the UI thread through the Dispatcher.
 * The order of those items is the album order: on upload it is written into each image's Pos and
 * into Images, and then Done is raised. Cancel raises the same Done event with Canceled set, so
 * listeners must check that flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Picolino.Api;
using System.Runtime.InteropServices;
using Picolino.Controls;
using BelbeTia;
using Google.YouTube;
using Picolino.Dialog;

namespace Picolino.Pages
{
    public partial class AlbumEditor : UserControl
    {
        public static bool ThrowWarnung;

        /// <summary>
        /// Raised both when the user confirms and when the user cancels; the editor passes itself
        /// so the handler can read Canceled, Images, AlbumName and Password.
        /// </summary>
        public delegate void DoneEventHandler(AlbumEditor sender);
        public event DoneEventHandler Done;

        public bool Canceled { get; set; }
        public List<Api.Image> Images { get { return m_images; } }
        public UserControlDialog Dialog { get; set; }
        public string AlbumName { get { return m_name.Text; } set { m_name.Text = value; } }

        /// <summary>
        /// Detects the content type from the file's first bytes rather than its extension. A
        /// missing file throws FileNotFoundException before any native call. Any exception in the
        /// native part yields "unknown/unknown" instead.
        /// </summary>
        public static String getMimeFromFile(string filename)
        {
            if (!File.Exists(filename)) throw new FileNotFoundException(filename + " not found");

            byte[] buffer = new byte[256];
            // FileShare.ReadWrite lets the file be read even while another process has it open for
            // writing.
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // A file shorter than 256 bytes fills only the start of the buffer, and the rest
                // stays zero. For example, a 100-byte file leaves bytes 100 to 255 as 0.
                if (fs.Length >= 256)
                    fs.Read(buffer, 0, 256);
                else
                    fs.Read(buffer, 0, (int)fs.Length);
                fs.Close();
            }
            try
            {
                // The buffer is always passed as 256 bytes. The returned pointer, of the process's
                // width, points to a Unicode string allocated by the call, so it is read with
                // PtrToStringUni and then released with FreeCoTaskMem.
                System.IntPtr mimeTypePtr;
                FindMimeFromData(0, null, buffer, 256, null, 0, out mimeTypePtr, 0);
                string mime = Marshal.PtrToStringUni(mimeTypePtr);
                Marshal.FreeCoTaskMem(mimeTypePtr);
                return mime;
            }
            catch (Exception)
            {
                return "unknown/unknown";
            }
        }

        /// <summary>
        /// The URL and proposed-type arguments are passed as null by getMimeFromFile, so the answer
        /// rests on the buffer alone. The returned status code is not read.
        /// </summary>
        [DllImport(@"urlmon.dll", CharSet = CharSet.Auto)]
        private extern static System.UInt32 FindMimeFromData(
            System.UInt32 pBC,
            [MarshalAs(UnmanagedType.LPStr)] System.String pwzUrl,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeParamIndex = 3)] byte[] pBuffer,
            System.UInt32 cbSize,
            [MarshalAs(UnmanagedType.LPStr)] System.String pwzMimeProposed,
            System.UInt32 dwMimeFlags,
            out System.IntPtr ppwzMimeOut,
            System.UInt32 dwReserverd
        );

        public bool HasPassword { get { return m_usePasswordCheckBox.IsChecked == true; } }
        /// <summary>
        /// Returns an empty string whenever the checkbox is unchecked, even if text was typed into
        /// the password box.
        /// </summary>
        public string Password { get { if (HasPassword) { return m_password.Password; } else { return string.Empty; } } }
        public Album StartAlbum { get { return m_album; } }

        private Album m_album = null;
        private List<Api.Image> m_images = new List<Api.Image>();
        /// <summary>
        /// True only when the editor was built from a non-null Album, which makes setLang choose
        /// the "edit"/"update" texts.
        /// </summary>
        public bool EditMode { get { return m_album != null; } }
        public AlbumEditor()
        {
            this.Canceled = false;
            InitializeComponent();
            // Runs before the album constructor sets its name, so a new editor starts with a free
            // name such as "Album" or "Album1".
            this.GenerateNewAlbumName();


            if (App.MainWindow != null)
                App.MainWindow.UserLoaded += (MainWindow_UserLoaded);
            App.Config.LanguageChanged += (sender, e) =>
            {
                setLang();
            };
            setLang();
        }

        public AlbumEditor(Album album)
            : this()
        {
            // m_album must be set before calling setLang again. The chained constructor ran
            // setLang while EditMode was still false and chose the "new" texts.
            this.m_album = album;
            m_cancelButton.Visibility = Visibility.Visible;
            if (EditMode)
            {
                setLang();
                this.m_name.Text = album.Name;
                if (!string.IsNullOrWhiteSpace(album.Password))
                {
                    this.m_password.Password = album.Password;
                    this.m_usePasswordCheckBox.IsChecked = true;
                }

                // Runs on the UI thread here. The Dispatcher.Invoke calls inside loadFiles then
                // execute directly on that thread.
                this.loadFiles(album.Images);
            }
        }

        /// <summary>
        /// Fills every label from the current language. Any exception leaves the remaining texts as
        /// they were, because the empty catch swallows it.
        /// </summary>
        private void setLang()
        {
            try
            {
                if (this.EditMode)
                {
                    m_title.Text = App.Config.Language.GetEntry("pico.editor.title.edit");
                    m_uploadButtonText.Text = App.Config.Language.GetEntry("pico.editor.update");
                }
                else
                {
                    m_title.Text = App.Config.Language.GetEntry("pico.editor.title.new");
                    m_uploadButtonText.Text = App.Config.Language.GetEntry("pico.editor.upload");
                }

                m_saveInfo.Text = App.Config.Language.GetEntry("pico.editor.save.place");
                m_usePasswordCheckBox.Content = App.Config.Language.GetEntry("pico.editor.use.password");
                m_nameText.Text = App.Config.Language.GetEntry("pico.editor.album.name");
                m_passwordText.Text = App.Config.Language.GetEntry("pico.editor.password");
                m_addFiles.Text = App.Config.Language.GetEntry("pico.editor.add.files");
                m_cancelButtonText.Text = App.Config.Language.GetEntry("pico.editor.back");
            }
            catch
            {            
            }
        }

        private void MainWindow_UserLoaded(object sender, EventArgs e)
        {
            this.GenerateNewAlbumName();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            (this.FindResource("PasswordIn") as Storyboard).Begin(this);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            (this.FindResource("PasswordOut") as Storyboard).Begin(this);
        }

        private void m_addFiles_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Multiselect = true;
            // The filter only limits what the dialog shows. loadFiles decides by the sniffed MIME
            // type, not by the extension.
            dlg.Filter = "*.bmp, *.jpg, *.jpeg, *.png, *.gif, *.flv, *.avi, *.wmv, *.flv, *.mp4, *.mpeg, *.mpg|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.flv;*.avi;*.wmv;*.flv;*.mp4;*.mpeg;*.mpg";
            if (dlg.ShowDialog() == true)
            {
                // Loading runs off the UI thread so the window stays responsive while files are
                // read. Each UI change is marshalled back through the Dispatcher.
                ThreadPool.QueueUserWorkItem((o) =>
                    {
                        this.loadFiles(dlg.FileNames);
                    });
            }
        }

        protected Google.YouTube.Video createdVideo { get; set; }

        /// <summary>
        /// Rebuilds thumbnails for images already in an album, wiring the same delete and move
        /// handlers as for new files. The cursor is reset after the catch, so it returns to the
        /// arrow even when a thumbnail fails.
        /// </summary>
        private void loadFiles(List<Api.Image> files)
        {
            this.Dispatcher.Invoke(new ThreadStart(() => { this.Cursor = System.Windows.Input.Cursors.Wait; }));
            try
            {
                foreach (Api.Image img in files)
                {
                    this.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        AlbumImageTumb item = new AlbumImageTumb(img);
                        item.DeleteClick += new EventHandler(item_DeleteClick);
                        item.MoveBack += new EventHandler(item_MoveBack);
                        item.MoveForward += new EventHandler(item_MoveForward);
                        m_stackGrid.Children.Add(item);
                        m_stackGrid.Render();
                    }));
                }
            }
            catch (Exception ex)
            {
                ExceptionDialog.Show(ex);
            }
            this.Dispatcher.Invoke(new ThreadStart(() => { m_stackGrid.Render(); this.Cursor = System.Windows.Input.Cursors.Arrow; }));
        }

        void item_MoveForward(object sender, EventArgs e)
        {
            // Moves the item one slot earlier. For example, index 3 is removed and reinserted at
            // 2. The first item stays in place.
            int id = m_stackGrid.Children.IndexOf(sender as UIElement);
            if (id != 0)
            {
                m_stackGrid.Children.RemoveAt(id);
                id--;
                m_stackGrid.Children.Insert(id, sender as System.Windows.UIElement);
                m_stackGrid.Render();
            }
        }

        void item_MoveBack(object sender, EventArgs e)
        {
            // Moves the item one slot later. The last item, at Count - 1, stays in place.
            int id = m_stackGrid.Children.IndexOf(sender as UIElement);
            if (id < m_stackGrid.Children.Count - 1)
            {
                m_stackGrid.Children.RemoveAt(id);
                id++;
                m_stackGrid.Children.Insert(id, sender as System.Windows.UIElement);
                m_stackGrid.Render();
            }
        }

        /// <summary>
        /// Classifies each file by its sniffed MIME prefix. "image" becomes a normal thumbnail.
        /// "video" or "application" counts as a video, added only when valid YouTube data is
        /// stored. Anything else is only logged.
        /// </summary>
        private void loadFiles(string[] files)
        {
            bool containVideos = false;
            this.Dispatcher.Invoke(new ThreadStart(() => { this.Cursor = System.Windows.Input.Cursors.Wait; }));
            try
            {
                // Read once, before the loop, from the key "valid_youtube_data", defaulting to
                // false when it is absent.
                bool validYTData = BelbeTia.AppHost.Keeper.GetValue("valid_youtube_data", false);
                foreach (string fileName in files)
                {
                    // containVideos is assigned inside this delegate. Dispatcher.Invoke is
                    // synchronous, so the value is already set when the check after the loop runs.
                    this.Dispatcher.Invoke(new ThreadStart(() =>
                    {
                        String mime = getMimeFromFile(fileName);
                        Console.WriteLine(mime);
                        if (mime.StartsWith("image"))
                        {
                            AlbumImageTumb item = new AlbumImageTumb(new Api.Image { Uri = new Uri(fileName) });
                            item.DeleteClick += new EventHandler(item_DeleteClick);
                            item.MoveBack += new EventHandler(item_MoveBack);
                            item.MoveForward += new EventHandler(item_MoveForward);
                            m_stackGrid.Children.Add(item);
                            m_stackGrid.Render();
                        }
                        else if (mime.StartsWith("video") || (mime.StartsWith("application")))
                        {
                            containVideos = true;
                            if (validYTData)
                            {
                                // A video has no preview image. It shows a fixed youtube.png
                                // resource, keeps the local path in VideoLnk, and hides its
                                // comment button.
                                AlbumImageTumb item = new AlbumImageTumb(new Api.Image { IsVideo = true, VideoLnk = fileName, Uri = new Uri("pack://application:,,,/Picolino;component/Images/youtube.png") });
                                item.m_commentButton.Visibility = Visibility.Hidden;
                                item.DeleteClick += new EventHandler(item_DeleteClick);
                                item.MoveBack += new EventHandler(item_MoveBack);
                                item.MoveForward += new EventHandler(item_MoveForward);
                                m_stackGrid.Children.Add(item);
                                m_stackGrid.Render();
                            }
                        }
                        else
                        {
                            Console.WriteLine("Format nicht erkannt!");
                        }
                    }));
                }
                // Shown once per batch, after all files are processed, when at least one video was
                // skipped for lack of YouTube data.
                if (containVideos && validYTData == false)
                {
                    MessageBox.Show(App.Config.Language.GetEntry("pico.upload.videouploaderror"), "Picolino");
                }
            }
            catch (Exception ex)
            {
                ExceptionDialog.Show(ex);
            }
            this.Dispatcher.Invoke(new ThreadStart(() => { m_stackGrid.Render(); this.Cursor = System.Windows.Input.Cursors.Arrow; }));
        }

        /// <summary>
        /// Uses the current text, or "Album" if it is blank, as the base name. If that name is
        /// taken, numbers are appended from 1 until one is free. For example, with "Album" and
        /// "Album1" existing, the result is "Album2".
        /// </summary>
        public void GenerateNewAlbumName()
        {
            string filter = "Album";
            if (string.IsNullOrWhiteSpace(this.m_name.Text) == false)
            {
                filter = this.m_name.Text;
            }

            string tempName;
            int count = 1;
            if (ExsitsAlbumName(filter))
            {
                do
                {
                    tempName = string.Format("{0}{1}", filter, count);
                    count++;
                } while (ExsitsAlbumName(tempName));
                this.m_name.Text = tempName;
            }
            else
            {
                this.m_name.Text = filter;
            }
        }

        /// <summary>
        /// Compares names exactly and case-sensitively against every album of the loaded user. It
        /// returns false when there is no main window or no user.
        /// </summary>
        private bool ExsitsAlbumName(string name)
        {
            bool ex = false;
            if (App.MainWindow != null)
            {
                if (App.MainWindow.User != null)
                {
                    foreach (Album album in App.MainWindow.User.Albums)
                    {
                        if (album.Name == name)
                        {
                            ex = true;
                        }
                    }
                }
            }
            return ex;
        }

        void item_DeleteClick(object sender, EventArgs e)
        {
            this.m_stackGrid.Children.Remove(sender as UIElement);
            this.m_stackGrid.Render();
        }

        private void m_stackGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // One column per 110 pixels of width, truncated. For example, 560 / 110 = 5.09 gives 5
            // columns.
            double width = m_stackGrid.RenderSize.Width;
            double colCount = width / 110d;
            m_stackGrid.ColumnCount = (int)colCount;
            // Keeps m_rect two pixels taller than the grid's current rendered height.
            m_rect.Height = m_stackGrid.RenderSize.Height + 2;
        }

        /// <summary>
        /// Shows the loading overlay and starts its animation. StopLoader collapses the overlay and
        /// stops it again.
        /// </summary>
        public void StartLoader()
        {
            this.m_loaderGrid.Visibility = Visibility.Visible;
            this.m_loader.Start();
        }

        public void StopLoader()
        {
            this.m_loaderGrid.Visibility = Visibility.Collapsed;
            this.m_loader.Stop();
        }

        private void m_uploadButton_Click(object sender, RoutedEventArgs e)
        {
            // A checked password box must not be blank. Otherwise a message is shown and nothing
            // is raised.
            if (m_usePasswordCheckBox.IsChecked == true)
            {
                if (string.IsNullOrWhiteSpace(this.m_password.Password))
                {
                    MessageBox.Show(App.Config.Language.GetEntry("pico.editor.msg.enter.password"));
                    return;
                }
            }
            if (m_stackGrid.Children.Count > 0)
            {
                if (App.Config.CopyrightQust || (MessageBox.Show(App.Config.Language.GetEntry("pico.editor.copyright"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
                {
                    App.Config.CopyrightQust = true;
                    // Images is rebuilt from the grid in its visual order. Each image's Pos
                    // becomes its index, so the third thumbnail gets Pos 2.
                    this.Images.Clear();
                    for (int i = 0; i < m_stackGrid.Children.Count; i++)
                    {
                        AlbumImageTumb item = m_stackGrid.Children[i] as AlbumImageTumb;
                        item.Img.Pos = i;
                        this.Images.Add(item.Img);
                    }
                    if (Done != null)
                        Done(this);
                }
            }
            else
            {
                if (Done != null)
                    Done(this);
            }
        }

        private void m_cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before raising Done, because the handler tells cancel from confirm only through
            // this flag.
            this.Canceled = true;
            if (Done != null)
                Done(this);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void m_showPassword_Click(object sender, RoutedEventArgs e)
        {
            // Copies the plain-text password into m_passwordShower before the storyboard runs, so
            // the text is already filled in when the animation starts.
            this.m_passwordShower.Text = this.m_password.Password;
            (this.FindResource("ShowPassword") as Storyboard).Begin(this);
        }
    }
}
