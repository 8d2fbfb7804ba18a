using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace KneeboardBuilder.Models
{
    /// <summary>
    /// A tray menu item; Default marks the profile in use and changes after the menu is built.
    /// </summary>
    public class ProfileMenuModel : INotifyPropertyChanged
    {
        private bool _default;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public ObservableCollection<ProfileMenuModel> SubMenus { get; set; }

        public bool Default
        {
            get { return _default; }
            set
            {
                _default = value;
                var handler = PropertyChanged;
                if (handler != null) handler(this, new PropertyChangedEventArgs("Default"));
            }
        }
    }
}
