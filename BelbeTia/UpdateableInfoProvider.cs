using System;
using System.IO;
using System.Collections.Generic;

namespace BelbeTia
{
	/// <summary>
	/// Lazily created single instance that holds the values read from an info.plist file and offers
	/// typed getters over them.
	/// </summary>
	public class UpdateableInfoProvider : ViewModelBase
	{
		public static UpdateableInfoProvider Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new UpdateableInfoProvider ();
				}
				return _instance;
			}
		}

		static UpdateableInfoProvider _instance;

		UpdateableInfoProvider()
		{
			// Loads the data as soon as the instance is made, so Infos stays null if neither plist
			// exists or loads.
			Update ();
		}

		Dictionary<string, object> _infos;
		public Dictionary<string, object> Infos
		{
			get{ return _infos; }
			set
			{
				if (value != _infos)
				{
					_infos = value;
					InvokePropertyChanged ("Infos");
				}
			}
		}


		/// <summary>
		/// Returns an empty list when the value is not a List&lt;object&gt;, and null when the key
		/// is missing or an element is not a string (that cast failure is logged).
		/// </summary>
		public List<string> GetListOfStrings(string key)
		{
			try{
				if (Infos.ContainsKey (key))
				{
					var list = Infos [key] as List<object>;
					var res = new List<string> ();
					if (list != null)
					{
						foreach (var item in list)
						{
							res.Add((string)item);
						}
					}
					return res;
				}
			}
			catch(Exception e)
			{
				AppHost.log (e);
			}
			return null;
		}

		/// <summary>
		/// A missing key gives null, a value that is not a Dictionary&lt;string, object&gt; gives
		/// an empty dictionary, and values that are not strings map to null.
		/// </summary>
		public Dictionary<string, string> GetDictionaryOfStrings(string key)
		{
			if (Infos.ContainsKey (key))
			{
				var dct = Infos [key] as Dictionary<string, object>;
				var res = new Dictionary<string, string> ();
				if (dct != null)
				{
					foreach (var item in dct)
					{
						res.Add (item.Key, item.Value as string);
					}
				}
				return res;
			}
			return null;
		}

		public char[] GetArrayOfChar(string key)
		{
			if (Infos.ContainsKey (key))
			{
				var res = Infos [key] as string;
				if (res != null)
				{
					return res.ToCharArray ();
				}
			}
			return null;
		}

		public bool GetBool(string key)
		{
			// A missing key yields false, while a present value is cast straight to bool.
			return Infos.ContainsKey (key) && (bool)Infos [key];
		}

		public void Update()
		{
			string filename = Path.Combine (AppHost.GetLocalAppDataPath (), "info.plist");
			// The downloaded copy in local app data is read first, and a read failure is ignored.
			if (File.Exists (filename))
			{
				try
				{
					Infos = (Dictionary<string, object>)Plist.readPlist (filename);
					IsDownloadedVersion = true;
				}
				catch
				{
				}
			}
			// The shipped copy replaces it when its InfoVersion is equal or higher, e.g.
			// downloaded 3 and shipped 3 means the shipped copy is used.
			CheckShippedPlist ();
		}

		void CheckShippedPlist()
		{
			string filename = Path.Combine (AppHost.GetAppDirectory (), "info.plist");
			if (File.Exists (filename))
			{
				var plist = (Dictionary<string, object>)Plist.readPlist (filename);
				// A shipped plist with no InfoVersion counts as -1, so it wins only when the
				// loaded Infos give -1 too.
				int infoVersion = -1;
				if (plist != null && plist.ContainsKey ("InfoVersion")) {
					infoVersion = (int)plist ["InfoVersion"];
				}
				if (infoVersion >= InfoVersion) {
					Infos = plist;
					IsDownloadedVersion = false;
				}
			}
		}

		bool _isDownloadedVersion;
		public bool IsDownloadedVersion
		{
			get{ return _isDownloadedVersion; }
			set
			{
				if (value != _isDownloadedVersion)
				{
					_isDownloadedVersion = value;
					InvokePropertyChanged ("IsDownloadedVersion");
				}
			}
		}	

		public int InfoVersion
		{
			get
			{
				// Uses -1 when nothing is loaded or there is no InfoVersion entry.
				int infoVersion = -1;
				if (Infos != null && Infos.ContainsKey ("InfoVersion") && Infos["InfoVersion"] != null) {
					infoVersion = (int)Infos ["InfoVersion"];
				}
				return infoVersion;
			}
		}
	}
}
