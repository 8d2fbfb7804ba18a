using KneeboardBuilder.Viewmodels;

namespace KneeboardBuilder.Views
{
    /// <summary>
    /// Interaction logic for ModifyGroup.xaml: reorders, removes and imports a group's pages.
    /// </summary>
    public partial class ModifyGroup
    {
        public ModifyGroup()
        {
            InitializeComponent();
        }

        public ModifyGroup(ModifyGroupViewModel context)
            : this()
        {
            DataContext = context;

            // Save and Cancel both close the window; the owner applies the changes on Save.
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
