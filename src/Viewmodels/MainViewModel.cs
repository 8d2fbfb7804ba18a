/*
 * Prepares the main window of a tool that builds kneeboard pages for DCS World. Before the window
 * shows, the constructor refreshes the bundled updater, writes the encrypted update locations,
 * checks for updates, unpacks image archives, creates commands, and loads settings, profiles,
 * terrains and aircraft data. Settings come from the application's appSettings, and an empty set
 * opens a first-run preferences dialog instead. The selection properties are chained: picking an
 * aircraft fills and picks variants, picking a variant reloads data, and both re-evaluate which
 * commands can run. Three progress dialogs are wired once for later runs, and
 * CleanDefaultKneeboard either strips or restores copied terrain kneeboard pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Hardcodet.Wpf.TaskbarNotification;
using Helpers;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

using KneeboardBuilder.Helpers;
using KneeboardBuilder.Models;
using KneeboardBuilder.Views;
using Ookii.Dialogs.Wpf;
using Application = System.Windows.Application;

namespace KneeboardBuilder.Viewmodels
{
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// DCS.exe file version read during Initilization. It is compared with the stored
        /// DCSexeVersion to detect that DCS itself was updated since the last run.
        /// </summary>
        private string _currentDCSinstallVersion;
        private string readme;
        private string manual;
        private List<string> _conversionErrors;
        /// <summary>
        /// Progress dialogs are created and wired in BackgroundWorkersInitilization and stay null
        /// until the constructor reaches that call.
        /// </summary>
        private ProgressDialog ImportWorker;
        private ProgressDialog CustomKneeboardWorker;
        private ProgressDialog InsertKneeboardWorker;
        private LogWriter _logWriter;
        private ProfileModel _selectedProfile;
        private ObservableCollection<MenuModel> _aircraftManualFolders;
        private ObservableCollection<MenuModel> _kneeboardFolders;
        private ObservableCollection<MenuModel> _kneeboardSubFolders;
        private ObservableCollection<PdfFileModel> _fileList;
        private ObservableCollection<AircraftModel> _availableAircraft;
        /// <summary>
        /// Static, so one list is shared by every MainViewModel. Initilization replaces it with a
        /// new empty collection each time an instance is built.
        /// </summary>
        private static ObservableCollection<AircraftModel> _availableAircraftStatic;
        private ObservableCollection<GroupModel> _availableGroups;
        private ObservableCollection<GroupModel> _groupsToAdd;
        /// <summary>
        /// Names of terrain folders that hold an entry.lua, filled by FindDefaultKneeboards. It
        /// supplies the variants for "Default Kneeboard" and the terrains that
        /// CleanDefaultKneeboard walks.
        /// </summary>
        private List<string> _defaultKneeboardsArray;
        private AircraftModel _selectedAircraft;
        private GroupModel _selectedAvailableGroup;
        private GroupModel _selectedGroupToAdd;
        private PdfFileModel _selectedFile;
        private string[] _variants;
        private string[] _kneeboardTypes;
        private string _selectedVariant;
        private string _selectedKneeboardType;
        private string _pdfpath;
        private string _buildButtonText;
        private string _buildType;
        private string _outputDir;
        private string _programTitle;
        private string _name;
        private string ProgressStatus;
        private string ProgressDescription;
        /// <summary>
        /// MiG-21 kneeboard target folder, chosen at the end of LoadSettings from
        /// UseDefaultKneeboardMig21.
        /// </summary>
        private string _mig21kneeboardpath;
        /// <summary>
        /// Rendering resolution. LoadSettings uses 150 when the stored value is blank.
        /// </summary>
        private int _dpi;
        private bool _mainWindowVisible;
        private bool _mainWindowEnabled;
        private bool _variantsVisible;
        private bool _kneeboardTypesVisible;
        private bool _priorVersion;
        private bool _priorComponents;
        private bool _allowUpdate;
        private bool _notifications;
        private bool _isBeta;
        private string _DCSversion;
        private bool _keepClear;
        private bool _mig21keepClear;
        private bool _useDefaultKneeboardMig21;
        private bool _ultramfcd;
        private bool _litemode;
        private bool _userMods;
        private string _DCSexeVersion;

        // SHGetKnownFolderPath is the WIN32 method we're using to get folder path for SavedGames
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHGetKnownFolderPath(
            ref Guid id,
            int flags,
            nint token,
            out nint path);

        /// <summary>
        /// Four-part assembly version (major.minor.build.revision), appended to ProgramTitle in the
        /// constructor.
        /// </summary>
        private string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();        

        // update download locations
        private string versionURL = "https://updates.example/updates/version.txt?alt=media";
        private string priorversionURL = "https://updates.example/updates/priorversion.txt?alt=media";
        private string changeLogURL = "https://updates.example/updates/changelog.txt?alt=media";
        private string updateURL = "https://updates.example/updates/update.zip?alt=media";
        private string liteupdateURL = "https://updates.example/updates/update_increment.zip?alt=media";

        // file paths
        private readonly string updateSettingsPath = Path.Combine(assemblyLocation, @"Resources\updatesettings.resc");
        /// <summary>
        /// Field initializers run before the constructor body and may only read static members, so
        /// assemblyLocation must be static. Every one of these paths sits beside the running
        /// executable.
        /// </summary>
        private string versionFilePath = Path.Combine(assemblyLocation, "version.txt");
        private string priorversionFilePath = Path.Combine(assemblyLocation, "priorversion.txt");
        private string changelogFilePath = Path.Combine(assemblyLocation, "changelog.txt");
        private string tempSettingsPath = Path.Combine(assemblyLocation, "settings.xml");

        // updater latest
        private readonly string LatestUpdaterVersion = "1.0.0.3";

        // Public view model properties of our viewmodel        
        public PreferencesViewModel PreferencesViewModel { get; private set; }
        public CopyGroupViewModel CopyGroupViewModel { get; private set; }
        public ModifyGroupViewModel ModifyGroupViewModel { get; private set;}
        public PositionViewModel PositionViewModel { get; private set;}
        public ColorsViewModel ColorsViewModel { get; private set; }        

        // Public view model events of our viewmodel
        public event EventHandler Cancel;        

        //Public view model properties of our viewmodel        
        /// <summary>
        /// Minimize to System Tray
        /// </summary>        
        public TaskbarIcon MyNotifyIcon { get; private set; }
        
        /// <summary>
        /// The order of these calls matters. InstallUpdater and SaveUpdateSettings put the updater
        /// and the encrypted update settings on disk before CheckForUpdates starts. LoadCommands
        /// precedes Initilization because setters such as SelectedProfile and SelectedAircraft call
        /// RaiseCanExecuteChanged on those commands, so the commands have to exist before anything
        /// assigns those properties.
        /// </summary>
        public MainViewModel()
        {            
            InstallUpdater();
            SaveUpdateSettings();
            CheckForUpdates(false);
            
            ExtractImages();
            LoadCommands();
            ProgramTitle = "DCS Kneeboard Builder " + Version;
            Initilization();
            
            // The progress dialogs are only wired here, after settings, profiles and aircraft data
            // have loaded; their work starts later from commands.
            BackgroundWorkersInitilization();       
                        
            // Blocks the constructing thread for one second, so the splash screen stays up at
            // least that long before it is hidden.
            Thread.Sleep(1000);
            SplashScreenHelper.Hide();
            ShowTaskbarNotification();

            OnProfileLoadingReady();
        }
        
        // called when items are added to or removed from the file list
        private void FileListCollectionChanged (object sender, NotifyCollectionChangedEventArgs e) 
        {
            // Each PdfFileModel leaving the list is unsubscribed, so a removed file no longer
            // re-evaluates ConvertCommand and is not kept alive by this handler.
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Object item in e.OldItems)
                {
                    ((PdfFileModel)item).PropertyChanged -= new PropertyChangedEventHandler(PdfFileModelPropertyChanged);                    
                }
            }

            // Each added PdfFileModel gets a PropertyChanged handler. An edit to any listed file
            // then re-checks whether conversion can run.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Object item in e.NewItems)
                {
                    ((PdfFileModel)item).PropertyChanged += new PropertyChangedEventHandler(PdfFileModelPropertyChanged);                    
                }
            }
        }        

        private void PdfFileModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any file, whatever its name, re-queries ConvertCommand's
            // CanExecute.
            ConvertCommand.RaiseCanExecuteChanged();
        }
        
        /// <summary>
        /// Unpacks the cockpit and other image archives into the Images folder, creating it when
        /// needed. An archive is deleted only when extraction reports success. A failed extraction
        /// leaves the zip in place, so the next start tries again, while a successful one is not
        /// repeated.
        /// </summary>
        private void ExtractImages()
        {
            FileInfo CockpitImages = new(Path.Combine(assemblyLocation, "Images", "Cockpits.zip"));
            FileInfo OtherImages = new(Path.Combine(assemblyLocation, "Images", "Other.zip"));
            DirectoryInfo imagesFolder = new(Path.Combine(assemblyLocation, "Images"));

            if (CockpitImages.Exists)
            {
                if (!imagesFolder.Exists)
                {
                    imagesFolder.Create();
                }

                // Overwrite.Always replaces images already in the folder with the archive's
                // copies.
                if (new Compression().ImprovedExtractToDirectory(CockpitImages.FullName, imagesFolder.FullName, Compression.Overwrite.Always))
                {
                    if (CockpitImages.Exists)
                    {
                        CockpitImages.Delete();
                    }
                }
            }

            if (OtherImages.Exists)
            {
                if (!imagesFolder.Exists)
                {
                    imagesFolder.Create();
                }

                if (new Compression().ImprovedExtractToDirectory(OtherImages.FullName, imagesFolder.FullName, Compression.Overwrite.Always))
                {
                    if (OtherImages.Exists)
                    {
                        OtherImages.Delete();
                    }
                }
            }
        }

        private void InstallUpdater()
        {
            // An empty string stands for "no updater present" and can never equal
            // LatestUpdaterVersion, so a missing updater.exe is always reinstalled.
            var updaterVersion = "";

            if (File.Exists(Path.Combine(assemblyLocation,"updater.exe")))
            {
                updaterVersion = FileVersionInfo.GetVersionInfo(Path.Combine(assemblyLocation, "updater.exe")).FileVersion;
            }

            // This is an exact string comparison of the file version. Any difference, older, newer
            // or null, re-extracts the bundled updater over the existing one.
            if (updaterVersion != LatestUpdaterVersion)
            {
                var fileInfo = new FileInfo(Path.Combine(assemblyLocation, "Resources", "updater.resc"));

                if (fileInfo.Exists)
                {
                    // If the bundled updater.resc is absent, nothing is installed and the old
                    // updater, if any, stays. The extraction result is not checked here.
                    new Compression().ImprovedExtractToDirectory(fileInfo.FullName,assemblyLocation, Compression.Overwrite.Always);
                }
            }
        }

        public void OnWindowClosed(object sender, EventArgs e)
        {
        }
        
        /// <summary>
        /// Changing the profile re-evaluates ColorsCommand, whose availability depends on a profile
        /// being selected.
        /// </summary>
        public ProfileModel SelectedProfile
        {
            get
            { 
                return _selectedProfile;
            }
            set 
            { 
                _selectedProfile = value;
                OnPropertyChanged("SelectedProfile");
                ColorsCommand.RaiseCanExecuteChanged();
            }
        }
        
        public ObservableCollection<MenuModel> AircraftManualFolders
        {
            get 
            { 
                return _aircraftManualFolders;
            }
            set
            { 
                _aircraftManualFolders = value;
                OnPropertyChanged("AircraftManualFolders");
            }
        }

        public ObservableCollection<MenuModel> KneeboardFolders
        {
            get 
            { 
                return _kneeboardFolders;
            }
            set
            { 
                _kneeboardFolders = value;
                OnPropertyChanged("KneeboardFolders");
            }
        }

        public ObservableCollection<MenuModel> KneeboardSubFolders
        {
            get 
            { 
                return _kneeboardSubFolders;
            }
            set
            { 
                _kneeboardSubFolders = value;
                OnPropertyChanged("KneeboardSubFolders");
            }
        }

        /// <summary>
        /// FileList's setter replaces the collection without moving the CollectionChanged
        /// subscription made in Initilization, so that handler stays on the collection created
        /// there.
        /// </summary>
        public ObservableCollection<PdfFileModel> FileList 
        {
            get 
            { 
                return _fileList;
            }
            set
            { 
                _fileList = value;
                OnPropertyChanged("FileList");
            }
        }

        public ObservableCollection<AircraftModel> AvailableAircraft 
        {
            get 
            { 
                return _availableAircraft;
            }
            set
            { 
                _availableAircraft = value;
                OnPropertyChanged("AvailableAircraft");
            }
        }

        public ObservableCollection<GroupModel> AvailableGroups 
        {
            get 
            { 
                return _availableGroups;
            }
            set
            { 
                _availableGroups = value;
                OnPropertyChanged("AvailableGroups");
            }
        }

        public ObservableCollection<GroupModel> GroupstoAdd 
        {
            get 
            { 
                return _groupsToAdd;
            }
            set
            { 
                _groupsToAdd = value;
                OnPropertyChanged("GroupstoAdd");
            }
        }

        public List<String> DefaultKneeboardsArray
        {
            get
            {
                return _defaultKneeboardsArray;
            }
            set
            {
                _defaultKneeboardsArray = value;
                OnPropertyChanged("DefaultKneeboardsArray");
            }
        }
        
        /// <summary>
        /// Selecting an aircraft resets the variant state, then fills Variants according to the
        /// aircraft type, reloads its data and re-evaluates BuildCommand and NewGroupCommand. A
        /// null aircraft skips the switch but still calls LoadData with null.
        /// </summary>
        public AircraftModel SelectedAircraft 
        {
            get 
            { 
                return _selectedAircraft;
            }
            set 
            { 
                _selectedAircraft = value;
                OnPropertyChanged("SelectedAircraft");
                SelectButtonText();                

                if (_selectedAircraft != null)
                {
                    // Assigning through the SelectedVariant property runs its setter. While an
                    // aircraft is selected that setter calls LoadData, so one aircraft change can
                    // load data several times: here, again when a first variant is picked, and
                    // once more below.
                    SelectedVariant = null;
                    VariantsVisible = false;
                    KneeboardTypesVisible = false;
                    switch (_selectedAircraft.AircraftFullName)
                    {
                        // The default kneeboard's variants are the terrain names. For example,
                        // with terrains Caucasus and Nevada found, Variants becomes {Caucasus,
                        // Nevada}, Caucasus is selected and the picker is shown. With no terrains
                        // found the picker still shows, but it is empty and nothing is selected.
                        case "Default Kneeboard":
                            Variants = DefaultKneeboardsArray.ToArray();
                            
                            if (Variants.Length > 0)
                            {
                                SelectedVariant = Variants[0];
                            }
                            VariantsVisible = true;
                            KneeboardTypesVisible = false;
                            break;
                        // The general kneeboard leaves Variants as they were, but the picker stays
                        // hidden because VariantsVisible was cleared above.
                        case "General DCS World Kneeboard":
                            KneeboardTypesVisible = false;
                            break;
                        default:
                            Variants = SelectedAircraft.Variants.ToArray();
                            
                            // The picker only appears when there is a choice. A single-variant
                            // aircraft gets a one-entry Variants array, with SelectedVariant left
                            // null and the picker hidden.
                            if (Variants.Length > 1)
                            {
                                SelectedVariant = Variants[0];
                                VariantsVisible = true;
                            }
                            break;
                    }
                }

                // RaiseCanExecuteChanged for any command owned by this viewmodel must be called on OnPropertyChanged("SeletedAircraft")
                LoadData(SelectedAircraft);
                // These commands depend on the selected aircraft, so they are re-checked after the
                // data for the new selection has loaded.
                BuildCommand.RaiseCanExecuteChanged();
                NewGroupCommand.RaiseCanExecuteChanged();
            }
        }

        public GroupModel SelectedAvailableGroup 
        {
            get 
            { 
                return _selectedAvailableGroup;
            }
            set 
            { 
                _selectedAvailableGroup = value;
                OnPropertyChanged("SelectedAvailableGroup");
                // All four commands act on the selected available group, so each is re-queried
                // when the selection changes, including when it becomes null.
                AddCommand.RaiseCanExecuteChanged();
                DeleteGroupCommand.RaiseCanExecuteChanged();
                CopyGroupCommand.RaiseCanExecuteChanged();
                ModifyGroupCommand.RaiseCanExecuteChanged();
            }
        }

        public GroupModel SelectedGroupToAdd 
        {
            get 
            { 
                return _selectedGroupToAdd;
            }
            set 
            { 
                _selectedGroupToAdd = value;
                OnPropertyChanged("SelectedGroupToAdd");
                // Remove and both move commands act on the selected group in the build list, so
                // they are re-checked whenever it changes.
                RemoveCommand.RaiseCanExecuteChanged();
                MoveUpCommand.RaiseCanExecuteChanged();
                MoveDownCommand.RaiseCanExecuteChanged();
            }
        }

        public PdfFileModel SelectedFile 
        {
            get 
            { 
                return _selectedFile;
            }
            set 
            { 
                _selectedFile = value;
                OnPropertyChanged("SelectedFile");
            }
        }

        public string[] FileReplaceOptions { get; private set; }
        private string[] MissionFiles { get; set; }
        
        public string[] Variants
        {
            get 
            { 
                return _variants;
            }
            set 
            {
                _variants = value;
                OnPropertyChanged("Variants");
            }
        }

        public string[] KneeboardTypes
        {
            get 
            { 
                return _kneeboardTypes;
            }
            set 
            {
                _kneeboardTypes = value;
                OnPropertyChanged("KneeboardTypes");
            }
        }

        public string SelectedVariant
        {
            get 
            { 
                return _selectedVariant;
            }
            set 
            {
                _selectedVariant = value;
                OnPropertyChanged("SelectedVariant");
                SelectButtonText();

                // Only reloads with an aircraft present. During the SelectedAircraft setter this
                // runs before that setter's own LoadData call.
                if (SelectedAircraft != null)
                {
                    LoadData(SelectedAircraft);
                }
            }
        }

        public string SelectedKneeboardType
        {
            get
            {
                return _selectedKneeboardType;
            }
            set
            {
                _selectedKneeboardType = value;
                OnPropertyChanged("SelectedKneeboardType");
                SelectButtonText();

                // A new kneeboard type changes which existing groups apply, so they are reloaded
                // straight after the button text updates.
                ReloadExistingKneeboardGroups();
            }
        }

        public string PDFpath 
        {
            get 
            { 
                return _pdfpath;
            }
            set 
            {
                _pdfpath = value;
                OnPropertyChanged("PDFpath");
            }
        }

        public string BuildButtonText 
        {
            get 
            { 
                return _buildButtonText;
            }
            set 
            {
                _buildButtonText = value;
                OnPropertyChanged("BuildButtonText");
            }
        }

        public string BuildType
        {
            get 
            { 
                return _buildType;
            }
            set 
            {
                _buildType = value;
                OnPropertyChanged("BuildType");
            }
        }
        
        public string OutputDir 
        {
            get 
            { 
                return _outputDir;
            }
            set 
            {
                _outputDir = value;
                OnPropertyChanged("OutputDir");
            }
        }
        
        public string ProgramTitle 
        {
            get 
            { 
                return _programTitle;
            }
            set 
            {
                _programTitle = value;
                OnPropertyChanged("ProgramTitle");
            }
        }
        
        public string Name 
        {
            get 
            { 
                return _name;
            }
            set 
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        
        public int Dpi 
        {
            get 
            { 
                return _dpi;
            }
            set 
            {
                _dpi = value;
                OnPropertyChanged("Dpi");
            }
        }
        
        public bool MainWindowVisible
        {
            get
            {
                return _mainWindowVisible;
            }
            set
            {
                _mainWindowVisible = value;
                OnPropertyChanged("MainWindowVisible");
            }
        }
        
        public bool MainWindowEnabled
        {
            get
            {
                return _mainWindowEnabled;
            }
            set
            {
                _mainWindowEnabled = value;
                OnPropertyChanged("MainWindowEnabled");
            }
        }
        
        public bool VariantsVisible
        {
            get
            {
                return _variantsVisible;
            }
            set
            {
                _variantsVisible = value;
                OnPropertyChanged("VariantsVisible");
            }
        }

        public bool KneeboardTypesVisible
        {
            get
            {
                return _kneeboardTypesVisible;
            }
            set
            {
                _kneeboardTypesVisible = value;
                OnPropertyChanged("KneeboardTypesVisible");
            }
        }

        public bool PriorVersion
        {
            get
            {
                return _priorVersion;
            }
            set
            {
                _priorVersion = value;
                OnPropertyChanged("PriorVersion");
            }
        }

        public bool PriorComponents
        {
            get
            {
                return _priorComponents;
            }
            set
            {
                _priorComponents = value;
                OnPropertyChanged("PriorComponents");
            }
        }

        public bool AllowUpdate
        {
            get
            {
                return _allowUpdate;
            }
            set
            {
                _allowUpdate = value;
                OnPropertyChanged("AllowUpdate");
            }
        }

        public bool Notifications
        {
            get
            {
                return _notifications;
            }
            set
            {
                _notifications = value;
                OnPropertyChanged("Notifications");
            }
        }

        /// <summary>
        /// The property name is lowercase, and the notification string matches it exactly so that
        /// bindings on "isBeta" update.
        /// </summary>
        public bool isBeta
        {
            get
            {
                return _isBeta;
            }
            set
            {
                _isBeta = value;
                OnPropertyChanged("isBeta");
            }
        }

        public string DCSversion
        {
            get
            {
                return _DCSversion;
            }
            set
            {
                _DCSversion = value;
                OnPropertyChanged("DCSversion");
            }
        }

        public bool KeepClear
        {
            get
            {
                return _keepClear;
            }
            set
            {
                _keepClear = value;
                OnPropertyChanged("KeepClear");
            }
        }

        public bool Mig21KeepClear
        {
            get
            {
                return _mig21keepClear;
            }
            set
            {
                _mig21keepClear = value;
                OnPropertyChanged("Mig21KeepClear");
            }
        }

        public bool UseDefaultKneeboardMig21
        {
            get
            {
                return _useDefaultKneeboardMig21;
            }
            set
            {
                _useDefaultKneeboardMig21 = value;
                OnPropertyChanged("UseDefaultKneeboardMig21");
            }
        }

        public bool UltraMfcd
        {
            get
            {
                return _ultramfcd;
            }
            set
            {
                _ultramfcd = value;
                OnPropertyChanged("UltraMfcd");
            }
        }

        public bool LiteMode
        {
            get
            {
                return _litemode;
            }
            set
            {
                _litemode = value;
                OnPropertyChanged("LiteMode");
            }
        }

        public bool UserMods
        {
            get
            {
                return _userMods;
            }
            set
            {
                _userMods = value;
                OnPropertyChanged("UserMods");
            }
        }

        public string DCSexeVersion
        {
            get
            {
                return _DCSexeVersion;
            }
            set
            {
                _DCSexeVersion = value;
                OnPropertyChanged("DCSexeVersion");
            }
        }

        #region Initilization
        
        /// <summary>
        /// Each ProgressDialog gets its work, progress and completion handlers exactly once here.
        /// Calling this method again would attach a second set to new dialogs, while the old
        /// dialogs keep theirs.
        /// </summary>
        private void BackgroundWorkersInitilization()
        {

            ImportWorker = new ProgressDialog();
            ImportWorker.DoWork += new DoWorkEventHandler(ImportWorkerDoWork);
            ImportWorker.ProgressChanged += new ProgressChangedEventHandler(ImportWorkerProgressChanged);
            ImportWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ImportWorkerWorkCompleted);

            CustomKneeboardWorker = new ProgressDialog();
            CustomKneeboardWorker.DoWork += new DoWorkEventHandler(CustomKneeboardWorkerDoWork);
            CustomKneeboardWorker.ProgressChanged += new ProgressChangedEventHandler(CustomKneeboardWorkerProgressChanged);
            CustomKneeboardWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(CustomKneeboardWorkerWorkCompleted);

            InsertKneeboardWorker = new ProgressDialog();
            InsertKneeboardWorker.DoWork += new DoWorkEventHandler(InsertKneeboardWorkerDoWork);
            InsertKneeboardWorker.ProgressChanged += new ProgressChangedEventHandler(InsertKneeboardWorkerProgressChanged);
            InsertKneeboardWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(InsertKneeboardWorkerWorkCompleted);
        }

        /// <summary>
        /// Builds the collections, loads settings, reacts to a changed DCS.exe version, then loads
        /// profiles, terrains, groups and aircraft data and prepares folders. LoadSettings has to
        /// come before the DCSpath-based steps, and FindDefaultKneeboards has to precede anything
        /// that reads DefaultKneeboardsArray.
        /// </summary>
        private void Initilization() // Load settings from user.config file and init lists
        {
            // Setup the observable collections            
            FileList = new ObservableCollection<PdfFileModel>();
            // The handler is attached while the list is still empty, so every file added later
            // gets its PropertyChanged subscription.
            FileList.CollectionChanged += new NotifyCollectionChangedEventHandler(FileListCollectionChanged);

            GroupstoAdd = new ObservableCollection<GroupModel>();
            // The build-group list is observed from the start as well, so additions and removals
            // reach GroupstoAdd_CollectionChanged.
            GroupstoAdd.CollectionChanged += new NotifyCollectionChangedEventHandler(GroupstoAdd_CollectionChanged);

            AvailableGroups = new ObservableCollection<GroupModel>();
            AvailableAircraft = new ObservableCollection<AircraftModel>();
            _availableAircraftStatic = new ObservableCollection<AircraftModel>();

            // Setup menu folders
            KneeboardFolders = new ObservableCollection<MenuModel>();            
            AircraftManualFolders = new ObservableCollection<MenuModel>();

            // FindResource throws if no application resource named "NotifyIcon" exists, which
            // would stop construction here.
            MyNotifyIcon = (TaskbarIcon)Application.Current.FindResource("NotifyIcon");
            
            // Show/Enable the main window
            MainWindowVisible = true;
            MainWindowEnabled = true;

            // Load settings
            LoadSettings();

            try
            {
                // Reads the version of the DCS.exe under the DCSpath set by LoadSettings. A
                // failure here or later in this block is swallowed by the catch below.
                _currentDCSinstallVersion = GetFileVersion(Path.Combine(DCSpath, "bin", "DCS.exe"));

                // The cleanup runs once per DCS.exe version change. A null version skips it, and
                // because the new version is stored only at the end of the block, an exception
                // before that point makes the scan repeat on the next start.
                if (_currentDCSinstallVersion != DCSexeVersion && _currentDCSinstallVersion != null)  // version changed, time to run through several things
                {
                    // UPDATE: 1.9.1 FIX SOME MODS DELETED BUT THEY REMOVED THEIR DEVICE_INIT.LUA ON UNINSTALL
                    DirectoryInfo dir = new(Path.Combine(DCSpath, "Mods", "aircraft"));
                    if (dir.Exists)
                    {
                        // Every nested folder under Mods/aircraft is listed, and each one's files
                        // are listed recursively. A file is therefore met once for each folder
                        // above it, and files lying directly in Mods/aircraft are not visited.
                        foreach (DirectoryInfo subdir in dir.EnumerateDirectories("*.*", SearchOption.AllDirectories))
                        {
                            foreach (FileInfo file in subdir.EnumerateFiles("*.*", SearchOption.AllDirectories))
                            {
                                if (file.Name == "device_init_original.lua")
                                {
                                    try
                                    {
                                        file.Delete();
                                    }
                                    catch (UnauthorizedAccessException)
                                    {
                                        // Without delete rights the program cannot continue.
                                        // Confirming the dialog ends the process with exit code 0.
                                        if (MessageBox.Show("Kneeboard Builder is lacking permissions to modify DCS files.  Please try running Kneeboard Builder as an Administrator", "Invalid Permissions", MessageBoxButton.OK, MessageBoxImage.Hand) == MessageBoxResult.OK)
                                        {
                                            Environment.Exit(0);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Storing the new version makes later starts skip this cleanup until DCS.exe
                    // changes again.
                    AddUpdateAppSettings("DCSexeVersion", _currentDCSinstallVersion);
                }
            }
            catch (Exception) // squash this as it's likely related to the open beta
            {
            }

            RemoveOldFiles();

            // convert DCSKB 1.5.5 or older profiles
            ConvertLegacyProfiles();

            // create/find config folder and profile folder to find any profiles and load them
            LoadProfiles(_configLocation);
            
            // Determine which default kneeboard api content is present
            FindDefaultKneeboards();
            
            // Setup the list of default kneeboard orientations
            CreateDefaultGroups();

            // Load the available modules and aircraft that is saved as settings json file
            LoadAircraftData();

            // copy the necessary dynamic kneeboard base files into the KneeboardBuilder directory
            CopyDynamicKneeboardBaseFiles();

            // create necessary directories for hosting kneeboard files
            CreateAircraftKneeboardDirectory();
            CreateAircraftManualsDirectory();
            UpdateDefaultKneeboards();
        }

        // get the terrains list with kneeboard content automatically
        // update 1.5.1
        // deprecated the step of asking the user to find a directory ... user no longer has to define this now
        // find in folders
        private void FindDefaultKneeboards()
        {
            // Starts from a fresh list on each call, so terrains removed since the last call drop
            // out.
            DefaultKneeboardsArray = new List<String>();

            // locate the terrain path          
            DirectoryInfo terrainsDirectory = new(Path.Combine(DCSpath, "Mods", "Terrains"));

            // Collect every terrain folder that holds an entry.lua
            if (terrainsDirectory.Exists)
            {
                // Only direct children of Mods/Terrains are checked, in enumeration order. A
                // missing Terrains folder leaves the list empty.
                foreach (DirectoryInfo terrain in terrainsDirectory.EnumerateDirectories())
                {
                    if (File.Exists(Path.Combine(terrain.FullName, "entry.lua")))
                    {
                        DefaultKneeboardsArray.Add(terrain.Name);
                    }
                }
            }
        }

        #endregion

        // Always update the source json/xml settings that point to downloadable updates
        public void SaveUpdateSettings()
        {
            // Encrypt the update locations and store them
            UpdateSettingsModel update = new()
            {
                UpdateUrl = Security.Encrypt(updateURL, PasswordHash, SaltKey, VIKey),
                LiteUpdateUrl = Security.Encrypt(liteupdateURL, PasswordHash, SaltKey, VIKey),
                VersionUrl = Security.Encrypt(versionURL, PasswordHash, SaltKey, VIKey),                
                ChangelogUrl = Security.Encrypt(changeLogURL, PasswordHash, SaltKey, VIKey)
            };

            // Four of the update locations are encrypted with Security.Encrypt using the
            // PasswordHash, SaltKey and VIKey members and written by SaveToXML. This runs on every
            // start, so the stored file always reflects the URL fields above.
            SaveToXML(update);
        }

        /// <summary>
        /// Reads every preference from appSettings into the bound properties, using a default for
        /// each blank key. Values that are present are parsed strictly: a bool key that is neither
        /// true nor false (any case) throws FormatException, and a non-numeric DpiSetting throws
        /// from int.Parse, so LoadSettings stops at the first bad value.
        /// </summary>
        public void LoadSettings()
        {
            NameValueCollection appSettings = ConfigurationManager.AppSettings;

            // No keys at all means a first run. Instead of loading, the preferences dialog is
            // built from the current, still unset, property values with 150 DPI and shown modally.
            if (appSettings.Count == 0)
            {
                // Setup the viewmodels
                PreferencesViewModel = new PreferencesViewModel(DCSpath, SavedGamesPath, 150, PriorVersion, PriorComponents, AllowUpdate, DCSversion, KeepClear, Mig21KeepClear, UseDefaultKneeboardMig21, Notifications, UltraMfcd, LiteMode, UserMods);
                // Saving from this first dialog goes to PreferencesViewModelOnFirstSave rather
                // than the normal save path.
                PreferencesViewModel.Save += new EventHandler(PreferencesViewModelOnFirstSave);
                PreferencesViewModel.Cancel += new EventHandler(PreferencesViewModelOnCancel);

                Preferences preferences = new(PreferencesViewModel);
                preferences.ShowDialog();
                // Closed by its title bar, the dialog raised neither Save nor Cancel; end the
                // program as Cancel does.
                PreferencesViewModelOnCancel(this, EventArgs.Empty);
                // Returning here skips the build-button text, the replace options and the MiG-21
                // path that the settings branch sets below.
                return;
            }
            else
            {
                // remove open beta setting (no longer supported)
                if (!string.IsNullOrWhiteSpace(appSettings["OpenBeta"]))
                {
                    // A stored OpenBeta flag is migrated. If true, the version is recorded as
                    // OpenBeta and the install path is looked up by that display name; either way
                    // the key is then removed so this runs only once.
                    isBeta = bool.Parse(appSettings["OpenBeta"]);
                    if (isBeta)
                    {
                        AddUpdateAppSettings("DCSVersion", "OpenBeta");
                        // This local only carries the found path into the saved setting. SetPaths
                        // below receives it through the re-read appSettings.
                        string DCSpath = FindByDisplayName(regKey, "DCS World OpenBeta");
                        AddUpdateAppSettings("DCSpath", DCSpath);
                    }

                    RemoveUpdateAppSettings("OpenBeta");
                    // Re-reads the settings so the values just written or removed are the ones
                    // used by the lines below.
                    appSettings = ConfigurationManager.AppSettings;
                }

                // Blank means the standard release, which is also the default for new installs.
                if (string.IsNullOrWhiteSpace( appSettings["DCSversion"]))
                {
                    DCSversion = "Standard"; 
                }
                else
                {
                    DCSversion = appSettings["DCSversion"];
                }

                // Without a stored Saved Games path, SetPaths() works the paths out itself;
                // otherwise both stored paths are passed in.
                if (string.IsNullOrWhiteSpace( appSettings["SavedGamesPath"]))
                {
                    SetPaths();
                }
                else
                {
                    SetPaths(appSettings["SavedGamesPath"], appSettings["DCSpath"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["DpiSetting"]))
                {
                    Dpi = 150;
                }
                else
                {
                    Dpi = int.Parse(appSettings["DpiSetting"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["PriorVersion"]))
                {
                    PriorVersion = false;
                }
                else
                {
                    PriorVersion = bool.Parse(appSettings["PriorVersion"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["PriorComponents"]))
                {
                    PriorComponents = false;
                }
                else
                {
                    PriorComponents = bool.Parse(appSettings["PriorComponents"]);
                }

                // Updates and notifications default to on, while every other flag below defaults
                // to off.
                if (string.IsNullOrWhiteSpace(appSettings["AllowUpdate"]))
                {
                    AllowUpdate = true;
                }
                else
                {
                    AllowUpdate = bool.Parse(appSettings["AllowUpdate"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["Notifications"]))
                {
                    Notifications = true;
                }
                else
                {
                    Notifications = bool.Parse(appSettings["Notifications"]);
                }
                // UltraMfcd is always reset to false on load, whatever was stored.
                UltraMfcd = false;
                if (string.IsNullOrWhiteSpace(appSettings["KeepClear"]))
                {
                    KeepClear = false;
                }
                else
                {
                    KeepClear = bool.Parse(appSettings["KeepClear"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["Mig21KeepClear"]))
                {
                    Mig21KeepClear = false;
                }
                else
                {
                    Mig21KeepClear = bool.Parse(appSettings["Mig21KeepClear"]);
                }

                // The stored key name differs from the property it fills.
                if (string.IsNullOrWhiteSpace(appSettings["Mig21DefaultKneeboard"]))
                {
                    UseDefaultKneeboardMig21 = false;
                }
                else
                {
                    UseDefaultKneeboardMig21 = bool.Parse(appSettings["Mig21DefaultKneeboard"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["LiteMode"]))
                {
                    LiteMode = false;
                }
                else
                {
                    LiteMode = bool.Parse(appSettings["LiteMode"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["UserMods"]))
                {
                    UserMods = false;
                }
                else
                {
                    UserMods = bool.Parse(appSettings["UserMods"]);
                }

                if (string.IsNullOrWhiteSpace(appSettings["DCSexeVersion"]))
                {
                    DCSexeVersion = null;
                }
                else
                {
                    DCSexeVersion = appSettings["DCSexeVersion"];
                }
            }

            // Default build button text value
            BuildButtonText = "Build Custom Kneeboard";
            // Defaults applied after every successful load, before any aircraft is chosen.
            BuildType = "Clear";

            // File Replace Options
            FileReplaceOptions = new string[] { "Create New Group", "Merge with Existing Group", "Replace Existing Group" };

            // With the default MiG-21 kneeboard the target is its pages folder; otherwise it is
            // the indicator CONTENT folder.
            if (UseDefaultKneeboardMig21)
            {
                _mig21kneeboardpath = Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "pages");
            }
            else
            {
                _mig21kneeboardpath = Path.Combine(DCSpath, "Mods", "aircraft", "MIG-21bis", "Cockpit", "KNEEBOARD", "indicator", "CONTENT");
            }
        }

        /// <summary>
        /// Works per terrain on folders that have a Kneeboard_orig copy. When KeepClear is on and
        /// LiteMode is off, it deletes pages in Kneeboard that share a name with an original.
        /// Otherwise it copies the originals back over Kneeboard. Terrains without Kneeboard_orig
        /// are skipped in both modes.
        /// </summary>
        private void CleanDefaultKneeboard()
        {
            if (KeepClear && !LiteMode)
            {
                // Clean up any default files copied from previous version of KneeBoardBuilder
                foreach (String terrain in DefaultKneeboardsArray)
                {
                    DirectoryInfo kneeboardOrigLocation = new(Path.Combine(DCSpath, "Mods", "terrains", terrain, "Kneeboard_orig"));
                    DirectoryInfo kneeboardLocation = new(Path.Combine(DCSpath, "Mods", "terrains", terrain, "Kneeboard"));

                    if (kneeboardOrigLocation.Exists)
                    {
                        // Get image file extensions
                        foreach (FileInfo kneeboardImageOrig in kneeboardOrigLocation.GetFiles())
                        {
                            // Only name matches are removed. For example, with a.png and b.png in
                            // Kneeboard_orig and a.png, b.png, c.png in Kneeboard, only c.png
                            // remains.
                            foreach (FileInfo kneeboardImage in kneeboardLocation.GetFiles())
                            {
                                if (kneeboardImage.Name == kneeboardImageOrig.Name)
                                {
                                    File.Delete(kneeboardImage.FullName);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Clean up any default files copied from previous version of KneeBoardBuilder
                foreach (String terrain in DefaultKneeboardsArray)
                {
                    DirectoryInfo kneeboardOrigLocation = new(Path.Combine(DCSpath, "Mods", "terrains", terrain, "Kneeboard_orig"));
                    DirectoryInfo kneeboardLocation = new(Path.Combine(DCSpath, "Mods", "terrains", terrain, "Kneeboard"));

                    // Restores the originals into Kneeboard, one page at a time.
                    if (kneeboardOrigLocation.Exists)
                    {
                        // Get image file extensions
                        foreach (FileInfo kneeboardImageOrig in kneeboardOrigLocation.GetFiles())
                        {
                            try
                            {
                                // Overwrite is on, so a page changed in Kneeboard is replaced by
                                // its original. IO and permission failures are shown and the
                                // next page is tried.
                                kneeboardImageOrig.CopyTo(Path.Combine(kneeboardLocation.FullName, kneeboardImageOrig.Name), true);
                            }
                            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                            {
                                // A missing Kneeboard folder raises DirectoryNotFoundException, an
                                // IOException, so one message appears for each original page and
                                // the loop goes on.
                                System.Windows.MessageBox.Show(ex.Message, "Could not restore default kneeboards");
                            }
                        }
                    }
                }
            }
        }
    }
}
