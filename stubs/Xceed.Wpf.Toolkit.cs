// Stand-in for the outside library Xceed.Wpf.Toolkit (Extended WPF Toolkit), which no package
// registry serves here. Written from the program's own calls only; it is not that library's code.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Hands on to System.Windows.MessageBox.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }
    }
}
