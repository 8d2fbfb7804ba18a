using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace KneeboardBuilder.Helpers
{
    /// <summary>
    /// A plain start-up splash: a borderless, centred window with the program title.
    /// </summary>
    public static class SplashScreenHelper
    {
        private static Window _splash;

        public static void Show()
        {
            _splash = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                Width = 360,
                Height = 120,
                Content = new TextBlock
                {
                    Text = "Kneeboard Builder\nLoading...",
                    FontSize = 20,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            // Show rather than ShowDialog, so start-up continues while the splash is up.
            _splash.Show();

            // Let the window paint before start-up blocks the UI thread.
            _splash.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }

        public static void Hide()
        {
            if (_splash != null)
            {
                _splash.Close();
                // Cleared so a second Hide does nothing.
                _splash = null;
            }
        }
    }
}
