/*
 * Lists a group folder's files as ImageModel items and lets the user reorder them, mark them for
 * removal and import new files into that folder, then raises Save or Cancel for the owning view.
 * Building it with a group starts a one-shot half-second timer whose tick loads the folder on a
 * BackgroundWorker. isBusy stays true until that load completes, and only then are the selection
 * and import commands asked to re-query whether they can run. Imports copy files into the folder
 * at once under numbered names. Removals only move items from GroupFiles into ImagesToDelete; the
 * files on disk are not touched here.
 */
using KneeboardBuilder.Models;
using KneeboardBuilder.Viewmodels.Common;
using NReco.PdfGenerator;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using Image = System.Drawing.Image;

namespace KneeboardBuilder.Viewmodels
{
    public class ModifyGroupViewModel : BaseViewModel
    {
        /// <summary>
        /// Compared in lowercase with the extension of the path used for display, so for a .lua
        /// file the preview's extension decides. On import, .dds and .tga files that the dialog
        /// allows are copied into the folder but not listed, because they are not in this array.
        /// </summary>
        private static string[] ValidExtensions = { ".lua", ".png", ".jpg", ".bmp" };
        private VistaOpenFileDialog fileBrowser;
        /// <summary>
        /// One-shot: the Elapsed handler stops it before starting the first load.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Supplies the folder path for loading and importing, and the name prefix given to
        /// imported files.
        /// </summary>
        public GroupModel SelectedGroupModel;
        /// <summary>
        /// Holds the latest accepted dialog selection; a cancelled dialog leaves it unchanged.
        /// </summary>
        string[] importFiles;

        /// <summary>
        /// Sets up the commands only; no timer is started, no group is loaded and ImagesToDelete
        /// stays null.
        /// </summary>
        public ModifyGroupViewModel()
        {
            LoadCommands();
        }

        public ModifyGroupViewModel(GroupModel selectedGroupModel)
        {
            LoadCommands();

            SelectedGroupModel = selectedGroupModel;
            Title = "Modify " + selectedGroupModel.GroupName + " Group";
            Subtitle = "Images in " + selectedGroupModel.GroupName;
            ImagesToDelete = new List<ImageModel>();
            // Set through the field, so no change notification is raised; commands that check
            // isBusy stay disabled until the background load clears it.
            _isBusy = true;

            // The first load happens about 500 ms later on a timer thread, not inside the
            // constructor.
            InitializeTimer();
        }

        private BindingList<ImageModel> _groupFilesBinding;
        public BindingList<ImageModel> GroupFilesBinding
        {
            get { return _groupFilesBinding; }
            set
            {
                _groupFilesBinding = value;
                OnPropertyChanged("GroupFilesBinding");
            }
        }

        private ObservableCollection<ImageModel> _groupFiles;
        public ObservableCollection<ImageModel> GroupFiles
        {
            get { return _groupFiles; }
            set
            {
                _groupFiles = value;
                OnPropertyChanged("GroupFiles");
            }
        }
        /// <summary>
        /// Accumulates over every removal in this session and is never cleared here.
        /// </summary>
        public List<ImageModel> ImagesToDelete { get; private set; }

        private GroupModel _groupToUpdate;
        public GroupModel GroupToUpdate
        {
            get { return _groupToUpdate; }
            set
            {
                _groupToUpdate = value;
                OnPropertyChanged("GroupToUpdate");
            }
        }

