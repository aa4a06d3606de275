/*
 * A thumbnail control for one album Image. It keeps the Image, decodes an 88x60 preview bitmap
 * from its Uri and passes Comment straight through to that Image. Clicking the picture opens the
 * video link or the image address. Delete and move clicks are only forwarded to the owner through
 * events, and delete may first ask for confirmation. The comment button edits the comment through
 * a dialog and rebuilds the preview if the Image's Uri no longer matches the bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Picolino.Api;
using Picolino.Dialog;

namespace Picolino.Controls {
	/// <summary>
	/// Interaction logic for AlbumImageTumb.xaml
	/// </summary>
	public partial class AlbumImageTumb : UserControl {
		
		public event EventHandler DeleteClick;
		public ImageSource Source {
			get { return this.m_image.Source; }
			set { this.m_image.Source = value; }
		}
		public String Comment {
			get { return this.m_img.Comment; }
			// Writes to Image.Comment, which sets Image.Changed only when the new text differs
			// from the old one.
			set { this.m_img.Comment = value; }
		}
		private Picolino.Api.Image m_img;
		public Picolino.Api.Image Img {
			get { return m_img; }
		}
		public Uri Uri {
			get { return m_img.Uri; }
		}
		public event EventHandler MoveBack;
		public event EventHandler MoveForward;
		/// <summary>
		/// m_img is assigned before the bitmap setup because the Uri property reads through it.
		/// </summary>
		public AlbumImageTumb(Picolino.Api.Image image) {
			this.m_img = image;
			InitializeComponent();
			//Image
			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.CacheOption = BitmapCacheOption.Default;
			bitmap.DecodePixelWidth = 88;
			bitmap.DecodePixelHeight = 60;
			bitmap.UriSource = this.Uri;
			bitmap.EndInit();
			Source = bitmap;
			//Hide the comment button for videos.
			if (m_img.IsVideo)
				m_commentButton.Visibility = System.Windows.Visibility.Collapsed;
		}
		
		private void m_image_MouseDown(object sender, MouseButtonEventArgs e) {
			// Any failure while opening the link is swallowed, so the click then does nothing.
			try {
				if (Img.IsVideo)
					Picolino.Utils.CreateProcess(Img.VideoLnk);
				else
					Picolino.Utils.CreateProcess(this.Uri.AbsoluteUri);
			} catch (Exception) {}
		}

		private void m_delete_MouseDown(object sender, MouseButtonEventArgs e) {
			// Asks only for http images, when the user has a non-zero upload limit and the hint is
			// not hidden; e.g. limit 50 and count 45 fill the message with 5 and 50.
			if (this.Uri.Scheme == Uri.UriSchemeHttp && App.MainWindow.User.UploadLimit != 0 && !App.Config.HiddenFileDeleteMsg) {
				bool nh;
				var yn = Dialog.Info.Ask(string.Format(App.Config.Language.GetEntry("pico.msg.delete.pic.free"), (App.MainWindow.User.UploadLimit - App.MainWindow.User.UploadCount), App.MainWindow.User.UploadLimit), out nh);
				if (yn && DeleteClick !=null )
					DeleteClick(this, new EventArgs());
				// Stored whatever the answer was, so once the dialog returns true, later deletes
				// raise DeleteClick without asking.
				App.Config.HiddenFileDeleteMsg = nh;
			} else {
				if(DeleteClick !=null )
					DeleteClick(this, new EventArgs());
			}
		}

		private void m_comment_MouseDown(object sender, MouseButtonEventArgs e) {
			this.Comment = ImageComment.GetCommentFromDialog(this.m_img, Comment);
			// If the bitmap source differs from the image's URI, the thumbnail is rebuilt and the
			// image is marked Updated.
			if (((this.Source as BitmapImage).UriSource.AbsoluteUri) != this.m_img.Uri.AbsoluteUri) {
				var bitmap = new BitmapImage();
				bitmap.BeginInit();
				bitmap.DecodePixelWidth = 88;
				bitmap.DecodePixelHeight = 60;
				bitmap.UriSource = this.Uri;
				bitmap.EndInit();
				Source = bitmap;
				m_img.Updated = true;
			}
		}

		private void m_moveForwardButton_MouseDown(object sender, MouseButtonEventArgs e) {
			// Raised with null event args, so handlers must not read e.
			if (MoveForward != null)
				MoveForward(this, null);
		}

		private void m_moveBackButton_MouseDown(object sender, MouseButtonEventArgs e) {
			if (MoveBack != null)
				MoveBack(this, null);
		}
	}
}
