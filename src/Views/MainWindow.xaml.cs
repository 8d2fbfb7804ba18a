using System;
using System.Windows;
using System.Windows.Input;
using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        public MainWindow(MainViewModel context)
            : this()
        {
            DataContext = context;

            // CancelCommand raises Cancel; closing the main window ends the program.
            context.Cancel += context_Cancel;
            Closed += context.OnWindowClosed;
        }

        private void context_Cancel(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Minimizing sends the window to the tray, where the tray's Open command brings it back.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                MainViewModel.MainViewMinimized = true;
                Hide();
            }
            else
            {
                MainViewModel.MainViewMinimized = false;
            }

            // The tray Open command's CanExecute reads the flag above.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
