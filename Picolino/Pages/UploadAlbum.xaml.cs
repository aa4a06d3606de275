/*
 * Drives an album upload on a background thread and shows its progress on this page. Local image
 * files are first scaled to JPEG copies in the temp folder and sent one by one to the account's
 * matching server album. Items that are not local files but are marked as video go on a stack and
 * upload one at a time: each asynchronous upload's callback starts the next one. Every UI change
 * goes through the Dispatcher because the work runs off the UI thread. After the last upload the
 * order given to SetOrder is saved and the album link is shown with open, copy and share actions.
 */
namespace Picolino.Pages
{
    using Api;
    using Controls;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using Image = Picolino.Api.Image;

    public partial class UploadAlbum : UserControl
    {
        /// <summary>
        /// Subscribers of Back, raised only by the back button that appears once the upload is
        /// done.
        /// </summary>
        private EventHandler m_backHandlers;

        /// <summary>
        /// Subscribers of Cancel, raised by the cancel button and by the upload-limit, IO and web
        /// error paths in upload.
        /// </summary>
        private EventHandler m_cancelHandlers;

        /// <summary>
        /// Chooses the back button caption in setLang: back to the overview when true, start a new
        /// album when false.
        /// </summary>
        private bool m_editMode;

        /// <summary>
        /// Set only by the cancel button and never reset, so a page instance cannot resume video
        /// uploads after a cancel.
        /// </summary>
        private bool m_cancel;

        /// <summary>
        /// Null until upload reads it on the UI thread after converting. guiError checks for null
        /// because of this.
        /// </summary>
        private Account m_account;

        /// <summary>
        /// The server album whose Id equals Source.Id. Its Id is used to save the order and its URL
        /// becomes the shown link.
        /// </summary>
        private Album m_apialbum;

        private Thread m_videoThread;

        /// <summary>
        /// Cancel delegate returned by UploadVideoAsync for the video currently in flight. The
        /// cancel button calls it.
        /// </summary>
        private Account.CancelFunc m_cancelVideoUpload;

        /// <summary>
        /// Total on-disk size of all queued videos, measured once before the first video starts.
        /// </summary>
        private long m_VideoBytes;

        /// <summary>
        /// Progress already reached by finished videos. updateVideoUploadBar adds the current
        /// file's offset to it, so one bar spans all videos. After a finished 10,000,000-byte
        /// video, an offset of 4,000,000 puts the bar at 14,000,000.
        /// </summary>
        private long m_transmittedVideoBytes;

        /// <summary>
        /// Background thread that runs upload. It is started in the constructor and aborted by the
        /// cancel button.
        /// </summary>
        private Thread m_thread;

        /// <summary>
        /// Server-side images in the order to save at the end. Filled only through SetOrder.
        /// </summary>
        private List<Image> m_order = new List<Image>();

        /// <summary>
        /// Videos still waiting to upload. upload replaces it with a new stack, then it is popped
        /// once per started video.
        /// </summary>
        private Stack<Image> m_videos = new Stack<Image>();

        /// <summary>
        /// Listens to the language while the page is loaded.
        /// </summary>
        private readonly EventHandler m_languageChanged;

        /// <summary>
        /// Starts the upload thread right away. It also builds the language handler that
        /// UserControl_Loaded attaches and UserControl_Unloaded removes, and calls setLang so
        /// captions are filled before the page is shown.
        /// </summary>
        public UploadAlbum()
        {
            this.InitializeComponent();
            this.m_thread = new Thread(new ThreadStart(this.thread));
            this.m_thread.Start();
            this.m_languageChanged = new EventHandler(delegate (object sender, EventArgs e) {
                this.setLang();
            });
            this.setLang();
        }

        /// <summary>
        /// Sums the size of each video's VideoLnk file, walking an array copy so the stack itself
        /// is not changed. A missing file makes FileInfo.Length throw, and that surfaces in
        /// upload's IOException handler.
        /// </summary>
        private long fileSizes(Stack<Image> files)
        {
            long sum = 0L;
            Image[] imgs = files.ToArray();
            foreach (Image i in imgs)
            {
                sum += new FileInfo(i.VideoLnk).Length;
            }
            return sum;
        }