        private ImageModel _selectedImage;
        public ImageModel SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                _selectedImage = value;
                OnPropertyChanged("SelectedImage");
            }
        }

        public string Title { get; private set; }
        public string Subtitle { get; private set; }
        private bool _isBusy;
        public bool isBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged("isBusy");
            }
        }

        /// <summary>
        /// Replaces GroupFiles with a new collection, then walks only the top-level files of the
        /// folder, so the LuaPreviewImages subfolder itself is never listed. Items are added
        /// through the dispatcher because this runs on the worker thread. List order follows
        /// GetFiles. _allSelected presets MarkedForDeletion on every item.
        /// </summary>
        public void LoadData(GroupModel selectedGroup, bool _allSelected)
        {
            GroupFiles = new ObservableCollection<ImageModel>();
            DirectoryInfo dir = new DirectoryInfo(selectedGroup.GroupPath);
            foreach (FileInfo file in dir.GetFiles())
            {
                string imagePath = file.FullName;
                // This match ignores case. A .lua file is shown through a same-named image in
                // LuaPreviewImages, otherwise through the bundled placeholder.
                if (Path.GetExtension(file.FullName).ToLower() == ".lua")
                {
                    if (System.IO.Directory.Exists(Path.Combine(dir.FullName, "LuaPreviewImages")))
                    {
                        DirectoryInfo luaPreviewImagesDir = new DirectoryInfo(Path.Combine(dir.FullName, "LuaPreviewImages"));
                        foreach (FileInfo luaPreviewImageFile in luaPreviewImagesDir.GetFiles())
                        {
                            // Case-sensitive name match, ignoring extensions: "map.lua" pairs with
                            // "LuaPreviewImages\map.png". If several previews match, the last one
                            // enumerated wins.
                            if (Path.GetFileNameWithoutExtension(luaPreviewImageFile.FullName) == Path.GetFileNameWithoutExtension(file.FullName))
                            {
                                imagePath = luaPreviewImageFile.FullName;
                            }
                        }

                        // An unchanged path means no preview matched, so the placeholder is used.
                        if (imagePath == file.FullName)
                        {
                            imagePath = Path.Combine(Directory.GetCurrentDirectory(), "Images\\lua-file.png");
                        }
                    }
                    else
                    {
                        imagePath = Path.Combine(Directory.GetCurrentDirectory(), "Images\\lua-file.png");
                    }
                }

                // Files whose display path has another extension, such as .txt, are skipped; a
                // .lua file with the .png placeholder passes.
                if (ValidExtensions.Contains(Path.GetExtension(imagePath).ToLower()))
                {
                    var tempImage = new ImageModel
                    {
                        FullFileName = Path.GetFileNameWithoutExtension(file.FullName),
                        FileName = file.Name,
                        ImagePath = imagePath,
                        FilePath = file.FullName,
                        MarkedForDeletion = _allSelected
                    };
                    Application.Current.Dispatcher.Invoke(new Action(() => GroupFiles.Add(tempImage)));
                }
            }

            // Null when the folder had no listable files.
            SelectedImage = GroupFiles.FirstOrDefault();
        }

        /// <summary>
        /// isBusy is set before the worker starts and cleared in the completion handler, which then
        /// re-raises CanExecuteChanged through the dispatcher for the remove, move-selected and
        /// import commands. The single-item move commands and Save/Cancel are not re-queried here.
        /// </summary>
        public void LoadDataBackground()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (o, ea) => { LoadData(SelectedGroupModel, false); };
            worker.RunWorkerCompleted += (o, ea) =>
            {
                isBusy = false;
                Application.Current.Dispatcher.Invoke(new Action(() => RemoveSelectedCommand.RaiseCanExecuteChanged()));
                Application.Current.Dispatcher.Invoke(new Action(() => MoveSelectedDownCommand.RaiseCanExecuteChanged()));
                Application.Current.Dispatcher.Invoke(new Action(() => MoveSelectedUpCommand.RaiseCanExecuteChanged()));
                Application.Current.Dispatcher.Invoke(new Action(() => ImportFilesCommand.RaiseCanExecuteChanged()));
            };
            isBusy = true;
            worker.RunWorkerAsync();
        }


        private void InitializeTimer()
        {
            _timer = new System.Timers.Timer();
            _timer.Interval = 500; //Half a second
            _timer.Elapsed += _timer_Elapsed;
            _timer.Enabled = true;
        }


        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread; stopping first keeps the load from
        /// starting again every half second.
        /// </summary>
        private void _timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _timer.Stop();
            LoadDataBackground();
        }
        /// <summary>
        /// True only once loading has finished and at least one item is listed.
        /// </summary>
        private bool CheckGroupFilesCount()
        {
            if (isBusy == false && GroupFiles != null && GroupFiles.Count > 0)
                return true;
            return false;

        }

        /// <summary>
        /// A cancelled dialog returns without importing anything.
        /// </summary>
        private void BrowseFolder(string browserInitialDirectory)
        {
            fileBrowser = new VistaOpenFileDialog();
            fileBrowser.Title = "Import Images to " + SelectedGroupModel.GroupName;
            fileBrowser.InitialDirectory = browserInitialDirectory;
            fileBrowser.Filter = "Image Files (*.bmp, *.jpg, *.png, *.dds, *.tga)|*.bmp;*.jpg;*.png;*.dds;*.tga";
            fileBrowser.Multiselect = true;
            if (fileBrowser.ShowDialog() == true)
            {
                importFiles = fileBrowser.FileNames;
            }
            else { return; }
            ImportFiles(importFiles);
        }

        /// <summary>
        /// First finds the next free number from the existing files, then copies each chosen file
        /// in turn. Example: "Charts-003.png", "Charts-007~night.png" and "notes.txt" give 3, 7 and
        /// 0, so fileCount is 8, and importing a.jpg and b.png creates "Charts-008.jpg" and
        /// "Charts-009.png".
        /// </summary>
        private void ImportFiles(string[] fileNames)
        {
            DirectoryInfo dir = new DirectoryInfo(SelectedGroupModel.GroupPath);
            int fileCount = 0;
            foreach (FileInfo file in dir.GetFiles())
            {
                // The number is the last '-' segment of the name before any '~' tag and the
                // extension, so a dash in the group name does not count. Any other file counts as 0,
                // so a non-empty folder starts numbering at 1 or higher.
                string[] splitFileName = Path.GetFileNameWithoutExtension(file.Name).Split('~')[0].Split('-');
                var fileNumber = 0;
                if (splitFileName.Length > 1)
                {
                    int.TryParse(splitFileName.Last(), out fileNumber);
                }
                if (fileNumber >= fileCount)
                {
                    fileCount = fileNumber + 1;
                }
            }
            // Padding is recomputed for every file so numbers have at least three digits: 8
            // becomes "008", 42 becomes "042", and 100 or more stay as they are.
            var fileFormattedNumber = "00";

            foreach (string filePath in fileNames)
            {
                var fileType = Path.GetExtension(filePath).ToLower();
                if (fileCount < 10)
                {
                    fileFormattedNumber = "00";
                }
                else if (fileCount > 9 && fileCount < 100)
                {
                    fileFormattedNumber = "0";
                }
                else if (fileCount > 99)
                {
                    fileFormattedNumber = "";
                }

                // The extension is written in lowercase, so "Photo.PNG" is saved as "…-010.png".
                var newFileName = Path.Combine(SelectedGroupModel.GroupPath, SelectedGroupModel.GroupName + "-" + fileFormattedNumber + fileCount + fileType);
                // File.Copy does not overwrite, and the numbering above keeps new names clear of
                // existing numbered ones. The file joins the list as it stands, so earlier
                // removals and reordering are kept.
                File.Copy(filePath, newFileName);
                // This runs on the UI thread from the command, so GroupFiles is changed directly.
                // The number still advances for unlisted types, so every copy gets a distinct
                // name.
                if (ValidExtensions.Contains(fileType))
                    GroupFiles.Add(new ImageModel { FullFileName = Path.GetFileNameWithoutExtension(newFileName), FileName = Path.GetFileName(newFileName), ImagePath = newFileName, FilePath = newFileName });
                fileCount += 1;
            }
        }

        /// <summary>
        /// Queues only items whose file still exists, then removes every queued item from
        /// GroupFiles, including items removed earlier, which are simply absent by then. The first
        /// loop finishes enumerating _images before anything leaves GroupFiles. This keeps the
        /// enumeration valid if _images is backed by a selection that changes as items leave the
        /// list.
        /// </summary>
        private void RemoveSelectedImages(IEnumerable<ImageModel> _images)
        {
            foreach (var item in _images)
            {
                if (File.Exists(item.FilePath))
                {
                    ImagesToDelete.Add(item);
                }
            }

            foreach (var item in ImagesToDelete)
            {
                GroupFiles.Remove(item);
            }

            // Refills the selection only when it is null, for instance after a bound list clears
            // it.
            if (SelectedImage == null)
            {
                SelectedImage = GroupFiles.FirstOrDefault();
            }
        }

        /// <summary>
        /// The first item stays in place.
        /// </summary>
        private void MoveUp()
        {
            int x = GroupFiles.IndexOf(SelectedImage);
            if (x != 0)
                GroupFiles.Move(x, x - 1);
        }

        /// <summary>
        /// The last item stays in place.
        /// </summary>
        private void MoveDown()
        {
            int x = GroupFiles.IndexOf(SelectedImage);
            if (x != GroupFiles.Count - 1)
                GroupFiles.Move(x, x + 1);
        }

        /// <summary>
        /// Each item moves one place, the lowest first so adjacent items move together; an item
        /// already at the end stays where it is.
        /// </summary>
        private void MoveSelectedDown(IEnumerable<ImageModel> _images)
        {
            // OrderByDescending computes all keys before the first move, so later moves do not
            // change the order. Example: items at 2 and 3 in a five-item list, with 3 moving to 4
            // and then 2 moving to 3.
            foreach (var item in _images.OrderByDescending(i => GroupFiles.IndexOf(i)))
            {
                int x = GroupFiles.IndexOf(item);
                if (x != GroupFiles.Count - 1)
                    GroupFiles.Move(x, x + 1);
            }
        }

        /// <summary>
        /// Ascending order, so the item nearest the top moves first. Example: items at 3 and 4 move
        /// to 2 and 3 and stay together.
        /// </summary>
        private void MoveSelectedUp(IEnumerable<ImageModel> _images)
        {
            foreach (var item in _images.OrderBy(i => GroupFiles.IndexOf(i)))
            {
                int x = GroupFiles.IndexOf(item);
                if (x != 0)
                    GroupFiles.Move(x, x - 1);
            }
        }

        /// <summary>
        /// Raised by SaveCommand; the subscriber decides what to do with GroupFiles and
        /// ImagesToDelete.
        /// </summary>
        public event EventHandler Save;
        public DelegateCommand SaveCommand { get; private set; }

        public event EventHandler Cancel;
        public DelegateCommand CancelCommand { get; private set; }

        public DelegateCommand ImportFilesCommand { get; private set; }
        public DelegateCommand SelectCommand { get; private set; }
        public DelegateCommand MoveUpCommand { get; private set; }
        public DelegateCommand MoveDownCommand { get; private set; }
        public DelegateCommandParameter MoveSelectedUpCommand { get; private set; }
        public DelegateCommandParameter MoveSelectedDownCommand { get; private set; }
        public DelegateCommandParameter RemoveSelectedCommand { get; private set; }

        /// <summary>
        /// The parameterised commands expect the view to pass an IList of ImageModel, such as a
        /// list's selected items. Their can-execute checks are re-queried only when loading
        /// completes.
        /// </summary>
        private void LoadCommands()
        {
            SaveCommand = new DelegateCommand(() =>
            {
                Save(this, new EventArgs());
            }, () => { return true; });
            CancelCommand = new DelegateCommand(() =>
            {
                Cancel(this, new EventArgs());
            }, () => { return true; });
            RemoveSelectedCommand = new DelegateCommandParameter((p) => {
                var selectedImages = ((IList)p).Cast<ImageModel>();
                RemoveSelectedImages(selectedImages);
            }, () => { return CheckGroupFilesCount(); });
            // The dialog opens in the user's Documents folder and is unavailable while loading.
            ImportFilesCommand = new DelegateCommand(() =>
            {
                BrowseFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }, () => { return !isBusy; });
            // Enabled whenever an image is selected; where it sits in the list is checked inside
            // MoveUp and MoveDown.
            MoveUpCommand = new DelegateCommand(() =>
            {
                MoveUp();
            }, () => SelectedImage != null);
            MoveDownCommand = new DelegateCommand(() =>
            {
                MoveDown();
            }, () => SelectedImage != null);
            MoveSelectedUpCommand = new DelegateCommandParameter((p) =>
            {
                var selectedImages = ((IList)p).Cast<ImageModel>();
                MoveSelectedUp(selectedImages);
            }, () => { return CheckGroupFilesCount(); });
            MoveSelectedDownCommand = new DelegateCommandParameter((p) =>
            {
                var selectedImages = ((IList)p).Cast<ImageModel>();
                MoveSelectedDown(selectedImages);
            }, () => { return CheckGroupFilesCount(); });
        }
    }
}
