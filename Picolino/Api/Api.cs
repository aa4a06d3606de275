using System;
using System.Xml.Linq;
using System.Security.Cryptography;

namespace Picolino.Api {
	/// <summary>
	/// Diese Klasse verwaltet Agemeingültige Funktionen
	/// </summary>
	static class Api {
		/// <summary>
		/// Wirft eine Exception wenn der xmlDocument ein Errorfile ist.
		/// </summary>
		/// <param name="xml">Das als Document geparste XML</param>
		public static void ThrowIfError(XDocument xml) {
			// Only the first top-level node is inspected, so the document must start with an
			// element.
			var error = xml.FirstNode as XElement;
			if (error.Name == "Error") {
				Exception throwex = null;
				try {
					// Codes map as 0 account exists, 1 upload limited, 2 album exists; any other
					// number gives a plain ApiException with Id -1.
					var code = Int32.Parse(error.Element("Id").Value);
					if (code == 1)
						throwex = new UploadLimitedException(error.Element("Msg").Value);
					else if (code == 2)
						throwex = new AlbumExistsException(error.Element("Msg").Value);
					else if (code == 0)
						throwex = new AccountExistsException(error.Element("Msg").Value);
					else
						throwex = new ApiException(error.Element("Msg").Value);
				} catch {
					// A missing or non-numeric Id ends up here and becomes a plain ApiException
					// with Id -1.
					throwex = new ApiException(error.Element("Msg").Value);
				}
				throw throwex;
			}
		}
	}
	/// <summary>
	/// Diese Klasse verwaltet eine API Exception
	/// </summary>
	class ApiException:Exception {
		/// <summary>
		/// Id des Errors
		/// </summary>
		public Int32 Id { get; set; }
		/// <summary>
		/// Erstellt ein neues Exceptionobjekt.
		/// </summary>
		/// <param name="msg">Der Fehlertext</param>
		public ApiException(String msg):this(-1, msg) {
		}
		/// <summary>
		/// Erstellt ein neues Exceptionobjekt.
		/// </summary>
		/// <param name="id">Die fehlerid</param>
		/// <param name="msg">Der Fehlertext</param>
		public ApiException(Int32 id, String msg)
			: base(msg) {
				Id = id;
		}
	}
	/// <summary>
	/// Diese Klasse verwaltet eine accountexists exeption
	/// </summary>
	class AccountExistsException : ApiException {
		/// <summary>
		/// Each subclass passes the same Id that ThrowIfError maps to it, so Id matches the service
		/// code.
		/// </summary>
		public AccountExistsException(String msg) : base(0, msg) {}
	}
	/// <summary>
	/// Diese Klasse verwaltet eine albumexists exeption
	/// </summary>
	class AlbumExistsException : ApiException {
		public AlbumExistsException(String msg) : base(2, msg) {}
	}
	/// <summary>
	/// Diese klasse verwaltet eine uploadlimited exeption
	/// </summary>
	class UploadLimitedException : ApiException {
		public UploadLimitedException(String msg) : base(1, msg) {}
	}
}
