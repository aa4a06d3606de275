using System.Windows;
using System.Windows.Controls;
using AbGui.NotifyIcon;

namespace AbGui.Controls.NotifyIcon
{
    /// <summary>
    /// The balloon's look, bound to a BalloonModel: image, text, the main button (its command) and
    /// the ignore button (its command, or else ignoring this balloon in the future), and a close button.
    /// </summary>
    public partial class BalloonPopup : UserControl
    {
        public BalloonPopup()
        {
            InitializeComponent();
        }

        private BalloonModel Model
        {
            get { return DataContext as BalloonModel; }
        }

        private void Main_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null && Model.ButtonCommand != null) Model.ButtonCommand.Execute(null);
            else NotificationScheduler.Instance.CloseBalloon();
        }

        private void Ignore_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null && Model.IgnoreButtonCommand != null)
            {
                Model.IgnoreButtonCommand.Execute(null);
                return;
            }
            if (Model != null) Model.IgnoreThisBalloonInTheFuture();
            NotificationScheduler.Instance.CloseBalloon();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            NotificationScheduler.Instance.CloseBalloon();
        }
    }

    /// <summary>
    /// A plain notice; without an ignore key it has no ignore button.
    /// </summary>
    public class DefaultNotificationPopup : BalloonPopup
    {
        public DefaultNotificationPopup()
        {
            DataContextChanged += (s, e) =>
            {
                var model = e.NewValue as BalloonModel;
                if (model != null && string.IsNullOrEmpty(model.UniqueIgnoreKey)) model.IsButtonIgnoreUpdateVisible = false;
                if (model != null && model.ButtonCommand == null) model.IsMainButtonVisible = false;
            };
        }
    }

    /// <summary>
    /// An update offer: install button and the ignore-this-version button.
    /// </summary>
    public class UpdateAvailablePopup : BalloonPopup
    {
    }

    /// <summary>
    /// A promotion: its picture, the button to the offer, and the ignore button.
    /// </summary>
    public class PromotionNotificationPopup : BalloonPopup
    {
    }

    /// <summary>
    /// A connection problem: the message and a button to try again.
    /// </summary>
    public class NetworkIssuePopup : BalloonPopup
    {
        public NetworkIssuePopup(BalloonModel model)
        {
            if (string.IsNullOrEmpty(model.ButtonText)) model.ButtonText = "↻";
            model.IsMainButtonVisible = model.ButtonCommand != null;
            DataContext = model;
        }
    }
}