        /// <summary>
        /// Reads every caption from the current language. If a lookup throws, the error is
        /// swallowed: captions set before it keep the new text and the rest keep their old text.
        /// Because the back caption depends on EditMode, the EditMode setter calls this again.
        /// </summary>
        private void setLang()
        {
            try
            {
                this.m_title.Text = App.Config.Language.GetEntry("pico.upload.title");
                this.m_convertingTitle.Text = App.Config.Language.GetEntry("pico.upload.convertTitle");
                this.m_sendTitle.Text = App.Config.Language.GetEntry("pico.upload.send.title");
                this.m_doneTitle.Text = App.Config.Language.GetEntry("pico.upload.done.title");
                this.m_doneInfo.Text = App.Config.Language.GetEntry("pico.upload.done.info");
                this.m_linkOpen.Text = App.Config.Language.GetEntry("pico.upload.link.open");
                this.m_linkCopy.Text = App.Config.Language.GetEntry("pico.upload.link.copy");
                this.m_linkTwitter.Text = App.Config.Language.GetEntry("pico.upload.link.twitter");
                this.m_linkFacebook.Text = App.Config.Language.GetEntry("pico.upload.link.facebook");
                this.m_linkMail.Text = App.Config.Language.GetEntry("pico.upload.link.send");
                this.m_cancelButtonText.Text = App.Config.Language.GetEntry("pico.upload.cancel");
                this.txtVideoToServer.Text = App.Config.Language.GetEntry("pico.upload.videotoserver");
                if (this.EditMode)
                {
                    this.m_backButtonText.Text = App.Config.Language.GetEntry("pico.upload.back.to.overview");
                }
                else
                {
                    this.m_backButtonText.Text = App.Config.Language.GetEntry("pico.upload.back.new.album");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Entry point of the background thread. When the thread is aborted, upload's own abort
        /// handler runs first and the runtime then re-raises the abort, so this handler also runs
        /// and stops the loaders on the UI thread.
        /// </summary>
        private void thread()
        {
            try
            {
                this.upload();
            }
            catch (ThreadAbortException)
            {
                base.Dispatcher.Invoke(new ThreadStart(delegate {
                    this.m_convertLoader.Stop();
                    this.m_sendLoader.Stop();
                    this.m_sendLoader.Stop();
                }));
            }
        }

        /// <summary>
        /// Keeps only images whose Uri scheme is not "file", so local files that are about to be
        /// uploaded are left out of the saved order. The list is cleared first, so each call
        /// replaces the last one, and an empty input gives an empty order.
        /// </summary>
        public void SetOrder(List<Image> imgs)
        {
            this.m_order.Clear();
            foreach (Image i in imgs)
            {
                if (i.Uri.Scheme != "file")
                {
                    this.m_order.Add(i);
                }
            }
        }

        /// <summary>
        /// Walks Source.Images in list order. Each local file is scaled into a temp JPEG and keeps
        /// its comment and position. The file name is the MD5 of the URI plus the current time, so
        /// repeated runs get new names. The progress index counts every item: with five items where
        /// only items 0 and 3 are files, the bar shows 0 of 5, then 3 of 5, and guiEndConvert fills
        /// it.
        /// </summary>
        private void convert(Stack<Image> videos, List<Image> images)
        {
            this.guiStartConvert();
            for (int i = 0; i < this.Source.Images.Count; i++)
            {
                Image img = this.Source.Images[i];
                if (img.Uri.Scheme == "file")
                {
                    this.guiUpdateConvert(i, this.Source.Images.Count);
                    images.Add(new Image { Uri = DrawingHelper.ScaleImage(img.Uri, string.Format("{0}{1}.jpg", App.GetTempFolder(), Utils.GetMD5(img.Uri.AbsoluteUri + DateTime.Now.ToString())), 0xc4800), Comment = img.Comment, Pos = img.Pos });
                }
                else if (img.IsVideo)
                {
                    videos.Push(img);
                }
            }
            this.guiEndConvert();
        }

        /// <summary>
        /// Common cleanup for every failure path. On the UI thread it stops all three loaders and
        /// detaches the YouTube-wait handler that upload attached.
        /// </summary>
        private void guiError()
        {
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendLoader.Stop();
                this.m_sendVideoLoader.Stop();
                this.m_convertLoader.Stop();
                // The account is not read yet when converting fails.
                if (this.m_account != null)
                    this.m_account.WaitingForYoutube -= new EventHandler(this.m_account_WaitingForYoutube);
            }));
        }

