using System;
using Picolino.Api;
using System.Collections.Generic;
namespace Picolino {
	/// <summary>
	/// Diese Klasse verwaltet ein Infoklasse um ein Album zu speichern
	/// </summary>
	public class AlbumInfo {

		/// <summary>
		/// Erstellt ein neues Albuminfoobjekt
		/// </summary>
		public AlbumInfo() {
			// Id starts at -1 rather than 0, and Images starts as an empty list, so it is non-null
			// until reassigned.
			Id = -1;
			Images = new List<Image>();
		}

		public String Name {
			get;
			set;
		}
		public String Password {
			get;
			set;
		}
		public String Description {
			get;
			set;
		}
		public Int32 Id {
			get;
			set;
		}
		public List<Image> Images {
			get;
			set;
		}
	}
}
