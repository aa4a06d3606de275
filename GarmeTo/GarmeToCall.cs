/*
 * Sends one request to a per-application web API, reads back an XML list of commands and carries
 * them out: update prompts, promotion balloons, text messages and file downloads. Call checks
 * connectivity, then CallForXml posts the collected parameters (adding the defaults from
 * AddDefaultCallParameters) and returns the raw response. The parsed child elements go into
 * Commands, are sorted, and HandleCommands dispatches each one by element name. Downloads raise
 * DownloadCounter, and ApiCallFinished fires only once all commands are handled and every started
 * download has reported back. Problems, retry and UiNotifications are shared by these steps, and
 * results are persisted through AppHost.Keeper.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using AbGui;
using AbGui.Commands;
using BelbeTia;
using AbFlexTrans;
using AbCommons;
using AbCommons.Internet;
using AbGui.NotifyIcon;
using AbGui.Controls.NotifyIcon;
using AbSettingsKeeper;
using AbCommons.Encryption;


namespace GarmeTo
{
	public class GarmeToCall
	{
		/// <summary>
		/// Base address; the application name and script file are appended to it when the instance
		/// is created.
		/// </summary>
		private const string GarmeToUrl = "https://api.obrotia.de/api/";
		/// <summary>
		/// Settings key holding the time of the last fully handled call, written at the end of
		/// HandleCommands and sent back as "lastapicall" on the next call.
		/// </summary>
		private const string KEY_LASTAPICALL = "GarmeTo.LastGarmeToCall";
		/// <summary>
		/// Persisted flag; once set, CheckForHardUpdate treats "hard" updates like normal ones.
		/// </summary>
		public const string KEY_IGNOREHARDUPDATE = "KEY_IGNOREHARDUPDATE";
		/// <summary>
		/// Built from the lowercased application name, so AppHost.AppSettings.AppName must be set
		/// before an instance is constructed; the ApiUrl setter can replace it afterwards.
		/// </summary>
		protected string _apiUrl = GarmeToUrl + AppHost.AppSettings.AppName.ToLower() +  "/api.php"; 
		public string ApiUrl { 
            get { return _apiUrl; }
            set { _apiUrl = value; }
        }

        /// <summary>
        /// Fills data with the client's state. CallForXml calls it once per call, before the first
        /// attempt only. Keys are added with NameValueCollection.Add, so calling it twice would
        /// append a second value to each key.
        /// </summary>
        public virtual void AddDefaultCallParameters()
		{
			if (ForceUpdate)
			{
				// With ForceUpdate the server is told a fixed install age of 100 days instead of
				// the real one.
				data.Add("installtimespan", "100");
			}
			else
			{
				// The "%d" format yields only the whole-days part of the span, e.g. 12 days 5
				// hours since install becomes "12".
				data.Add("installtimespan", (DateTime.Now - AppHost.GetVersionInstallDate()).ToString("%d"));
			}

			data.Add("appname", AppHost.AppSettings.AppName);
			data.Add("appversion", AppHost.AppSettings.AppVersion);
			data.Add("licensetype",  AppHost.LicenseType.ToString());
			if (!string.IsNullOrEmpty(AppHost.AppSettings.Year))
			{
				data.Add("year", AppHost.AppSettings.Year);
			}
			if (!string.IsNullOrEmpty(AppHost.AppSettings.HudsonBuildNumber))
			{
				data.Add("build", AppHost.AppSettings.HudsonBuildNumber);
			}


			if (!string.IsNullOrEmpty(AppHost.Affiliate))
			{
				data.Add("affiliate", AppHost.Affiliate);
			}

			// A negative InfoVersion means no info file is known, so the parameter is left out.
			if (AppHost.UpdateInfo.InfoVersion >= 0)
			{
				data.Add("infoversion", AppHost.UpdateInfo.InfoVersion.ToString());
			}

			if (AppHost.Language != null && !string.IsNullOrEmpty(AppHost.Language.LanguageCultureName))
			{
				data.Add("lang", AppHost.Language.LanguageCultureName);
			}

			if (!string.IsNullOrEmpty(Command)) data.Add("command", Command);

			if (!string.IsNullOrEmpty(ProductKey)) data.Add("productkey", ProductKey);

			data.Add("os", Environment.OSVersion.ToString());
            data.Add("bit", Environment.Is64BitOperatingSystem ? "64" : "32");

			// The stored user e-mail is sent only in encrypted form under "more", and only when
			// encryption produced a non-empty string.
			var userinfo = AbLiteRegistration.UserInfoHelper.SetAndReturnUserInfoFromObrotiaFolderFile(null, false);
			if (!string.IsNullOrEmpty(userinfo.email))
			{
			    var encrptedemail = SimpleCrypter.EncryptIt(userinfo.email, "YOUR_32_CHARACTER_ENCRYPTION_KEY", "abcdefg_abcdefg_");
			    if (!string.IsNullOrEmpty(encrptedemail))
				data.Add("more", encrptedemail);
			}

			// Builds "file,version" pairs joined by ";", with a core file pair after its language
			// when one exists, e.g. two languages A(3) and B(2) with a core file C(1) on B give
			// "A,3;B,2;C,1".
			var l = "";
			var first = true;
			foreach (var language in AppHost.AbFlexTrans.AllLanguages)
			{
				if (!first) l += ";";
				else first = false;

				l += language.FileName + ","  +language.Version ;
				if (!string.IsNullOrWhiteSpace(language.AbCoreFileName))
				{
					l += ";" + language.AbCoreFileName + "," + language.AbCoreVersion;
				}
			}

			if (!string.IsNullOrWhiteSpace(l))
			{
				data.Add("langs", l);
			}

			var lastapicall = AppHost.Keeper.GetValue(KEY_LASTAPICALL, string.Empty);
			if (!string.IsNullOrEmpty(lastapicall))
			{
			    data.Add("lastapicall", lastapicall); 
			}
		}

		/// <summary>
		/// Request parameters; Call, AddDefaultCallParameters and subclasses all add to this one
		/// collection before CallForXml posts it.
		/// </summary>
		public NameValueCollection data = new NameValueCollection();

		/// <summary>
		/// Renders data as a GET query for inspection only; CallForXml itself posts the values.
		/// </summary>
		public string GetRequestStringForTesting
		{
			get
			{
				var p = new System.Text.StringBuilder("?");
				foreach (var key in data.AllKeys)
				{
					p.AppendFormat("{0}={1}&", key, data[key]);
				}
				// Drops the trailing "&"; with no parameters it drops the "?" instead, leaving
				// just ApiUrl.
				p.Remove(p.Length - 1, 1);

				return Uri.EscapeUriString(ApiUrl + p);
			}
		}

		/// <summary>
		/// Raw text of the last API response, also returned by CallForXml.
		/// </summary>
		private string response;

		public string Response { get => response; set => response = value; }

		/// <summary>
		/// returns null on fail
		/// </summary>
		/// <returns></returns>
		private string CallForXml()
		{
			// On the retry pass the parameters are already in data, so they are not added again.
			if (!retry) AddDefaultCallParameters();
			
			var url = ApiUrl;
			try
			{
				// data starts non-null, so a POST is the normal path; a plain GET is used only if
				// a caller has set data to null.
				if (data != null)
				{
					using (WebClient client = new WebClient())
					{
						// The retry pass, or ProxyOff, clears the proxy so the request goes out
						// directly.
						if (retry || ProxyOff)
						{
							client.Proxy = null;
						}

						var r = client.UploadValues(url, "POST", data);
						response = System.Text.Encoding.UTF8.GetString(r);

						// Server-side script errors still come back as a normal response; they are
						// recorded in Problems and logged, and the text is returned unchanged.
						if (response.Contains("Parse error: ") || response.Contains("Fatal error") || response.Contains("Warning: include("))
						{
							Problems = response;
							AppHost.log("PHP PROBLEM while calling API: " + response);
						}
					}
				}
				else
				{
					using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
					{
						response = client.DownloadString(url);
					}

					if (response.Contains("Parse error: ") || response.Contains("Fatal error") || response.Contains("Warning: include("))
					{
						Problems = response;
						AppHost.log("PHP PROBLEM while calling API: " + response);
					}
				}

				return response;
			}
			catch (WebException we)
			{
				// A failure is only attributed to this request when general connectivity still
				// checks out; otherwise it is reported as a missing connection.
				if (InternetTools.IsInternetAliasGoogleReachable)
				{
					if (we.InnerException != null && we.InnerException.Message.Contains("127.0.0.1:"))
					{
						if (retry)
						{
							AppHost.log("Google Reachable, most likely a proxy error, possibly created by AntiBrowserSpy; " +
								"call to the Api script threw an exception: " + we.InnerException.Message + " /r/n " + we.StackTrace);
							Problems = "Proxy seems to create problems";
							InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);

							if (UiNotifications)
							{
								System.Windows.Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
								{
									var popup = new NetworkIssuePopup(
										new BalloonModel
										{
											UniqueIgnoreKey = "ProxyIssueGarmeToCall",
											ButtonToolTipText = LanguageStrings.Instance.EnsureInternetWorksThenTryAgain,
											Text = we.InnerException.Message
										});

									NotificationScheduler.Instance.Balloon(popup, 10000);
								}));
							}
						}
						else
						{
							// Setting retry before recursing limits this to a single extra attempt
							// and makes the repeat skip the parameter defaults and the proxy.
							retry = true;
							return CallForXml();
						}
					}
					else
					{
						AppHost.log("Google is reachable, but our script call to the Api script threw an exception: " + we.Message + " /r/n " + we.StackTrace);
						Problems = "Cannot access internet to fetch api response";
						InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);
					}
				}
				else
				{
					if (UiNotifications)
					{
						ShowNoConnectivityTryAgainBalloon();
					}
					else
					{
						Problems = "Cannot access internet to fetch api response";
					}
					InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);
					AppHost.log(we);
				}

				// Every handled WebException ends here with null; other exception types are not
				// caught and reach the caller.
				return null;
			}
		}

        /// <summary>
        /// Optional values sent as "command" and "productkey" when non-empty.
        /// </summary>
        public string Command;
        public string ProductKey;

		/// <summary>
		/// Forces requests to bypass the proxy on the first attempt.
		/// </summary>
		public bool ProxyOff { get; set; }

		/// <summary>
		/// Entry point. GuiLessMode turns off all balloons, and failures are then only recorded in
		/// Problems. Without connectivity nothing is sent and NoInternetConnectionFoundForCall
		/// fires.
		/// </summary>
		public virtual void Call(bool GuiLessMode = false)
		{
			UiNotifications = !GuiLessMode;
			// Queued log lines are sent together as one "logs" value, one line each.
			if (ReportInfoViaMail != null)
			{
				var sb = new System.Text.StringBuilder();
				foreach (var l in ReportInfoViaMail) sb.AppendLine(l);

				data.Add("logs", sb.ToString());
			}

			if (InternetTools.IsInternetAliasGoogleReachable)
			{
				var xmlresponse = CallForXml();

				if (!string.IsNullOrWhiteSpace(xmlresponse))
				{
					try
					{
						var parseddoc = XDocument.Parse(xmlresponse);

						// Commands must be children of a root element named "xml"; with another
						// root this is null and the next lines throw, which ends in the general
						// catch below.
						var xmlcommands = parseddoc.Element("xml");

						AppHost.log("Response: " + xmlcommands);

						Commands.AddRange(xmlcommands.Elements());

						// Commands are put into the order given by CommandComparison before
						// HandleCommands walks them.
						Commands.Sort(new CommandComparison<XElement>());
						HandleCommands();
					}
					catch (XmlException e)
					{
						Problems = null;
						// An HTML page instead of XML usually means the server script for this
						// application name does not exist or the name was never set, and the
						// message tells which.
						if (xmlresponse.StartsWith("<!DOCTYPE html>") && xmlresponse.Contains("washandgo"))
						{
							if (string.IsNullOrWhiteSpace(AppHost.AppSettings.AppName))
							{
								Problems = "EXCEPTION: AppHost.AppSettings.AppName is null, you have to initialize G before starting your unittest. Just derive your UnitTest-Class from AbAppInitializationBaseTest.";
							}
							else
							{
								Problems = "EXCEPTION: Most likely your .php script wasn't found because you didn't create it yet under " + GarmeToUrl + AppHost.AppSettings.AppName.ToLower();
							}
						}
						else
						{
							Problems = "EXCEPTION: The XML under " + GarmeToUrl + " couldn't be parsed correctly (most likely at least) - Exception: " + e;
						}

						// Without a build ID the problem is shown in a message box; when one is
						// set it is only logged, so unattended runs are not blocked.
						if (string.IsNullOrEmpty(AppHost.AppSettings.HudsonBuildID))
						{
							MessageBox.Show(Problems);
						}
						else
						{
							AppHost.log(Problems);
						}
					}
					catch (Exception e)
					{
						AppHost.log(e);
						// An earlier, more specific Problems text is kept rather than overwritten.
						if (string.IsNullOrEmpty(Problems)) Problems = "Exception in AbAbiCall.Call " + e.ToString();
					}
				}
			}
			else
			{
				if (UiNotifications)
				{
					ShowNoConnectivityTryAgainBalloon();
				}
				else
				{
					Problems = "Cannot access internet to fetch api response";
				}
				InvokeNoInternetConnectionFoundForCall(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Shows a connection-problem balloon on the UI thread. Its button closes the balloon and
		/// starts a fresh GarmeToCall with notifications on, on a thread-pool thread, so the UI is
		/// not blocked by the request.
		/// </summary>
		private void ShowNoConnectivityTryAgainBalloon()
		{
			AppHost.log("Putting out a connection problem balloon"); 
			if (UiNotifications )
			{
				Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
				{
					var popup = new NetworkIssuePopup(
						new BalloonModel
						{
							UniqueIgnoreKey = "NetworkIssueGarmeToCall",
							ButtonToolTipText = LanguageStrings.Instance.EnsureInternetWorksThenTryAgain,
							Text = LanguageStrings.Instance.NetworkIssueText,
							ButtonCommand = new DelegateCommand(
								param =>
								{
									NotificationScheduler.Instance.CloseBalloon();
									ThreadPool.QueueUserWorkItem(e =>
									{
										new GarmeToCall().Call(false);
									});
								})
						});

					NotificationScheduler.Instance.Balloon(popup, 20000);
				}));
			}
		}

		/// <summary>
		/// Subscribes the completion handlers first, then dispatches each command by element name.
		/// DownloadOfFileCompleted gets GarmeToCall_DownloadOfFileCompleted here, which the
		/// download handlers rely on when they attach DownloadOfFileCompleted.Invoke.
		/// </summary>
		protected virtual void HandleCommands()
		{
			DownloadOfFileCompleted += GarmeToCall_DownloadOfFileCompleted;
			// When the whole call finishes with UI on, a balloon lists the newly loaded files. It
			// waits 300 ms on the raising thread first.
			ApiCallFinished += (sender, e) =>
			{
				Thread.Sleep(300);

				if (UiNotifications)
				{
					Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
					{
						if (NewFilesWereLoadedToTheFollowingPaths.Count > 0)
						{
							var popup = new DefaultNotificationPopup();
							var balloonmodel = new BalloonModel();

							// check if language file was loaded: use flag from that file and don't show anything else
							var imagepath = Helper.CreateAbGuiImagePackUri("en.uk.lang.png");

							// Picks the balloon image: an entry containing "nfo.plist" stops the
							// search, a file with a matching image resource replaces the default,
							// and the current language's file wins outright.
							foreach (var p in NewFilesWereLoadedToTheFollowingPaths)
							{
								var filename = Path.GetFileName(p);
								if (filename != null && filename.Contains("nfo.plist"))
								{
									break;
								}

								var imagepath2 = Helper.CreateAbGuiImagePackUri(filename);
								if (Helper.IsResourceExists(imagepath2))
								{
									imagepath = imagepath2;
									var ln = AppHost.Language.FileName;
									if (filename != null && filename.Contains(ln)) break;
								}
							}

							balloonmodel.ImageSourcePath = imagepath;


							var names = new System.Text.StringBuilder();
							names.AppendLine();
							names.AppendLine();
							var j = 0;
							foreach (var p in NewFilesWereLoadedToTheFollowingPaths)
							{
								// At most three existing file names are listed; a fourth path
								// after them adds "..." instead.
								if (j > 2)
								{
									names.AppendLine("...");
									break;
								}
								if (File.Exists(p))
								{
									names.AppendLine(new FileInfo(p).Name);
									j++;
								}
							}

							balloonmodel.Text = LanguageStrings.Instance.LanguageFileUpdated + names;
							balloonmodel.IsMainButtonVisible = false;
							AppHost.log(balloonmodel.Text);
							balloonmodel.UniqueIgnoreKey = "default.ignorelanguageUpdatedNotifications";
							popup.DataContext = balloonmodel;

							NotificationScheduler.Instance.Balloon(popup, 4500);
						}
					}));
				}
			};
			foreach (var e in Commands)
			{
				// Once a hard update was accepted, the remaining commands are skipped.
				if (HardUpdate) break;

				if (e.Name == "TextMessage")
				{
					HandleElementTextMessage(e);
				}
				else if (e.Name == "DownloadInfoFileFrom")
				{
					HandleDownloadInfoFileFrom(e);
				}
				else if (e.Name == "UpdateAvailableAt")
				{
					HandleElementUpdateAvailableAt(e);
				}
				else if (e.Name == "Promotions")
				{
					HandleElementPromotions(e);
				}
				else if (e.Name == "DownloadLangFileFrom")
				{
					HandleLangDownloadFrom(e);
				}
				else if (e.Name == "DownloadFileFrom")
				{
					HandleDownloadFrom(e);
				}
				else if (e.Name == "DownloadFromAndStartFile")
				{
					HandleDownloadFromAndStartFile(e);
				}
				else if (e.Name == "UpdateAfterAskingUser")
				{
					HandleUpdateAfterAskingUser(e);
				}
				else
				{
					UnhandledElement(e);
				}
			}

			var d = DateTime.Now;
			// Stored with the current culture's default format and sent back unchanged as
			// "lastapicall".
			AppHost.Keeper.SetEntry(KEY_LASTAPICALL, d.ToString());
			AppHost.log("Last API Call made at " + d);

			// A language file was written, so the translation engine is rebuilt to load it.
			if (abflexTransNeedsUpdating)
			{ 
                AppHost.AbFlexTrans = new AbFlexTrans.AbFlexTrans(AppHost.GetLocalAppDataPath());
			}
			// no new downloads were started, or they all completed while the commands were handled
			commandsHandled = true;
			// If downloads are still running, the last GarmeToCall_DownloadOfFileCompleted raises
			// ApiCallFinished instead.
			if (DownloadCounter <= 0)
			{
				InvokeApiCallFinished(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Set when the user accepts a hard update; stops the command loop and lets downloaded
		/// installers start regardless of UI mode.
		/// </summary>
		protected bool HardUpdate { get; set; }

		/// <summary>
		/// Shows at most one promotion per day, and never on the install day. Candidates are active
		/// now, not ignored, and among them the one shown least often wins.
		/// </summary>
		private void HandleElementPromotions(XElement xml)
		{
			if (AppHost.FirstInstallDateTime.Date == DateTime.Now.Date)
			{
				AppHost.log("Skipping Promos, just installed");
				return; // dont show promos directly after installation
			}

			var now = DateTime.Now;
			var possiblepromos = new List<Promotion>();


			// stores wether we displayed a promo today or not
			var apisk = new SettingsKeeper(AbSettingsKeeper.Managers.ManagerType.AsPartOfWashAndGo, "GarmeTo", true);
			var k = apisk.GetValue(Promotion.KEY_LASTPROMOTIONSHOWN, "");

			var ignoredpromos = apisk.GetEntriesThatStartWith("IgnoreNotification.");

			if (!string.IsNullOrEmpty(k))
			{
				try
				{
					// An unparsable stored date is ignored and promotions are shown as if none had
					// been shown today.
					var date = DateTime.Parse(k, CultureInfo.InvariantCulture);
					if (date.Date == DateTime.Now.Date)
					{
						// we already displayed a promo today
						return;
					}
				}
				catch (Exception)
				{
				}
			}


			foreach (var x in xml.Elements("Promo"))
			{
				var promo = new Promotion(x);

				// Both bounds are exclusive; a promotion starting exactly now is not yet shown.
				if (promo.from < now && promo.until > now)
				{
					var uniqueKeyAlreadyExists = false;

					// A promotion is dropped when an entry "IgnoreNotification." plus its target
					// URL exists.
					foreach (var ignoredpromo in ignoredpromos)
					{
                        if(ignoredpromo.Key == "IgnoreNotification." + promo.targetUrl)
                        {
							uniqueKeyAlreadyExists = true;
						}
                    }
					
					if (!uniqueKeyAlreadyExists)
					{
						possiblepromos.Add(promo);
					}
				}
			}

			// find chosen promo - the one with the lowest show value
			Promotion chosenpromo = null;
			int chosenpromovalue = 0;

			foreach (var x in possiblepromos)
			{
				if (chosenpromo == null)
				{
					chosenpromo = x;
					chosenpromovalue = apisk.GetValue(x.ShownTimesKeyString, 0);
				}
				else
				{
					var prevalue = apisk.GetValue(x.ShownTimesKeyString, 0);
					// Strict comparison keeps the earlier promotion on ties, e.g. counts 3, 1, 1
					// choose the second.
					if (chosenpromovalue > prevalue)
					{
						chosenpromo = x;
						chosenpromovalue = prevalue;
					}
				}
			}


			if (chosenpromo != null)
			{
				var filename = Path.GetFileName(chosenpromo.imageUrl);
				if (filename != null)
				{
					var temppath = Path.Combine(Path.GetTempPath(), filename);

					var client = new WebClient();

					// The balloon is built only after the image has downloaded to the temp folder.
					// The shown count and last-shown date are updated even when UI notifications
					// are off.
					client.DownloadFileCompleted += (e, a) => {
						client.Dispose();
						if (UiNotifications)
						{
							Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
							{
								var balloonmodel = new BalloonModel();
								balloonmodel.ImageSourcePath = temppath;
								balloonmodel.IsMainButtonVisible = true;
								balloonmodel.UniqueIgnoreKey = chosenpromo.IgnoreKey;

								balloonmodel.ButtonCommand = new DelegateCommand(p =>
								{
									Process.Start(chosenpromo.targetUrl);
									NotificationScheduler.Instance.CloseBalloon();
								});

								balloonmodel.IgnoreButtonCommand = new DelegateCommand(
									p =>
									{
										// Stores the ignore entry under the promotion's IgnoreKey
										// so the user can opt out of it.
										apisk.SetEntry("IgnoreNotification." + chosenpromo.IgnoreKey, true);
										NotificationScheduler.Instance.CloseBalloon();
									});


								PromotionNotificationPopup popup = new PromotionNotificationPopup();
								popup.DataContext = balloonmodel;

								NotificationScheduler.Instance.Balloon(popup, 0);
							}));
						}
						// Uses the count read during selection plus one, e.g. 1 becomes 2.
						apisk.SetEntry(chosenpromo.ShownTimesKeyString, chosenpromovalue + 1);
						apisk.SetEntry(Promotion.KEY_LASTPROMOTIONSHOWN, DateTime.Now.ToString(CultureInfo.InvariantCulture));
					};
					client.DownloadFileAsync(new Uri(chosenpromo.imageUrl), temppath);
				}
			}
		}

		/// <summary>
		/// Returns true whenever a "hard" attribute is present and hard updates are not ignored,
		/// whatever the user answers, so callers skip their normal update notice. On Yes, an .exe
		/// URL is downloaded and started, anything else is opened, and the app is set to close
		/// after downloads. On No, the user can turn off hard updates for good.
		/// </summary>
		private bool CheckForHardUpdate(XElement xml, string urlToDownload = null)
		{
			var hard = xml.Attribute("hard"); // optional
			if (hard != null && !AppHost.Keeper.GetValue(KEY_IGNOREHARDUPDATE, false))
			{
				if (urlToDownload == null) urlToDownload = xml.Value;
				var r = MessageBox.Show(LanguageStrings.Instance.HardUpdate, AppHost.AppSettings.AppName, MessageBoxButton.YesNo);

				if (r == MessageBoxResult.Yes)
				{
					if (urlToDownload.EndsWith(".exe"))
					{
						HandleDownloadFromAndStartFile(xml);
					}
					else
					{
						Process.Start(urlToDownload);
					}
					CloseAfterDownloadsCompleted = true;
					HardUpdate = true;
				}
				else
				{
					var r2 = MessageBox.Show(LanguageStrings.Instance.HardUpdateIgnore, AppHost.AppSettings.AppName, MessageBoxButton.YesNo);
					if (r2 == MessageBoxResult.Yes)
					{
						AppHost.Keeper.SetEntry(KEY_IGNOREHARDUPDATE, true);
					}
				}

				return true;
			}

			return false;
		}

        /// <summary>
        /// Public result that a caller can read after Call to see whether the server offered an
        /// update.
        /// </summary>
        public bool updateWasFound;


		/// <summary>
		/// Set when a language file was written; makes HandleCommands rebuild AppHost.AbFlexTrans.
		/// </summary>
		bool abflexTransNeedsUpdating;

		private void HandleUpdateAfterAskingUser(XElement xml)
		{
			// Marks an update as found even when no notice is shown below.
			updateWasFound = true;

			if (CheckForHardUpdate(xml)) return;

			if (!UiNotifications) return;
			// Without automatic updates, the balloon appears only for a check the user started.
			if (!AppHost.AutomaticUpdatesEnabled && !IsManualUpdateCheck) return;

			var versionAvailable = ExtractVersionFromXml(xml, out var version);

			Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
			{
				var popup = new UpdateAvailablePopup();
				var balloonmodel = new BalloonModel();
				balloonmodel.Text = LanguageStrings.Instance.NeueVersion + ": " + version;
				// Keying on the version lets an ignored update come back when a newer version is
				// offered.
				balloonmodel.UniqueIgnoreKey = "Version" + version;
				balloonmodel.ButtonCommand = new DelegateCommand(
					param =>
					{
						NotificationScheduler.Instance.CloseBalloon();
						// Installing downloads the installer, starts it and closes the app once
						// downloads finish.
						HandleDownloadFromAndStartFile(xml);
						CloseAfterDownloadsCompleted = true;
					});
				balloonmodel.ButtonToolTipText = LanguageStrings.Instance.InstallButtonTooltip;
				balloonmodel.ButtonText = LanguageStrings.Instance.InstallUpdate;

				// The ignore button exists only when the server named a version, because the
				// ignore key is tied to it.
				if (versionAvailable)
				{
					balloonmodel.IgnoreButtonCommand = new DelegateCommand(
						param =>
						{
							var r = MessageBox.Show(string.Format(LanguageStrings.Instance.IgnoreVersionXwhenLookingForAutoUpdates, version),
								AppHost.AppSettings.AppName + " - " + LanguageStrings.Instance.ConfirmAction, MessageBoxButton.YesNo);
							if (r == MessageBoxResult.Yes)
							{
								balloonmodel.IgnoreThisBalloonInTheFuture();
								NotificationScheduler.Instance.CloseBalloon();
							}
						});
					balloonmodel.ButtonIgnoreUpdateToolTip = string.Format(LanguageStrings.Instance.IgnoreVersionXwhenLookingForAutoUpdates,
						version);
				}
				else
				{
					balloonmodel.IsButtonIgnoreUpdateVisible = false;
				}

				popup.DataContext = balloonmodel;

				NotificationScheduler.Instance.Balloon(popup, 60000);
			}));
		}

		/// <summary>
		/// True whenever the "version" attribute is non-empty, even if parsing fails and the value
		/// stays 0, e.g. "3.5" gives true and 3.5, "x" gives true and 0.
		/// </summary>
		private static bool ExtractVersionFromXml(XElement xml, out double versionDouble)
		{
			var versionAvailable = false;
			versionDouble = 0D;
			if (xml.Attribute("version") != null && !string.IsNullOrEmpty(xml.Attribute("version").Value))
			{
				versionAvailable = true;
				double.TryParse(xml.Attribute("version").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out versionDouble);
			}

			return versionAvailable;
		}


		/// <summary>
		/// Starts an asynchronous download into the local app-data folder and counts it in
		/// DownloadCounter. The path is recorded right away, before the download finishes.
		/// </summary>
		private void HandleDownloadFrom(XElement xml)
		{
			var url = xml.Value;
			if (InternetTools.IsValidUrl(url))
			{
				var applURL = AppHost.GetLocalAppDataPath();
				// Concatenated without a separator, so GetLocalAppDataPath must end with one for
				// the file to land inside that folder.
				applURL += Path.GetFileName(url); // append filename to new url

				DownloadCounter++;
				try
				{
					var client = new WebClient();
					// The public event is forwarded first, which decrements DownloadCounter
					// through the handler HandleCommands attached; the client is disposed
					// afterwards.
					client.DownloadFileCompleted += DownloadOfFileCompleted.Invoke;
					client.DownloadFileCompleted += (s, a) => client.Dispose();
					client.DownloadFileAsync(new Uri(url), applURL);
					NewFilesWereLoadedToTheFollowingPaths.Add(applURL);
				}
				catch (Exception e)
				{
					// A download that failed to start is taken back out of the count.
					DownloadCounter--;
					AppHost.log(e);
				}
			}
		}

		/// <summary>
		/// handle .info-File download and update
		/// </summary>
		/// <param name="xml"></param>
		private void HandleDownloadInfoFileFrom(XElement xml)
		{
			var url = xml.Value;
			if (InternetTools.IsValidUrl(url))
			{
				var applURL = AppHost.GetLocalAppDataPath();
				var filename = Path.GetFileName(url);
				applURL += filename; // append filename to new url

				// This download runs synchronously, so the count is raised and lowered around it
				// within this method.
				DownloadCounter++;
				try
				{
					var oldVersion = AppHost.UpdateInfo.InfoVersion;

					using (var client = new WebClient())
					{
						client.DownloadFileCompleted += DownloadOfFileCompleted.Invoke;

						client.DownloadFileCompleted += DownloadOfInfoFileCompleted;
						client.DownloadFile(new Uri(url), applURL);
					}

					DownloadCounter--;
					AppHost.UpdateInfo.Update();

					// UpdatedInfoFile fires only when reloading the info file changed its version
					// number.
					if (oldVersion != AppHost.UpdateInfo.InfoVersion)
					{
						InvokeUpdatedInfoFile(EventArgs.Empty);
					}
				}
				catch (Exception e)
				{
					DownloadCounter--;
					AppHost.log(e);
				}
			}
		}
		public event EventHandler UpdatedInfoFile;
		public void InvokeUpdatedInfoFile(EventArgs e)
		{
			UpdatedInfoFile?.Invoke(this, e);
		}

		private void DownloadOfInfoFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			UpdateableInfoProvider.Instance.Update();
		}

		/// <summary>
		/// Downloads an installer to the temp folder, restricted to URLs passing the stricter host
		/// check. Once it exists it is started, and the download counter is lowered.
		/// </summary>
		private void HandleDownloadFromAndStartFile(XElement xml)
		{
			var url = xml.Value;
			if (InternetTools.IsValidAlnetorObrotiaUrl(url))
			{
				var applURL = Path.GetTempPath();
				var filename = Path.GetFileName(url);
				applURL += filename;

				DownloadCounter++;
				try
				{
					var client = new WebClient();
					client.DownloadFileCompleted += (e, args) =>
					{
						client.Dispose();
						try
						{
							if (File.Exists(applURL))
							{
								var hard = xml.Attribute("hard");

								// With UI off, the file is still started for an accepted hard
								// update or a "hard" command.
								if (UiNotifications || HardUpdate || hard != null)
								{
									Process.Start(applURL);
								}
								GarmeToCall_DownloadOfFileCompleted(applURL, EventArgs.Empty);
							}
						}
						catch (Exception e2)
						{
							AppHost.log(e2);
						}
					};

					client.DownloadFileAsync(new Uri(url), applURL);
					NewFilesWereLoadedToTheFollowingPaths.Add(applURL);
				}
				catch (Exception e)
				{
					AppHost.log(e);
					DownloadCounter--;
				}
			}
		}

		/// <summary>
		/// Shows the message text as a balloon, optionally dismissible for good via "ignorekey" and
		/// limited via "timeskey" with "showOnlyTimes". A message marked "hard" is only logged when
		/// UI notifications are off.
		/// </summary>
		protected virtual void HandleElementTextMessage(XElement xml)
		{
			var text = xml.Value;
			if (!string.IsNullOrWhiteSpace(text) && (UiNotifications || xml.Attribute("hard") == null))
			{
				Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
				{
					var popup = new DefaultNotificationPopup();
					var balloonmodel = new BalloonModel();
					balloonmodel.Text = xml.Value;
					if (xml.Attribute("ignorekey") != null && !string.IsNullOrEmpty(xml.Attribute("ignorekey").Value))
					{
						balloonmodel.UniqueIgnoreKey = "TextMessageIgnore." + xml.Attribute("ignorekey").Value;
					}


					// Stays -2 unless both attributes are present; only a positive value is saved
					// below.
					var timesShownKey = -2; // -1 is for always showing that message
					var timesShownValueKey = "TextMessageTimesKey." + (xml.Attribute("timeskey") != null ? xml.Attribute("timeskey").Value : null);

					if (xml.Attribute("timeskey") != null &&
						!string.IsNullOrEmpty(xml.Attribute("timeskey").Value) &&
						xml.Attribute("showOnlyTimes") != null &&
						!string.IsNullOrEmpty(xml.Attribute("showOnlyTimes").Value))
					{
						// An unparsable limit leaves -1, which means no limit, while the show
						// count is still tracked.
						var shownTimesValue = -1;
						try
						{
							shownTimesValue = int.Parse(xml.Attribute("showOnlyTimes").Value);
						}
						catch (Exception)
						{
						}

						// With limit 2 and a stored count of 1 the message shows and 2 is stored;
						// on the next call 2 >= 2 suppresses it.
						timesShownKey = AppHost.Keeper.GetValue(timesShownValueKey, -2);

						// show only x times
						if (shownTimesValue >= 0 && timesShownKey >= shownTimesValue) return; // ready - not to show again

						if (timesShownKey < 0) timesShownKey = 0;

						timesShownKey++;
					}


					popup.DataContext = balloonmodel;
                    NotificationScheduler.Instance.Balloon(popup, 0);


					// register show
					if (timesShownKey > 0)
					{
						AppHost.Keeper.SetEntry(timesShownValueKey, timesShownKey);
					}
				}));
			}
			else
			{
				AppHost.log("UINotifications off: TextMessage from API: " + xml.Value);
			}
		}

		/// <summary>
		/// Opens the given URL in the browser instead of downloading when the user accepts.
		/// updateWasFound here depends on a version attribute being present, unlike
		/// HandleUpdateAfterAskingUser.
		/// </summary>
		protected virtual void HandleElementUpdateAvailableAt(XElement xml)
		{
			if (xml != null)
			{
				var urlToDownload = xml.Value;
				if (!string.IsNullOrWhiteSpace(urlToDownload))
				{
					if (CheckForHardUpdate(xml, urlToDownload)) return;

					updateWasFound = ExtractVersionFromXml(xml, out var version);

					if (UiNotifications)
					{
						if (AppHost.AutomaticUpdatesEnabled || IsManualUpdateCheck)
						{
							if (updateWasFound)
							{
								Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
								{
									var popup = new UpdateAvailablePopup();
									var balloonmodel = new BalloonModel();
									balloonmodel.ButtonCommand = new DelegateCommand(
										param =>
										{
											Process.Start(urlToDownload);
											NotificationScheduler.Instance.CloseBalloon();
										});
									balloonmodel.ButtonToolTipText = LanguageStrings.Instance.DownloadFromLoginAreaTooltip;
									balloonmodel.ButtonText = LanguageStrings.Instance.GoToWebLoginArea;
									balloonmodel.Text = LanguageStrings.Instance.NeueVersion + ": " + version;
									// using version as unique key enables the possibility of having the same message again with a later version
									balloonmodel.UniqueIgnoreKey = "Version" + version;
									popup.DataContext = balloonmodel;

									NotificationScheduler.Instance.Balloon(popup, 0);
								}));
							}
						}
					}
				}
			}
		}

		public bool IsManualUpdateCheck { get; set; }

		/// <summary>
		/// Builds a language file from the URL, writes it into the language folder, creating the
		/// folder first, and flags the translation engine for a rebuild. Errors are only logged, so
		/// one bad file does not stop the other commands.
		/// </summary>
		private void HandleLangDownloadFrom(XElement xml)
		{
			try
			{
				var url = xml.Value;
				if (InternetTools.IsValidUrl(url))
				{
					var lang = new LanguageInfo(new Uri(url));

					if (!Directory.Exists(AppHost.GetLocalAppDataLangPath()))
					{
						Directory.CreateDirectory(AppHost.GetLocalAppDataLangPath());
					}
					lang.FilePath = Path.Combine(AppHost.GetLocalAppDataLangPath(), lang.FileName);
					AbFlexTrans.AbFlexTrans.WriteToFile(lang, lang.FilePath);
					NewFilesWereLoadedToTheFollowingPaths.Add(lang.FilePath);
					abflexTransNeedsUpdating = true;
				}
			}
			catch (Exception e)
			{
				AppHost.log(e);
			}
		}

		/// <summary>
		/// Hook for commands with unknown names; empty by default, for derived classes to override.
		/// </summary>
		protected virtual void UnhandledElement(XElement xml)
		{
			
		}

		#region List of the new or updated filepaths
		/// <summary>
		/// Paths of files written or being downloaded during this call, listed in the finish
		/// balloon; the property creates the list on first use.
		/// </summary>
		public List<string> _newFilesWereLoadedToTheFollowingPaths;
		public List<string> NewFilesWereLoadedToTheFollowingPaths
		{
			get
			{
				if (_newFilesWereLoadedToTheFollowingPaths == null) _newFilesWereLoadedToTheFollowingPaths =
					 new List<string>();
				return _newFilesWereLoadedToTheFollowingPaths;
			}
		}
		#endregion
        
		/// <summary>
		/// Child elements of the response root, filled by Call and walked by HandleCommands.
		/// </summary>
		protected List<XElement> Commands = new List<XElement>();
		
		/// <summary>
		/// Number of started downloads that have not yet reported completion.
		/// </summary>
		int DownloadCounter;
		/// <summary>
		/// Set at the end of HandleCommands, so a download finishing earlier does not raise
		/// ApiCallFinished too soon.
		/// </summary>
		bool commandsHandled;
		/// <summary>
		/// Set by an accepted update; the app shuts down once no downloads remain.
		/// </summary>
		bool CloseAfterDownloadsCompleted;
        /// <summary>
        /// Cleared by Call in GUI-less mode; every balloon and the automatic shutdown check it.
        /// </summary>
        private bool UiNotifications = true;

		/// <summary>
		/// Runs once per finished download. When the count reaches zero after all commands were
		/// handled, ApiCallFinished fires, and with a pending update close and UI on the
		/// application shuts down after 500 ms on the UI thread.
		/// </summary>
		private void GarmeToCall_DownloadOfFileCompleted(object sender, EventArgs e)
		{
			DownloadCounter--;
			// the last download started by the commands ends the call
			if (DownloadCounter <= 0 && commandsHandled) InvokeApiCallFinished(EventArgs.Empty);
			if (DownloadCounter <= 0 && CloseAfterDownloadsCompleted && UiNotifications)
			{
				Application.Current.Dispatcher.BeginInvoke((ThreadStart)(() =>
				{
					Thread.Sleep(500);
					Application.Current.Shutdown();
				}));
			}
		}

		/// <summary>
		/// Text of the last problem found, or null; read by callers after Call, mainly in GUI-less
		/// mode.
		/// </summary>
		public string Problems;

		/// <summary>
		/// Marks the single proxy-free retry in CallForXml; it stays set for later calls on this
		/// instance.
		/// </summary>
		bool retry;

		public event EventHandler ApiCallFinished;
		public void InvokeApiCallFinished(EventArgs e)
		{
			ApiCallFinished?.Invoke(this, e);
		}

		public event EventHandler NoInternetConnectionFoundForCall;
		public void InvokeNoInternetConnectionFoundForCall(EventArgs e)
		{
			NoInternetConnectionFoundForCall?.Invoke(this, e);
		}

		public event EventHandler DownloadOfFileCompleted;

		/// <summary>
		/// Lines sent together as the "logs" parameter when set before Call.
		/// </summary>
		public Queue<string> ReportInfoViaMail { get; set; }

        public NewMajorVersionDefinedBy UpdateVersionDefinedBy = 
            NewMajorVersionDefinedBy.HigherAppYearAndMajorVersionNumber;

	    /// <summary>
	    /// Makes the server see a fixed install age of 100 days.
	    /// </summary>
	    public bool ForceUpdate { get; set; }
	}
}
