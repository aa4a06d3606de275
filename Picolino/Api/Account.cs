using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Picolino.Api {
	/// <summary>
	/// Ein Benutzerkonto beim Foto-Dienst: Anmeldung, Alben, Uploads.
	/// Jeder Aufruf meldet sich per HTTP Basic an; falsche Zugangsdaten ergeben eine WebException mit 401.
	/// </summary>
	public class Account {
		public const string ApiUrl = "http://photoshare.example/api/1/";

		public delegate void CancelFunc();
		public delegate void UploadVideoCallback(Album album, Image image, Exception exception);
		public delegate void UploadVideoUpdateCallback(long offset, long length);

		/// <summary>
		/// Wird ausgelöst, während der Dienst ein hochgeladenes Video an YouTube weitergibt.
		/// </summary>
		public event EventHandler WaitingForYoutube;

		readonly String m_password;
		readonly List<Album> m_albums = new List<Album>();

		public Account(String email, String password) {
			Email = email;
			m_password = password;
		}

		public String Email { get; private set; }
		/// <summary>
		/// Wie viele Bilder das Konto halten darf; 0 heißt ohne Grenze (Premium).
		/// </summary>
		public Int32 UploadLimit { get; private set; }
		public Int32 UploadCount { get; private set; }

		/// <summary>
		/// Die Alben, frisch vom Dienst gelesen. Ein Album behält dabei sein Objekt (und damit Deleting).
		/// </summary>
		public List<Album> Albums {
			get {
				Lookup();
				return m_albums;
			}
		}

		/// <summary>
		/// Legt ein neues Konto an; eine vergebene Adresse wirft AccountExistsException.
		/// </summary>
		public static Account Create(String email, String password) {
			var account = new Account(email, password);
			account.load(account.Call("create_account.php", new NameValueCollection { { "email", email }, { "password", password } }));
			return account;
		}

		/// <summary>
		/// Liest Konto und Alben vom Dienst.
		/// </summary>
		public void Lookup() {
			load(Call("account.php", new NameValueCollection()));
		}

		public Album CreateAlbum(String name, String password, String description) {
			var album = new Album(this, Call("create_album.php", new NameValueCollection {
				{ "name", name }, { "albumpassword", password ?? "" }, { "description", description ?? "" } }));
			m_albums.Add(album);
			return album;
		}

		/// <summary>
		/// Lädt ein lokales Bild mit Kommentar und Position hoch; danach zeigt seine Uri auf die Kopie im Netz.
		/// Ist die Grenze eines kostenlosen Kontos erreicht, wirft es UploadLimitedException.
		/// </summary>
		public void Upload(Album album, Image image) {
			var query = new NameValueCollection { { "album", album.Id.ToString() }, { "comment", image.Comment ?? "" }, { "pos", image.Pos.ToString() } };
			var uploaded = Image.FromXml(Send("upload.php", query, image.Uri.LocalPath, null, null));
			image.Uri = uploaded.Uri;
			album.Images.Add(uploaded);
			UploadCount++;
		}

		/// <summary>
		/// Setzt die Reihenfolge der genannten Bilder; nicht genannte folgen danach.
		/// Ein Bild heißt nach seiner Datei, ein Video nach seiner YouTube-Id (seine Vorschau heißt immer 0.jpg).
		/// </summary>
		public void SetOrder(Int32 albumId, List<Image> images) {
			Call("set_order.php", new NameValueCollection {
				{ "album", albumId.ToString() }, { "order", String.Join(",", images.Select(i => i.IsVideo ? Image.GetYouTubeIdFromImage(i) : fileName(i.Uri))) } });
		}

		/// <summary>
		/// Lädt das Video (VideoLnk) im Hintergrund hoch, meldet den Fortschritt an update, löst
		/// WaitingForYoutube aus, solange der Dienst es an YouTube weitergibt, und ruft dann callback mit
		/// dem neuen Bild des Videos oder dem Fehler auf. Nach dem Abbrechen wird callback nicht mehr gerufen.
		/// </summary>
		public CancelFunc UploadVideoAsync(Album album, Image image, UploadVideoCallback callback, UploadVideoUpdateCallback update) {
			var upload = new VideoUpload();
			ThreadPool.QueueUserWorkItem(state => {
				Image video = null;
				Exception error = null;
				try {
					var query = new NameValueCollection { { "album", album.Id.ToString() }, { "name", Path.GetFileName(image.VideoLnk) } };
					var job = Send("upload_video.php", query, image.VideoLnk, update, upload);
					var status = new NameValueCollection { { "album", album.Id.ToString() }, { "video", job.Element("Id").Value } };
					var waiting = false;
					while (job.Element("State").Value != "done" && !upload.Cancelled) {
						if (!waiting && WaitingForYoutube != null)
							WaitingForYoutube(this, EventArgs.Empty);
						waiting = true;
						Thread.Sleep(VideoStatusInterval);
						job = Call("video_status.php", status);
					}
					if (!upload.Cancelled) {
						video = Image.FromXml(job.Element("Image"));
						album.Images.Add(video);
					}
				} catch (Exception e) {
					error = e;
				}
				if (!upload.Cancelled)
					callback(album, video ?? image, error);
			});
			return upload.Cancel;
		}

		/// <summary>
		/// How often the service is asked whether YouTube took the video.
		/// </summary>
		public static Int32 VideoStatusInterval = 500;

		class VideoUpload {
			public volatile bool Cancelled;
			HttpWebRequest m_request;

			/// <summary>
			/// Merkt sich die Anfrage, damit Cancel sie abbrechen kann; war schon abgebrochen, wird nicht gesendet.
			/// </summary>
			public void Start(HttpWebRequest request) {
				lock (this) {
					if (Cancelled)
						throw new WebException("The upload was cancelled.", WebExceptionStatus.RequestCanceled);
					m_request = request;
				}
			}

			public void Cancel() {
				lock (this) {
					Cancelled = true;
					if (m_request != null)
						m_request.Abort();
				}
			}
		}

		void load(XElement xml) {
			Email = xml.Element("Email").Value;
			UploadLimit = Int32.Parse(xml.Element("UploadLimit").Value);
			UploadCount = Int32.Parse(xml.Element("UploadCount").Value);
			var albums = xml.Element("Albums");
			if (albums == null)
				return;
			var fresh = albums.Elements("Album").Select(a => new Album(this, a)).ToList();
			// Ein Album, das gerade gelöscht wird, bleibt stehen, bis es fertig ist.
			m_albums.RemoveAll(old => !old.Deleting && fresh.All(a => a.Id != old.Id) || old.Deleted);
			foreach (var album in fresh) {
				var known = m_albums.FirstOrDefault(a => a.Id == album.Id);
				if (known == null)
					m_albums.Add(album);
				else
					known.CopyFrom(album);
			}
		}

		internal static String fileName(Uri uri) {
			return uri.Segments[uri.Segments.Length - 1];
		}

		void authorize(WebRequest request) {
			request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Email + ":" + m_password));
		}

		/// <summary>
		/// Sendet die Werte als Formular an das Skript und gibt die Antwort zurück; ein Fehler des Dienstes wird geworfen.
		/// </summary>
		internal XElement Call(String script, NameValueCollection values) {
			var request = (HttpWebRequest)WebRequest.Create(ApiUrl + script);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			authorize(request);
			var body = Encoding.UTF8.GetBytes(encode(values));
			using (var stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			return answer(request);
		}

		/// <summary>
		/// Sendet eine Datei als Inhalt der Anfrage, die Werte in der Adresse, und meldet den Fortschritt.
		/// </summary>
		XElement Send(String script, NameValueCollection query, String file, UploadVideoUpdateCallback update, VideoUpload upload) {
			var request = (HttpWebRequest)WebRequest.Create(ApiUrl + script + "?" + encode(query));
			request.Method = "POST";
			request.ContentType = "application/octet-stream";
			request.AllowWriteStreamBuffering = false;
			authorize(request);
			if (upload != null)
				upload.Start(request);
			using (var input = File.OpenRead(file)) {
				request.ContentLength = input.Length;
				using (var stream = request.GetRequestStream()) {
					var buffer = new byte[64 * 1024];
					long offset = 0;
					int read;
					while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
						stream.Write(buffer, 0, read);
						offset += read;
						if (update != null)
							update(offset, input.Length);
					}
				}
			}
			return answer(request);
		}

		static String encode(NameValueCollection values) {
			return String.Join("&", values.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(values[k])));
		}

		static XElement answer(HttpWebRequest request) {
			using (var response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
				var xml = XDocument.Parse(reader.ReadToEnd());
				Api.ThrowIfError(xml);
				return xml.Root;
			}
		}
	}
}
