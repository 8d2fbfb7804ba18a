using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// Interaction logic for Colors.xaml: edits the colours of a profile.
    /// </summary>
    public partial class Colors
    {
        public Colors()
        {
            InitializeComponent();
        }

        public Colors(ColorsViewModel context)
            : this()
        {
            DataContext = context;

            // SaveCommand only writes the profile and keeps the window open; Cancel and Reset close it.
            context.Cancel += context_Cancel;
            context.Reset += context_Reset;
        }

        private void context_Cancel(object sender, System.EventArgs e)
        {
            Close();
        }

        private void context_Reset(object sender, System.EventArgs e)
        {
            Close();
        }
    }
}
