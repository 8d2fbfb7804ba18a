using System.Windows;
using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences
    {
        public Preferences()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model raises Save or Cancel from its buttons, and either one closes this
        /// window.
        /// </summary>
        public Preferences(PreferencesViewModel context)
            : this()
        {
            DataContext = context;

            //if the save button is clicked, then the save click will be fired in the view model, which needs to be injected
            context.Save += Save;
            //catch the cancel button click event
            context.Cancel += Cancel;
        }

        private void Save(object sender, System.EventArgs e)
        {
            Close();
        }

        private void Cancel(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
