using System;
using System.Windows;
using System.Windows.Threading;

namespace AbGui.NotifyIcon
{
    /// <summary>
    /// Shows one balloon at a time as a small topmost window in the corner of the screen's work area.
    /// </summary>
    public class NotificationScheduler
    {
        private static NotificationScheduler _instance;
        private Window _window;
        private DispatcherTimer _timer;

        public static NotificationScheduler Instance
        {
            get { return _instance ?? (_instance = new NotificationScheduler()); }
        }

        /// <summary>
        /// Shows the popup, replacing the balloon shown before; it closes after the given time, or
        /// stays until closed when that is 0. A balloon whose model was ignored is not shown.
        /// </summary>
        public void Balloon(FrameworkElement popup, int milliseconds)
        {
            var model = popup.DataContext as BalloonModel;
            if (model != null && model.IsIgnored) return;

            CloseBalloon();
            var window = new Window
            {
                Content = popup,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false
            };
            window.Loaded += (s, e) =>
            {
                var area = SystemParameters.WorkArea;
                window.Left = area.Right - window.ActualWidth - 8;
                window.Top = area.Bottom - window.ActualHeight - 8;
            };
            _window = window;
            window.Show();

            if (milliseconds > 0)
            {
                _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
                _timer.Tick += (s, e) =>
                {
                    if (_window == window) CloseBalloon();
                };
                _timer.Start();
            }
        }

        public void CloseBalloon()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (_window != null)
            {
                var window = _window;
                _window = null;
                window.Close();
            }
        }
    }
}
