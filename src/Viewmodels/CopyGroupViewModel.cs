/*
 * Backs a group dialog that runs in one of two modes, chosen by the constructor used. The copy
 * constructor takes a group name and an aircraft list, shows the copy controls and labels the
 * button "Copy". The create constructor takes one aircraft, hides those controls and labels the
 * button "Create". Both commands only raise the Save or Cancel event, so the subscriber reads
 * NewGroupName, SelectedAircraft and isCopyChecked and does the actual work.
 */
using KneeboardBuilder.Models;
using KneeboardBuilder.Viewmodels.Common;
using System;
using System.Collections.ObjectModel;

namespace KneeboardBuilder.Viewmodels
{
    public class CopyGroupViewModel : BaseViewModel
    {
        private string _newGroupName;
        /// <summary>
        /// Assigned only by the copy constructor, so it stays null in create mode and with the
        /// parameterless constructor.
        /// </summary>
        public ObservableCollection<AircraftModel> AvailableAircraft { get; private set; }
        private AircraftModel _selectedAircraft;
        private bool _isCopyChecked;
        private string _windowtitle;
        private bool _isCopyVisible;
        public event EventHandler Save;
        public event EventHandler Cancel;
        public string NewGroupName
        {
            get
            {
                return this._newGroupName;
            }
            set
            {
                this._newGroupName = value;
                OnPropertyChanged("NewGroupName");
            }
        }
        public AircraftModel SelectedAircraft
        {
            get
            {
                return this._selectedAircraft;
            }
            set
            {
                this._selectedAircraft = value;
                OnPropertyChanged("SelectedAircraft");
            }
        }
        /// <summary>
        /// The name passed to OnPropertyChanged must match this lowercase property name exactly, or
        /// bound controls will not refresh.
        /// </summary>
        public bool isCopyChecked
        {
            get { return this._isCopyChecked; }
            set
            {
                this._isCopyChecked = value;
                OnPropertyChanged("isCopyChecked");
            }
        }

        public string WindowTitle
        {
            get { return this._windowtitle; }
            set
            {
                this._windowtitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        public bool isCopyVisible
        {
            get { return this._isCopyVisible; }
            set
            {
                this._isCopyVisible = value;
                OnPropertyChanged("isCopyVisible");
            }
        }

        /// <summary>
        /// Set only in constructors and raises no change notification, so changing it after binding
        /// would not update the button.
        /// </summary>
        public string SaveButtonContent { get; private set; } //displays Copy or Create in the Save button
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// Only wires the commands, so WindowTitle, SaveButtonContent and AvailableAircraft stay
        /// null.
        /// </summary>
        public CopyGroupViewModel()
        {
            LoadCommands();
        }
        public CopyGroupViewModel(string selectedGroupName, ObservableCollection<AircraftModel> _availableAircraft)
        {
            LoadCommands();
            AvailableAircraft = _availableAircraft;
            WindowTitle = "Copy " + selectedGroupName + " Group";
            isCopyVisible = true;
            SaveButtonContent = "Copy";
        }
        public CopyGroupViewModel(AircraftModel _selectedAircraft)
        {
            LoadCommands();
            SelectedAircraft = _selectedAircraft;
            WindowTitle = "Create New Group";
            isCopyVisible = false;
            SaveButtonContent = "Create";
        }
        private void LoadCommands()
        {
            // Can-execute always returns true, so neither button is ever disabled by the command;
            // each execute raises its event with this view model as sender.
            this.SaveCommand = new DelegateCommand(() => { Save(this, new EventArgs()); }, () => { return true; });
            this.CancelCommand = new DelegateCommand(() => { Cancel(this, new EventArgs()); }, () => { return true; });
        }

    }
}
