/*
 * Connects the position window to a PositionViewModel: the view model's Save and Cancel events
 * close the window, Reset forces the kneeboard border to redraw, and loading the window asks the
 * view model to check the profile.
 */
using System.Windows;
using System.Windows.Media.Animation;
using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// Interaction logic for Position.xaml
    /// </summary>
    public partial class Position
    {
        private PositionViewModel viewModel;

        public Position()
        {
            InitializeComponent();
        }

        public Position(PositionViewModel context)
            : this()
        {
            // The view model gets the window's SaveComplete storyboard resource so it can play
            // that animation itself.
            DataContext = viewModel = context;

            context.Save += context_Save;
            context.Cancel += context_Cancel;
            context.Reset += context_Reset;


            viewModel.SaveComplete = FindResource("SaveComplete") as Storyboard;
        }

        void context_Reset(object sender, System.EventArgs e)
        {
            kneeboardBorder.InvalidateVisual();
        }

        void context_Cancel(object sender, System.EventArgs e)
        {
            Close();
        }

        private void context_Save(object sender, System.EventArgs e)
        {
            Close();
        }
        
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The parameterless constructor leaves viewModel null, hence the null-conditional
            // call.
            viewModel?.CheckIfProfile();
        }
    }
}
