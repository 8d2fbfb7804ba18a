/*
 * Drives the kneeboard position editor. The constructor loads the aircraft list with an "All"
 * entry first, then the stored profiles and the cockpit images, and selects the first aircraft and
 * its first profile. Choosing a profile copies its size, position, offsets and colours into the
 * editor properties. Nearly every editor setter raises ProfileModified, which enables SaveCommand
 * and triggers the save prompt before a profile switch or close. SaveProfile copies the editor
 * values back into SelectedProfile and writes it with SaveToXML, and ImportLegacyProfile turns
 * older position and colour files into a profile named Legacy.
 */
using KneeboardBuilder.Models;
using KneeboardBuilder.Utilities;
using KneeboardBuilder.Viewmodels.Common;
using KneeboardBuilder.Views;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using static KneeboardBuilder.Utilities.EventHandlers;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace KneeboardBuilder.Viewmodels
{
    /// <summary>
    /// Edits live in the view model's own fields rather than in SelectedProfile. Only SaveProfile,
    /// the ResetColors, ResetDefaultSize and ResetDefaultPosition helpers, and the SelectedImage
    /// setter write into the selected profile object. So switching away without saving leaves that
    /// profile's stored values as they were, apart from image and reset changes.
    /// </summary>
    public class PositionViewModel : BaseViewModel
    {
        
        public event EventHandler Save;
        /// <summary>
        /// Raised by CancelCommand after the save prompt has been answered Yes or No, or straight
        /// away when nothing is modified. It is invoked without a null check, so a listener must be
        /// attached before the command runs.
        /// </summary>
        public event EventHandler Cancel;
        public event EventHandler Reset;
        private event EventHandler WindowOpen;

        private Storyboard _saveComplete;
        /// <summary>
        /// Backing store for ProfileModified. It is written only while a profile is selected, and
        /// it gates both SaveCommand and the save prompts in the SelectedProfile setter and
        /// CancelCommand.
        /// </summary>
        private bool _profileModified;
        /// <summary>
        /// Path to options.lua under the saved-games Config folder, set only by the three-argument
        /// constructor. SetDcsResolution reads this file again whenever a profile is selected or an
        /// offset changes.
        /// </summary>
        private string _optionsPath { get; set; }
        private string _titleProfileName;
        private ProfileModel _selectedProfile;
        private BindingList<ProfileModel> _availableProfilesForSelectedAircraft;
        private AircraftModel _selectedAircraft;
        private ObservableCollection<AircraftModel> _availableAircraft;
        /// <summary>
        /// Every image found in _imagePath, each pointing at its own temporary copy. It is replaced
        /// wholesale by LoadImageList and by NewProfileViewModelOnSave, which takes the dialog's
        /// list.
        /// </summary>
        private ObservableCollection<ImageModel> _imageList;
        private ImageModel _selectedImage;
        public NewProfileViewModel NewProfileViewModel { get; private set; }
        public string _viewPath { get; set; }
        public string _backupViewPath { get; set; }
        public string _DCSpath { get; set; }
        public string _dcsPath { get; set; }
        
        private bool _defaultProfile;
        /// <summary>
        /// _dcsX and _dcsY hold the options.lua width and height with the current offsets already
        /// added, as computed in SetDcsResolution.
        /// </summary>
        private int _dcsX;
        private int _dcsY;
        private int _dcsYoffset;
        private int _dcsXoffset;
        private int _kneeX;
        private int _kneeY;
        private int _kneePosX;
        private int _kneePosY;
        private bool _kneeboardVisible;

        private bool _defaultProfileButtonEnabled;

        private string _selectedWaypointColor;
        private string _selectedLineColor;
        private string _selectedPositionColor;
        private string _selectedTimeStampColor;

        

        /// <summary>
        /// Rebuilds ImageList from the image files in _imagePath. Each file is copied into
        /// tempImageFolder under a fresh name, and the model keeps both paths: ImagePath points at
        /// the copy and FilePath holds the relative name that profiles store. After the list is
        /// built, the selection is matched to the current profile's ImagePath.
        /// </summary>
        public void LoadImageList()
        {
            ImageList = new ObservableCollection<ImageModel>();
            // Matching between profiles and images uses FilePath, the relative Images/Cockpits
            // form, so the random name of the temporary copy never reaches a profile file.
            var dir = new DirectoryInfo(_imagePath);

            // The temp folder has to exist before CopyTo writes into it; Create is only called
            // when it is missing.
            if (!tempImageFolder.Exists)
            {
                tempImageFolder.Create();
            }

            Random rnd = new Random();

            foreach (var file in dir.EnumerateFiles())
            {
                // The extension is lower-cased before comparing, so ".PNG" and ".Jpg" are accepted
                // too. The single-bar OR evaluates all four comparisons, which only costs time.
                // Files with any other extension are skipped.
                if (file.Extension.ToLower() == ".png" | file.Extension.ToLower() == ".jpg" | file.Extension.ToLower() == ".jpeg" | file.Extension.ToLower() == ".bmp")
                {
                    // A number from 1 to 9,999,999 is put in front of the name. A draw of 4821 for
                    // cockpit.png gives 4821cockpit.png in the temp folder, so repeated loads of
                    // the same source image get different copy names.
                    var filePath = Path.Combine(tempImageFolder.FullName, rnd.Next(1, 10000000).ToString() + file.Name); 

                    // FileInfo.CopyTo without an overwrite flag throws an IOException if the drawn
                    // name already exists in the temp folder.
                    file.CopyTo(filePath);
                    var Model = new ImageModel()
                    {
                        FullFileName = file.Name,
                        FileName = Path.GetFileNameWithoutExtension(file.FullName),
                        FilePath = Path.Combine("Images", "Cockpits", Path.GetFileName(file.FullName)),
                        ImagePath = filePath,
                        MarkedForDeletion = false
                    };
                    ImageList.Add(Model);
                }
            }
            // A selected profile gets its own image again, as in the SelectedProfile setter, so the
            // SelectedImage setter writes back the path it holds; without a profile the first image
            // is chosen. An empty folder leaves SelectedImage null.
            SelectedImage = ImageList.FirstOrDefault(x => SelectedProfile == null || x.FilePath == SelectedProfile.ImagePath);

        }
        /// <summary>
        /// Builds the aircraft list shown to the user: a synthetic "All" entry with a null
        /// AircraftPath comes first, followed by the given aircraft in their original order. A null
        /// input yields a list holding only "All".
        /// </summary>
        private ObservableCollection<AircraftModel> LoadAircraft(ObservableCollection<AircraftModel> _availableAircraft)
        {
            var availableAircraftWithAll = new ObservableCollection<AircraftModel>();
            var allModel = new AircraftModel
            {
                AircraftPath = null,
                AircraftFullName = "All",
                AircraftAlternateName = "All",
            };

            // Because "All" is always at index 0, the constructor's
            // AvailableAircraft.FirstOrDefault() always selects it. The SelectedAircraft setter
            // then disables the default-profile button.
            availableAircraftWithAll.Add(allModel);
            
            

            if (_availableAircraft != null)
            {
                foreach (var aircraft in _availableAircraft)
                {
                    // The two names below are dropped from the list by exact, case-sensitive
                    // match; every other aircraft is kept.
                    switch (aircraft.AircraftFullName)
                    {
                        case "General DCS World Kneeboard":
                            // DEPRECATED
                            break;

                        case "Default Kneeboard":
                            // DEPRECATED
                            break;

                        default:
                            availableAircraftWithAll.Add(aircraft);
                            break;
                    }
                    
                   
                }
            }

            return availableAircraftWithAll;
        }

        /// <summary>
        /// Filters AvailableProfiles down to the selected aircraft and selects the first match. It
        /// replaces the bound list instead of clearing it, so views bound to
        /// AvailableProfilesForSelectedAircraft see a new collection. SelectedAircraft must be set
        /// before this runs.
        /// </summary>
        private void LoadAvailableProfilesForAircraft()
        {
            AvailableProfilesForSelectedAircraft = new BindingList<ProfileModel>();

            foreach (var profile in AvailableProfiles)
            {
                // The comparison is exact and case-sensitive on the full aircraft name. With "All"
                // selected, only profiles whose AircraftName is "All" appear, such as the Legacy
                // profile.
                if (profile.AircraftName == SelectedAircraft.AircraftFullName)
                {
                    AvailableProfilesForSelectedAircraft.Add(profile);
                }
            }

            // This assignment goes through the SelectedProfile setter. If the outgoing profile has
            // unsaved changes, that setter asks whether to save them before switching. An aircraft
            // with no profiles selects null.
            SelectedProfile = AvailableProfilesForSelectedAircraft.FirstOrDefault();

            // This runs after the assignment above, so visibility ends up depending only on whether
            // a profile exists.
            if (SelectedProfile == null)
            {
                KneeboardVisible = false;
            }
            else
            {
                KneeboardVisible = true;
            }

        }

        /// <summary>
        /// Opens the new-profile dialog only when no profile is selected; with a selected profile
        /// it does nothing.
        /// </summary>
        public void CheckIfProfile()
        {
            if (SelectedProfile == null)
            {
                NewProfileCommand.Execute(null);
            }
        }

        /// <summary>
        /// Reads options.lua line by line and takes the value after '=' on any line containing
        /// "height" or "width". Each value is stored with the matching offset added. For the line
        /// "height = 1080," with DcsYoffset 20, the text " 1080," loses its comma and spaces, and
        /// DcsY becomes 1100.
        /// </summary>
        private void SetDcsResolution(string _dcsOptionsPath)
        {
            var reader = new StreamReader(_dcsOptionsPath);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // The test is a plain substring match, so a later line that also contains "height"
                // overwrites the earlier value. A matching line whose text after the first '=' is
                // not an integer makes Int32.Parse throw.
                if (line.Contains("height"))
                {
                    var contents = line.Split('=');
                    if (contents.Length > 1)
                    {
                        var dcsYString = contents[1].Replace(",", "").Trim();
                        DcsY = Int32.Parse(dcsYString) + DcsYoffset;

                        // The continue skips the width test for a line already used as a height. A
                        // line mentioning both words is therefore read only as a height.
                        continue;
                    }
                }

                if (line.Contains("width"))
                {
                    var contents = line.Split('=');
                    if (contents.Length > 1)
                    {
                        var dcsXString = contents[1].Replace(",", "").Trim();
                        DcsX = Int32.Parse(dcsXString) + DcsXoffset;
                        continue;
                    }
                }

            }

            // Closing here releases the file, so the next offset change or profile switch can open
            // it again.
            reader.Close();
        }

        /// <summary>
        /// When true, the KneeX setter scales KneeY to keep the current width-to-height ratio.
        /// </summary>
        public bool _maintainAspect { get; set; }

        /// <summary>
        /// Each write to DcsX or DcsY marks the profile modified. This includes the writes made by
        /// SetDcsResolution, so callers that only load values reset ProfileModified afterwards.
        /// </summary>
        public int DcsX
        {
            get => _dcsX;
            set
            {
                _dcsX = value;
                OnPropertyChanged("DcsX");
                ProfileModified = true;
            }
        }

        public int DcsY
        {
            get => _dcsY;
            set
            {
                _dcsY = value;
                OnPropertyChanged("DcsY");
                ProfileModified = true;
            }
        }

        /// <summary>
        /// Changing an offset re-reads options.lua, so DcsY always equals the file's height plus
        /// the newest offset. For example, a height of 1080 and an offset of -40 give 1040, and the
        /// offset is not added twice.
        /// </summary>
        public int DcsYoffset
        {
            get => _dcsYoffset;
            set
            {
                _dcsYoffset = value;
                OnPropertyChanged("DcsYoffset");
                SetDcsResolution(_optionsPath);
                ProfileModified = true;
            }
        }

        public int DcsXoffset
        {
            get => _dcsXoffset;
            set
            {
                _dcsXoffset = value;
                OnPropertyChanged("DcsXoffset");
                SetDcsResolution(_optionsPath);
                ProfileModified = true;
            }
        }

        /// <summary>
        /// Sets the kneeboard width. With _maintainAspect on, it also rescales KneeY, or it rejects
        /// the new width when the rescaled height would fall outside the screen height.
        /// </summary>
        public int KneeX
        {
            get => _kneeX;
            set
            {
                var beforeChange = _kneeX;
                _kneeX = value;

                if (_maintainAspect)
                {
                    // The new height is the old height times the ratio of new to old width. From
                    // 550 by 800, a width of 660 gives 660 * 800 / 550 = 960. When the old width
                    // is 0, the quotient is infinite or NaN, and both fail the range test below.
                    double potentialValue = (double)_kneeX * KneeY / beforeChange;
                    // The lower bound reduces to 1, so the rescaled height must lie between 1 and
                    // DcsY inclusive. With DcsY 1080, the 960 above is accepted and truncated to
                    // an int.
                    if (potentialValue <= DcsY && potentialValue >= (DcsY - DcsY + 1))
                    {
                        KneeY = (int)potentialValue;
                    }
                    else
                    {
                        // A rejected width restores the old one. The change notification below
                        // still fires, so a bound field shows the restored value again, and
                        // ProfileModified is still set.
                        _kneeX = beforeChange;
                    }
                }

                OnPropertyChanged("KneeX");
                ProfileModified = true;
            }
        }

        public int KneeY
        {
            get => _kneeY;
            set
            {
                _kneeY = value;
                OnPropertyChanged("KneeY");
                ProfileModified = true;
            }
        }

        public int KneePosX
        {
            get => _kneePosX;
            set
            {
                _kneePosX = value;
                OnPropertyChanged("KneePosX");
                ProfileModified = true;
            }
        }

        public int KneePosY
        {
            get => _kneePosY;
            set
            {
                _kneePosY = value;
                OnPropertyChanged("KneePosY");
                ProfileModified = true;
            }
        }

        /// <summary>
        /// Visibility does not count as an edit, so this setter leaves ProfileModified alone.
        /// </summary>
        public bool KneeboardVisible
        {
            get => _kneeboardVisible;
            set
            {
                _kneeboardVisible = value;
                OnPropertyChanged("KneeboardVisible");
            }
        }

        /// <summary>
        /// Bound to the default-profile control; the SelectedAircraft setter turns it off while
        /// "All" is selected.
        /// </summary>
        public bool DefaultProfileButtonEnabled
        {
            get => _defaultProfileButtonEnabled;
            set
            {
                _defaultProfileButtonEnabled = value;
                OnPropertyChanged("DefaultProfileButtonEnabled");
            }
        }

        /// <summary>
        /// Always "#FF6400FF" once set, the hex form of alpha 255, red 100, green 0, blue 255
        /// produced by HexConverter. These are the same channel values that ResetColors and new
        /// profiles use.
        /// </summary>
        public string DefaultColor { get; private set; }

        /// <summary>
        /// The four colour strings hold "#AARRGGBB" text from HexConverter. SaveProfile turns them
        /// back into channels with HexToColor, so any string assigned here must be a form
        /// HexToColor accepts.
        /// </summary>
        public string SelectedWaypointColor
        {
            get => _selectedWaypointColor;
            set
            {
                _selectedWaypointColor = value;
                OnPropertyChanged("SelectedWaypointColor");
                ProfileModified = true;
            }
        }

        public string SelectedLineColor
        {
            get => _selectedLineColor;
            set
            {
                _selectedLineColor = value;
                OnPropertyChanged("SelectedLineColor");
                ProfileModified = true;
            }
        }

        public string SelectedPositionColor
        {
            get => _selectedPositionColor;
            set
            {
                _selectedPositionColor = value;
                OnPropertyChanged("SelectedPositionColor");
                ProfileModified = true;
            }
        }

        public string SelectedTimeStampColor
        {
            get => _selectedTimeStampColor;
            set
            {
                _selectedTimeStampColor = value;
                OnPropertyChanged("SelectedTimeStampColor");
                ProfileModified = true;
            }
        }

        /// <summary>
        /// Creates only the commands; aircraft, profiles, images and the options path stay unset.
        /// </summary>
        public PositionViewModel()
        {
            LoadCommands();
        }
        /// <summary>
        /// The order of the calls below matters: the commands must exist first, the profiles must
        /// be loaded before an aircraft is chosen, and the image list is built after that.
        /// </summary>
        public PositionViewModel(string _dcssavedGamesPath, string _dcsPath, ObservableCollection<AircraftModel> _availableAircraft)
        {
            _DCSpath = _dcsPath;
            _optionsPath = Path.Combine(_dcssavedGamesPath, "Config", "options.lua");
            TitleProfileName = "Please Create a Profile";
            KneeboardVisible = true;
            // The SelectedProfile and ProfileModified setters call RaiseCanExecuteChanged on the
            // commands, so the commands must be created before any profile is selected.
            LoadCommands();
            AvailableAircraft = LoadAircraft(_availableAircraft);

            // Profiles are loaded before SelectedAircraft is assigned, because that setter filters
            // AvailableProfiles at once.
            LoadProfiles(_configLocation);

            // This selects "All", which runs LoadAvailableProfilesForAircraft and the
            // SelectedProfile setter while ImageList is still null. That is why that setter checks
            // ImageList in its first-selection branch.
            SelectedAircraft = AvailableAircraft.FirstOrDefault();


            // Now that images exist, LoadImageList re-matches the already selected profile to its
            // image.
            LoadImageList();

            // A Legacy profile made here goes into AvailableProfiles only. It appears in the
            // filtered list the next time LoadAvailableProfilesForAircraft runs.
            ImportLegacyProfile();

            // Loading values through the setters flagged the profile as modified; clearing the
            // flag here means a fresh window starts with nothing to save.
            ProfileModified = false;

        }

        /// <summary>
        /// Assigned from outside this class; SaveProfile calls Begin on it after every save, so it
        /// must be set before the first save.
        /// </summary>
        public Storyboard SaveComplete
        {
            get => _saveComplete;
            set
            {
                _saveComplete = value;
                OnPropertyChanged("SaveComplete");
            }
        }

        /// <summary>
        /// Writes made while no profile is selected leave the stored flag unchanged. The change
        /// notification and the SaveCommand refresh still run on every write.
        /// </summary>
        public bool ProfileModified
        {
            get => _profileModified;
            set
            {
                if (SelectedProfile != null)
                {
                    _profileModified = value;
                }
                OnPropertyChanged("ProfileModified");
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string TitleProfileName
        {
            get => _titleProfileName;
            set
            {
                _titleProfileName = value;
                OnPropertyChanged("TitleProfileName");
            }
        }

        /// <summary>
        /// Switching profiles first offers to save the outgoing one, then loads the incoming
        /// profile's resolution, size, position, offsets, image and colours into the editor, and
        /// finally clears the modified flag raised by those loads.
        /// </summary>
        public ProfileModel SelectedProfile
        {
            get => _selectedProfile;
            set
            {
                // The branches differ only in that an outgoing profile can have unsaved edits. The
                // branch for a first selection also has to tolerate an ImageList that does not
                // exist yet.
                if (SelectedProfile != null)
                {
                    if (ProfileModified)
                    {
                        var caption = "Save Changes?";
                        // Answering No discards the outgoing profile's edits in the editor. The
                        // object itself keeps whatever values it held before.
                        var result = MessageBox.Show("Do you want save the changes to the current profile?", caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

                        switch (result)
                        {
                            case MessageBoxResult.Yes:
                                // The save runs before _selectedProfile is replaced, so
                                // SaveProfile writes the outgoing profile with the editor values
                                // still on screen.
                                SaveCommand.Execute(null);
                                break;  
                        }
                    }
                    _selectedProfile = value;
                    OnPropertyChanged("SelectedProfile");

                    if (_selectedProfile != null)
                    {
                        // The resolution is read with the old offsets. SetKneeboardSize then sets
                        // the new profile's offsets, and each of those setters re-reads
                        // options.lua, so DcsX and DcsY end up matching the new profile.
                        SetDcsResolution(_optionsPath);
                        SetKneeboardSize(_selectedProfile);
                        TitleProfileName = _selectedProfile.ProfileName + " Profile";

                        DefaultProfile = _selectedProfile.DefaultProfile;
                        // This branch assumes ImageList is set. A profile whose ImagePath matches
                        // no image gets a null SelectedImage.
                        SelectedImage = ImageList.Where(x => x.FilePath == _selectedProfile.ImagePath).FirstOrDefault();

                        SetCurrentColors();
                        // SetKneeboardSize, DefaultProfile, SelectedImage and SetCurrentColors all
                        // marked the profile as modified while loading, so the flag is cleared
                        // last.
                        ProfileModified = false;
                    }

                    // These commands can only run with a profile selected, so their enabled state
                    // is refreshed after every change.
                    DeleteProfileCommand.RaiseCanExecuteChanged();
                    ResetDefaultPositionCommand.RaiseCanExecuteChanged();
                    ResetDefaultSizeCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    _selectedProfile = value;
                    OnPropertyChanged("SelectedProfile");

                    if (_selectedProfile != null)
                    {
                        SetDcsResolution(_optionsPath);
                        SetKneeboardSize(_selectedProfile);
                        TitleProfileName = _selectedProfile.ProfileName + " Profile";
                        // ImageList is still null when the constructor first selects an aircraft.
                        // The image is matched later by LoadImageList.
                        if (ImageList != null)
                        {
                            SelectedImage = ImageList.Where(x => x.FilePath == _selectedProfile.ImagePath).FirstOrDefault();
                        }
                        DefaultProfile = _selectedProfile.DefaultProfile;

                        SetCurrentColors();
                        ProfileModified = false;
                    }
                    else
                    {
                        // Even with no profile, the resolution is read again using the current
                        // offsets.
                        SetDcsResolution(_optionsPath);
                    }

                    DeleteProfileCommand.RaiseCanExecuteChanged();
                    ResetDefaultPositionCommand.RaiseCanExecuteChanged();
                    ResetDefaultSizeCommand.RaiseCanExecuteChanged();
                }

                

                
                
            }
        }

        public BindingList<ProfileModel> AvailableProfilesForSelectedAircraft
        {
            get => _availableProfilesForSelectedAircraft;
            set
            {
                _availableProfilesForSelectedAircraft = value;
                OnPropertyChanged("AvailableProfilesForSelectedAircraft");
            }
        }
        
        /// <summary>
        /// Changing aircraft rebuilds the profile list and selects its first entry. That can prompt
        /// to save the profile that was being edited.
        /// </summary>
        public AircraftModel SelectedAircraft
        {
            get => _selectedAircraft;
            set
            {
                _selectedAircraft = value;
                OnPropertyChanged("SelectedAircraft");

                if (_selectedAircraft.AircraftFullName == "All")
                {
                    DefaultProfileButtonEnabled = false;
                }
                else
                {
                    DefaultProfileButtonEnabled = true;
                }

                    

                LoadAvailableProfilesForAircraft();
            }
        }

        public ObservableCollection<AircraftModel> AvailableAircraft
        {
            get => _availableAircraft;
            set
            {
                _availableAircraft = value;
                OnPropertyChanged("AvailableAircraft");
            }
        }

        public ObservableCollection<ImageModel> ImageList
        {
            get => _imageList;
            set
            {
                _imageList = value;
                OnPropertyChanged("ImageList");
            }
        }
        public ImageModel SelectedImage
        {
            get => _selectedImage;
            set
            {
                _selectedImage = value;
                OnPropertyChanged("SelectedImage");

                // The profile's ImagePath is updated at once rather than on save.
                if (SelectedProfile != null && _selectedImage != null)
                {
                    SelectedProfile.ImagePath = _selectedImage.FilePath;
                    ProfileModified = true;
                }
                // As in the SelectedAircraft setter, visibility follows whether a profile exists.
                KneeboardVisible = SelectedProfile != null;

            }

        }

        public bool DefaultProfile
        {
            get => _defaultProfile;
            set
            {
                _defaultProfile = value;
                OnPropertyChanged("DefaultProfile");
                ProfileModified = true;
            }
        }

        //colors

        private void SetupColors()
        {
            // TryGetValue leaves the variable null for a key that is missing from PathDict.
            PathDict.TryGetValue("backupObjectsPage", out var backupObjectsPath);
            PathDict.TryGetValue("objectsPage", out var objectsPath);
            PathDict.TryGetValue("backupOverlayPage", out var backupOverlayPath);
            PathDict.TryGetValue("overlayPage", out var overlayPath);
            // CreateBackup copies only when the backup does not exist yet, so the first copy taken
            // is never overwritten by later runs.
            CreateBackup(objectsPath, backupObjectsPath);
            CreateBackup(overlayPath, backupOverlayPath);
            SetCurrentColors();
        }

        /// <summary>
        /// Reads both pages in this order. ParseOverlayPage's fallback uses DefaultColor, which
        /// ParseObjectPage sets in both of its paths.
        /// </summary>
        private void SetCurrentColors(string _objectsPath, string _overlayPath)
        {
            ParseObjectPage(_objectsPath);
            ParseOverlayPage(_overlayPath);
        }

        /// <summary>
        /// Loads the selected profile's colour channels into the editor and rebuilds the four hex
        /// strings from them. SelectedProfile must be non-null. Every assignment marks the profile
        /// modified, which the SelectedProfile setter clears afterwards.
        /// </summary>
        private void SetCurrentColors()
        {
            LineA = SelectedProfile.LineColorA;
            LineR = SelectedProfile.LineColorR;
            LineG = SelectedProfile.LineColorG;
            LineB = SelectedProfile.LineColorB;

            ObjectsA = SelectedProfile.ObjectColorA;
            ObjectsR = SelectedProfile.ObjectColorR;
            ObjectsG = SelectedProfile.ObjectColorG;
            ObjectsB = SelectedProfile.ObjectColorB;

            FontA = SelectedProfile.FontColorA;
            FontR = SelectedProfile.FontColorR;
            FontG = SelectedProfile.FontColorG;
            FontB = SelectedProfile.FontColorB;

            SelfA = SelectedProfile.SelfColorA;
            SelfR = SelectedProfile.SelfColorR;
            SelfG = SelectedProfile.SelfColorG;
            SelfB = SelectedProfile.SelfColorB;

            // Color.FromArgb takes alpha first. A profile with ObjectColor 255, 100, 0, 255 gives
            // "#FF6400FF". Any channel outside 0 to 255 makes Color.FromArgb throw an
            // ArgumentException.
            SelectedWaypointColor = HexConverter(Color.FromArgb(ObjectsA, ObjectsR, ObjectsG, ObjectsB));
            SelectedPositionColor = HexConverter(Color.FromArgb(SelfA, SelfR, SelfG, SelfB));
            SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA, FontR, FontG, FontB));
            SelectedLineColor = HexConverter(Color.FromArgb(LineA, LineR, LineG, LineB));
            DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
        }


        /// <summary>
        /// Writes the default colour 255, 100, 0, 255 straight into the selected profile and into
        /// the editor for one colour group. Chained assignment sets the profile field first, then
        /// the editor property, which marks the profile modified. A type string other than the four
        /// cases changes nothing.
        /// </summary>
        private void ResetColors(string _type)
        {
            switch (_type)
            {
                case "Circle":
                    ObjectsA = SelectedProfile.ObjectColorA = 255;
                    ObjectsR = SelectedProfile.ObjectColorR = 100;
                    ObjectsG = SelectedProfile.ObjectColorG = 0;
                    ObjectsB = SelectedProfile.ObjectColorB = 255;
                    SelectedWaypointColor =
                        HexConverter(Color.FromArgb(ObjectsA, ObjectsR, ObjectsG, ObjectsB));
                    break;
                case "Line":
                    LineA = SelectedProfile.LineColorA = 255;
                    LineR = SelectedProfile.LineColorR = 100;
                    LineG = SelectedProfile.LineColorG = 0;
                    LineB = SelectedProfile.LineColorB = 255;
                    SelectedLineColor = HexConverter(Color.FromArgb(LineA, LineR, LineG, LineB));
                    break;
                case "Position":
                    SelfA = SelectedProfile.SelfColorA = 255;
                    SelfR = SelectedProfile.SelfColorR = 100;
                    SelfG = SelectedProfile.SelfColorG = 0;
                    SelfB = SelectedProfile.SelfColorB = 255;
                    SelectedPositionColor = HexConverter(Color.FromArgb(SelfA, SelfR, SelfG, SelfB));
                    break;
                case "Font":
                    FontA = SelectedProfile.FontColorA = 255;
                    FontR = SelectedProfile.FontColorR = 100;
                    FontG = SelectedProfile.FontColorG = 0;
                    FontB = SelectedProfile.FontColorB = 255;
                    SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA, FontR, FontG, FontB));
                    break;
            }
        }

        #region Depeciated

        /// <summary>
        /// Per-channel colour values, 0 to 255. SetCurrentColors, the page parsers and ResetColors
        /// write them, and they are the source for the hex colour strings.
        /// </summary>
        private int _objectsR;
        private int _objectsG;
        private int _objectsB;
        private int _objectsA;
        private int _lineR;
        private int _lineG;
        private int _lineB;
        private int _lineA;
        private int _selfR;
        private int _selfG;
        private int _selfB;
        private int _selfA;
        private int _fontR;
        private int _fontG;
        private int _fontB;
        private int _fontA;

        public int ObjectsR
        {
            get => _objectsR;
            set
            {
                _objectsR = value;
                OnPropertyChanged("ObjectsR");
                ProfileModified = true;
            }
        }

        public int ObjectsG
        {
            get => _objectsG;
            set
            {
                _objectsG = value;
                OnPropertyChanged("ObjectsG");
                ProfileModified = true;
            }
        }

        public int ObjectsB
        {
            get => _objectsB;
            set
            {
                _objectsB = value;
                OnPropertyChanged("ObjectsB");
                ProfileModified = true;
            }
        }

        public int ObjectsA
        {
            get => _objectsA;
            set
            {
                _objectsA = value;
                OnPropertyChanged("ObjectsA");
                ProfileModified = true;
            }
        }

        public int LineR
        {
            get => _lineR;
            set
            {
                _lineR = value;
                OnPropertyChanged("LineR");
                ProfileModified = true;
            }
        }

        public int LineG
        {
            get => _lineG;
            set
            {
                _lineG = value;
                OnPropertyChanged("LineG");
                ProfileModified = true;
            }
        }

        public int LineB
        {
            get => _lineB;
            set
            {
                _lineB = value;
                OnPropertyChanged("LineB");
                ProfileModified = true;
            }
        }

        public int LineA
        {
            get => _lineA;
            set
            {
                _lineA = value;
                OnPropertyChanged("LineA");
                ProfileModified = true;
            }
        }

        public int SelfR
        {
            get => _selfR;
            set
            {
                _selfR = value;
                OnPropertyChanged("SelfR");
                ProfileModified = true;
            }
        }

        public int SelfG
        {
            get => _selfG;
            set
            {
                _selfG = value;
                OnPropertyChanged("SelfG");
                ProfileModified = true;
            }
        }

        public int SelfB
        {
            get => _selfB;
            set
            {
                _selfB = value;
                OnPropertyChanged("SelfB");
                ProfileModified = true;
            }
        }

        public int SelfA
        {
            get => _selfA;
            set
            {
                _selfA = value;
                OnPropertyChanged("SelfA");
                ProfileModified = true;
            }
        }

        public int FontR
        {
            get => _fontR;
            set
            {
                _fontR = value;
                OnPropertyChanged("FontR");
                ProfileModified = true;
            }
        }

        public int FontG
        {
            get => _fontG;
            set
            {
                _fontG = value;
                OnPropertyChanged("FontG");
                ProfileModified = true;
            }
        }

        public int FontB
        {
            get => _fontB;
            set
            {
                _fontB = value;
                OnPropertyChanged("FontB");
                ProfileModified = true;
            }
        }

        public int FontA
        {
            get => _fontA;
            set
            {
                _fontA = value;
                OnPropertyChanged("FontA");
                ProfileModified = true;
            }
        }

        #endregion

        /// <summary>
        /// Reads the object colour page, where each line "local name = value," sets one channel,
        /// and then rebuilds the waypoint, position and timestamp colour strings from all the
        /// channels. A missing file changes nothing.
        /// </summary>
        private void ParseObjectPage(string _objectsPath)
        {
            if (File.Exists(_objectsPath))
            {

                var reader = new StreamReader(_objectsPath);
                var line = reader.ReadLine();

                // The first line must hold objectsR. If it does not, the file is treated as
                // holding no colours: the three strings and DefaultColor get the default, and the
                // method returns.
                if (!line.Contains("local objectsR"))
                {
                    // The chained assignment sets DefaultColor and SelectedTimeStampColor to
                    // "#FF6400FF" and passes the same string on to the two properties below.
                    var defaultColor = SelectedTimeStampColor =
                        DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
                    
                    
                    SelectedWaypointColor = SelectedPositionColor = defaultColor;
                    return;
                
                }

                // The first line was read outside the loop to test it, so its value is parsed
                // here. For "local objectsR = 100," the text after '=' becomes "100" once the
                // comma and spaces are removed.
                var contents = line.Split('=');
                if (contents.Length > 1)
                {
                    var objectR = contents[1].Replace(",", "").Trim();
                    ObjectsR = int.Parse(objectR);
                }

                // Each later line is checked against each channel name in turn. The first match
                // with an '=' sets that channel and skips the rest. Channels the file omits keep
                // their earlier values.
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains("local objectsG"))
                    {
                        var _objectG = line.Split('=');
                        if (_objectG.Length > 1)
                        {
                         var objectG = _objectG[1].Replace(",", "").Trim();
                        ObjectsG = int.Parse(objectG);
                        continue;
                        }
                    }
                    if (line.Contains("local objectsB"))
                    {
                        var _objectB = line.Split('=');
                        if (_objectB.Length > 1)
                        {
                            var objectB = _objectB[1].Replace(",", "").Trim();
                            ObjectsB = int.Parse(objectB);
                            continue;
                        }
                    }

                    if (line.Contains("local objectsA"))
                    {
                        var _objectA = line.Split('=');
                        if (_objectA.Length > 1)
                        {
                            var objectA = _objectA[1].Replace(",", "").Trim();
                            ObjectsA = int.Parse(objectA);    
                            continue;
                        }
                        
                    }
                    
                    if (line.Contains("local selfR"))
                    {
                        var _selfR = line.Split('=');
                        if (_selfR.Length > 1)
                        {
                        var selfR = _selfR[1].Replace(",", "").Trim();
                        SelfR = int.Parse(selfR);
                        continue;
                        }
                    }
                    if (line.Contains("local selfG"))
                    {
                        var _selfG = line.Split('=');
                        if (_selfG.Length > 1)
                        {
                            var selfG = _selfG[1].Replace(",", "").Trim();
                            SelfG = int.Parse(selfG);
                            continue;
                        }
                    }
                    if (line.Contains("local selfB"))
                    {
                        var _selfB = line.Split('=');
                        if (_selfB.Length > 1)
                        {
                            var selfB = _selfB[1].Replace(",", "").Trim();
                            SelfB = int.Parse(selfB);
                            continue;
                        }
                    }

                    if (line.Contains("local selfA"))
                    {
                        var _selfA = line.Split('=');
                        if (_selfA.Length > 1)
                        {
                            var selfA = _selfA[1].Replace(",", "").Trim();
                            SelfA = int.Parse(selfA);
                            continue;
                        }
                    }
                    if (line.Contains("local fontR"))
                    {
                        var _fontR = line.Split('=');
                        if (_fontR.Length > 1)
                        {
                            var fontR = _fontR[1].Replace(",", "").Trim();
                            FontR = int.Parse(fontR);
                            continue;
                        }
                    }
                    if (line.Contains("local fontG"))
                    {
                        var _fontG = line.Split('=');
                        if (_fontG.Length > 1)
                        {
                            var fontG = _fontG[1].Replace(",", "").Trim();
                            FontG = int.Parse(fontG);
                            continue;
                        }
                    }
                    if (line.Contains("local fontB"))
                    {
                        var _fontB = line.Split('=');
                        if (_fontB.Length > 1)
                        {
                            var fontB = _fontB[1].Replace(",", "").Trim();
                            FontB = int.Parse(fontB);
                            continue;
                        }
                    }

                    if (line.Contains("local fontA"))
                    {
                        var _fontA = line.Split('=');
                        if (_fontA.Length > 1)
                        {
                            var fontA = _fontA[1].Replace(",", "").Trim();
                            FontA = int.Parse(fontA);
                            continue;
                        }
                    }

                }

                reader.Close();
                
                // All three strings are rebuilt from every channel, including channels this file
                // did not set.
                SelectedWaypointColor = HexConverter(Color.FromArgb(ObjectsA, ObjectsR, ObjectsG, ObjectsB));
                SelectedPositionColor = HexConverter(Color.FromArgb(SelfA, SelfR, SelfG, SelfB));
                SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA, FontR, FontG, FontB));
                DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
            }
        }

        /// <summary>
        /// Reads the line colour page in the same way as ParseObjectPage and then rebuilds all four
        /// colour strings.
        /// </summary>
        private void ParseOverlayPage(string _overlayPath)
        {
            if (File.Exists(_overlayPath))
            {
                var reader = new StreamReader(_overlayPath);
                var line = reader.ReadLine();
                
                if (!line.Contains("local lineR"))
                {
                    // This uses DefaultColor as it stands, which is null if neither
                    // ParseObjectPage nor SetCurrentColors has run yet.
                    SelectedLineColor = DefaultColor;
                    return;
                }
                
                var contents = line.Split('=');

                if (contents.Length > 1)
                {
                    var lineR = contents[1].Replace(",", "").Trim();
                    LineR = int.Parse(lineR);
                }

                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Contains("local lineG"))
                    {
                        var _lineG = line.Split('=');
                        if (_lineG.Length > 1)
                        {
                            var lineG = _lineG[1].Replace(",", "").Trim();
                            LineG = int.Parse(lineG);
                            continue;
                        }
                    }
                    if (line.Contains("local lineB"))
                    {
                        var _lineB = line.Split('=');
                        if (_lineB.Length > 1)
                        {
                        var lineB = _lineB[1].Replace(",", "").Trim();
                        LineB = int.Parse(lineB);
                        continue;
                        }
                    }

                    if (line.Contains("local lineA"))
                    {
                        var _lineA = line.Split('=');
                        if (_lineA.Length > 1)
                        {
                        var lineA = _lineA[1].Replace(",", "").Trim();
                        LineA = int.Parse(lineA);
                        continue;
                        }
                    }


                }

                reader.Close();
                // Besides the line colour, the waypoint, position and timestamp strings are
                // rebuilt here from the current channels, so they reflect whatever the object page
                // parse left.
                SelectedWaypointColor = HexConverter(Color.FromArgb(ObjectsA, ObjectsR, ObjectsG, ObjectsB));
                SelectedLineColor = HexConverter(Color.FromArgb(LineA, LineR, LineG, LineB));
                SelectedPositionColor = HexConverter(Color.FromArgb(SelfA, SelfR, SelfG, SelfB));
                SelectedTimeStampColor = HexConverter(Color.FromArgb(FontA, FontR, FontG, FontB));
                DefaultColor = HexConverter(Color.FromArgb(255, 100, 0, 255));
            }
        }

        /// <summary>
        /// A backup that already exists is left untouched; otherwise the original is copied to the
        /// backup path.
        /// </summary>
        private void CreateBackup(string origPath, string backupPath)
        {
            if (!File.Exists(backupPath))
            {
                File.Copy(origPath, backupPath);
            }
        }

        /// <summary>
        /// Formats each channel as two upper-case hex digits in alpha, red, green, blue order.
        /// Alpha 255, red 100, green 0 and blue 255 give "#FF6400FF", which HexToColor reads back
        /// to the same four values.
        /// </summary>
        private static string HexConverter(Color c)
        {
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Parses "#AARRGGBB", "#RRGGBB" or "#RGB", with the '#' optional; the last two are opaque.
        /// "#FF6400FF" gives A 255, R 100, G 0, B 255. Any other length returns all zeros, and
        /// non-hex digits make int.Parse throw.
        /// </summary>
        public static Color HexToColor(string hexColor)
        {
            // Replace removes every '#' in the string, not just a leading one.
            if (hexColor.IndexOf('#') != -1)
                hexColor = hexColor.Replace("#", "");
            int r = 0;
            int g = 0;
            int b = 0;
            int a = 0;

            if (hexColor.Length == 8)
            {
                //Android Color: #AARRGGBB
                a = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                r = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                g = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                b = int.Parse(hexColor.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            // This is a separate if rather than an else if. An 8-digit string fails both this
            // length test and the 3-digit one, so its parsed values are kept. A 6-digit string
            // skips the block above.
            if (hexColor.Length == 6)
            {
                //iOS Color: #RRGGBB
                a = 255;
                r = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                g = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                b = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }
            else if (hexColor.Length == 3)
            {
                //Short Hand Color: #RGB
                a = 255;
                // Each shorthand digit is doubled, so "F60" reads as FF, 66 and 00, which is red
                // 255, green 102, blue 0, fully opaque.
                r = int.Parse(hexColor[0].ToString() + hexColor[0], System.Globalization.NumberStyles.AllowHexSpecifier);
                g = int.Parse(hexColor[1].ToString() + hexColor[1], System.Globalization.NumberStyles.AllowHexSpecifier);
                b = int.Parse(hexColor[2].ToString() + hexColor[2], System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        /// KneeX is set before KneeY, so any aspect-driven height from the KneeX setter is
        /// overwritten by the profile's own KneeY. The offsets come last, and each one re-reads
        /// options.lua.
        /// </summary>
        private void SetKneeboardSize(ProfileModel _selectedProfile)
        {
            KneeX = _selectedProfile.KneeX;
            KneeY = _selectedProfile.KneeY;
            KneePosX = _selectedProfile.KneePosX;
            KneePosY = _selectedProfile.KneePosY;
            DcsXoffset = _selectedProfile.DcsXoffset;
            DcsYoffset = _selectedProfile.DcsYoffset;
        }

        /// <summary>
        /// Sets width 550 and height 800 on both the selected profile and the editor. The editor
        /// setters mark the profile modified.
        /// </summary>
        private void ResetDefaultSize()
        {
            SelectedProfile.KneeX = KneeX = 550;
            SelectedProfile.KneeY = KneeY = 800;
        }

        /// <summary>
        /// Centres nothing exactly: it takes a third of the screen size minus a third of the
        /// kneeboard size, using integer division. DcsX 1920 and KneeX 550 give 640 - 183 = 457;
        /// DcsY 1080 and KneeY 800 give 360 - 266 = 94.
        /// </summary>
        private void ResetDefaultPosition()
        {
            SelectedProfile.KneePosX = KneePosX = DcsX / 3 - KneeX / 3;
            SelectedProfile.KneePosY = KneePosY = DcsY / 3 - KneeY / 3;
        }

        /// <summary>
        /// When any of the three legacy files exists, builds a Legacy profile under "All" with
        /// default size and colours and marks it as default. The values are then overwritten with
        /// whatever each legacy file holds, and each file read is deleted. The result goes into
        /// AvailableProfiles and is written with SaveToXML.
        /// </summary>
        public void ImportLegacyProfile()
        {
            // The single-bar OR tests all three files; one existing file is enough to create the
            // profile.
            if (File.Exists(savedPositionLocation) | File.Exists(savedObjectPageColorLocation) | File.Exists(savedOverlayPageColorLocation))
            {
                // Inside this initializer, DcsX, KneeX, DcsY and KneeY refer to the view model's
                // current values, not to the 550 and 800 assigned to the new profile further down.
                var LegacyProfile = new ProfileModel()
                {
                    ProfileName = "Legacy",
                    ProfilePath = Path.Combine("Config", "All", "Legacy.prof"),
                    AircraftName = "All",
                    ImagePath = ImageList.FirstOrDefault()?.FilePath,

                    // order is important here, at least until we can get _dcsX and _dcsY outside 
                    // of the textbox update process
                    KneePosX = DcsX / 3 - KneeX / 3,
                    KneePosY = DcsY / 3 - KneeY / 3,
                    DcsXoffset = 0,
                    DcsYoffset = 0,

                    KneeX = 550,
                    KneeY = 800,
                    LineColorA = 255,
                    LineColorR = 100,
                    LineColorG = 0,
                    LineColorB = 255,
                    ObjectColorA = 255,
                    ObjectColorR = 100,
                    ObjectColorG = 0,
                    ObjectColorB = 255,
                    FontColorA = 255,
                    FontColorR = 100,
                    FontColorG = 0,
                    FontColorB = 255,
                    SelfColorA = 255,
                    SelfColorR = 100,
                    SelfColorG = 0,
                    SelfColorB = 255,
                    DefaultProfile = true
                };

                // A legacy file that does not exist leaves the matching defaults above in place.
                var legacyPosition = new FileInfo(savedPositionLocation);
                var legacyObjectsColorPage = new FileInfo(savedObjectPageColorLocation);
                var legacyOverlayColorPage = new FileInfo(savedOverlayPageColorLocation);

                if (legacyPosition.Exists)
                {

                    using (var reader = new StreamReader(legacyPosition.FullName))
                    {
                        // The first line is checked on its own, then the loop reads the rest. Keys
                        // may appear in any order, and a later line with the same key overwrites
                        // the earlier value.
                        var line = reader.ReadLine();
                        if (line.Contains("local kneeY"))
                        {
                            var contents = line.Split('=');
                            if (contents.Length > 1)
                            {
                                var kneeY = contents[1].Replace(",", "").Trim();
                                LegacyProfile.KneeY = int.Parse(kneeY);
                            }
                        }


                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Contains("local kneeY"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var kneeY = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.KneeY = int.Parse(kneeY);
                                    continue;
                                }
                            }

                            if (line.Contains("local kneeX"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var kneeX = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.KneeX = int.Parse(kneeX);
                                    continue;
                                }
                            }

                            if (line.Contains("local kneePosX"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var kneePosX = contents[1].Replace(",", "").Trim();
                                    // Legacy positions are stored at three times the scale used
                                    // here, so they are divided by 3 using integer division; for
                                    // example, 1371 becomes 457.
                                    LegacyProfile.KneePosX = int.Parse(kneePosX) / 3;
                                    continue;
                                }
                            }

                            if (line.Contains("local kneePosY"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var kneePosY = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.KneePosY = int.Parse(kneePosY) / 3;
                                    continue;
                                }
                            }

                        }
                    }
                    // The using block has already closed the reader, so the file can be deleted.
                    // Deleting it means the import does not run again on the next start unless
                    // another legacy file remains.
                    legacyPosition.Delete();
                }

                if (legacyObjectsColorPage.Exists)
                {

                    using (var reader = new StreamReader(legacyObjectsColorPage.FullName))
                    {
                        // The colour page uses the same key names as ParseObjectPage, but here the
                        // values go into the Legacy profile rather than into the editor.
                        var line = reader.ReadLine();
                        if (line.Contains("local objectsR"))
                        {
                            var contents = line.Split('=');
                            if (contents.Length > 1)
                            {
                                var objectsR = contents[1].Replace(",", "").Trim();
                                LegacyProfile.ObjectColorR = int.Parse(objectsR);
                            }
                        }


                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Contains("local objectsG"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var objectsG = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.ObjectColorG = int.Parse(objectsG);
                                    continue;
                                }
                            }
                            if (line.Contains("local objectsB"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var objectsB = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.ObjectColorB = int.Parse(objectsB);
                                    continue;
                                }
                            }

                            if (line.Contains("local objectsA"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var objectsA = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.ObjectColorA = int.Parse(objectsA);
                                    continue;
                                }
                            }
                            if (line.Contains("local selfR"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var selfR = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.SelfColorR = int.Parse(selfR);
                                    continue;
                                }
                            }
                            if (line.Contains("local selfG"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var selfG = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.SelfColorG = int.Parse(selfG);
                                    continue;
                                }
                            }
                            if (line.Contains("local selfB"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var selfB = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.SelfColorB = int.Parse(selfB);
                                    continue;
                                }
                            }

                            if (line.Contains("local selfA"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var selfA = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.SelfColorA = int.Parse(selfA);
                                    continue;
                                }
                            }
                            if (line.Contains("local fontR"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var fontR = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.FontColorR = int.Parse(fontR);
                                    continue;
                                }
                            }
                            if (line.Contains("local fontG"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var fontG = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.FontColorG = int.Parse(fontG);
                                    continue;
                                }
                            }
                            if (line.Contains("local fontB"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var fontB = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.FontColorB = int.Parse(fontB);
                                    continue;
                                }
                            }

                            if (line.Contains("local fontA"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var fontA = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.FontColorA = int.Parse(fontA);
                                    continue;
                                }
                            }


                        }
                    }
                    legacyObjectsColorPage.Delete();
                }

                if (legacyOverlayColorPage.Exists)
                {


                    using (var reader = new StreamReader(legacyOverlayColorPage.FullName))
                    {
                        var line = reader.ReadLine();
                        if (line.Contains("local lineR"))
                        {
                            var contents = line.Split('=');

                            if (contents.Length > 1)
                            {
                                var lineR = contents[1].Replace(",", "").Trim();
                                LegacyProfile.LineColorR = int.Parse(lineR);
                            }
                        }

                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Contains("local lineG"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var lineG = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.LineColorG = int.Parse(lineG);
                                    continue;
                                }
                            }
                            if (line.Contains("local lineB"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var lineB = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.LineColorB = int.Parse(lineB);
                                    continue;
                                }
                            }

                            if (line.Contains("local lineA"))
                            {
                                var contents = line.Split('=');
                                if (contents.Length > 1)
                                {
                                    var lineA = contents[1].Replace(",", "").Trim();
                                    LegacyProfile.LineColorA = int.Parse(lineA);
                                    continue;
                                }
                            }
                        }
                    }
                    legacyOverlayColorPage.Delete();
                }

                // The profile is written to disk immediately, so it survives even if the editor is
                // closed without saving.
                AvailableProfiles.Add(LegacyProfile);
                SaveToXML(LegacyProfile);

            }

        } 

        /// <summary>
        /// Copies the editor's fields into SelectedProfile and writes it. SaveComplete must be set,
        /// since it is dereferenced; without a SelectedImage the stored image path is kept.
        /// </summary>
        public void SaveProfile()
        {
            // The path and the aircraft stay the profile's own: a save prompted by switching
            // aircraft runs after SelectedAircraft has already changed.
            SelectedProfile.ProfilePath = Path.Combine("Config", SelectedProfile.AircraftName, SelectedProfile.ProfileName + ".prof");
            SelectedProfile.ImagePath = SelectedImage?.FilePath ?? SelectedProfile.ImagePath;

            // AircraftName is replaced only when it is null. A profile that already has an
            // aircraft keeps it, which also keeps ProfilePath above in that aircraft's folder.
            SelectedProfile.AircraftName = SelectedProfile.AircraftName ?? SelectedAircraft.AircraftFullName;
            SelectedProfile.KneeX = KneeX;
            SelectedProfile.KneeY = KneeY;
            SelectedProfile.KneePosX = KneePosX;
            SelectedProfile.KneePosY = KneePosY;
            SelectedProfile.DcsXoffset = DcsXoffset;
            SelectedProfile.DcsYoffset = DcsYoffset;

            //colors
            var circleColor = HexToColor(SelectedWaypointColor);
            SelectedProfile.ObjectColorA = circleColor.A;
            SelectedProfile.ObjectColorB = circleColor.B;
            SelectedProfile.ObjectColorG = circleColor.G;
            SelectedProfile.ObjectColorR = circleColor.R;

            var playerColor = HexToColor(SelectedPositionColor);
            SelectedProfile.SelfColorA = playerColor.A;
            SelectedProfile.SelfColorB = playerColor.B;
            SelectedProfile.SelfColorG = playerColor.G;
            SelectedProfile.SelfColorR = playerColor.R;

            var fontColor = HexToColor(SelectedTimeStampColor);
            SelectedProfile.FontColorA = fontColor.A;
            SelectedProfile.FontColorB = fontColor.B;
            SelectedProfile.FontColorG = fontColor.G;
            SelectedProfile.FontColorR = fontColor.R;

            var lineColor = HexToColor(SelectedLineColor);
            SelectedProfile.LineColorA = lineColor.A;
            SelectedProfile.LineColorB = lineColor.B;
            SelectedProfile.LineColorG = lineColor.G;
            SelectedProfile.LineColorR = lineColor.R;

            // Only one default per aircraft. Every other profile of this profile's aircraft loses
            // the flag and is re-saved at once.
            if (DefaultProfile)
            {
                SelectedProfile.DefaultProfile = DefaultProfile;
                // Every other profile of the same aircraft is cleared and re-saved, even if it did
                // not have the flag, so each of them is written to disk again.
                foreach (var profile in AvailableProfiles.Where(x => x.AircraftName == SelectedProfile.AircraftName))
                {
                    if (profile != SelectedProfile)
                    {
                        profile.DefaultProfile = false;
                        SaveToXML(profile);
                    }
                }
            }
            else
            {
                SelectedProfile.DefaultProfile = false;
            }

            // end colors

            SaveToXML(SelectedProfile);
            // Plays the storyboard that the view supplied to show that the save finished.
            SaveComplete.Begin();
            ProfileModified = false;
            // Raised after the profile is written, so listeners see the saved state.
            OnProfileChanged();

        }


        /// <summary>
        /// Asks for confirmation, then deletes the profile file, drops the profile from
        /// AvailableProfiles, rebuilds the aircraft's list and selects its first remaining profile,
        /// or null when none remain.
        /// </summary>
        private void DeleteProfile()
        {
            var caption = "Delete Profile?";
            var result = MessageBox.Show("Do you wish to delete the selected profile?", caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            switch (result)
            {
                case MessageBoxResult.Yes:
                    // ProfilePath is relative, so File.Exists and File.Delete resolve it against
                    // the process's current directory. A profile with no file is still removed
                    // from the list.
                    if (File.Exists(SelectedProfile.ProfilePath))
                    {
                        File.Delete(SelectedProfile.ProfilePath);
                    }

                    // The deleted profile's unsaved edits are dropped, so the reload below does not
                    // offer to save it again.
                    ProfileModified = false;
                    AvailableProfiles.Remove(SelectedProfile);
                    LoadAvailableProfilesForAircraft();
                    OnProfileChanged();

                    // LoadAvailableProfilesForAircraft has already chosen the first profile.
                    // Assigning it again runs the SelectedProfile setter a second time and reloads
                    // that profile into the editor.
                    if (AvailableProfilesForSelectedAircraft.Count > 0)
                    {
                        SelectedProfile = AvailableProfilesForSelectedAircraft.FirstOrDefault();
                    }
                    else
                    {
                        SelectedProfile = null;
                    }
                    break;
            }
        }

        #region Commands

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand DeleteProfileCommand { get; private set; }
        public DelegateCommand ResetDefaultSizeCommand { get; private set; }
        public DelegateCommand ResetDefaultPositionCommand { get; private set; }
        public DelegateCommand NewProfileCommand { get; private set; }
        public DelegateCommand ResetLineCommand { get; private set; }
        public DelegateCommand ResetCircleCommand { get; private set; }
        public DelegateCommand ResetPositionCommand { get; private set; }
        public DelegateCommand ResetFontCommand { get; private set; }
        public DelegateCommand ImportImageCommand { get; private set; }

        #endregion

        #region Command Low Level Implementation

        /// <summary>
        /// Creates all eleven commands. It must run before any profile or modified flag is set,
        /// because those setters refresh the commands' enabled state.
        /// </summary>
        private void LoadCommands()
        {
            // The can-execute test requires both unsaved changes and a selected profile. The
            // single '&' evaluates both sides, which is harmless here.
            SaveCommand = new DelegateCommand(() =>
            {
                if (SelectedProfile != null)
                {
                    SaveProfile();
                    
                }
    
            }, () => ProfileModified == true & SelectedProfile != null);
            
            // With unsaved changes the user chooses Yes, No or Cancel. Yes saves and then raises
            // Cancel, No raises Cancel without saving, and Cancel closes the prompt and keeps the
            // editor open.
            CancelCommand = new DelegateCommand(() =>
            {
                if (ProfileModified)
                {
                    var caption = "Save Changes?";
                    var result = MessageBox.Show("Do you want to save changes to the current profile before closing?", caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    switch (result)
                    {
                        case MessageBoxResult.Cancel:
                            break;
                        case MessageBoxResult.Yes:
                            SaveCommand.Execute(null);
                            Cancel(this, new EventArgs());
                            break;
                        case MessageBoxResult.No:
                            Cancel(this, new EventArgs());
                            break;
                    }
                    
                }
                else
                {
                    Cancel(this, new EventArgs());
                }
                
            }, () => true);

            // The reset commands below can only run with a selected profile, because each one
            // writes into SelectedProfile.
            ResetDefaultSizeCommand = new DelegateCommand(() =>
            {
                ResetDefaultSize();
            }, () => SelectedProfile != null);

            ResetDefaultPositionCommand = new DelegateCommand(() =>
            {
                ResetDefaultPosition();
            }, () => SelectedProfile != null);

            // Each run creates a fresh NewProfileViewModel that shares AvailableProfiles,
            // ImageList and AvailableAircraft, and subscribes the two handlers to that new
            // instance before showing the NewProfile window.
            NewProfileCommand = new DelegateCommand(() =>
            {
                NewProfileViewModel = new NewProfileViewModel(AvailableProfiles, ImageList, AvailableAircraft, SelectedAircraft);
                
                NewProfileViewModel.Save += NewProfileViewModelOnSave;
                NewProfileViewModel.Cancel += NewProfileViewModelOnCancel;
                var window = new NewProfile(NewProfileViewModel);
                window.ShowDialog();

            }, () => true);

            DeleteProfileCommand = new DelegateCommand(() =>
            {
                DeleteProfile();
            }, () => SelectedProfile != null);

            // Each colour reset passes one of the four type strings that ResetColors recognises.
            ResetLineCommand = new DelegateCommand(() =>
            {           
                ResetColors("Line");

            }, () => SelectedProfile != null);

            ResetCircleCommand = new DelegateCommand(() =>
            {
                ResetColors("Circle");

            }, () => SelectedProfile != null);

            ResetPositionCommand = new DelegateCommand(() =>
            {
                ResetColors("Position");

            }, () => SelectedProfile != null);

            ResetFontCommand = new DelegateCommand(() =>
            {
                ResetColors("Font");

            }, () => SelectedProfile != null);

            ImportImageCommand = new DelegateCommand(() =>
            {
                ImportImage();

            }, () => true);
        }

        /// <summary>
        /// Builds the new profile for the selected aircraft with default size and colours, adds it,
        /// reloads the aircraft's list and selects it. It then recomputes the default size and
        /// position and writes the profile with SaveToXML.
        /// </summary>
        private void NewProfileViewModelOnSave(object sender, EventArgs e)
        {
            var newProfile = new ProfileModel()
            {
                ProfileName = NewProfileViewModel.NewProfileName,
                ProfilePath = Path.Combine("Config", SelectedAircraft.AircraftFullName, NewProfileViewModel.NewProfileName + ".prof"),
                ImagePath = NewProfileViewModel.SelectedImage?.FilePath,

                AircraftName = SelectedAircraft.AircraftFullName,

                KneePosX = DcsX / 3 - KneeX / 3,
                KneePosY = DcsY / 3 - KneeY / 3,
                DcsXoffset = 0,
                DcsYoffset = 0,
                KneeX = 550,
                KneeY = 800,
                LineColorA = 255,
                LineColorR = 100,
                LineColorG = 0,
                LineColorB = 255,
                ObjectColorA = 255,
                ObjectColorR = 100,
                ObjectColorG = 0,
                ObjectColorB = 255,
                FontColorA = 255,
                FontColorR = 100,
                FontColorG = 0,
                FontColorB = 255,
                SelfColorA = 255,
                SelfColorR = 100,
                SelfColorG = 0,
                SelfColorB = 255,
                DefaultProfile = false
            };

            AvailableProfiles.Add(newProfile);
            // Rebuilding the list also selects its first profile, which can prompt to save the
            // profile that was being edited before the new one is selected below.
            LoadAvailableProfilesForAircraft();
            // Reload Image List so that any newly imported images are available for default.
            ImageList = NewProfileViewModel.ImageList;
            // Selecting the new profile loads its 550 by 800 size into KneeX and KneeY, so the
            // position recomputed below is based on those values.
            SelectedProfile = newProfile;
            SelectedImage = ImageList.Where(x => x.FilePath == SelectedProfile.ImagePath).FirstOrDefault();
            
            // Position is computed before size here. Both reset methods write into the new
            // profile, so the written file holds the recomputed position.
            ResetDefaultPosition();
            ResetDefaultSize();
            SaveToXML(newProfile);
            // The resets and the image selection marked the profile modified; it was just saved,
            // so the flag is cleared.
            ProfileModified = false;

        }

        /// <summary>
        /// Closing the dialog without creating a profile clears the modified flag, which also drops
        /// any pending edits from the save prompt.
        /// </summary>
        private void NewProfileViewModelOnCancel(object sender, EventArgs e)
        {
            ProfileModified = false;
        }

        /// <summary>
        /// Lets the user pick one or more images, copies each into _imagePath under its own name,
        /// and rebuilds ImageList when the dialog is confirmed.
        /// </summary>
        private void ImportImage()
        {
            var fileExplorer = new OpenFileDialog();
            // The filter offers only the four extensions that LoadImageList accepts, so imported
            // files appear after the reload.
            fileExplorer.Filter = "Image files (*.jpg, *.jpeg, *.bmp, *.png) | *.jpg; *.jpeg; *.bmp; *.png";
            fileExplorer.CheckFileExists = true;
            fileExplorer.CheckPathExists = true;
            fileExplorer.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            fileExplorer.Multiselect = true;
            if (fileExplorer.ShowDialog() == true)
            {
                foreach (var file in fileExplorer.FileNames)
                {
                    var fileInfo = new FileInfo(file);
                    if (fileInfo.Exists && !File.Exists(Path.Combine(_imagePath, fileInfo.Name)))
                    {
                        // A name already in _imagePath is skipped, so the image there is kept. The
                        // reload afterwards copies every image to the temp folder again.
                        File.Copy(fileInfo.FullName, Path.Combine(_imagePath, fileInfo.Name));
                    }
                }

                // The reload runs only when the dialog was confirmed, even if every chosen file
                // was skipped.
                LoadImageList();
            }

        }

        #endregion

        /// <summary>
        /// Initialised with an empty handler, so it can be raised even when nothing is subscribed.
        /// It is static, so it is shared by every instance of this view model.
        /// </summary>
        public static event ProfileChangedHandler OnProfileChanged = () => { };
    }
}
