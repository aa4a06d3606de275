/*
 * A tile for one Album. Setting Album fills up to three preview images, the localized title and
 * the album's web link. The link texts let the user open, copy, tweet, share or mail that link.
 * The delete image asks for confirmation, then deletes on a pool thread while a loader runs. Edit
 * is forwarded to the owner, and the labels follow language changes while the tile is loaded.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Picolino.Api;
using System.Threading;

namespace Picolino.Controls {
	/// <summary>
	/// Interaction logic for AlbumItem.xaml
	/// </summary>
	public partial class AlbumItem : UserControl {
		/// <summary>
		/// Wird geworfen wenn der User das Album bearbeiten will
		/// </summary>
		public event EventHandler Edit;
		public event EventHandler Deleted;
		private Album m_album;
		public Album Album {
			get { return m_album; }
			set {
				m_album = value;
				// The order is fixed: with three or more images the first goes to m_img2, the
				// second to m_img3 and the third to m_img1. With two images m_img1 is left unset,
				// with one only m_img1 is set, and with none no image is set.
				if (m_album.Images.Count >= 3) {
					m_img2.Source = init(m_album.Images[0].Uri);
					m_img3.Source = init(m_album.Images[1].Uri);
					m_img1.Source = init(m_album.Images[2].Uri);
				} else if (m_album.Images.Count == 2) {
					m_img2.Source = init(m_album.Images[0].Uri);
					m_img3.Source = init(m_album.Images[1].Uri);
				} else if(m_album.Images.Count == 1)
					m_img1.Source = init(m_album.Images[0].Uri);
				m_title.Text = String.Format(App.Config.Language.GetEntry("pico.album.item.title"), Album.Name);
				// The share handlers below read the link from this text, not from the Album.
				m_weblink.Text = Album.GetAlbumUrl().AbsoluteUri;
			}
		}
		
		/// <summary>
		/// No decode size is set here, so each preview is decoded at the image's full size.
		/// </summary>
		private BitmapImage init(Uri uri) {
			var img = new BitmapImage();
			img.BeginInit();
			img.UriSource = uri;
			img.EndInit();
			return img;
		}
		
		public AlbumItem() {
			InitializeComponent();
			// Texts are set once now and again on every LanguageChanged event while the item is
			// loaded.
			EventHandler languageChanged = (s, e) => { setLang(); };
			// The same delegate instance is needed so that -= in Unloaded removes it, so the
			// handler stays attached only while the tile is in the tree.
			Loaded += (s, e) => { App.Config.LanguageChanged += languageChanged; setLang(); };
			Unloaded += (s, e) => { App.Config.LanguageChanged -= languageChanged; };
			this.setLang();
		}
		private void setLang() {
			// A failed lookup is swallowed and leaves the earlier texts as they were.
			try {
				m_linkOpen.Text = App.Config.Language.GetEntry("pico.upload.link.open");
				m_linkCopy.Text = App.Config.Language.GetEntry("pico.upload.link.copy");
				m_linkTwitter.Text = App.Config.Language.GetEntry("pico.upload.link.twitter");
				m_linkFacebook.Text = App.Config.Language.GetEntry("pico.upload.link.facebook");
				m_linkMail.Text = App.Config.Language.GetEntry("pico.upload.link.send");
				m_edit.Text = App.Config.Language.GetEntry("pico.album.item.edit");
				// Before Album is set only the link labels can be filled.
				if(Album != null)
					m_title.Text = String.Format(App.Config.Language.GetEntry("pico.album.item.title"), Album.Name);
			} catch { }
		}
		private void m_weblink_Click(object sender, MouseButtonEventArgs e) {
			Picolino.Utils.CreateProcess(m_weblink.Text);
		}

		private void m_edit_Click(object sender, MouseButtonEventArgs e) {
			if(Edit != null)
				Edit(this, e);
		}

		/// <summary>
		/// Hidden rather than Collapsed keeps the tile's layout size while the loader shows.
		/// </summary>
		public void ShowDeleting() {
			this.m_deleteImage.Visibility = Visibility.Hidden;
			this.m_edit.Visibility = Visibility.Hidden;
			this.m_weblink.Visibility = Visibility.Hidden;
			this.m_comboBox.Visibility = Visibility.Hidden;
			this.m_deleteLoader.Visibility = Visibility.Visible;
			this.m_deleteLoader.Start();
		}
		public void StopDeletingsLoader() {
			this.m_deleteLoader.Stop();
		}

		private void image3_MouseDown(object sender, MouseButtonEventArgs e) {
			var res = MessageBoxResult.No;
			// With limit 0 the plain question is shown; otherwise the remaining count is limit
			// minus count.
			if (App.MainWindow.User.UploadLimit != 0)
				res = System.Windows.MessageBox.Show(
					String.Format(App.Config.Language.GetEntry("pico.msg.delete.album.free"),(App.MainWindow.User.UploadLimit - App.MainWindow.User.UploadCount), App.MainWindow.User.UploadLimit),
					"", 
					MessageBoxButton.YesNo);
			else
				res = System.Windows.MessageBox.Show(
					App.Config.Language.GetEntry("pico.msg.delete.album"),
					"",
					MessageBoxButton.YesNo);
			if (res == MessageBoxResult.Yes) {
				ShowDeleting();
				// Delete runs on a pool thread to keep the UI responsive, and Deleted is raised
				// back on the UI thread through Dispatcher.Invoke; a failed delete is shown there.
				ThreadPool.QueueUserWorkItem(delegate {
					Exception error = null;
					try {
						// The Album property is read on the pool thread here.
						Album.Delete();
					} catch (Exception ex) {
						error = ex;
					}
					// Invoke blocks the pool thread until the UI-thread block has run.
					this.Dispatcher.Invoke(new ThreadStart(delegate {
						this.Cursor = Cursors.Arrow;
						if (error != null) {
							StopDeletingsLoader();
							Picolino.Dialog.ExceptionDialog.Show(error);
						}
						// Raised whether the delete succeeded or failed, so it marks the end of
						// the attempt.
						if (this.Deleted != null)
							Deleted(this,new EventArgs());
					}));
				});
			}
		}

		private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e) {
			Utils.CreateProcess(this.m_weblink.Text);
		}

		private void StackPanel_MouseDown_1(object sender, MouseButtonEventArgs e) {
			// Copies the album link shown in m_weblink.
			Clipboard.SetText(this.m_weblink.Text);
		}

		private void StackPanel_MouseDown_2(object sender, MouseButtonEventArgs e) {
			// The localized template gets the album name and link, and the whole text is escaped
			// so spaces and '&' stay inside the status parameter.
			Utils.CreateProcess(String.Format("http://twitter.com/?status={0}",Uri.EscapeDataString(String.Format(App.Config.Language.GetEntry("pico.msg.twitter.text"), this.Album.Name, this.m_weblink.Text))));
		}

		private void StackPanel_MouseDown_3(object sender, MouseButtonEventArgs e) {
			Utils.CreateProcess(String.Format("http://www.facebook.com/share.php?u={0}", Uri.EscapeDataString(this.m_weblink.Text)));
		}

		private void StackPanel_MouseDown_4(object sender, MouseButtonEventArgs e) {
			// Both the link and the user's email are escaped, so neither can break the query
			// string.
			Utils.CreateProcess(String.Format("http://photoshare.example/email.php?link={0}&from={1}", Uri.EscapeDataString(this.m_weblink.Text), Uri.EscapeDataString(App.MainWindow.User.Email)));
		}
	}
}
