using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using KneeboardBuilder.Helpers;
using KneeboardBuilder.Viewmodels;
using KneeboardBuilder.Views;

namespace KneeboardBuilder
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // ShutdownMode stays OnExplicitShutdown until the main window exists, so closing the
            // splash or a first-run dialog does not end the program.
            SplashScreenHelper.Show();

            // The tray icon and its NotifyIconViewModel come first: MainViewModel looks the icon
            // up and raises OnProfileLoadingReady, which NotifyIconViewModel subscribes to.
            var notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            notifyIcon.ForceCreate(false);

            var mainViewModel = new MainViewModel();
            var mainWindow = new MainWindow(mainViewModel);
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
        }
    }
}
