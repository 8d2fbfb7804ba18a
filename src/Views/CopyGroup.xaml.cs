using System.Windows.Controls.Primitives;
using System.Windows.Data;
using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// Interaction logic for CopyGroup.xaml: copies a group, or creates a new one.
    /// </summary>
    public partial class CopyGroup
    {
        public CopyGroup()
        {
            InitializeComponent();
        }

        public CopyGroup(CopyGroupViewModel context)
            : this()
        {
            // Create mode has no aircraft list: an empty box would set the fixed SelectedAircraft to null.
            if (!context.isCopyVisible)
                BindingOperations.ClearBinding(aircraftBox, Selector.SelectedItemProperty);

            DataContext = context;

            // Save and Cancel both close the window; the owner does the work on Save.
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
