// Stand-in for the outside library Ookii.Dialogs.Wpf, which no package registry serves here.
// Written from the program's own calls only; it is not that library's code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Ookii.Dialogs.Wpf
{
    public enum ButtonType
    {
        Yes,
        No
    }

    public class TaskDialogButton
    {
        public TaskDialogButton(ButtonType type)
        {
            ButtonType = type;
        }

        internal ButtonType ButtonType { get; }
    }

    /// <summary>
    /// A Yes/No question shown through WPF's MessageBox; the instruction, content and expanded
    /// information are joined into its text.
    /// </summary>
    public class TaskDialog : System.IDisposable
    {
        public static bool OSSupportsTaskDialogs
        {
            get { return true; }
        }

        public string WindowTitle { get; set; }

        public string MainInstruction { get; set; }

        public string Content { get; set; }

        public string ExpandedInformation { get; set; }

        public List<TaskDialogButton> Buttons { get; } = new List<TaskDialogButton>();

        /// <summary>
        /// Returns the added button that matches the answer, or null when none matches.
        /// </summary>
        public TaskDialogButton ShowDialog()
        {
            string text = string.Join("\n\n", new[] { MainInstruction, Content, ExpandedInformation }
                .Where(s => !string.IsNullOrEmpty(s)));
            MessageBoxResult result = MessageBox.Show(text, WindowTitle ?? "", MessageBoxButton.YesNo, MessageBoxImage.Question);
            ButtonType chosen = result == MessageBoxResult.Yes ? ButtonType.Yes : ButtonType.No;
            return Buttons.FirstOrDefault(b => b.ButtonType == chosen);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A BackgroundWorker that shows a small progress window while it works. ShowDialog opens the
    /// window, starts the work and returns at once; like a modal dialog, the main window takes no
    /// input until the work completes and the window closes.
    /// </summary>
    public class ProgressDialog : BackgroundWorker
    {
        private Window window;
        private IntPtr ownerHandle;
        private TextBlock textBlock;
        private TextBlock descriptionBlock;
        private ProgressBar progressBar;
        private string text;
        private string description;

        public ProgressDialog()
        {
            WorkerReportsProgress = true;
        }

        public string WindowTitle { get; set; }

        // Kept for the callers; the window shows neither a time estimate nor a cancel button.
        public bool ShowTimeRemaining { get; set; }

        public bool ShowCancelButton { get; set; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                if (textBlock != null)
                {
                    textBlock.Text = value;
                }
            }
        }

        public string Description
        {
            get { return description; }
            set
            {
                description = value;
                if (descriptionBlock != null)
                {
                    descriptionBlock.Text = value;
                }
            }
        }

        public void ShowDialog()
        {
            textBlock = new TextBlock { Text = text, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
            descriptionBlock = new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap };
            progressBar = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100, Margin = new Thickness(0, 8, 0, 8) };

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(textBlock);
            panel.Children.Add(progressBar);
            panel.Children.Add(descriptionBlock);

            window = new Window
            {
                Title = WindowTitle ?? "",
                Content = panel,
                Width = 420,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false
            };
            // With no cancel button the user cannot stop the work, so the window stays until it ends.
            window.Closing += (s, e) => e.Cancel = IsBusy;

            // The owner is disabled natively, as a modal dialog does, leaving its IsEnabled alone.
            Window owner = Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                ownerHandle = new WindowInteropHelper(owner).Handle;
                EnableWindow(ownerHandle, false);
            }
            window.Show();

            RunWorkerAsync();
        }

        protected override void OnProgressChanged(ProgressChangedEventArgs e)
        {
            // The caller's handler sets Text and Description, which update the window themselves.
            base.OnProgressChanged(e);
            if (progressBar != null)
            {
                progressBar.Value = e.ProgressPercentage;
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            // Enabled before the window closes, so the owner gets the focus back.
            if (ownerHandle != IntPtr.Zero)
            {
                EnableWindow(ownerHandle, true);
                ownerHandle = IntPtr.Zero;
            }
            if (window != null)
            {
                window.Close();
                window = null;
                textBlock = null;
                descriptionBlock = null;
                progressBar = null;
            }
            base.OnRunWorkerCompleted(e);
        }

        [DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool enable);
    }

    /// <summary>
    /// Hands on to Microsoft.Win32.OpenFileDialog.
    /// </summary>
    public class VistaOpenFileDialog
    {
        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public string Filter { get; set; }

        public bool Multiselect { get; set; }

        public string[] FileNames { get; private set; } = new string[0];

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Title = Title,
                InitialDirectory = InitialDirectory,
                Filter = Filter,
                Multiselect = Multiselect
            };
            bool? result = dialog.ShowDialog();
            FileNames = dialog.FileNames;
            return result;
        }
    }
}
