/*
 * Holds the program's user-visible texts as settable string properties and keeps one shared
 * instance that data-binding listeners can observe through INotifyPropertyChanged. Every fill
 * passes the class type, the instance and Prefix to LanguageFactory.FillInstance. After a fill,
 * PropertyChanged is raised once per public instance property name, so listeners reread every
 * text. The first read of Instance creates the shared object and subscribes to
 * AppHost.CurrentLanguageChanged, so later language changes act on that shared object.
 */
namespace GarmeTo
{
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    using BelbeTia;

    public class LanguageStrings : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled by reflection when each object is built. It holds only public instance
        /// properties, so it excludes this field and the static Instance. For the thirteen text
        /// properties below, one notification round raises thirteen events.
        /// </summary>
        public string[] m_properties = typeof(LanguageStrings).GetProperties(BindingFlags.Public | BindingFlags.Instance).Select(item => item.Name).ToArray();

        #region Singleton implementation

        private static LanguageStrings _instance;

        public static LanguageStrings Instance
        {
            get
            {
                // The handler is attached only once, on the first read, because afterwards
                // _instance is no longer null. Each language change refills the instance that
                // bindings hold and tells them.
                if (_instance == null)
                {
                    ResetInstance();

                    // The handler reads _instance when the event fires, not when it subscribes. So
                    // an object assigned later through the setter is the one that gets filled and
                    // notified.
                    AppHost.CurrentLanguageChanged += (s, e) =>
                    {
                        LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);
                        _instance.NotifyAllPropertyChanged();
                    };
                }
                return _instance;
            }
            set
            {
                // The assigned value must not be null, because notification is invoked on it right
                // away.
                _instance = value;
                _instance.NotifyAllPropertyChanged();
            }
        }

        public static void ResetInstance()
        {
            // The constructor already stores the new object in _instance and fills it, so this
            // line replaces whatever instance bindings held before.
            _instance = new LanguageStrings();
            LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);

            _instance.NotifyAllPropertyChanged();
        }

        #endregion

        public LanguageStrings()
        {
            // Constructing any LanguageStrings, including from XAML or other code, makes it the
            // shared instance in place of the previous one.
            _instance = this;
            LanguageFactory.FillInstance(typeof(LanguageStrings), _instance, Prefix);
        }

        /// <summary>
        /// The same text is passed to every FillInstance call in this class.
        /// </summary>
        public const string Prefix = "AbCore.GarmeTo.";

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string info)
        {
            // With no subscribers the event is null, and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void NotifyAllPropertyChanged()
        {
            // Uses the reflected names, so a property added below is notified without changing
            // this loop.
            foreach (string item in m_properties)
            {
                this.NotifyPropertyChanged(item);
            }
        }

        #region Properties

        /// <summary>
        /// Each text carries an English DefaultValue, and most also carry a German attribute.
        /// </summary>
        [DefaultValue("A critical error in the software requires an update. Do you want to update now?")]
        [German("Ein kritischer Fehler in dem Programm erfordert ein Update. Möchten Sie jetzt updaten?")]
        public string HardUpdate { get; set; }
 
        [German("Wollen Sie diese Update-Nachricht in Zukunft ignorieren?")]
        [DefaultValue("Do you want to ignore this update message in the future?")]
        public string HardUpdateIgnore { get; set; }
 
        [German("Bitte stellen Sie sicher, dass dieses Programm das Internet erreichen kann, klicken Sie dann auf 'Nochmal versuchen'")]
        [DefaultValue("Ensure that this program can access the internet, then click here to try again.")]
        public string EnsureInternetWorksThenTryAgain { get; set; }

        /// <summary>
        /// Unlike the other texts, this one has no German attribute.
        /// </summary>
        [DefaultValue("Ignore this type of notification")]
        public string IgnoreThisTypeOfNotification { get; set; }
        
        [German("Neue Version")]
        [DefaultValue("New Version")]
        public string NeueVersion { get; set; }
        
        [DefaultValue("Close the program, download the update and install it")]
        [German("Jetzt das Programm beenden und das Update herunterladen und installieren")]
        public string InstallButtonTooltip { get; set; }
        
        [German("Update installieren")]
        [DefaultValue("Install")]
        public string InstallUpdate { get; set; }
        
        /// <summary>
        /// {0} is a composite-format placeholder, so the version must be supplied through
        /// string.Format before display.
        /// </summary>
        [German("Version {0} ignorieren, wenn automatisch nach Updates gesucht wird")]
        [DefaultValue("Ignore version {0} when automatically looking for updates")]
        public string IgnoreVersionXwhenLookingForAutoUpdates { get; set; }
        
        [German("Bitte bestätigen Sie")]
        [DefaultValue("Please confirm")]
        public string ConfirmAction { get; set; }
        
        [German("Browser öffnen, um die Datei aus dem Login-Bereich herunterzuladen")]
        [DefaultValue("Open a browser to download the file from login area")]
        public string DownloadFromLoginAreaTooltip { get; set; }
        
        [German("Zum Login-Bereich")]
        [DefaultValue("Go to web-login")]
        public string GoToWebLoginArea { get; set; }
        
        [DefaultValue("Language files were updated!")]
        [German("Die Sprachdateien wurde aktualisiert!")]
        public string LanguageFileUpdated { get; set; }
        
        [DefaultValue("Problem accessing the internet - did you prevent access to the internet with a firewall?")]
        [German("Problem beim Zugriff auf das Internet. Vielleicht ein Firewall-Problem?")]
        public string NetworkIssueText { get; set; }

        #endregion
    }
}
