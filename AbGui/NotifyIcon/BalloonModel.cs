/*
 * Holds the data a balloon popup binds to, and each bindable setter raises PropertyChanged so the
 * view updates. It also remembers, through a SettingsKeeper, which balloons the user chose to
 * ignore. IgnoreThisBalloonInTheFuture writes a true flag under the prefix plus the key, and
 * IsIgnored reads it back; NotificationScheduler checks IsIgnored before showing a balloon.
 */
using System.ComponentModel;
using System.Windows.Input;
using AbSettingsKeeper;
using AbSettingsKeeper.Managers;

namespace AbGui.NotifyIcon
{
    /// <summary>
    /// What a balloon shows: text, image, a main button with its command and tooltip, and an ignore
    /// button. A balloon whose UniqueIgnoreKey was ignored is not shown again; the ignored keys are
    /// kept as "IgnoreNotification.{key}" in the "GarmeTo" settings, beside those of the promotions.
    /// </summary>
    public class BalloonModel : INotifyPropertyChanged
    {
        public const string IgnorePrefix = "IgnoreNotification.";

        private string _text;
        private string _buttonText;
        private ICommand _buttonCommand;
        private string _buttonToolTipText;
        private ICommand _ignoreButtonCommand;
        private string _buttonIgnoreUpdateToolTip;
        /// <summary>
        /// Both buttons start visible; popups hide them as their model needs.
        /// </summary>
        private bool _isButtonIgnoreUpdateVisible = true;
        private bool _isMainButtonVisible = true;
        private string _imageSourcePath;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text { get { return _text; } set { _text = value; Changed("Text"); } }
        public string ButtonText { get { return _buttonText; } set { _buttonText = value; Changed("ButtonText"); } }
        public ICommand ButtonCommand { get { return _buttonCommand; } set { _buttonCommand = value; Changed("ButtonCommand"); } }
        public string ButtonToolTipText { get { return _buttonToolTipText; } set { _buttonToolTipText = value; Changed("ButtonToolTipText"); } }
        public ICommand IgnoreButtonCommand { get { return _ignoreButtonCommand; } set { _ignoreButtonCommand = value; Changed("IgnoreButtonCommand"); } }
        public string ButtonIgnoreUpdateToolTip { get { return _buttonIgnoreUpdateToolTip; } set { _buttonIgnoreUpdateToolTip = value; Changed("ButtonIgnoreUpdateToolTip"); } }
        public bool IsButtonIgnoreUpdateVisible { get { return _isButtonIgnoreUpdateVisible; } set { _isButtonIgnoreUpdateVisible = value; Changed("IsButtonIgnoreUpdateVisible"); } }
        public bool IsMainButtonVisible { get { return _isMainButtonVisible; } set { _isMainButtonVisible = value; Changed("IsMainButtonVisible"); } }
        public string ImageSourcePath { get { return _imageSourcePath; } set { _imageSourcePath = value; Changed("ImageSourcePath"); } }
        /// <summary>
        /// Raises no change notice; an empty key means the balloon can never be ignored.
        /// </summary>
        public string UniqueIgnoreKey { get; set; }

        public void IgnoreThisBalloonInTheFuture()
        {
            if (!string.IsNullOrEmpty(UniqueIgnoreKey))
            {
                // Stored as "True" and written to the file at once, because this keeper saves on
                // each set. Example: the key "update-5" is kept as "IgnoreNotification.update-5".
                Keeper().SetEntry(IgnorePrefix + UniqueIgnoreKey, true);
            }
        }

        internal bool IsIgnored
        {
            // Reads through a freshly loaded keeper each time, so a flag written by any other
            // keeper before this call is seen; a missing or unconvertible value counts as not
            // ignored.
            get { return !string.IsNullOrEmpty(UniqueIgnoreKey) && Keeper().GetValue(IgnorePrefix + UniqueIgnoreKey, false); }
        }

        private static SettingsKeeper Keeper()
        {
            // Each call builds a new keeper, which reads the GarmeTo settings file anew.
            return new SettingsKeeper(ManagerType.AsPartOfWashAndGo, "GarmeTo", true);
        }

        private void Changed(string name)
        {
            // The names passed in must match the property names for bindings to refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
