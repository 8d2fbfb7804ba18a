using System.Collections.ObjectModel;
using System.Windows.Input;

namespace KneeboardBuilder.Models
{
    /// <summary>
    /// A menu item with its command and the submenus below it.
    /// </summary>
    public class MenuModel
    {
        public string Name { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public ObservableCollection<MenuModel> SubMenus { get; set; }
    }
}
