using System;
using System.Collections.Generic;
using System.Xml.Linq;
namespace Picolino.Api {
	/// <summary>
	/// Diese Klasse verwaltet einen Picolino Image
	/// </summary>
	public class Image {
		/// <summary>
		/// Die Uri zum aufrufen des Bildes
		/// </summary>
		Uri m_uri;
		/// <summary>
		/// Der Kommentar des Bildes
		/// </summary>
		String m_comment;
		/// <summary>
		/// Der Videolink
		/// </summary>
		String m_video_lnk;
		/// <summary>
		/// Der YouTubelink
		/// </summary>
		String youtube_lnk;
		/// <summary>
		/// Speichert ob sich etwas am Objekt verändert hat
		/// </summary>
		bool m_changed;
		/// <summary>
		/// Gibt eine Youtubeid von einem YouTubeImage zurück
		/// </summary>
		/// <param name="img"></param>
		/// <returns></returns>
		public static String GetYouTubeIdFromImage(Image img) {
			// Takes the third path segment. For /vi/abc123/0.jpg, Segments[2] is "abc123/" and the
			// result is "abc123". For /x/abc123.jpg, Segments[2] is "abc123.jpg" and the result is
			// also "abc123". Fewer than three segments throws.
			var id = img.Uri.Segments[2];
			if (id.EndsWith(".jpg")) { //remove .jpg if YT
				id = id.Remove(id.Length - 4);
			} else { //Remove last element
				// Non-final segments end with "/", and this drops that last character.
				id = id.Remove(id.Length - 1);
			}
			return id;
		}
		/// <summary>
		/// Erstellt ein neues Imageobjekt
		/// </summary>
		public Image() {
			this.Updated = false;
		}
		public bool Updated {
			get;
			set;
		}
		/// <summary>
		/// Erstellt ein neues Imageobjekt mit einem Kommentar
		/// </summary>
		/// <param name="comment">Der Kommentar</param>
		public Image(String comment) {
			// The field is set directly, so Changed stays false. Updated keeps its default of
			// false.
			m_comment = comment;
		}
		/// <summary>
		/// Gibt an ob es sich um ein Video handelt
		/// </summary>
		public Boolean IsVideo {
			get;
			set;
		}
		/// <summary>
		/// Gibt den ersten Uri des Bildes zurück
		/// </summary>
		public Uri FirstUri {
			get;
			private set;
		}
		/// <summary>
		/// Gibt die URI des Bildes zurück.
		/// </summary>
		public Uri Uri {
			get { return m_uri; }
			set {
				m_uri = value;
				// FirstUri keeps the first non-null value ever assigned; later assignments change
				// only Uri.
				if(FirstUri == null)
					FirstUri = value;
			}
		}
		/// <summary>
		/// Gibt den Bildkommentar zurück
		/// </summary>
		public String Comment {
			get { return m_comment; }
			set {
				// Assigning an equal value leaves Changed untouched; this class only ever sets
				// Changed to true.
				if (m_comment != value) {
					m_changed = true;
					m_comment = value;
				}
			}
		}
		public String VideoLnk {
			get { return m_video_lnk; }
			set {
				if (m_video_lnk != value) {
					m_changed = true;
					m_video_lnk = value;
				}
			}
		}
		public String YoutubeLnk {
			get { return youtube_lnk; }
			set { 
				if (youtube_lnk != value) {
					m_changed = true;
					youtube_lnk = value;
				}
			}
		}
		public Boolean Changed {
			get { return m_changed; }
		}
		public Int32 Pos {
			get;
			set;
		}
		/// <summary>
		/// Liest ein Bild aus der Antwort des Dienstes; es gilt danach als unverändert.
		/// </summary>
		internal static Image FromXml(XElement xml) {
			var image = new Image(xml.Element("Comment") == null ? null : xml.Element("Comment").Value) {
				Uri = new Uri(xml.Element("Uri").Value),
				IsVideo = xml.Element("IsVideo") != null && Boolean.Parse(xml.Element("IsVideo").Value),
				Pos = xml.Element("Pos") == null ? 0 : Int32.Parse(xml.Element("Pos").Value)
			};
			if (xml.Element("VideoLnk") != null)
				image.m_video_lnk = xml.Element("VideoLnk").Value;
			return image;
		}
		public override bool Equals(object obj) {
			// Only the URI path is compared, so the same path on another host or with another
			// query counts as equal.
			return this.Uri.AbsolutePath.Equals((obj as Image).Uri.AbsolutePath);
		}
	}
}