        private void guiStartConvert()
        {
            // Resets the bar before the loader starts, so a rerun does not begin from the last
            // value.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_convertBar.Value = 0.0;
                this.m_convertLoader.Start();
            }));
        }

        private void guiUpdateConvert(int index, int count)
        {
            // Sets Maximum before Value on each step, so Value is never above the current maximum.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_convertBar.Maximum = count;
                this.m_convertigText.Text = string.Format(App.Config.Language.GetEntry("pico.upload.convert.info"), index, count);
                this.m_convertBar.Value = index;
            }));
        }

        private void guiEndConvert()
        {
            // Fills the bar even if the last reported index was below the count, then plays the
            // ConvertDone animation.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_convertBar.Value = this.m_convertBar.Maximum;
                this.m_convertigText.Text = App.Config.Language.GetEntry("pico.upload.ok");
                this.m_convertLoader.Stop();
                (base.FindResource("ConvertDone") as Storyboard).Begin(this);
            }));
        }

        private void guiStartImageSend(int count)
        {
            // Only sets the maximum; guiUpdateImageSend moves the bar.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendBar.Maximum = count;
            }));
        }

        private void guiUpdateImageSend(int index, int count)
        {
            // Called before each upload, so the last index shown is count minus one until
            // guiEndImageSend fills the bar.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendText.Text = string.Format(App.Config.Language.GetEntry("pico.upload.send.info"), index, count);
                this.m_sendBar.Value = index;
            }));
        }

        private void guiEndImageSend()
        {
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendBar.Value = this.m_sendBar.Maximum;
                this.m_sendText.Text = App.Config.Language.GetEntry("pico.upload.ok");
                this.m_sendLoader.Stop();
                (base.FindResource("SendDone") as Storyboard).Begin(this);
            }));
        }

        private void guiStartVideoUpload(long totalBytesCount)
        {
            // The maximum is 1% above the real total, so the bar never looks full from progress
            // reports alone; only guiEndVideoUpload sets it to the maximum. For 200,000,000 bytes
            // the maximum is 202,000,000.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendVideoText.Text = App.Config.Language.GetEntry("pico.upload.uploadvideos");
                this.hideVideoBlock.Visibility = Visibility.Hidden;
                this.m_sendVideoBar.Maximum = totalBytesCount * 1.01;
                this.m_sendVideoBar.Value = 0.0;
                this.m_sendVideoLoader.Start();
                this.m_sendVideoText.Text = string.Empty;
            }));
        }

        private void guiUpdateVideoUpload(long totalbytesoffset)
        {
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                // Receives an offset summed over all videos, not the offset within one file.
                this.m_sendVideoBar.Value = totalbytesoffset;
            }));
        }

        private void guiUploadVideoText(string text)
        {
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendVideoText.Text = text;
            }));
        }

        private void guiEndVideoUpload()
        {
            // Runs on a thread-pool thread from uploadCallback, so it passes its work to the
            // Dispatcher like the other gui methods.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendVideoLoader.Stop();
                this.m_sendVideoBar.Value = this.m_sendVideoBar.Maximum;
                this.m_sendVideoText.Text = App.Config.Language.GetEntry("pico.upload.ok");
                (base.FindResource("SendDoneVideo") as Storyboard).Begin(this);
            }));
        }

        private void guiUploadIsDone()
        {
            // Needs m_apialbum and m_account to be set, so it is only reached after the album
            // lookup succeeded. It swaps the cancel button for the back button and detaches the
            // YouTube-wait handler.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.hideBottomBlock.Visibility = Visibility.Hidden;
                this.m_webLink.Text = this.m_apialbum.GetAlbumUrl().AbsoluteUri;
                this.m_cancelButton.Visibility = Visibility.Hidden;
                this.m_backButton.Visibility = Visibility.Visible;
                this.m_account.WaitingForYoutube -= new EventHandler(this.m_account_WaitingForYoutube);
            }));
        }

        private void m_account_WaitingForYoutube(object sender, EventArgs e)
        {
            // The account may raise this event off the UI thread, so the text change goes through
            // the Dispatcher.
            base.Dispatcher.Invoke(new ThreadStart(delegate {
                this.m_sendVideoText.Text = App.Config.Language.GetEntry("pico.upload.video.wait.for.youtube");
            }));
        }

        /// <summary>
        /// Runs on m_thread in this order: convert, read the account on the UI thread, find the
        /// server album, send the images, then either start the video chain or save the order. When
        /// videos exist, this thread ends after starting the first one, and saving the order and
        /// finishing move to uploadCallback.
        /// </summary>
        private void upload()
        {
            List<Image> images;
            int i;
            try
            {
                this.m_videos = new Stack<Image>();
                images = new List<Image>();
                this.convert(this.m_videos, images);
                // App.MainWindow belongs to the UI thread, so the account is read and subscribed
                // there.
                base.Dispatcher.Invoke(new ThreadStart(delegate {
                    this.m_account = App.MainWindow.User;
                    this.m_account.WaitingForYoutube += new EventHandler(this.m_account_WaitingForYoutube);
                }));
                // The account must already list an album whose Id matches Source.Id. First throws
                // if none does, which the handlers below report.
                this.m_apialbum = this.m_account.Albums.Where(item => item.Id == this.Source.Id).First();

                this.guiStartImageSend(images.Count);
                for (i = 0; i < images.Count; i++)
                {
                    this.guiUpdateImageSend(i, images.Count);
                    this.m_account.Upload(this.m_apialbum, images[i]);
                }
                this.guiEndImageSend();
                if (this.m_videos.Count > 0)
                {
                    this.m_transmittedVideoBytes = 0L;
                    this.m_VideoBytes = this.fileSizes(this.m_videos);
                    this.guiStartVideoUpload(this.m_VideoBytes);
                    // The first video is popped only after fileSizes has measured the stack, so
                    // its bytes count in the total. Later videos are started by uploadCallback.
                    base.Dispatcher.Invoke(new ThreadStart(() => this.startUploadVideo(this.m_apialbum, this.m_videos.Pop(), new Account.UploadVideoCallback(this.uploadCallback), new Account.UploadVideoUpdateCallback(this.updateVideoUploadBar))));
                }
                else
                {
                    // Only when there are no videos is the order saved on this thread.
                    this.m_account.SetOrder(this.m_apialbum.Id, this.m_order);
                    this.guiUploadIsDone();
                }
            }
            catch (UploadLimitedException)
            {
                // Offers to open the upgrade link, then returns to the album editor and raises
                // Cancel.
                this.guiError();
                base.Dispatcher.Invoke(new ThreadStart(delegate {
                    if (MessageBox.Show(App.Config.Language.GetEntry("pico.msg.upload.limit"), "Premium-Version", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        Utils.CreateProcess(App.Config.Language.GetEntry("pico.msg.upload.limit.link"));
                    }
                    App.MainWindow.ShowEditAlbums();
                    if (this.m_cancelHandlers != null)
                    {
                        this.m_cancelHandlers(this, new EventArgs());
                    }
                }));
            }
            catch (IOException e)
            {
                // File errors, including a missing video file in fileSizes, show their message,
                // return to the album editor and raise Cancel.
                this.guiError();
                base.Dispatcher.Invoke(new ThreadStart(delegate {
                    MessageBox.Show(e.Message, "Picolino");
                    App.MainWindow.ShowEditAlbums();
                    if (this.m_cancelHandlers != null)
                    {
                        this.m_cancelHandlers(this, new EventArgs());
                    }
                }));
            }
            catch (WebException e)
            {
                // Network errors from the image uploads or the order save take the same route as
                // file errors.
                this.guiError();
                base.Dispatcher.Invoke(new ThreadStart(delegate {
                    MessageBox.Show(e.Message, "Picolino");
                    App.MainWindow.ShowEditAlbums();
                    if (this.m_cancelHandlers != null)
                    {
                        this.m_cancelHandlers(this, new EventArgs());
                    }
                }));
            }
            catch (ThreadAbortException)
            {
                // Only cleans up here; the runtime re-raises the abort once this handler ends.
                this.guiError();
            }
            catch (Exception e)
            {
                // Any other error shows the exception dialog but neither leaves the page nor
                // raises Cancel.
                this.guiError();
                base.Dispatcher.Invoke(new ThreadStart(delegate {
                    Dialog.ExceptionDialog.Show(e);
                }));
            }
        }

        private void updateVideoUploadBar(long offset, long length)
        {
            // offset is the position within the current file; adding the finished videos' progress
            // gives the offset across all videos.
            this.guiUpdateVideoUpload(this.m_transmittedVideoBytes + offset);
        }

        /// <summary>
        /// Shows a message that fits the error on the application's dispatcher and always returns
        /// false. So in uploadCallback, ok is true only when no exception came in.
        /// </summary>
        private bool handleError(Exception e)
        {
            this.guiError();
            Application.Current.Dispatcher.Invoke(new ThreadStart(delegate {
                if (e is Google.GData.Client.CaptchaRequiredException)
                {
                    MessageBox.Show(e.Message);
                }
                else if (e is Google.GData.Client.InvalidCredentialsException)
                {
                    MessageBox.Show(App.Config.Language.GetEntry("pico.upload.invalidyoutubedata"), "Picolino");
                }
                else
                {
                    string msg = e.Message;
                    if (e.InnerException != null)
                    {
                        // The inner message goes on a new line after the outer one.
                        msg = msg + string.Format("\r\n{0}", e.InnerException.Message);
                        // A 401 adds the text from pico.upload.401.error.
                        if ((e.InnerException is HttpException) && ((e.InnerException as HttpException).GetHttpCode() == (int) HttpStatusCode.Unauthorized))
                        {
                            msg = msg + string.Format("\r\n{0}", App.Config.Language.GetEntry("pico.upload.401.error"));
                        }
                    }
                    MessageBox.Show(msg);
                }
            }));
            return false;
        }

        private void startUploadVideo(Album album, Image img, Account.UploadVideoCallback callback, Account.UploadVideoUpdateCallback update)
        {
            // After a cancel this does nothing, so no new upload starts and no cancel delegate is
            // stored.
            if (!this.m_cancel)
            {
                this.guiUploadVideoText(App.Config.Language.GetEntry("pico.msg.upload.video.text"));
                this.m_cancelVideoUpload = this.m_account.UploadVideoAsync(album, img, callback, update);
            }
        }

        /// <summary>
        /// Runs when a video upload ends, with exc null on success. On success with videos left,
        /// the next video starts on the UI thread. On success after the last video, the order is
        /// saved and the page finishes on a thread-pool thread. After a failure, no further video
        /// starts and the chain stops.
        /// </summary>
        private void uploadCallback(Album _album, Image _img, Exception exc)
        {
            bool ok = (exc == null) || this.handleError(exc);
            if (this.m_videos.Count > 0)
            {
                if (ok)
                {
                    base.Dispatcher.Invoke(new ThreadStart(delegate {
                        // The base comes from the bar's current value, not from the file size, so
                        // the next video continues from the last reported progress.
                        this.m_transmittedVideoBytes = (long) this.m_sendVideoBar.Value;
                        this.startUploadVideo(this.m_apialbum, this.m_videos.Pop(), new Account.UploadVideoCallback(this.uploadCallback), new Account.UploadVideoUpdateCallback(this.updateVideoUploadBar));
                    }));
                    return;
                }
            }
            if (ok)
            {
                ThreadPool.QueueUserWorkItem(delegate {
                    try
                    {
                        this.m_account.SetOrder(this.m_apialbum.Id, this.m_order);
                        this.guiEndVideoUpload();
                        this.guiUploadIsDone();
                    }
                    catch (Exception e)
                    {
                        this.guiError();
                        base.Dispatcher.Invoke(new ThreadStart(delegate {
                            Dialog.ExceptionDialog.Show(e);
                        }));
                    }
                });
            }
            else
            {
                this.guiError();
            }
        }

        private void m_cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Keeps the next queued video from starting.
            this.m_cancel = true;
            // Stops m_thread wherever it is. While videos are uploading that thread has already
            // ended, so stopping them relies on the cancel delegate below.
            this.m_thread.Abort();
            if (this.m_cancelVideoUpload != null)
            {
                try
                {
                    // Exceptions from the cancel delegate are caught here, so the loaders still
                    // stop and Cancel is still raised.
                    this.m_cancelVideoUpload();
                }
                catch
                {
                    Console.WriteLine("blub");
                }
            }
            this.m_convertLoader.Stop();
            this.m_sendLoader.Stop();
            if (this.m_cancelHandlers != null)
            {
                this.m_cancelHandlers(this, new EventArgs());
            }
        }

        private void m_clipboardButton_Click(object sender, RoutedEventArgs e)
        {
            // Copies the album URL that guiUploadIsDone put into the link text.
            Clipboard.SetText(this.m_webLink.Text);
        }

        private void m_backButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.m_backHandlers != null)
            {
                this.m_backHandlers(this, new EventArgs());
            }
        }

        private void m_webLink_Click(object sender, MouseButtonEventArgs e)
        {
            // Opens the album link through Utils.CreateProcess.
            Utils.CreateProcess(this.m_webLink.Text);
        }

        private void Storyboard_Completed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// MenuOut on load is paired with MenuIn on unload, and so is the language handler.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            App.MainWindow.MenuOut();
            App.Config.LanguageChanged += this.m_languageChanged;
            this.setLang();
        }

        /// <summary>
        /// MenuIn and the handler removal undo what UserControl_Loaded did.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            App.MainWindow.MenuIn();
            App.Config.LanguageChanged -= this.m_languageChanged;
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the album link, the same as m_webLink_Click.
            Utils.CreateProcess(this.m_webLink.Text);
        }

        private void StackPanel_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard; here that
                // error is shown in a message box.
                Clipboard.SetText(this.m_webLink.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void StackPanel_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            // Fills the localized Twitter template with the album name as {0} and the link as {1}.
            // The whole text is then escaped into the status query.
            Utils.CreateProcess(string.Format("http://twitter.com/?status={0}", Uri.EscapeDataString(string.Format(App.Config.Language.GetEntry("pico.msg.twitter.text"), this.Source.Name, this.m_webLink.Text))));
        }

        private void StackPanel_MouseDown_3(object sender, MouseButtonEventArgs e)
        {
            // Shares the escaped album link through Facebook's share page.
            Utils.CreateProcess(string.Format("http://www.facebook.com/share.php?u={0}", Uri.EscapeDataString(this.m_webLink.Text)));
        }

        private void StackPanel_MouseDown_4(object sender, MouseButtonEventArgs e)
        {
            // Passes the escaped link and the current user's escaped email address to a mail page.
            Utils.CreateProcess(string.Format("http://photoalbum.example/email.php?link={0}&from={1}", Uri.EscapeDataString(this.m_webLink.Text), Uri.EscapeDataString(App.MainWindow.User.Email)));
        }

        /// <summary>
        /// The add and remove accessors retry Interlocked.CompareExchange until no other thread
        /// changed m_backHandlers in between. That way a subscription made at the same moment is
        /// never lost.
        /// </summary>
        public event EventHandler Back
        {
            add
            {
                EventHandler handler2;
                EventHandler backEvent = this.m_backHandlers;
                do
                {
                    handler2 = backEvent;
                    EventHandler handler3 = (EventHandler) Delegate.Combine(handler2, value);
                    backEvent = Interlocked.CompareExchange<EventHandler>(ref this.m_backHandlers, handler3, handler2);
                }
                while (backEvent != handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler backEvent = this.m_backHandlers;
                do
                {
                    handler2 = backEvent;
                    EventHandler handler3 = (EventHandler) Delegate.Remove(handler2, value);
                    backEvent = Interlocked.CompareExchange<EventHandler>(ref this.m_backHandlers, handler3, handler2);
                }
                while (backEvent != handler2);
            }
        }

        /// <summary>
        /// Uses the same lock-free add and remove loop as Back, applied to m_cancelHandlers.
        /// </summary>
        public event EventHandler Cancel
        {
            add
            {
                EventHandler handler2;
                EventHandler cancelEvent = this.m_cancelHandlers;
                do
                {
                    handler2 = cancelEvent;
                    EventHandler handler3 = (EventHandler) Delegate.Combine(handler2, value);
                    cancelEvent = Interlocked.CompareExchange<EventHandler>(ref this.m_cancelHandlers, handler3, handler2);
                }
                while (cancelEvent != handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler cancelEvent = this.m_cancelHandlers;
                do
                {
                    handler2 = cancelEvent;
                    EventHandler handler3 = (EventHandler) Delegate.Remove(handler2, value);
                    cancelEvent = Interlocked.CompareExchange<EventHandler>(ref this.m_cancelHandlers, handler3, handler2);
                }
                while (cancelEvent != handler2);
            }
        }

        /// <summary>
        /// The setter calls setLang, so the back button caption follows the new mode at once.
        /// </summary>
        public bool EditMode
        {
            get
            {
                return this.m_editMode;
            }
            set
            {
                this.m_editMode = value;
                this.setLang();
            }
        }

        /// <summary>
        /// The album being uploaded. The upload thread reads its Images and Id, and the Twitter
        /// share uses its Name.
        /// </summary>
        public AlbumInfo Source { get; set; }
    }
}
