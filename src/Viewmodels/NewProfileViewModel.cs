/*
 * Collects a name and a cockpit image for a new profile, then raises Save or Cancel for the owning
 * window to act on. The name is checked through its validation attributes: it must not be empty
 * and must not match an existing profile. SaveCommand is enabled only while IsValid passes, and
 * each change to the name makes the command re-check this. Images in _imagePath are copied into a
 * temp folder under random-prefixed names and listed from there. Importing or deleting an image
 * rebuilds the list from that folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using KneeboardBuilder.Models;
using KneeboardBuilder.Validation;
using KneeboardBuilder.Viewmodels.Common;
using Microsoft.Win32; //To handle picking image files and OK or Cancel buttons


namespace KneeboardBuilder.Viewmodels
{
    public class NewProfileViewModel : BaseViewModel
    {
        #region Constructors and Variables

        #region Private Variables
        private string _newProfileName;
        private string _windowtitle;
        private ObservableCollection<ImageModel> _imageList;
        private ImageModel _selectedImage;
        #endregion

        /// <summary>
        /// Holds the full name of the selected aircraft, taken at construction.
        /// </summary>
        public string _aircraft;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public NewProfileViewModel()
        {
            // Builds only the commands. No profile list or images are set.
            LoadCommands();
        }

        /// <summary>
        /// Constructor for the viewmodel
        /// </summary>
        public NewProfileViewModel(BindingList<ProfileModel> _availableProfiles, ObservableCollection<ImageModel> _imagelist, ObservableCollection<AircraftModel> _availableAircraft, AircraftModel _selectedAircraft)
        {

            // Commands are created first because the NewProfileName setter calls
            // SaveCommand.RaiseCanExecuteChanged.
            LoadCommands();
            WindowTitle = "Create New Profile";
            SaveButtonContent = "Create";
            // The profile list is stored both in the instance property and in the static one.
            AvailableProfiles = AvailableProfilesStatic = _availableProfiles;
            ImageList = _imagelist;
            SelectedImage = ImageList.FirstOrDefault();
            // _selectedAircraft is dereferenced here, so it must not be null.
            _aircraft = _selectedAircraft.AircraftFullName;
        }

        #endregion

        #region Properties
        public event EventHandler Save;
        public event EventHandler Cancel;

        [StringCannotBeEmpty("Specify the profile name")]
        [ProfileNameMustBeUnique("Profile with this name already exists")]
        public string NewProfileName
        {
            get { return _newProfileName; }
            set
            {
                _newProfileName = value;
                OnPropertyChanged("NewProfileName");
                // Re-evaluates SaveCommand on every change, so the Create button follows the
                // validation result as the name is typed.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public string WindowTitle
        {
            get { return _windowtitle; }
            set
            {
                _windowtitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }
        public ObservableCollection<ImageModel> ImageList
        {
            get { return _imageList; }
            set
            {
                _imageList = value;
                OnPropertyChanged("ImageList");
            }
        }

        public ImageModel SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                _selectedImage = value;
                OnPropertyChanged("SelectedImage");
            }
        }

        public string SaveButtonContent { get; private set; }

        #endregion

        #region Bussiness Logic

        /// <summary>
        /// Replaces ImageList with a new collection on every call. Only .png, .jpg, .jpeg and .bmp
        /// files are taken, with extensions compared after ToLower. Each is copied into
        /// temp/imagelist beside the application assembly, under a random number joined to the file
        /// name. For example, 48213 and "f18.png" give "48213f18.png". ImagePath points at that
        /// copy, while FilePath is the relative path "Images/Cockpits/&lt;name&gt;".
        /// FileInfo.CopyTo throws if the generated name already exists. The first image is
        /// selected, or null when none match.
        /// </summary>
        public void LoadImageList()
        {
            ImageList = new ObservableCollection<ImageModel>();
            DirectoryInfo d = new DirectoryInfo(_imagePath);

            DirectoryInfo dInfo = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Application.ResourceAssembly.Location), "temp", "imagelist"));
            if (!dInfo.Exists)
                dInfo.Create();

            Random r = new Random();

            foreach (var file in d.EnumerateFiles())
            {
                if (file.Extension.ToLower() == ".png" | file.Extension.ToLower() == ".jpg" | file.Extension.ToLower() == ".jpeg" | file.Extension.ToLower() == ".bmp")
                {
                    string temppath = Path.Combine(dInfo.FullName, r.Next(1, 1000000000).ToString() + file.Name);
                    file.CopyTo(temppath);

                    ImageModel newImage = new ImageModel()
                    {
                        FullFileName = file.Name,
                        FileName = Path.GetFileNameWithoutExtension(file.FullName),
                        FilePath = Path.Combine("Images", "Cockpits", Path.GetFileName(file.FullName)),
                        ImagePath = temppath,
                        MarkedForDeletion = false
                    };
                    ImageList.Add(newImage);
                }

            }
            SelectedImage = ImageList.FirstOrDefault();
        }

        #endregion

        #region Commands

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand ImportImageCommand { get; private set; }
        public DelegateCommand DeleteImageCommand { get; private set; }

        private void LoadCommands()
        {
            this.SaveCommand = new DelegateCommand(
            () =>
                {
                    Save(this, new EventArgs());
                },
            () =>
                {
                    return IsValid(ValidateProperties) == true;
                }
            );

            this.CancelCommand = new DelegateCommand(
            () =>
                {
                    Cancel(this, new EventArgs());
                },
            () =>
                {
                    return true;
                }
            );

            this.ImportImageCommand = new DelegateCommand(
            () =>
                {
                    ImportImage();
                },
            () =>
                {
                    return true;
                }
            );

            this.DeleteImageCommand = new DelegateCommand(
            () =>
                {
                    // The confirmation dialog is shown even when no image is selected. Deletion
                    // needs both a confirmed answer and a selected image.
                    bool confirm = ShowTaskDialog("Delete Selected Image", "Do you wish to permanently delete the selected image?", null, null);

                    if (SelectedImage != null & confirm)
                        DeleteImage(SelectedImage.FilePath);
                },
            () =>
                {
                    return true;
                }
            );
        }

        #endregion

        #region Methods

        /// <summary>
        /// The dialog allows several files at once. The list is rebuilt only when the user confirms
        /// the dialog.
        /// </summary>
        private void ImportImage()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image files (*.jpg, *.jpeg, *.bmp, *.png) | *.jpg; *.jpeg; *.bmp; *.png";
            openFileDialog.CheckFileExists = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures); //Point towards the user's "Pictures" folder
            openFileDialog.Multiselect = true;

            bool? isOK = openFileDialog.ShowDialog();

            if (isOK == true)
            {
                foreach (string path in openFileDialog.FileNames)
                {
                    // A file whose name already exists in _imagePath is skipped, so the image there
                    // is kept. After the copy, the list is rebuilt and the first image is selected.
                    FileInfo f = new FileInfo(path);

                    if (f.Exists && !File.Exists(Path.Combine(_imagePath, f.Name)))
                        File.Copy(f.FullName, Path.Combine(_imagePath, f.Name));
                }

                LoadImageList();
            }
        }

        /// <summary>
        /// The image is removed from the list first, then its file is deleted if it exists.
        /// Rebuilding the list afterwards replaces the collection and resets the selection to the
        /// first image.
        /// </summary>
        private void DeleteImage(string _imagepath)
        {
            ImageList.Remove(SelectedImage);

            FileInfo fi = new FileInfo(_imagepath);

            if (fi.Exists)
                fi.Delete();

            LoadImageList();
        }

        #endregion

        //Used by the SaveCommand
        private static readonly string[] ValidateProperties = new string[] { "NewProfileName" };
    }

}
