/*
 * Runs a modal WPF window that either signs in to an existing account or creates a new one, and
 * passes the resulting Account back through two static helpers. Two checkboxes act as an exclusive
 * toggle: checking one enables its panel's inputs and starts a storyboard, and that storyboard's
 * Completed handler then disables the other panel's inputs. The login button calls register or
 * login. On success, each sets User and calls App.MainWindow.Registration before setting
 * DialogResult to true, which closes the dialog. Label texts come from App.Config.Language and are
 * refreshed whenever the language changes while the window is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Net;
using System.Web;

using Picolino.Api;
using AbCommons.Enums;

namespace Picolino.Dialog {
	/// <summary>
	/// Interaction logic for Login.xaml
	/// </summary>
	public partial class Login : Window {
		public Account User { get; set; }

		/// <summary>
		/// The Checked handlers test these for null, so a Checked event raised before the
		/// constructor assigns them only unchecks the other box.
		/// </summary>
		private Storyboard m_newToOld;
		private Storyboard m_oldToNew;

		public Login() {
			InitializeComponent();

			m_newToOld = this.FindResource("NewToOld") as Storyboard;
			m_oldToNew = this.FindResource("OldToNew") as Storyboard;
			m_newToOld.Completed += m_newToOld_Completed;
			m_oldToNew.Completed += m_oldToNew_Completed;

			// The delegate is kept in a local so that the exact same instance can be detached on
			// Closed; otherwise App.Config would keep referencing and updating the closed window.
			EventHandler languageChanged = (param0, param1) => setLang();
			App.Config.LanguageChanged += languageChanged;
			Closed += (param0, param1) => App.Config.LanguageChanged -= languageChanged;
			setLang();

			// Under a Lite license the new-account option is unchecked and disabled, so only
			// signing in to an existing account is possible.
			if (App.LicenseType == LicenseTypeEnum.Lite) {
				m_newUserCheckBox.IsChecked = false;
				m_newUserCheckBox.IsEnabled = false;
				m_oldUserCheckBox.IsEnabled = true;
			} else {
				m_newUserCheckBox.IsChecked = true;
				m_oldUserCheckBox.IsChecked = false;
			}
		}

		/// <summary>
		/// Returns null when the dialog is cancelled. When App.PIC250MAXUPLOAD is set, it sends a
		/// web request carrying the URL-encoded email and then calls Lookup on the account again.
		/// Exceptions from either call reach the caller.
		/// </summary>
		public static Account GetUserByDialog() {
			Account user = null;
			var login = new Login();
			if (login.ShowDialog() == true) {
				if (App.PIC250MAXUPLOAD) {
					using (var wc = new WebClient()) {
						wc.DownloadString(string.Format("http://photoshare.example/api/1/set_max_upload.php?email={0}&max=250&API_KEY=YOUR_API_KEY", HttpUtility.UrlEncode(login.User.Email)));

						login.User.Lookup();
					}
				}
				user = login.User;
			}
			return user;
		}

		public static Account GetUserByPremiumDialog() {
			Account user = null;
			Login login = new Login();

			// Each time a sign-in yields an account whose UploadLimit is not 0, a message is shown
			// and a fresh dialog is opened. The loop ends on cancel or when UploadLimit is 0.
			while (login.ShowDialog() == true && login.User.UploadLimit != 0) {
				MessageBox.Show(App.Config.Language.GetEntry("pico.msg.use.premium.account"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				login = new Login();
			}
			// After a cancel, this is the User of the last dialog, which is null unless that
			// dialog got as far as assigning it.
			user = login.User;

			return user;
		}

		private void setLang() {
			// The bare catch means that a failing lookup leaves that label and all later labels
			// unchanged.
			try {
				m_title.Text = App.Config.Language.GetEntry("pico.login.title");
				m_info.Text = App.Config.Language.GetEntry("pico.login.info");
				m_newUserCheckBox.Content = App.Config.Language.GetEntry("pico.login.new.account");
				m_oldUserCheckBox.Content = App.Config.Language.GetEntry("pico.login.old.account");
				m_newEmailText.Text = App.Config.Language.GetEntry("pico.login.email");
				m_emailText.Text = App.Config.Language.GetEntry("pico.login.email");
				m_newPasswordText.Text = App.Config.Language.GetEntry("pico.login.password");
				m_newPassword2Text.Text = App.Config.Language.GetEntry("pico.login.password2");
				m_passwordText.Text = App.Config.Language.GetEntry("pico.login.password");
				m_lostPassword.Text = App.Config.Language.GetEntry("pico.login.lost.password");
				m_loginButtonText.Text = App.Config.Language.GetEntry("pico.login.go");
			} catch {
			}
		}

		void m_oldToNew_Completed(object sender, EventArgs e) {
			m_email.IsEnabled = false;
			m_password.IsEnabled = false;
			m_lostPassword.IsEnabled = false;
		}

		void m_newToOld_Completed(object sender, EventArgs e) {
			m_newEmail.IsEnabled = false;
			m_newPassword.IsEnabled = false;
			m_newPassword2.IsEnabled = false;
		}

		/// <summary>
		/// The inputs are enabled before the animation starts so they are usable once shown. This
		/// storyboard's Completed handler then disables the new-account inputs.
		/// </summary>
		private void m_oldUserCheckBox_Checked(object sender, RoutedEventArgs e) {
			m_newUserCheckBox.IsChecked = false;
			if (m_newToOld != null) {
				m_email.IsEnabled = true;
				m_password.IsEnabled = true;
				m_lostPassword.IsEnabled = true;
				m_newToOld.Begin(this);
			}
		}

		private void m_newUserCheckBox_Checked(object sender, RoutedEventArgs e) {
			m_oldUserCheckBox.IsChecked = false;
			if (m_oldToNew != null) {
				m_newEmail.IsEnabled = true;
				m_newPassword.IsEnabled = true;
				m_newPassword2.IsEnabled = true;
				m_oldToNew.Begin(this);
			}
		}

		private void m_loginButton_Click(object sender, RoutedEventArgs e) {
			// When neither box is checked, this also falls through to login.
			if (m_newUserCheckBox.IsChecked == true) {
				register();
			} else {
				login();
			}
		}

		private void login() {
			if (string.IsNullOrWhiteSpace(m_email.Text)) {
				MessageBox.Show(App.Config.Language.GetEntry("pico.login.enter.email.address"));
				return;
			}
			if (string.IsNullOrWhiteSpace(m_password.Password)) {
				MessageBox.Show(App.Config.Language.GetEntry("pico.login.enter.password"));
				return;
			}

			try {
				login(m_email.Text, m_password.Password);
				DialogResult = true;
			} catch (WebException e) {
				// An HTTP 401 is treated as wrong credentials. Every other web error goes to the
				// generic exception dialog.
				if (e.Response != null && (e.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized) {
					MessageBox.Show(App.Config.Language.GetEntry("pico.msg.user.or.pw.wrong"), "", MessageBoxButton.OK, MessageBoxImage.Hand);
				} else {
					ExceptionDialog.Show(e);
				}
			} catch (System.Net.Sockets.SocketException e) {
				ExceptionDialog.Show(e);
			} catch (Exception e) {
				ExceptionDialog.Show(e);
			}
		}

		private void login(string email, string password) {
			Account user = new Account(email, password);
			// If Lookup throws, User is left unset and Registration is not called.
			user.Lookup();
			this.User = user;

			App.MainWindow.Registration(email);
		}

		private void register() {
			if (string.IsNullOrWhiteSpace(m_newEmail.Text) || !AbCommons.Internet.InternetTools.IsEmailValid(m_newEmail.Text)) {
				MessageBox.Show(App.Config.Language.GetEntry("pico.login.enter.email.address"));
				return;
			}
			if (string.IsNullOrWhiteSpace(m_newPassword.Password)) {
				MessageBox.Show(App.Config.Language.GetEntry("pico.login.enter.password"));
				return;
			}
			if (m_newPassword.Password != m_newPassword2.Password) {
				MessageBox.Show(App.Config.Language.GetEntry("pico.login.enter.password2"));
				return;
			}

			try {
				this.User = Account.Create(m_newEmail.Text, m_newPassword.Password);

				App.MainWindow.Registration(m_newEmail.Text);
				DialogResult = true;
			} catch (AccountExistsException) {
				try {
					login(m_newEmail.Text, m_newPassword.Password);
					DialogResult = true;
				} catch {
					MessageBox.Show(App.Config.Language.GetEntry("pico.error.account.exists"));
				}
			} catch (Exception e) {
				ExceptionDialog.Show(e);
			}
		}

		private void m_lostPassword_Click(object sender, MouseButtonEventArgs e) {
			// Passes Utils.CreateProcess an address built from the URL-encoded existing-account
			// email, which may be empty, and the current language's culture name.
			Utils.CreateProcess(string.Format("http://photoshare.example/api/1/forgotten.php?email={0}&lang={1}", HttpUtility.UrlEncode(m_email.Text), App.Config.Language.LanguageCultureName));
		}
	}
}
