/*
 * Holds one web album as read from the service's XML and sends its changes through the owning
 * Account's Call, with the album's Id added to each request. Delete keeps Deleting set while its
 * call runs, which Account's reload uses to keep the album listed, and sets Deleted once the call
 * returns. File and video deletes trim the local Images list only after the service call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml.Linq;

namespace Picolino.Api {
	/// <summary>
	/// Ein Webalbum eines Kontos mit seinen Bildern und Videos.
	/// </summary>
	public class Album {
		readonly Account m_account;

		internal Album(Account account, XElement xml) {
			m_account = account;
			Images = new List<Image>();
			CopyFrom(xml);
		}

		public Int32 Id { get; private set; }
		public String Name { get; set; }
		public String Password { get; set; }
		public String Description { get; set; }
		public List<Image> Images { get; private set; }
		/// <summary>
		/// Das Löschen läuft.
		/// </summary>
		public Boolean Deleting { get; private set; }
		/// <summary>
		/// Das Album ist gelöscht.
		/// </summary>
		public Boolean Deleted { get; private set; }

		/// <summary>
		/// Die Adresse der Seite des Albums.
		/// </summary>
		public Uri GetAlbumUrl() {
			return new Uri("http://photoshare.example/album/" + Id);
		}

		public void Delete() {
			Deleting = true;
			try {
				call("delete_album.php", new NameValueCollection());
				Deleted = true;
			} finally {
				// Cleared even when the call throws; Deleted then stays false.
				Deleting = false;
			}
		}

		/// <summary>
		/// Speichert Name, Passwort und Beschreibung; ein vergebener Name wirft AlbumExistsException.
		/// </summary>
		public void Update() {
			// The answer replaces every field, Images included, with the service's copy.
			CopyFrom(call("update_album.php", new NameValueCollection {
				{ "name", Name }, { "albumpassword", Password ?? "" }, { "description", Description ?? "" } }));
		}

		public void UpdatePictureComment(Image image) {
			call("comment.php", new NameValueCollection { { "file", Account.fileName(image.Uri) }, { "comment", image.Comment ?? "" } });
		}

		public void DeleteFile(String name) {
			call("delete_file.php", new NameValueCollection { { "file", name } });
			// Matches by the last segment of the image's Uri; videos are skipped since they are
			// named by YouTube id.
			Images.RemoveAll(i => !i.IsVideo && Account.fileName(i.Uri) == name);
		}

		public void DeleteVideo(String youTubeId) {
			call("delete_video.php", new NameValueCollection { { "youtubeid", youTubeId } });
			Images.RemoveAll(i => i.IsVideo && Image.GetYouTubeIdFromImage(i) == youTubeId);
		}

		public void DeleteYouTubeThumbnail(String youTubeId) {
			call("delete_youtube_thumbnail.php", new NameValueCollection { { "youtubeid", youTubeId } });
		}

		/// <summary>
		/// Keeps this object's Id, Deleting and Deleted and takes over the fresh album's Images
		/// list, so references to this Album stay valid across a reload.
		/// </summary>
		internal void CopyFrom(Album album) {
			Name = album.Name;
			Password = album.Password;
			Description = album.Description;
			Images = album.Images;
		}

		void CopyFrom(XElement xml) {
			Id = Int32.Parse(xml.Element("Id").Value);
			Name = xml.Element("Name").Value;
			Password = xml.Element("Password").Value;
			Description = xml.Element("Description").Value;
			Images = xml.Element("Images").Elements("Image").Select(Image.FromXml).ToList();
		}

		XElement call(String script, NameValueCollection values) {
			// Overwrites any album value the caller put in the collection.
			values["album"] = Id.ToString();
			return m_account.Call(script, values);
		}
	}
}
