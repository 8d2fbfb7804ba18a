using KneeboardBuilder.Viewmodels.Common;
using System;
using System.Collections.Generic;

namespace KneeboardBuilder.Viewmodels
{
    /// <summary>
    /// View model for the Preferences dialog. It holds a copy of the settings; the owner reads
    /// them back in its Save handler.
    /// </summary>
    public class PreferencesViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised by SaveCommand with this view model as sender, so a handler can read the edited
        /// settings from it.
        /// </summary>
        public event EventHandler Save;
        /// <summary>
        /// Raised by CancelCommand. Nothing here reverts the edits, so discarding them is up to the
        /// handler.
        /// </summary>
        public event EventHandler Cancel;

        private int _resolution;
        private string _savedPath;
        private string _dcsVersion;
        private bool _priorVersion;
        private bool _priorComponents;
        private bool _autoUpdates;
        private bool _notifications;
        private bool _keepClear;
        private bool _mig21KeepClear;
        private bool _useDefaultKneeboardMig21;
        private bool _liteMode;
        private bool _userMods;

        /// <summary>
        /// The editions SetPaths knows (MainViewModel.AircraftData.cs).
        /// </summary>
        public List<string> DCSversions { get; } = new List<string>
        {
            "Standard",
            "Standard 1.5.8",
            "OpenAlpha",
            "OpenBeta",
            "Custom"
        };

        //dpi used when converting pages
        public int Resolution
        {
            get { return _resolution; }
            set
            {
                _resolution = value;
                // The name must match the property exactly or bound controls won't refresh. Every
                // setter here notifies even when the value is unchanged.
                OnPropertyChanged("Resolution");
            }
        }

        //saved games folder (DCSpath comes from BaseViewModel)
        public string SavedPath
        {
            get { return _savedPath; }
            set
            {
                _savedPath = value;
                OnPropertyChanged("SavedPath");
            }
        }

        /// <summary>
        /// Any string is kept as given, including null or one that is not in DCSversions.
        /// </summary>
        public string DCSversion
        {
            get { return _dcsVersion; }
            set
            {
                _dcsVersion = value;
                OnPropertyChanged("DCSversion");
            }
        }

        public bool PriorVersion
        {
            get { return _priorVersion; }
            set
            {
                _priorVersion = value;
                OnPropertyChanged("PriorVersion");
            }
        }

        public bool PriorComponents
        {
            get { return _priorComponents; }
            set
            {
                _priorComponents = value;
                OnPropertyChanged("PriorComponents");
            }
        }

        //stored as the AllowUpdate setting
        public bool AutoUpdates
        {
            get { return _autoUpdates; }
            set
            {
                _autoUpdates = value;
                OnPropertyChanged("AutoUpdates");
            }
        }

        public bool Notifications
        {
            get { return _notifications; }
            set
            {
                _notifications = value;
                OnPropertyChanged("Notifications");
            }
        }

        public bool KeepClear
        {
            get { return _keepClear; }
            set
            {
                _keepClear = value;
                OnPropertyChanged("KeepClear");
            }
        }

        public bool Mig21KeepClear
        {
            get { return _mig21KeepClear; }
            set
            {
                _mig21KeepClear = value;
                OnPropertyChanged("Mig21KeepClear");
            }
        }

        public bool UseDefaultKneeboardMig21
        {
            get { return _useDefaultKneeboardMig21; }
            set
            {
                _useDefaultKneeboardMig21 = value;
                OnPropertyChanged("UseDefaultKneeboardMig21");
            }
        }

        public bool LiteMode
        {
            get { return _liteMode; }
            set
            {
                _liteMode = value;
                OnPropertyChanged("LiteMode");
            }
        }

        public bool UserMods
        {
            get { return _userMods; }
            set
            {
                _userMods = value;
                OnPropertyChanged("UserMods");
            }
        }

        /// <summary>
        /// Assigned once by LoadCommands with no change notice, so they must exist before the view
        /// binds. The constructor makes sure of that.
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        /// <summary>
        /// ultraMfcd is taken for the callers' sake; nothing reads it back, so it is not kept.
        /// </summary>
        public PreferencesViewModel(string dcsPath, string savedGamesPath, int dpi, bool priorVersion, bool priorComponents, bool allowUpdate, string dcsVersion, bool keepClear, bool mig21KeepClear, bool useDefaultKneeboardMig21, bool notifications, bool ultraMfcd, bool liteMode, bool userMods)
        {
            DCSpath = dcsPath;
            // Each value goes through its setter, so every property raises a change notice during
            // construction.
            SavedPath = savedGamesPath;
            Resolution = dpi;
            PriorVersion = priorVersion;
            PriorComponents = priorComponents;
            AutoUpdates = allowUpdate;
            DCSversion = dcsVersion;
            KeepClear = keepClear;
            Mig21KeepClear = mig21KeepClear;
            UseDefaultKneeboardMig21 = useDefaultKneeboardMig21;
            Notifications = notifications;
            LiteMode = liteMode;
            UserMods = userMods;
            // Runs last, after all settings are copied in. Until then both commands are null.
            LoadCommands();
        }

        /// <summary>
        /// CanExecute always returns true, so both commands can always run, and both events carry
        /// empty EventArgs.
        /// </summary>
        private void LoadCommands()
        {
            // The window subscribes to both events, so neither is raised without a handler.
            SaveCommand = new DelegateCommand(() => { Save(this, new EventArgs()); }, () => { return true; });
            CancelCommand = new DelegateCommand(() => { Cancel(this, new EventArgs()); }, () => { return true; });
        }
    }
}
