using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// Interaction logic for NewProfile.xaml: names a new profile and picks its cockpit image.
    /// </summary>
    public partial class NewProfile
    {
        public NewProfile()
        {
            InitializeComponent();
        }

        public NewProfile(NewProfileViewModel context)
            : this()
        {
            DataContext = context;

            // The owner's handlers do the work and leave closing to the window.
            context.Save += context_Save;
            context.Cancel += context_Cancel;
        }

        private void context_Save(object sender, System.EventArgs e)
        {
            Close();
        }

        private void context_Cancel(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
