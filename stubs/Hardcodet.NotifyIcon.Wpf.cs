// Stand-in for the outside library Hardcodet.NotifyIcon.Wpf, which no package registry serves here.
// Written from the program's own calls only; it is not that library's code. The tray icon itself
// comes from the served package H.NotifyIcon.Wpf; this adds the balloon calls the program makes.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Info
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon icon)
        {
            ShowNotification(title, message, NotificationIcon.Info);
        }

        /// <summary>
        /// Shows the balloon with no custom icon: H.NotifyIcon accepts a large custom icon only
        /// at 32x32, and the tray icon it hands in is the small one.
        /// </summary>
        public void ShowBalloonTip(string title, string message, System.Drawing.Icon icon, bool largeIcon)
        {
            ShowNotification(title, message);
        }
    }
}
