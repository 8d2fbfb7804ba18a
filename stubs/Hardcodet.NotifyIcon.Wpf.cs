// Stand-in for the outside library Hardcodet.NotifyIcon.Wpf, which no package registry serves here.
// Written from the program's own calls only; it is not that library's code. The tray icon itself
// comes from the served package H.NotifyIcon.Wpf; this adds the balloon calls the program makes.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon icon)
        {
            NotificationIcon notificationIcon;
            switch (icon)
            {
                case BalloonIcon.Info:
                    notificationIcon = NotificationIcon.Info;
                    break;
                case BalloonIcon.Warning:
                    notificationIcon = NotificationIcon.Warning;
                    break;
                case BalloonIcon.Error:
                    notificationIcon = NotificationIcon.Error;
                    break;
                default:
                    notificationIcon = NotificationIcon.None;
                    break;
            }
            ShowNotification(title, message, notificationIcon);
        }

        public void ShowBalloonTip(string title, string message, System.Drawing.Icon icon, bool largeIcon)
        {
            ShowNotification(title, message, NotificationIcon.None, icon?.Handle, largeIcon);
        }
    }
}
